using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace MireVio.DownloadableUpdates {
    [Serializable]
    public struct DownloadedVersionFiles {
        /// <summary>
        /// The path to the downloaded file.
        /// </summary>
        public string filePath;
        /// <summary>
        /// Non-null if the downloaded file was extracted into a folder.
        /// </summary>
        public string extractedFolderPath;
        /// <summary>
        /// Found via FindMainProgram + usage of mainProgramPattern
        /// </summary>
        public string mainProgram;
    }
}
