using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Host;
using MireVio.Blocks;
using Newtonsoft.Json.Linq;
using StandIn;
using StandIn.Server;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>A test with the backend stand-in started in-process on this run's port, which the servers setting names.</summary>
    public abstract class ServerTest : HostTest
    {
        public const string Email = "user@example.com";
        static readonly int port = FreePort();
        protected WebApplication Server;
        protected Store Store;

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

        /// <summary>Starts again with the session kept.</summary>
        protected void Restart()
        {
            Start();
            Assert.True(Engine.RunUntil(() => !Screen().Contains("Login Page"), 10));
            Engine.Frame();
        }

        /// <summary>Logs in, lets the test make its things on the server and starts again with them, then answers the analytics question.</summary>
        protected void StartWith(System.Action make = null, string answer = "Yes")
        {
            Start();
            LogIn();
            if (make != null) { make(); Restart(); }
            Engine.Frame();
            Run("click DMA Canvas/PopUps/Analytics/" + answer);
        }

        /// <summary>Clicks a button of the character list (a custom character's Chat) and confirms: the character's scene loads.</summary>
        protected static void Select(string button)
        {
            string path = "DMA Canvas/Select Page/Character List/" + button;
            Assert.True(Engine.RunUntil(() => Commands.Find(path) != null));
            Engine.Frame();
            Run("hover " + path);
            Run("click " + path + (button.StartsWith("Custom") ? "/Buttons/Chat" : ""));
            Run("click DMA Canvas/PopUps/SelectCharacter/Yes");
        }

        /// <summary>Selects a listed character and waits until its behaviour T runs.</summary>
        protected static T Pick<T>(string button) where T : Component
        {
            Select(button);
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<T>() != null, 15));
            Engine.RunFor(1.5);
            return Object.FindObjectOfType<T>();
        }

        /// <summary>Hovers the listed character button that shows name, so that its buttons show; returns its path.</summary>
        protected static string Hover(string name)
        {
            const string list = "DMA Canvas/Select Page/Character List";
            Assert.True(Engine.RunUntil(() => Run("show " + list).Contains("\"" + name + "\"")));
            string line = Run("show " + list).Split('\n').Select(l => l.Trim()).First(l => l.Contains("\"" + name + "\""));
            string path = list + "/" + line.Split(" [")[0];
            Engine.Frame();
            Run("hover " + path);
            return path;
        }

        /// <summary>Runs a command, then answers the notification popup with Yes.</summary>
        protected static void Confirm(string command)
        {
            Run(command);
            Engine.Frame();
            Run("click DMA Canvas/PopUps/Notification/Yes");
        }

        /// <summary>Says a sentence once the loop listens (its microphone opens half a second after).</summary>
        protected static void Say(string said)
        {
            Assert.True(Engine.RunUntil(() => GameManager.loopState == LoopState.Listening, 10));
            Engine.RunFor(1);
            Run("say " + said);
        }

        /// <summary>Says a sentence and waits until the chat has stored the reply.</summary>
        protected static string Turn(ChatHandler chat, string said)
        {
            int before = chat.history.messageList.Count(m => m.role == "assistant");
            Say(said);
            Assert.True(Engine.RunUntil(() => chat.history.messageList.Count(m => m.role == "assistant") > before, 20));
            return chat.history.messageList.Last(m => m.role == "assistant").content;
        }

        /// <summary>Creates a character on the server as the logged-in account; returns its id.</summary>
        protected static long Character(string name, string sceneId = "1", string avatar = "null")
            => (long)JObject.Parse(Api("POST", "rentadex/characters", "{\"name\":\"" + name + "\",\"description\":\"a sailor\",\"sceneId\":\"" + sceneId + "\",\"environmentID\":\"1\",\"pronouns\":\"HE\"," +
                "\"voice\":{\"languageTag\":\"en-US\",\"voiceName\":\"en-US-DavisNeural\",\"speakingStyle\":\"chat\",\"pitch\":\"\",\"rate\":\"\"},\"avatar_id\":" + avatar + "}"))["id"];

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
