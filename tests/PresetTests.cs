using System;
using System.Linq;
using System.Reflection;
using Host;
using MireVio;
using StandIn;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    public class PresetTests : ServerTest
    {
        /// <summary>Logs in (with the custom characters the test makes), starts the listed character and waits until it listens.</summary>
        T Launch<T>(string button, System.Action make = null) where T : BaseCharacterBehavior
        {
            StartWith(make);
            return Pick<T>(button);
        }

        /// <summary>A custom character on the built-in model of that id.</summary>
        T LaunchModel<T>(int model) where T : BaseCharacterBehavior => Launch<T>("Custom Character Button(Clone)", () => Character("On " + model, model.ToString()));

        /// <summary>
        /// The last user message is the prompt after the character rewrote it, not the raw
        /// sentence.
        /// </summary>
        static string LastPrompt() => Object.FindObjectOfType<ChatHandler>().history.messageList.Last(m => m.role == "user").content;

        /// <summary>Says a sentence, reads the prompt that the loop sends to the chat, and interrupts the reply (as the interrupt button's message does).</summary>
        static string Prompt(string said)
        {
            Say(said);
            // Waiting first for Thinking and then for its end guarantees that the prompt was sent
            // before it is read.
            Assert.True(Engine.RunUntil(() => GameManager.loopState == LoopState.Thinking, 10));
            Assert.True(Engine.RunUntil(() => GameManager.loopState != LoopState.Thinking, 10));
            // Interrupting the reply returns the loop to listening, so the next Prompt can speak.
            RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.InterruptSpeaking);
            return LastPrompt();
        }

        static float Weight(Component character, string shape)
        {
            // Takes the first mesh in the character that has the shape; First throws if no mesh
            // has it.
            var face = character.GetComponentsInChildren<SkinnedMeshRenderer>().First(r => r.sharedMesh.GetBlendShapeIndex(shape) >= 0);
            return face.GetBlendShapeWeight(face.sharedMesh.GetBlendShapeIndex(shape));
        }

        [Fact]
        public void AndiMatchersAndReplacersRewriteThePrompt()
        {
            var andi = Launch<AndiBehavior>("Character Button(Clone)#3");
            // The time question becomes a request with the current time in 12-hour form, e.g.
            // "tell me that the time is 9:05am".
            Assert.Matches(@"^tell me that the time is \d{1,2}:\d\d[ap]m$", Prompt("What time is it?"));
            Assert.EndsWith("talking to somebody named Bob.", Prompt("My name is Bob."));
            Assert.EndsWith("talking to somebody named Captain.", Prompt("Hi, please call me Captain."));
            Assert.EndsWith("tell me the weather is like in Paris?", Prompt("What's the weather in Paris?"));
            Assert.StartsWith("Tell me in two sentences how a MireVio hologram", Prompt("Tell me about the MireVio hologram."));
            // A sentence that no matcher catches passes through unchanged.
            Assert.Equal("Tell me about purple elephants.", Prompt("Tell me about purple elephants."));
            // A non-exclusive match is performed once, though more actions follow it.
            andi.actionsInUserInput.ForEach(a => a.exclusive = false);
            // With every action non-exclusive, the name is still replaced once, so the prompt ends
            // the same way.
            Assert.EndsWith("talking to somebody named Bob.", Prompt("My name is Bob."));
        }

        [Fact]
        public void UncleRabbitPosesTakesAGiftAndEatsItBackInIdle()
        {
            var rabbit = Launch<UncleRabbitBehavior>("Character Button(Clone)#1");
            // While listening the anger target is 80; a gift lowers it to 70 during thinking.
            Assert.Equal(80, rabbit.emotionLerper.targets["angery"]);
            Assert.True(Until(() => Weight(rabbit, "Blink") > 10, 8));
            Say("Here's an apple.");
            Assert.True(Until(() => GameManager.loopState == LoopState.Thinking && rabbit.animancer.States.Current.Clip.name.StartsWith("Think ")));
            Assert.Equal(70, rabbit.emotionLerper.targets["angery"]);
            // The gift's name is put in brackets in the rewritten prompt.
            Assert.Equal("generate a happy response to receiving [apple]", LastPrompt());

            Assert.True(Until(() => Commands.Find("apple(Clone)pivot") != null));
            var gift = Commands.Find("apple(Clone)pivot");
            // When the gift object appears, the joy target is 65.
            Assert.Equal(65, rabbit.emotionLerper.targets["Joy"]);
            Assert.True(Until(() => GameManager.loopState == LoopState.Speaking && rabbit.animancer.States.Current.Clip.name == "Idle Default"));
            Assert.True(Until(() => Weight(rabbit, "Mouth_A") + Weight(rabbit, "Mouth_O") + Weight(rabbit, "Mouth_E") > 10));
            Assert.True(Until(() => Weight(rabbit, "Joy") > 60, 3));
            var hand = Commands.Find("Uncle Rabbit/Left Hand/Gift Target").transform;
            // The gift travels to the left hand's target to within 0.01 units.
            Assert.True(Until(() => Vector3.Distance(gift.transform.position, hand.position) < 0.01f, 5));

            // Back in idle the rabbit eats the gift; when the joy is over, listening's anger returns.
            Assert.True(Until(() => gift == null, 25));
            Engine.RunFor(2.5); // his look target goes back to its place under the eye line
            // Exact comparison: the look target must be fully back at its origin.
            Assert.True(Commands.Find("Eye Line/Head Look Target").transform.localPosition == Vector3.zero);
            Assert.True(Until(() => rabbit.emotionLerper.targets["angery"] == 80 && rabbit.emotionLerper.targets["Joy"] == 0, 12));
            // The next gift is recognised again, and a sentence naming no gift passes unchanged.
            Assert.Equal("generate a happy response to receiving [banana]", Prompt("Here is a banana."));
            Assert.Equal("I have nothing for you.", Prompt("I have nothing for you."));
        }

        [Fact]
        public void UncleRabbitSpinsBoxesEatsTheCarrotCursorAndHisSceneMoves()
        {
            var rabbit = Launch<UncleRabbitBehavior>("Character Button(Clone)#1");
            var hour = DateTime.Now.Hour;
            // The sun shows only for hours 7 to 19, e.g. at 20:00 the stars show instead.
            Assert.Equal(hour > 6 && hour < 20, Commands.Find("Sky/Sun").activeSelf);
            Assert.NotEqual(hour > 6 && hour < 20, Commands.Find("Sky/Stars").activeSelf);
            Assert.True(Until(() => Quaternion.Angle(Commands.Find("Sky/Sun Light").transform.rotation, Quaternion.Euler(270, 0, 0)) < 1, 8));
            var cloud = Commands.Find("Sky/Clouds/Cloud#2").transform;
            float x = cloud.localPosition.x;
            Engine.RunFor(0.5);
            // Over half a second the cloud drifts 0.1 to 0.5 units to the right, i.e. 0.2 to 1
            // unit per second.
            Assert.InRange(cloud.localPosition.x, x + 0.1f, x + 0.5f);
            // The eye line must sit at a height of 0.7, checked to three decimals.
            Assert.Equal(0.7f, Commands.Find("Eye Line").transform.position.y, 3);
            Assert.True(Until(() => !Commands.Find("Uncle Rabbit/Intro Wave").activeSelf, 12));

            Prompt("Could you [spin] around?");
            // Bracketed words trigger actions; [spin] must turn him past 30 degrees within three
            // seconds.
            Assert.True(Until(() => rabbit.transform.rotation.eulerAngles.y > 30, 3));
            Prompt("Let us [box] a little.");
            var gloves = Commands.Find("Gloves");
            Assert.True(gloves.activeSelf);
            // While boxing he faces the way the gloves point.
            Assert.True(Until(() => Quaternion.Angle(rabbit.transform.rotation, gloves.transform.rotation) < 1, 1));
            Prompt("Tell me about the MireVio hologram.");
            Assert.True(Commands.Find("Logos/Hologram Logo").activeSelf);

            // The carrot follows the mouse over the 2D camera's view; held at the snout it is eaten, the cursor hides and the carrot is put back for the next one.
            Prompt("Do you want a carrot?");
            var cursor = Commands.Find("Carrot Cursor");
            var carrot = Commands.Find("Carrot Cursor/Carrot").transform;
            var (carrotAt, carrotSize) = (carrot.localPosition, carrot.localScale);
            Assert.True(cursor.activeSelf);
            Run("mouse 0 0");
            Engine.RunFor(1);
            // The mouse at the screen's corner puts the carrot cursor left of the origin.
            Assert.True(cursor.transform.position.x < 0);
            var view = Object.FindObjectOfType<InteractiveCursor>().cam.targetTexture;
            // The centre of the 2D camera's target texture, e.g. "mouse 256 256" for a 512-by-512
            // texture.
            Run("mouse " + view.width / 2 + " " + view.height / 2);
            Assert.True(Until(() => !cursor.activeSelf, 15));
            // After eating, the carrot is still there and back at its starting position and scale.
            Assert.True(carrot && carrot.localPosition == carrotAt && carrot.localScale == carrotSize);

            Prompt("Catch this!");
            var basket = Object.FindObjectOfType<GiftForRabbit>();
            // Catch this puts exactly one object in the basket, which then moves to the gift
            // target.
            Assert.Single(basket.currentObjects);
            Assert.True(Until(() => Vector3.Distance(basket.currentObjects[0].transform.position, basket.giftTarget.position) < 0.01f, 5));
        }

        [Fact]
        public void LittleInuTextsThinksInABubbleFeelsTheReplyAndPlaysMusic()
        {
            var inu = Launch<LittleInuBehavior>("Character Button(Clone)#2");
            // In idle she texts, so the phone shows and the Texting clip plays.
            Assert.True(Until(() => inu.phone.activeSelf, 6));
            Assert.Equal("Texting", inu.animancer.States.Current.Clip.name);
            var bubble = inu.thinking.transform;
            // The bubble's rest height is the baseline: it must rise by more than 0.2 while
            // thinking and return to within 0.01 afterwards.
            float rest = bubble.localPosition.y;
            Say("I am so happy today [smile].");
            Assert.True(Until(() => GameManager.loopState == LoopState.Thinking));
            Assert.False(inu.phone.activeSelf);
            Assert.Equal("Think", inu.animancer.States.Current.Clip.name);
            // While thinking the right blink target is 60 and the phone is put away.
            Assert.Equal(60, inu.emotionLerper.targets["blink_R"]);
            Assert.True(Until(() => bubble.localPosition.y > rest + 0.2f, 2));
            Assert.True(Until(() => inu.emotionLerper.targets["joy"] == 65));
            Assert.True(Until(() => Weight(inu, "joy") > 30, 3));
            Engine.RunFor(2);
            // The joy target still holds 65 two seconds later rather than fading straight away.
            Assert.Equal(65, inu.emotionLerper.targets["joy"]);
            Assert.True(Until(() => Math.Abs(bubble.localPosition.y - rest) < 0.01f, 8));

            Prompt("Please play some music.");
            var spot = Commands.Find("Music/Spotlight 1").GetComponent<Light>();
            Assert.True(Commands.Find("Music").GetComponent<AudioSource>().isPlaying && Commands.Find("Little Inu/iPod").activeSelf);
            // The spotlight flashes, reaching intensity 0 and then 1, each within a second.
            Assert.True(Until(() => spot.intensity == 0, 1) && Until(() => spot.intensity == 1, 1));
            Prompt("Stop the music please.");
            Assert.False(spot.gameObject.activeSelf || Commands.Find("Music").GetComponent<AudioSource>().isPlaying);

            // The sun's angle is the share of the day gone times 360, e.g. 06:00 gives 21600 /
            // 86400 × 360 = 90 degrees, checked within half a degree.
            double sun = DateTime.Now.TimeOfDay.TotalSeconds / 86400 * 360;
            Assert.InRange(Commands.Find("Sky/Sun Pivot").transform.localRotation.eulerAngles.z, sun - 0.5, sun + 0.5);
            var cycle = Commands.Find("Sky").GetComponent<DayNightCycle>();
            cycle.SetTime(0.5f);
            Engine.Frame();
            // A time of 0.5 must show exactly the midday colour after one frame.
            Assert.Equal(cycle.middayColor, cycle.skyRenderer.material.color);
        }

        [Fact]
        public void FishSingsTheRiverSongAndTurnsToSpeak()
        {
            // A custom character on built-in model 4 runs this behaviour.
            var fish = LaunchModel<FishBehavior>(4);
            var manager = fish.fishMan;
            Say("Hello fish.");
            Assert.True(Until(() => GameManager.loopState == LoopState.Speaking));
            // While speaking the spine turns to the spine_ pose; once listening again it returns
            // to identity.
            Assert.True(Until(() => Quaternion.Angle(manager.spine.localRotation, manager.spine_.localRotation) < 1, 2));
            Assert.True(Until(() => GameManager.loopState == LoopState.Listening, 15));
            Assert.True(Until(() => Quaternion.Angle(manager.spine.localRotation, Quaternion.identity) < 1, 2));

            // The river request starts the song and sends an empty prompt.
            Assert.Equal("", Prompt("Please take me to the river!"));
            Assert.True(manager.singing);
            float z = manager.zMover.position.z;
            // Once singing, the blend shape must rise past 5 while zMover moves toward negative z.
            Assert.True(Until(() => manager.fish.GetBlendShapeWeight(11) > 5 && manager.zMover.position.z < z, 3));
            Prompt("Stop singing now.");
            Assert.False(manager.singing);
            Assert.True(Until(() => manager.fish.GetBlendShapeWeight(11) == 0, 1));
        }

        [Fact]
        public void SchoolboyKFixesHisNameAndStopsTheWorldWhileThinking()
        {
            var k = LaunchModel<SchoolBoyKBehavior>(5);
            // The private speed field is read by reflection, since the test must see the world
            // slow down.
            var speed = typeof(SchoolBoyKWorld).GetField("speed", BindingFlags.Instance | BindingFlags.NonPublic);
            // Heard forms of the name become the name padded with spaces, which leaves the doubled
            // spaces; the rest is lowercased, so "Hey" becomes "hey".
            Assert.Equal("hey  Schoolboy K , what is up?", Prompt("Hey school boy, q, what is up?"));
            // "schoolboy ki" splits into the name and a padded "I".
            Assert.Equal("hey  Schoolboy K  I  think so.", Prompt("Hey schoolboy ki think so."));

            Say("Tell me about your school.");
            Assert.True(Until(() => GameManager.loopState == LoopState.Thinking));
            // While thinking the world slows below 0.9, and when speaking it is back to exactly 1.
            Assert.True(Until(() => (float)speed.GetValue(k.world) < 0.9f, 1));
            Assert.True(Until(() => GameManager.loopState == LoopState.Speaking));
            Assert.True(Until(() => (float)speed.GetValue(k.world) == 1, 3));
        }

        [Fact]
        public void SugarCubeGrowsWithItsVoiceAndThinks()
        {
            var cube = LaunchModel<SugarCubeBehavior>(6);
            Say("Tell me a long story about sugar and candy.");
            // isThinking is true only during Thinking and must be false once speaking starts.
            Assert.True(Until(() => GameManager.loopState == LoopState.Thinking && cube.animator.GetBool("isThinking")));
            Assert.True(Until(() => GameManager.loopState == LoopState.Speaking));
            Assert.False(cube.animator.GetBool("isThinking"));
            // Speaking scales the model above 1.01, and it returns to exactly 1 after the loop
            // listens again.
            Assert.True(Until(() => cube.modelTransform.localScale.x > 1.01f, 3));
            Assert.True(Until(() => GameManager.loopState == LoopState.Listening, 15));
            Assert.True(Until(() => cube.modelTransform.localScale.x == 1, 1));
        }
    }
}
