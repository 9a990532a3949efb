/*
 * Lets the user pick a text file and passes its contents to the scene's CustomPageHandler through
 * UploadDoc. Each click subscribes OnFileSelected to the file browser's completion event and opens
 * a single-file dialog filtered to txt files. OnFileSelected unsubscribes first, so each click
 * gets one callback. Files over the remote size limit, and files that fail to read or are empty
 * after sanitizing, are reported through PopUpHandler.OnErrorThrown.
 */
using Crosstales.FB;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace MireVio.Rentadex.Customization
{
    public class UploadCustomDataHandler : MonoBehaviour
    {
        Button button;

        public static UnityEngine.Events.UnityAction<string> LoadCustomData;
        CustomPageHandler pageHandler;

        void Start()
        {
            button = GetComponent<Button>();
            button.onClick.AddListener(OnUploadDocButtonClicked);

            // Looked up once at start; UploadDoc later relies on a CustomPageHandler being present
            // in the scene.
            pageHandler = FindObjectOfType<CustomPageHandler>();
        }

        void OnUploadDocButtonClicked()
        {
            var extension = new string[] { "txt" };
            FileBrowser.Instance.OnOpenFilesComplete += OnFileSelected;
            FileBrowser.Instance.OpenSingleFileAsync("Open text file", "", "", extension);
        }

        public void OnFileSelected(bool selected, string singleFile, string[] files)
        {
            FileBrowser.Instance.OnOpenFilesComplete -= OnFileSelected;
            string selectedFilePath = singleFile;

            // An empty or null path ends here without any error message.
            if (string.IsNullOrEmpty(selectedFilePath))
            {
                return;
            }

            var fileInfo = new FileInfo(selectedFilePath);

            // The limit is whole megabytes from remote config, rounded, minus 64 bytes; for
            // example, 2.4 rounds to 2, so files over 2097088 bytes are rejected.
            int maxSize = Mathf.RoundToInt(RemoteConfigManager.instance.MaxTextFileSize);
            if (fileInfo.Length > maxSize * 1024 * 1024 - 64)
            {
                var msg = string.Format("Please choose a file that is less than {0} MB.", maxSize);
                PopUpHandler.OnErrorThrown(msg, "Document is too large");
                return;
            }

            Debug.Log("file size " + ((float)fileInfo.Length / 1024 / 1024).ToString());

            try
            {
                string text = SanitizeForJson(ReadString(selectedFilePath));
                if (string.IsNullOrEmpty(text))
                {
                    throw new Exception("No characters is found in the file");
                }

                pageHandler.UploadDoc(text);
            }
            catch (Exception error)
            {
                Debug.Log(error);
                PopUpHandler.OnErrorThrown.Invoke(error.Message, "Failed to upload file");
                return;
            }
        }

        public static string ReadString(string path)
        {
            StreamReader reader = new StreamReader(path);
            string text = reader.ReadToEnd();
            reader.Close();
            return text;
        }

        /// <summary>
        /// Returns null or empty input unchanged; otherwise it strips every character except
        /// printable ASCII, tab, carriage return and line feed, so "café’s" becomes "cafs".
        /// </summary>
        public static string SanitizeForJson(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // Keep printable ASCII characters, tabs (\t), carriage returns (\r) and line feeds (\n) only
            input = Regex.Replace(input, @"[^\x20-\x7E\t\n\r]", string.Empty);

            return input;
        }
    }
}
