/*
 * Checks for a newer build and installs it. On enable it resolves the ${currentDirectory}
 * placeholder in both URLs; a coroutine then fetches the latest-version JSON every fifteen
 * minutes, compares its development or production entry with Application.version and, when newer,
 * awaits each IUpdateAvailableListener on this GameObject in turn. UpdateTo, which
 * GameUpdateCheckWindow calls, looks the version up in the registry JSON under a platform key,
 * downloads it through GameVersionDownloader, opens the installer and quits. ProgressDisplayTitle
 * and Progress are written along the way for UI code to poll.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.IO.Compression;
using System;

namespace MireVio.DownloadableUpdates {
    public class GameUpdateSystem : MonoBehaviour {
        // 15 minutes, in seconds.
        private const int CheckForUpdatesInterval = 60 * 15;
        private const string LogPrefix = "[GameUpdateSystem] ";
        /// <summary>
        /// Characters that keep a special meaning inside bash double quotes; on macOS a path
        /// containing any of them is never passed to ExecuteCommand.
        /// </summary>
        private static readonly char[] UnsafeCommandChars = { '"', '\\', '$', '`' };


        [SerializeField]
        private string latestVersionURL = "file:///${currentDirectory}/latest-version.json";
        [SerializeField]
        private string versionRegistryURL = "file:///${currentDirectory}/version-registry.json";
        [SerializeField]
        private GameVersionDownloader gameVersionDownloader = null;

        /// <summary>
        /// Set at the start of UpdateTo; once true, the check loop ends after the current round of
        /// listeners returns.
        /// </summary>
        private bool startedAnUpdate = false;
        private string progressDisplayTitle;
        /// <summary>
        /// Runs from 0 to 1 during UpdateTo: 0.05 before downloading, 0.05 to 0.70 while
        /// downloading, 0.85 once saved, 1 before launching.
        /// </summary>
        private float progress = 0f;

        public string ProgressDisplayTitle {
            get { return progressDisplayTitle; }
        }

        public float Progress {
            get { return progress; }
        }


        /// <summary>
        /// Rewrites the serialized URLs in place, so a later re-enable finds no placeholder and
        /// leaves them unchanged. With no network reported, no check starts at all, even for file
        /// URLs.
        /// </summary>
        void OnEnable() {
            latestVersionURL = VariableReplaceURL(latestVersionURL);
            versionRegistryURL = VariableReplaceURL(versionRegistryURL);

            if (Application.internetReachability == NetworkReachability.NotReachable) {
                Debug.Log("Error. Check internet connection!");
                return;
            }

            StartCoroutine(CheckForUpdatesCoroutine());
        }

        private static string VariableReplaceURL(string url) {
            var envHost = System.Environment.CurrentDirectory.Replace('\\', '/');
            var result = url
                .Replace("${currentDirectory}", envHost);
            return result;
        }

        /// <summary>
        /// Runs the callback for each component implementing T on this GameObject, waiting frame by
        /// frame for its task before calling the next, so listeners never overlap; a null task
        /// counts as finished.
        /// </summary>
        private System.Collections.IEnumerator InvokeListenersAsCoroutine<T>(System.Func<T, System.Threading.Tasks.Task> callback) {
            var listeners = GetComponents<T>();
            foreach (var listener in listeners) {
                System.Threading.Tasks.Task task = callback(listener);
                while (task != null && !task.IsCompleted)
                    yield return null;
            }
        }

        /// <summary>
        /// Polls the check task each frame because a coroutine cannot await it. After listeners
        /// return, a started update ends the loop; otherwise it waits the interval, then until the
        /// app regains focus, and repeats while the component is active and enabled.
        /// </summary>
        private System.Collections.IEnumerator CheckForUpdatesCoroutine() {
            while (isActiveAndEnabled) {
                var checkTask = CheckForUpdates();
                while (!checkTask.IsCompleted)
                    yield return null;

                var info = checkTask.Result;
                if (info.isUpdateAvailable) {
                    yield return this.InvokeListenersAsCoroutine<IUpdateAvailableListener>((l) => l.OnUpdateAvailable(this, info));

                    if (startedAnUpdate)
                        yield break;
                }

                yield return new WaitForSeconds(CheckForUpdatesInterval);

                // Don't re-prompt until we're back in focus
                while (!Application.isFocused)
                    yield return null;
            }
        }

        /// <summary>
        /// Wraps the web request in a task that Unity's completed callback finishes. The result
        /// starts with latestVersion equal to currentVersion and isUpdateAvailable false, so any
        /// parse or lookup failure is logged and reads as no update; the request is disposed only
        /// after the result is set.
        /// </summary>
        private Task<UpdateCheckResults> CheckForUpdates() {
            var request = UnityWebRequest.Get(latestVersionURL);
            var operation = request.SendWebRequest();

            var tcs = new TaskCompletionSource<UpdateCheckResults>();
            operation.completed += (a) => {
                UpdateCheckResults result = default;
                result.currentVersion = (SemanticVersion)Application.version;
                result.latestVersion = result.currentVersion;

                try {
                    var root = JObject.Parse(request.downloadHandler.text);
                    // Expects a top-level latestVersion object holding development and production
                    // version strings.
                    JObject latestVersions = root["latestVersion"].Value<JObject>();

                    SemanticVersion currentVersion = (SemanticVersion)Application.version;
                    // desired build version for development
                    if (Debug.isDebugBuild) {
                        Debug.Log($"{LogPrefix}This is a development build!");
                        result.latestVersion = (SemanticVersion)latestVersions["development"].Value<string>();
                    }
                    // desired build version for production
                    else {
                        Debug.Log($"{LogPrefix}This is a production build!");
                        result.latestVersion = (SemanticVersion)latestVersions["production"].Value<string>();
                    }

                    Debug.Log($"{LogPrefix}Latest version: " + result.latestVersion);
                    // Check if we've passed the latest version or not
                    result.isUpdateAvailable = IsVersionHigherSemVer(currentVersion.Value, result.latestVersion);
                    Debug.Log($"{LogPrefix}isUpdateAvailable: " + result.isUpdateAvailable);

                } catch (Exception ex) {
                    Debug.LogException(ex);
                }

                tcs.SetResult(result);
                request.Dispose();
            };
            return tcs.Task;
        }

        /// <summary>
        /// Returns true when comparedVersion is newer than Value. Both split at '-' into core and
        /// suffix, and more than one '-' returns false. Core parts compare numerically from the
        /// left, a missing part counting as 0: "1.2" vs "1.10.0" gives 1 = 1, then 2 &lt; 10, so
        /// true. With equal cores it is true only when comparedVersion alone has a suffix: "1.2.0"
        /// vs "1.2.0-dev" is true, the reverse false. A non-numeric part makes int.Parse throw,
        /// which CheckForUpdates catches.
        /// </summary>
        public bool IsVersionHigherSemVer(string Value, SemanticVersion comparedVersion) {
            Debug.Log(Value);
            Debug.Log(comparedVersion);
            string[] leftParts = Value.Split('-');
            string[] rightParts = comparedVersion.ToString().Split('-');
            if (leftParts.Length > 2 || rightParts.Length > 2) {
                Debug.LogWarning("Unexpected SemVer format in version comparison, skipping update check.");
                return false;
            }
            string[] leftSemVers = leftParts[0].Split('.');
            string[] rightSemVers = rightParts[0].Split('.');

            int maxIter = Math.Max(leftSemVers.Length, rightSemVers.Length);
            Array.Resize(ref leftSemVers, maxIter);
            Array.Resize(ref rightSemVers, maxIter);
            for (int i = 0; i < leftSemVers.Length; i++) {
                int x = leftSemVers[i] != null ? int.Parse(leftSemVers[i]) : 0;
                int y = rightSemVers[i] != null ? int.Parse(rightSemVers[i]) : 0;
                if (x > y) {
                    // left is higher than right
                    return false;
                } else if (x < y) {
                    // left is lower than right
                    return true;
                }
            }
            // dev build detected
            if (rightParts.Length > leftParts.Length) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the registry key: win64 or osx, with -dev added in debug builds, e.g. win64-dev.
        /// Other platforms log an error and return null, which makes TryGetVersion return an
        /// invalid entry.
        /// </summary>
        private string GetPlatformKey() {
            string platform;
            switch (Application.platform) {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    platform = "win64";
                    break;
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    platform = "osx";
                    break;
                default:
                    Debug.LogError($"{LogPrefix}Unsupported platform for automatic updates! (" + Application.platform.ToString() + ")");
                    return null;
            }
            if (Debug.isDebugBuild)
                platform += "-dev";
            return platform;
        }

        /// <summary>
        /// Tries to update the application to a new version by looking it up in a registry.
        /// </summary>
        /// <param name="version">The version being requested.</param>
        /// <param name="onBeforeQuit">A callback before the application quits.</param>
        /// <returns>True if an update would have been attempted.</returns>
        public async Task<bool> UpdateTo(SemanticVersion version, Func<Task> onBeforeQuit = null) {
            // Each stage writes a title and progress; the 10 ms delays let frames run so the
            // progress window's per-frame poll can show them. Each failure sets a title and
            // returns false, and any exception is logged and returns false.
            try {
                startedAnUpdate = true;
                progressDisplayTitle = "Preparing";
                progress = 0f;

                string versionString = version.ToString();
                string platform = GetPlatformKey();
                var available = await TryGetVersion(versionString, platform);

                progressDisplayTitle = "Downloading " + versionString;
                progress = 0.05f;
                await Task.Delay(10);
                // Reached when the platform key is null or the registry has no usable url or
                // executable for this version.
                if (!available.IsValid) {
                    progressDisplayTitle = "Version Not Found";
                    progress = 0f;
                    return false;
                }

                var files = await DownloadGameVersion(available.url, versionString, platform);
                if (files.mainProgram == null) {
                    progressDisplayTitle = "Download Failed";
                    progress = 0f;
                    return false;
                }

                progressDisplayTitle = "Launching Installer";
                progress = 1f;
                await Task.Delay(10);

                // Checked both before and after onBeforeQuit, which may take seconds; if play mode
                // stops in the editor meanwhile, nothing is launched but true is returned.
                if (!Application.isPlaying)
                    return true;

                if (onBeforeQuit != null)
                    await onBeforeQuit();

                if (!Application.isPlaying)
                    return true;

                Debug.Log($"{LogPrefix}Opening downloaded file at: " + files.mainProgram);
                // Windows has neither bash nor open: the shell opens the file there, with no command line to quote.
                bool windows = platform.StartsWith("win");
                // Only the macOS branch goes through bash, so only there are paths with a quote,
                // backslash, dollar or backtick refused.
                if (!windows && files.mainProgram != null && files.mainProgram.IndexOfAny(UnsafeCommandChars) >= 0) {
                    Debug.LogError($"{LogPrefix}Refusing to open a file whose path contains shell characters: " + files.mainProgram);
                    return false;
                }
                if (windows)
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(files.mainProgram) { UseShellExecute = true });
                else
                    ExecuteCommand("open \\\"" + files.mainProgram + "\\\"");
                // Quits right after the launch call without waiting for the installer.
                Application.Quit();
                return true;
            } catch (Exception ex) {
                Debug.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Passes the whole command to bash -c inside double quotes, which is why UpdateTo escapes
        /// the quotes around the path. Blocks until the process exits, reading all output and then
        /// all error text, and logs whichever is non-empty.
        /// </summary>
        private void ExecuteCommand(string command) {
            var process = new System.Diagnostics.Process() {
                StartInfo = new System.Diagnostics.ProcessStartInfo {
                    FileName = "/bin/bash",
                    Arguments = "-c \"" + command + "\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                }
            };

            process.Start();
            string result = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();

            // Print outputs
            if (!string.IsNullOrEmpty(result)) {
                Debug.Log("Output: " + result);
            }
            if (!string.IsNullOrEmpty(error)) {
                Debug.LogError("Error: " + error);
            }
        }

        /// <summary>
        /// Looks the version up under versions in the registry JSON, taking the url from the
        /// platform key with ${currentDirectory} replaced and the executable from main, falling
        /// back to defaultValues. A blank platform returns at once with only version set. Any
        /// failure leaves url and executable null, so IsValid is false; the finally block completes
        /// the task and disposes the request even on the early return.
        /// </summary>
        private Task<AvailableVersion> TryGetVersion(string version, string platform) {
            AvailableVersion result = default;
            result.version = version;

            if (string.IsNullOrWhiteSpace(platform))
                return Task.FromResult(result);

            var request = UnityWebRequest.Get(versionRegistryURL);
            var operation = request.SendWebRequest();

            var tcs = new TaskCompletionSource<AvailableVersion>();
            operation.completed += (a) => {
                JObject defaultValues = null;
                try {
                    JObject root = null;
                    JObject info = null;
                    try {
                        root = JObject.Parse(request.downloadHandler.text);
                        defaultValues = root["defaultValues"].Value<JObject>();
                        info = root["versions"][version].Value<JObject>();
                    } catch (ArgumentNullException) {
                        result.executable = null;
                        result.url = null;
                        return;
                    }

                    result.url = VariableReplaceURL(info[platform].Value<string>());
                    result.executable = t(info, "main")?.Value<string>();
                } catch (Exception ex) {
                    result.executable = null;
                    result.url = null;
                    Debug.LogException(ex);
                } finally {
                    tcs.SetResult(result);
                    request.Dispose();
                }

                // Checks the version entry, then defaultValues, then gives null; an entry without
                // main uses the main from defaultValues.
                JToken t(JObject obj, string key) {
                    if (obj.TryGetValue(key, out var value))
                        return value;

                    if (defaultValues.TryGetValue(key, out var defaultValue))
                        return defaultValue;

                    return null;
                }
            };
            return tcs.Task;
        }

        /// <summary>
        /// Polls every 10 ms, mapping the request's 0–1 progress onto 0.05–0.70, so halfway gives
        /// 0.375. The request is disposed only after DownloadAsFile returns, because that call
        /// copies the bytes out of the request's native buffer.
        /// </summary>
        private async Task<DownloadedVersionFiles> DownloadGameVersion(string url, string version, string platform) {
            var request = UnityWebRequest.Get(url);
            var operation = request.SendWebRequest();

            while (!operation.isDone) {
                progress = Mathf.Lerp(0.05f, 0.70f, operation.progress);
                await Task.Delay(10);
            }

            progressDisplayTitle = "Downloading Installer";
            await Task.Delay(10);

            var files = await gameVersionDownloader.DownloadAsFile(request, version, platform);
            progress = 0.85f;
            await Task.Delay(10);

            request.Dispose();
            return files;
        }
    }
}
