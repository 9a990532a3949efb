using UnityEngine;

namespace MireVio.DualMonitorApplication
{
    /// <summary>
    /// Base of a window's IPC behaviour: holds the communicator on the same object and which
    /// window this is.
    /// </summary>
    public class DualMonitorApplicationBaseIPC : MonoBehaviour
    {
        /// <summary>The message that tells the other window to quit.</summary>
        private const string QUIT_MESSAGE = "quit";

        public InterProcessCommunicator ipc;

        /// <summary>
        /// When set, the behaviour sets up the communicator's ports and role itself.
        /// </summary>
        public bool automaticallyHandleIPC = true;

        public DualMonitorApplicationDisplay display;

        public virtual void Awake()
        {
            ipc = GetComponent<InterProcessCommunicator>();
        }

        public virtual void Update()
        {
        }

        public virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Tells the other window to quit, then quits this one.
        /// </summary>
        public void IPCQuit()
        {
            ipc.SendData(QUIT_MESSAGE);
            Application.Quit();
        }
    }
}
