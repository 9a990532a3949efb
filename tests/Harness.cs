/*
 * The base of every test. It gives each test a fresh temporary folder as both working directory
 * and persistent data path, boots the host in a chosen role, and on Dispose resets the engine,
 * restores the directory and deletes the folder. Parallel runs are disabled because these settings
 * and the engine are process-wide.
 */
using System;
using System.IO;
using Host;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test gets its own working folder and persistentDataPath, then boots the host's scenes.</summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly string Folder = Directory.CreateTempSubdirectory("program-test-").FullName;
        readonly string previousDirectory = Environment.CurrentDirectory;

        protected HostTest()
        {
            Settings.PersistentDataPath = Path.Combine(Folder, "data");
            Settings.Version = "1.0.0";
            Environment.CurrentDirectory = Folder;
        }

        protected void Start(string role = "2d")
        {
            Boot.Start(role);
            Engine.RunFor(0.5);
        }

        protected static int FreePort()
        {
            // Port 0 makes the OS choose a free port, which is released again before it is
            // returned.
            var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int p = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        protected static string Run(string command) => Commands.Execute(command);

        protected static bool Until(Func<bool> condition, double seconds = 10) => Engine.RunUntil(condition, seconds);

        public virtual void Dispose()
        {
            Engine.Reset();
            Environment.CurrentDirectory = previousDirectory;
            // A folder still in use is left behind rather than failing the test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
