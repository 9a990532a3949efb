/*
 * Exercises the components in Uncle Rabbit's scene, which are mic dictation, image generation, the
 * light-form brain, profiling and the UI helpers. Each test starts the session through Rabbit or
 * Start and drives the components with text commands. It then reads their fields, audio output or
 * written files. The last test redirects shared settings and static lists and puts them back in
 * finally, so later tests start unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Host;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class ComponentTests : ServerTest
    {
        const string Panel = "Components Canvas/", Content = "Components/Scroll View/Viewport/Content/";

        /// <summary>
        /// Lets audio play for 0.05 seconds and then reads 256 samples of channel 0. Any nonzero
        /// sample counts as sound.
        /// </summary>
        static bool Sounds(AudioSource source)
        {
            var output = new float[256];
            Engine.RunFor(0.05);
            source.GetOutputData(output, 0);
            return Array.Exists(output, v => v != 0);
        }

        /// <summary>Logs in and starts Uncle Rabbit, in whose scene the components are.</summary>
        T Rabbit<T>() where T : Component
        {
            StartWith();
            // The first character button is Uncle Rabbit, and Pick returns that scene's component
            // of type T.
            return Pick<T>("Character Button(Clone)#1");
        }

        [Fact]
        public void MicDictationChatsWhatItHearsAndSpaceStopsListening()
        {
            var mic = Rabbit<MicDictation>();
            Run("say What is your favourite vegetable?");
            // A count of 3 means one system, one user and one assistant message.
            Assert.True(Until(() => mic.history.Count == 3));
            // The spoken text reaches the history with a persona instruction in front of it.
            Assert.Equal("Answer concisely, in the persona of a cartoon rabbit: What is your favourite vegetable?", mic.history[1].content);
            Assert.Equal("assistant", mic.history[2].role);
            Assert.Contains("favourite vegetable", mic.history[2].content);
            Run("say ");
            // Empty speech is still sent, so it adds a user message and a reply.
            Assert.True(Until(() => mic.history.Count == 5));
            Assert.Equal("Answer concisely, in the persona of a cartoon rabbit: ", mic.history[3].content);

            Run("key Space");
            Engine.RunFor(0.1);
            // After the first Space the dictation still reports listening, and after the second it
            // stops. Speech heard while stopped adds nothing.
            Assert.Contains("[listening] [history 5]", Run("show Mic Dictation"));
            Run("key Space");
            Engine.RunFor(0.1);
            Assert.False(mic.isListening);
            Run("say Are you still there?");
            Engine.RunFor(2);
            Assert.Equal(5, mic.history.Count);

            // The history keeps the system message and the last conversationLength messages.
            mic.conversationLength = 2;
            Run("key Space");
            Engine.RunFor(0.1);
            Run("say One more thing.");
            Assert.True(Until(() => mic.history[^1].role == "assistant" && mic.history[^1].content.Contains("One more thing")));
            // The history now holds the system message, the previous reply, the new question and
            // its answer.
            Assert.Equal(new[] { "system", "assistant", "user", "assistant" }, mic.history.ConvertAll(m => m.role));
        }

        [Fact]
        public void ImageGeneratorShowsPromptedAndSelfieImagesWithItsSound()
        {
            var dalle = Rabbit<DALLEImageGenerator>();
            Run("type " + Panel + "Image Prompt a carrot rocket over the moon");
            Assert.True(Until(() => dalle.generatedImage != null));
            var first = dalle.generatedImage;
            // The generated texture is put straight onto the render material, and the generation
            // sound plays.
            Assert.Same(first, dalle.renderMat.mainTexture);
            Assert.True(Sounds(dalle.src));
            Engine.RunFor(0.6);
            Assert.Contains("[image 512x512 at scale 1]", Run("show Image Generator"));

            // An image that cannot be downloaded lets the next prompt go.
            string hosts = Settings.HostMap;
            Settings.HostMap += ",127.0.0.1=127.0.0.1:1";
            Run("type " + Panel + "Image Prompt a turnip castle");
            Assert.True(Until(() => dalle.canGenerate, 5));
            Settings.HostMap = hosts;

            // An empty prompt is refused: the sound plays backwards and the next prompt may go.
            Run("type " + Panel + "Image Prompt ");
            // A pitch of -1 is how the refusal is seen. The next generation plays at pitch 1
            // again.
            Assert.True(Until(() => dalle.src.pitch == -1));
            Assert.True(dalle.canGenerate);
            Run("click " + Panel + "Selfie");
            Assert.True(Until(() => dalle.generatedImage != first));
            Assert.Equal(1, dalle.src.pitch);
            // The selfie image is a new texture whose first pixel differs from the prompted image.
            Assert.NotEqual(first.GetPixel(0, 0), dalle.generatedImage.GetPixel(0, 0));
            var selfie = dalle.generatedImage;
            Run("click " + Panel + "Variation");
            Assert.True(Until(() => dalle.renderMat.mainTexture != selfie));

            dalle.showImageDuration = 1;
            // With a 1-second display time, the image shrinks to scale 0 within 3.
            Assert.True(Until(() => dalle.imageObject.transform.localScale.x == 0, 3));
        }

        [Fact]
        public void LightFormBrainListensAndDancesAsThePromptSays()
        {
            var brain = Rabbit<BasicLightFormBrain>();
            Run("click " + Panel + "Listen");
            // Listen makes the brain's own AudioSource play.
            Assert.True(Sounds(brain.GetComponent<AudioSource>()));
            Run("type " + Panel + "Light Form Prompt Start dancing now");
            Assert.Contains("Light Form [dance]", Run("show Light Form"));
            brain.transform.position = new Vector3(1, 0, 0);
            Run("type " + Panel + "Light Form Prompt hello");
            // A prompt without dance words leaves dancing on, and the brain's position is not
            // touched at this point.
            Assert.True(brain.animator.GetBool("dance"));
            Run("type " + Panel + "Light Form Prompt please STOP dancing");
            Assert.False(brain.animator.GetBool("dance"));
            // The stop prompt clears dancing and moves the brain back to the origin.
            Assert.Equal(Vector3.zero, brain.transform.position);
        }

        [Fact]
        public void RemoteConfigProfilingAndTheUIHelpersRun()
        {
            var logs = new List<string>();
            // Collects log messages so the remote-config log line can be asserted.
            Application.LogCallback log = (message, _, _) => logs.Add(message);
            Application.logMessageReceived += log;
            string dataPath = Settings.DataPath;
            // Points the data path into the test folder, and finally restores it.
            Settings.DataPath = Path.Combine(Folder, "Data");
            try
            {
                Start();
                var icon = Commands.Find("DMA Canvas/Login Page/Content/Icon").transform;
                Run("click DMA Canvas/Login Page/Content/Button 1");
                // The login icon turns while Button 1 logs in and is back at identity once the
                // login page has gone.
                Assert.True(Until(() => icon.localRotation != Quaternion.identity, 5));
                Assert.True(Until(() => !Screen().Contains("Login Page"), 15));
                Assert.Equal(Quaternion.identity, icon.localRotation);
                var components = Pick<Profiling>("Character Button(Clone)#1");
                Assert.Contains("countdown timer: True", logs);

                Run("scroll " + Content + "Notes -3");
                var scroll = components.GetComponentInChildren<ScrollRect>();
                // Scrolling the Notes field by -3 moves the scroll view away from both ends.
                Assert.InRange(scroll.normalizedPosition.y, 0.01f, 0.99f);
                EventSystem.current.SetSelectedGameObject(Commands.Find(Content + "Name"));
                Run("key Tab");
                Engine.RunFor(0.1);
                // Tab moves the selection from Name to Notes.
                Assert.Contains("Notes [selected]", Run("show " + Content + "Notes"));
                Run("click " + Content + "Details Arrow");
                Assert.False(Commands.Find(Content + "Details").activeSelf);
                Run("click Components/Scroll To End");
                Assert.True(Until(() => scroll.normalizedPosition.y == 0, 3));
                // Scroll To End reaches the bottom within 3, and its text colour is then checked
                // against this value.
                Assert.Equal(new Color(0.2f, 0.8f, 1), Commands.Find("Components/Scroll To End/Text").GetComponent<TextMeshProUGUI>().color);

                // Adds one profile row to the static list so that destroying the component writes
                // it out.
                Profiling.apiProxyProfiles.Add(new Profiling.ApiProxyProfile { proxy = true, timeToRespond = 1.5f, promptTokens = 3, completionTokens = 4, totalTokens = 7 });
                Object.Destroy(components.gameObject);
                Engine.Frame();
                // After one frame the CSV holds a header and the added row.
                Assert.Equal(new[] { "proxy,time to respond,prompt tokens,completion tokens,total tokens", "True,1.5,3,4,7" },
                    File.ReadAllLines(Path.Combine(Folder, "Logs", "apiProxyProfiles.csv")));
            }
            finally
            {
                Application.logMessageReceived -= log;
                Settings.DataPath = dataPath;
                // Clears the static profiles so no other test sees this row.
                Profiling.apiProxyProfiles.Clear();
            }
        }
    }
}
