using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MireVio.DualMonitorApplication
{
    /// <summary>
    /// Starts and stops the second window's program. Its command line comes from the
    /// DMA_DISPLAY_COMMAND environment variable and runs in the current directory.
    /// </summary>
    public class DualMonitorApplicationManager : MonoBehaviour
    {
        private const string COMMAND_VARIABLE = "DMA_DISPLAY_COMMAND";
        private const string DEFAULT_COMMAND = "dotnet run --project host -- --role display";

        public static DualMonitorApplicationManager instance;

        /// <summary>The second window's process, null when it is not running.</summary>
        protected Process process;

        /// <summary>The window that the started program shows.</summary>
        public DualMonitorApplicationDisplay display;

        public DualMonitorApplicationManager(DualMonitorApplicationDisplay display)
        {
            this.display = display;
        }

        private void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// Starts the second window unless it is already running.
        /// </summary>
        public void StartProcess()
        {
            if (process != null && !process.HasExited)
                return;

            string command = Environment.GetEnvironmentVariable(COMMAND_VARIABLE);
            if (string.IsNullOrWhiteSpace(command))
                command = DEFAULT_COMMAND;
            string[] parts = command.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);

            var startInfo = new ProcessStartInfo(parts[0], parts.Length > 1 ? parts[1] : "")
            {
                WorkingDirectory = Directory.GetCurrentDirectory(),
                UseShellExecute = false,
                // The second window gets its own input, so it does not read this one's console.
                RedirectStandardInput = true
            };
            Debug.Log("Starting the second window: " + command);
            process = Process.Start(startInfo);
        }

        /// <summary>
        /// Ends the second window's process (with any process it started) if it still runs.
        /// </summary>
        public void CloseProcess()
        {
            if (process == null)
                return;

            try
            {
                if (!process.HasExited)
                    process.Kill(true);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed to end the second window: " + e.Message);
            }
            process.Dispose();
            process = null;
        }

        private void OnApplicationQuit()
        {
            CloseProcess();
        }
    }
}
