/*
 * Carries one check's outcome: the running and latest versions and whether an update is available.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System;

namespace MireVio.DownloadableUpdates {
    [Serializable]
    public struct UpdateCheckResults {
        public bool isUpdateAvailable;
        public SemanticVersion currentVersion;
        public SemanticVersion latestVersion;
    }
}
