/*
 * Holds one registry entry's version, download url and main executable; IsValid needs all three
 * non-blank, and UpdateTo stops with Version Not Found otherwise.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System;

namespace MireVio.DownloadableUpdates {
    [Serializable]
    public struct AvailableVersion {
        public string version;
        public string url;
        public string executable;


        public bool IsValid {
            get {
                return !string.IsNullOrWhiteSpace(version)
                    && !string.IsNullOrWhiteSpace(url)
                    && !string.IsNullOrWhiteSpace(executable)
                    ;
            }
        }
    }
}
