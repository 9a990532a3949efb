using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using MireVio.Blocks;
using StandIn;
using StandIn.Server;
using Xunit;

namespace Tests
{
    /// <summary>A test with the backend stand-in started in-process on this run's port, which the servers setting names.</summary>
    public abstract class ServerTest : HostTest
    {
        public const string Email = "user@example.com";
        static readonly int port = FreePort();
        protected WebApplication Server;
        protected Store Store;

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        protected ServerTest()
        {
            string assets = Path.Combine(Folder, "StreamingAssets");
            Directory.CreateDirectory(assets);
            foreach (var file in Directory.GetFiles(Path.Combine(Host.Boot.RepositoryRoot(), "002_MireVio", "StreamingAssets")))
                File.Copy(file, Path.Combine(assets, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(assets, "servers.json"), // overwrites the copy
                "{\"endpoint\": \"http://127.0.0.1:" + port + "\", \"authEndpoint\": \"http://127.0.0.1:" + port + "/auth\", \"clientId\": \"test\"}");
            Settings.StreamingAssetsPath = assets;
            Settings.HostMap = "api.openai.com=127.0.0.1:" + port; // the OpenAI API that scripts name, on this server
            MireVioUser.checkInterval = 200;
            StartServer();
        }

        protected void StartServer(ServerOptions options = null)
        {
            // Off the engine's synchronization context, which runs only between frames.
            Server = System.Threading.Tasks.Task.Run(() => ServerApp.Start("http://127.0.0.1:" + port, options)).Result;
            Store = Server.Services.GetRequiredService<Store>();
        }

        protected void StopServer() => System.Threading.Tasks.Task.Run(() => Server.StopAsync()).Wait();

        /// <summary>Logs in through the login page's button and the web view, and waits for the page after login.</summary>
        protected void LogIn()
        {
            Run("click DMA Canvas/Login Page/Content/Button 1");
            Assert.True(Engine.RunUntil(() => !Screen().Contains("Login Page"), 15), Screen());
        }

        protected static string Screen() => Run("show DMA Canvas");

        /// <summary>The test's own call to the backend's API, as the logged-in account.</summary>
        protected static string Api(string method, string path, string json)
        {
            using var http = new System.Net.Http.HttpClient();
            var request = new System.Net.Http.HttpRequestMessage(new System.Net.Http.HttpMethod(method), "http://127.0.0.1:" + port + "/api/" + path)
            { Content = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json") };
            request.Headers.Add("Authorization", "Bearer " + MireVioUser.AccessToken);
            var response = System.Threading.Tasks.Task.Run(() => http.SendAsync(request)).Result;
            Assert.True(response.IsSuccessStatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        public override void Dispose()
        {
            base.Dispose();
            StopServer();
            Settings.StreamingAssetsPath = null;
        }
    }
}
