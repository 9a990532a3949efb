using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using ReadyPlayerMe.Core;
using UnityEngine;

/// <summary>
/// This class is used to profile parts of the application, and write the results to a csv file.
/// The structs store the data for each profile, and the data is written when the component is destroyed.
/// </summary>
public class Profiling : MonoBehaviour
{
    /// <summary>
    /// One row of the CSV written on destroy.
    /// </summary>
    public struct ApiProxyProfile
    {
        public bool proxy;
        public float timeToRespond;
        public int promptTokens;
        public int completionTokens;
        public int totalTokens;
    }

    public struct ResponseProfile
    {
        public double dbLoadTime;
        public double chatgptLoadTime;
        public double totalTime;
    }

    /// <summary>
    /// Static so entries from every source and scene survive until the component is destroyed.
    /// </summary>
    public static List<ApiProxyProfile> apiProxyProfiles = new List<ApiProxyProfile>();

    private void Awake()
    {
        if (apiProxyProfiles == null)
        {
            apiProxyProfiles = new List<ApiProxyProfile>();
        }
    }

    private void OnDestroy()
    {
        try
        {
            //write the results to a csv file in a logs dir in the projects directory
            string outputPath = Application.dataPath;
            // Logs folder sits beside the data folder, one level up from it.
            outputPath = Path.Combine(Directory.GetParent(outputPath)?.FullName, "Logs");
            if (!Directory.Exists(outputPath))
            {
                Directory.CreateDirectory(outputPath);
            }
            
            string filename = $"apiProxyProfiles.csv";
            filename = Path.Combine(outputPath, filename);
            List<string> rows = new List<string>();
            // Header is written only when the file is new, since rows are appended across runs.
            if (!File.Exists(filename))
            {
                rows.Add("proxy,time to respond,prompt tokens,completion tokens,total tokens");
            }

            foreach (ApiProxyProfile profile in apiProxyProfiles)
            {
                rows.Add($"{profile.proxy},{profile.timeToRespond},{profile.promptTokens},{profile.completionTokens},{profile.totalTokens}");
            }
            // Opened in append mode; errors anywhere here are only logged so teardown continues.
            using (StreamWriter outputFile = new StreamWriter(filename, true))
            {
                foreach (string line in rows)
                {
                    outputFile.WriteLine(line);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
    }
}
