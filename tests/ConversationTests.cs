/*
 * Checks the conversation loop through the character list and Android Andi, covering answered and
 * stored turns, subtitles, lip sync, and the pause, interrupt, reset and timeout controls. The
 * tests also cover running out of seconds and a lost server. Tests read the shared
 * GameManager.loopState and the chat history while the engine runs, and they change the account on
 * the store to force each case.
 */
using System.Linq;
using Host;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ConversationTests : ServerTest
    {
        const string Controls = "DMA Canvas/Select Page/Conversation Controls/";

        /// <summary>Logs in and starts Android Andi from the character list, then waits for its first listening turn.</summary>
        ChatHandler StartAndi()
        {
            StartWith();
            // The third character button is Android Andi.
            Pick<AndiBehavior>("Character Button(Clone)#3");
            Assert.True(Engine.RunUntil(() => GameManager.loopState == LoopState.Listening, 15));
            return Object.FindObjectOfType<ChatHandler>();
        }

        [Fact]
        public void CharacterListShowsThePresetsCappedCustomCharactersAndPreview()
        {
            // Custom 1's avatar model is gone: its button takes the default preview and the list goes on.
            StartWith(() => { for (int i = 1; i <= 4; i++) Character("Custom " + i, avatar: i == 1 ? "999" : "null"); });
            string list = Run("show DMA Canvas/Select Page/Character List");
            Assert.True(Engine.RunUntil(() => (list = Run("show DMA Canvas/Select Page/Character List")).Contains("Custom 3")), list);
            foreach (var name in new[] { "Uncle Rabbit", "Little Inu", "Android Andi", "Custom 1", "Custom 2" }) Assert.Contains(name, list);
            // The list shows the three presets and only the first three custom characters, so
            // Custom 4 is left out.
            Assert.DoesNotContain("Custom 4", list);

            Hover("Little Inu");
            Assert.Contains("Name \"Little Inu\"", Run("show DMA Canvas/Select Page/Character Preview"));
        }

        [Fact]
        public void TwoTurnsAreAnsweredSpokenShownAndStored()
        {
            var chat = StartAndi();
            var lipSync = Object.FindObjectOfType<LipSync>();
            double seconds = Store.AccountFor(Email).SecondsRemaining, total = Store.AccountFor(Email).TotalSeconds;
            string subtitles = "";
            bool mouthMoved = false, totalKept = true;
            // Watch re-posts itself on each engine step until the engine quits. It gathers every
            // subtitle, notes whether any mouth blend shape was raised, and checks that the usage
            // total never changes.
            Engine.Post(Watch);
            void Watch()
            {
                subtitles += Object.FindObjectOfType<ResponseSubtitles>()?.textUI.text + "|";
                mouthMoved |= lipSync.blendshapeLerper.targets.Values.Any(v => v > 0);
                totalKept &= MireVio.Blocks.RentadexUser.RentadexUsage.TotalSeconds == total;
                if (!Engine.HasQuit) Engine.Post(Watch);
            }

            string first = Turn(chat, "Tell me about purple elephants.");
            Assert.Contains("purple elephants", first);
            // The reply to the first turn ends with a question mark.
            Assert.EndsWith("?", first.Trim());
            Assert.True(mouthMoved);
            string second = Turn(chat, "Where do green turtles sleep if 2 < 3?");
            Assert.Contains("green turtles sleep", second);
            Assert.Contains("You said: Tell me about purple elephants", subtitles);
            Assert.Contains("You said: Where do green turtles sleep", subtitles);
            // The '<' in the second question reaches the subtitles as "2< 3".
            Assert.Contains("2< 3", subtitles);
            var contents = chat.history.messageList.Select(m => m.content).ToList();
            // The first reply is stored before the second question.
            Assert.True(contents.IndexOf(first) < contents.FindIndex(c => c.Contains("Where do green turtles sleep")));
            // A turn uses up remaining seconds, while the account's total stays as it was.
            Assert.True(Store.AccountFor(Email).SecondsRemaining < seconds);
            Assert.True(totalKept);
        }

        [Fact]
        public void PauseInterruptResetAndInactivityControlTheLoop()
        {
            var chat = StartAndi();
            Run("click " + Controls + "Pause");
            Engine.RunFor(1);
            Run("say Are you there?");
            Engine.RunFor(2);
            // While paused, speech gets no reply.
            Assert.DoesNotContain(chat.history.messageList, m => m.role == "assistant");
            Run("click " + Controls + "Resume");
            Assert.Contains("Are you there", Turn(chat, "Are you there?"));

            Say("Tell me a very long story about dragons.");
            Assert.True(Engine.RunUntil(() => GameManager.loopState == LoopState.Speaking, 10));
            Run("click " + Controls + "Interrupt");
            Assert.True(Engine.RunUntil(() => GameManager.loopState == LoopState.Listening, 5));
            // Interrupt during speech stops the audio, returns the loop to listening and hides the
            // Interrupt control.
            Assert.False(Object.FindObjectOfType<SpeechSynthesis>().audioSource.isPlaying);
            Assert.DoesNotContain("Interrupt", Run("show " + Controls.TrimEnd('/')));

            Run("click " + Controls + "Reset Chat");
            // Reset Chat leaves only the system message.
            Assert.Equal(new[] { "system" }, chat.history.messageList.Select(m => m.role));

            Build.Set(Object.FindObjectOfType<SpeechRecognition>(), "maxListeningTimeOutSec", 1f);
            // With a 1-second listening limit, silence brings up the still-there popup within 5.
            Assert.True(Engine.RunUntil(() => Run("show DMA Canvas/PopUps").Contains("Are you still there?"), 5));
            Run("click DMA Canvas/PopUps/StillTalking/Yes");
            // Speech past the listening limit is sent once, from a partial result.
            var recognition = Object.FindObjectOfType<SpeechRecognition>();
            int sent = 0;
            recognition.OnReceivedUserMessage += _ => sent++;
            Build.Set(recognition, "maxListeningTimeOutSec", 2f);
            Assert.Contains("Still here", Turn(chat, "Still here, and I can talk for a long while."));
            // Counts sends on the recognition event, so the long utterance must arrive exactly
            // once.
            Assert.Equal(1, sent);
        }

        [Fact]
        public void EmptySpeechUsedUpSecondsAndAFailedChatLeaveTheLoopListeningOrPaused()
        {
            var chat = StartAndi();
            Run("say ");
            Engine.RunFor(2);
            // Empty speech leaves the loop listening.
            Assert.Equal(LoopState.Listening, GameManager.loopState);

            Store.SetRemainingSeconds(Email, 0);
            // With no seconds left, the loop pauses and the controls offer Resume.
            Assert.True(Engine.RunUntil(() => Run("show " + Controls.TrimEnd('/')).Contains("Resume"), 15));
            Store.SetRemainingSeconds(Email, 3600);
            Run("click " + Controls + "Resume");
            Assert.Contains("back again", Turn(chat, "I am back again."));

            StopServer();
            Say("Is anybody home?");
            // With the server stopped, the chat shows the connection popup and the loop returns to
            // listening.
            Assert.True(Engine.RunUntil(() => Run("show DMA Canvas/PopUps").Contains("Please check your internet"), 20));
            Assert.True(Engine.RunUntil(() => GameManager.loopState == LoopState.Listening, 10));
        }
    }
}
