// Stand-in for the Crosstales File Browser (not its code): a dialog opened with OpenSingleFileAsync
// stays open until the host's `pick FILE` command names the file (StandIn.FilePicker.Next; an empty
// name cancels), then OnOpenFilesComplete reports it on the main thread. A file whose extension the
// dialog's filter leaves out can't be chosen: the dialog stays open.
using System;
using UnityEngine;

namespace Crosstales.FB
{
    public delegate void OpenFilesComplete(bool selected, string singleFile, string[] files);

    public class FileBrowser : MonoBehaviour
    {
        static FileBrowser instance;
        bool dialogOpen;
        string[] filter;

        public event OpenFilesComplete OnOpenFilesComplete;

        public static FileBrowser Instance
        {
            get
            {
                if (!instance)
                {
                    instance = new GameObject("FileBrowser").AddComponent<FileBrowser>();
                    DontDestroyOnLoad(instance.gameObject);
                }
                return instance;
            }
        }

        public void OpenSingleFileAsync(string title, string directory, string defaultName, params string[] extensions)
        {
            Debug.Log("FileBrowser: " + title + " (" + string.Join(", ", extensions) + ")");
            dialogOpen = true;
            filter = extensions;
        }

        void Update()
        {
            if (!dialogOpen || StandIn.FilePicker.Next == null) return;
            string file = StandIn.FilePicker.Next;
            StandIn.FilePicker.Next = null;
            if (file.Length > 0 && filter.Length > 0 && Array.IndexOf(filter, System.IO.Path.GetExtension(file).TrimStart('.').ToLowerInvariant()) < 0)
            {
                Debug.Log("FileBrowser: " + file + " is not one of " + string.Join(", ", filter));
                return;
            }
            dialogOpen = false;
            bool selected = file.Length > 0;
            OnOpenFilesComplete?.Invoke(selected, file, selected ? new[] { file } : new string[0]);
        }
    }
}

namespace StandIn
{
    /// <summary>The file browser's next answer, set by the host's `pick FILE`; consumed by the dialog.</summary>
    public static class FilePicker
    {
        public static string Next;
    }
}
