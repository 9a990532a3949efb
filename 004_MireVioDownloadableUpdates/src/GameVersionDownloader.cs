/*
 * Saves a finished download to the persistent data folder and picks the program to open.
 * DownloadAsFile copies the request's bytes on a worker thread and writes them as version plus
 * extension. A .zip is extracted and searched by FindMainProgram; any other file is its own main
 * program. FindMainProgram maps the platform key to Windows or MacOS through regexes, ranks
 * extensions by their order in fileTargets, and returns the best top-level match.
 */
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using System.Text.RegularExpressions;
using Unity.Collections;
using StandardDebug = System.Diagnostics.Debug;
using Debug = UnityEngine.Debug;


namespace MireVio.DownloadableUpdates {
    public class GameVersionDownloader : MonoBehaviour {
        [Serializable]
        private enum SupportedPlatform {
            Windows = 0,
            MacOS = 1
        }

        [Serializable]
        private struct FileTarget {
            public SupportedPlatform platform;
            public string fileExtension;

            public FileTarget(SupportedPlatform platform, string fileExtension) {
                this.platform = platform;
                this.fileExtension = fileExtension;
            }
        }

        private const string LogPrefix = "[GameVersionDownloader] ";
        /// <summary>
        /// win\.* matches win followed by any number of dots, so any key containing win, such as
        /// win64-dev, maps to Windows; osx works the same way.
        /// </summary>
        private static Lazy<Dictionary<SupportedPlatform, Regex>> Lookup = new(() => {
            var dictionary = new Dictionary<SupportedPlatform, Regex>();
            dictionary.Add(SupportedPlatform.Windows, new Regex(@"win\.*"));
            dictionary.Add(SupportedPlatform.MacOS, new Regex(@"osx\.*"));
            return dictionary;
        });

        [Tooltip("A regex pattern that must be fulfilled (if non-empty) in order for the main executable file to be recognized.")]
        [SerializeField]
        private string mainProgramPattern = "(AI-Avatar)|(Rentadex)";
        [Tooltip("A prioritized list of platform-based file extensions to be recognized as the main program.")]
        [SerializeField]
        private FileTarget[] fileTargets = new FileTarget[4] {
            new FileTarget(SupportedPlatform.Windows, ".msi"),
            new FileTarget(SupportedPlatform.Windows, ".exe"),
            new FileTarget(SupportedPlatform.MacOS, ".pkg"),
            new FileTarget(SupportedPlatform.MacOS, ".app")
        };

        private static Regex GetPlatformPattern(SupportedPlatform platform)
            => Lookup.Value[platform];

        /// <summary>
        /// Returns the first platform whose regex matches; with no match it returns false, and
        /// Windows is only a placeholder.
        /// </summary>
        private static bool TryParse(string platform, out SupportedPlatform result) {
            foreach (var pair in Lookup.Value) {
                var pattern = pair.Value;
                if (pattern.IsMatch(platform)) {
                    result = pair.Key;
                    return true;
                }
            }

            result = SupportedPlatform.Windows;
            return false;
        }

        /// <summary>
        /// Any exception, including one from FindMainProgram, is logged and gives an empty result,
        /// which UpdateTo reports as Download Failed.
        /// </summary>
        public async Task<DownloadedVersionFiles> DownloadAsFile(UnityWebRequest request, string version, string platform) {
            try {
                // Started before the directory work so the byte copy overlaps it; the request must
                // stay undisposed until this task ends.
                var task = GetDataAsync(request);

                string folderPath = Path.Combine(Application.persistentDataPath, "Downloaded Versions").Replace('\\', '/');
                string extension = Path.GetExtension(request.uri.AbsolutePath);
                // Example: a URL path ending in /builds/game.zip with version 1.3.0 gives
                // .../Downloaded Versions/1.3.0.zip, which is extracted with overwrite into
                // .../Downloaded Versions/1.3.0.
                string path = folderPath + "/" + version + extension;

                Directory.CreateDirectory(folderPath);
                var bytes = await task;
                await File.WriteAllBytesAsync(path, bytes);

                var files = new DownloadedVersionFiles();
                files.filePath = path;

                // The comparison is case-sensitive, so only a lowercase .zip is extracted.
                if (extension == ".zip") {
                    string folderName = folderPath + "/" + version;
                    ZipFile.ExtractToDirectory(path, folderName, true);
                    files.extractedFolderPath = folderName;
                    files.mainProgram = FindMainProgram(folderName, platform);
                } else {
                    files.mainProgram = files.filePath;
                }

                return files;
            } catch (Exception ex) {
                Debug.LogException(ex);
                return default;
            }
        }

        private Task<byte[]> GetDataAsync(UnityWebRequest request) {
            // nativeData is fetched on the calling thread; only the element-by-element copy runs
            // on the thread pool.
            NativeArray<byte>.ReadOnly data = request.downloadHandler.nativeData;

            return Task.Run(() => {
                byte[] bytes = new byte[data.Length];
                for (int i = 0; i < data.Length; i++) {
                    bytes[i] = data[i];
                }

                return bytes;
            });
        }

        /// <summary>
        /// Returns null when the folder is missing, the platform key is unrecognized or no entry
        /// qualifies.
        /// </summary>
        private string FindMainProgram(string folderPath, string platform) {
            if (!Directory.Exists(folderPath))
                return null;

            var filesThatWeCareAbout = new List<string>();
            Dictionary<string, int> order = new Dictionary<string, int>();

            if (!TryParse(platform, out var parsedPlatform)) {
                Debug.LogError($"{LogPrefix}Unrecognized platform name: " + platform);
                return null;
            }

            // For Windows the default targets give .msi → 0 and .exe → 1, and a lower index wins.
            // An extension listed twice for one platform makes Add throw.
            for (int i = 0; i < fileTargets.Length; i++) {
                Debug.Log($"" + fileTargets[i].platform + " vs. " + platform);
                if (parsedPlatform == fileTargets[i].platform) {
                    order.Add(fileTargets[i].fileExtension, i);
                    Debug.Log("added " + fileTargets[i].fileExtension + " => " + i);
                }
            }

            var pattern = new Regex(mainProgramPattern);
            // Only the top level is searched; folders are included because a .app bundle is a
            // directory.
            foreach (var filepath in Directory.GetFiles(folderPath).Union(Directory.GetDirectories(folderPath)).ToArray()) {
                Debug.Log($"{LogPrefix}Searching through: " + filepath);

                string name = Path.GetFileName(filepath);
                string extension = Path.GetExtension(filepath);

                if (pattern.IsMatch(name) && order.ContainsKey(extension)) {
                    Debug.Log($"{LogPrefix}POSSIBILITY: " + name);
                    filesThatWeCareAbout.Add(filepath);
                }
            }

            if (filesThatWeCareAbout.Count <= 0)
                return null;

            // prioritize by extension
            filesThatWeCareAbout.Sort((left, right) => {
                string leftExtension = Path.GetExtension(left);
                string rightExtension = Path.GetExtension(right);

                StandardDebug.Assert(order.ContainsKey(leftExtension));
                StandardDebug.Assert(order.ContainsKey(rightExtension));

                // Sorts ascending by index: given Game.exe and Game.msi, Game.msi comes first and
                // is returned.
                return order[leftExtension] - order[rightExtension];
            });

            Debug.Log(LogPrefix + filesThatWeCareAbout.Count + " possibilities!");
            for (int i = 0; i < filesThatWeCareAbout.Count; i++)
                Debug.Log($"{LogPrefix}{i}/{filesThatWeCareAbout.Count} => {filesThatWeCareAbout[i]}");

            return filesThatWeCareAbout[0];
        }
    }
}
