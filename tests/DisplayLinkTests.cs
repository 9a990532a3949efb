/*
 * Checks how character selection uses an external display program. With no display, the character
 * stays in the in-process 2D window and no process starts. With one, the manager launches a second
 * process from a command in the environment, and the character runs there until Disconnect brings
 * it back. The host reads these settings only from environment variables, so the second test sets
 * them before StartWith and clears them in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Host;
using StandIn;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class DisplayLinkTests : ServerTest
    {
        /// <summary>
        /// The status line's text carries the link and loop state checked here, such as "No Display
        /// Found", "Connected", "Listening" and "Talking".
        /// </summary>
        const string Status = "DMA Canvas/Select Page/Display Status";
        const string Connect = "DMA Canvas/Select Page/Side Buttons/Connect";

        [Fact]
        public void WithNoDisplayConnectFailsAndTheCharacterRunsInThe2DWindow()
        {
            StartWith();
            // This button starts the character whose scene object is named Andi.
            Select("Character Button(Clone)#3");
            Assert.True(Engine.RunUntil(() => !Evtalix2DUI.isSceneLoading && Run("show " + Status).Contains("Listening"), 15));
            Assert.NotNull(Commands.Find("Andi"));
            Assert.Contains("No Display Found", Run("show " + Status));
            // Without a display the Connect button is hidden and the manager holds no process.
            Assert.False(Commands.Find(Connect).activeSelf);
            Assert.Null(Object.FindObjectOfType<RentadexDMAManager>().Process);
        }

        /// <summary>Two processes: the display program is the built host with --role display.</summary>
        [Fact]
        public void TheDisplayProgramRunsTheCharacterAndDisconnectBringsItBack()
        {
            // One reported display, the same data and assets folders so the display process reads
            // this test's files, and the command that starts the built host in display role.
            var settings = new Dictionary<string, string>
            {
                ["STANDIN_DISPLAYS"] = "1", ["STANDIN_PERSISTENT_DATA_PATH"] = Settings.PersistentDataPath,
                ["STANDIN_STREAMING_ASSETS_PATH"] = Settings.StreamingAssetsPath,
                ["DMA_DISPLAY_COMMAND"] = "dotnet " + Path.Combine(AppContext.BaseDirectory, "Host.dll") + " --role display",
            };
            foreach (var (name, value) in settings) Environment.SetEnvironmentVariable(name, value);
            try
            {
                StartWith();
                Select("Character Button(Clone)#3");
                var manager = Object.FindObjectOfType<RentadexDMAManager>();
                Assert.NotNull(manager.Process);
                // The long timeout covers booting the second process; on failure the whole select
                // page is printed.
                Assert.True(Engine.RunUntil(() => Run("show " + Status).Contains("Listening"), 40), Run("show DMA Canvas/Select Page"));
                Assert.Contains("Connected", Run("show " + Status));
                Assert.Contains("Disconnect", Run("show " + Connect));
                // The character object is absent here because it runs in the display process.
                Assert.Null(Commands.Find("Andi"));

                // This pause lets the display's microphone open before speaking.
                Engine.RunFor(1.5);
                Run("say Tell me about purple elephants.");
                Assert.True(Engine.RunUntil(() => Run("show " + Status).Contains("Talking"), 20));
                Run("click DMA Canvas/Select Page/Conversation Controls/Pause");
                Engine.RunFor(3);
                Assert.DoesNotContain("Listening", Run("show " + Status)); // the display's loop waits
                Run("click DMA Canvas/Select Page/Conversation Controls/Resume");
                Assert.True(Engine.RunUntil(() => Run("show " + Status).Contains("Listening"), 10));

                // Holding our own handle keeps HasExited readable after the manager lets go of its
                // process.
                var process = System.Diagnostics.Process.GetProcessById(manager.Process.Id); // the manager disposes its own
                Run("click " + Connect);
                Engine.Frame();
                Run("click DMA Canvas/PopUps/Disconnect/Yes");
                // After Disconnect the display process must exit and the character must load again
                // locally.
                Assert.True(Engine.RunUntil(() => process.HasExited && Commands.Find("Andi") != null && !Evtalix2DUI.isSceneLoading, 15));
                Assert.Contains("\"Connect\"", Run("show " + Connect));

                // With zero displays reported, the next Connect finds none and the character stays
                // local.
                Environment.SetEnvironmentVariable("STANDIN_DISPLAYS", "0");
                Run("click " + Connect);
                Engine.Frame();
                Run("click DMA Canvas/PopUps/Connect/Yes");
                Engine.RunFor(1);
                Assert.Contains("No Display Found", Run("show " + Status));
                Assert.NotNull(Commands.Find("Andi"));
            }
            finally
            {
                // Runs even when an assertion fails, so no display process or variable leaks into
                // later tests.
                Object.FindObjectOfType<RentadexDMAManager>()?.CloseProcess();
                foreach (var name in settings.Keys) Environment.SetEnvironmentVariable(name, null);
            }
        }
    }
}
