using System.IO;
using System.Linq;
using Host;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CustomCharacterTests : ServerTest
    {
        /// <summary>
        /// Page ends with a slash so child names append directly; where the page object itself is
        /// looked up, the slash is trimmed off first.
        /// </summary>
        const string Page = "DMA Canvas/Select Page/CustomizationPage(Clone)/", List = "DMA Canvas/Select Page/Character List";

        /// <summary>
        /// Reads a character back from the backend by id, so assertions see what was actually saved
        /// rather than what the page still shows.
        /// </summary>
        static JObject Stored(long id) => JObject.Parse(Api("GET", "rentadex/characters/" + id, ""));

        static void OpenPage(string click)
        {
            Run(click);
            // A label on the model selector is taken as the sign that the page finished loading.
            // On timeout the popups' text becomes the failure message, which exposes any dialog
            // that blocked the page.
            Assert.True(Engine.RunUntil(() => Run("show " + Page + "Character/Model").Contains("Label \"")), Run("show DMA Canvas/PopUps"));
            // One more frame lets the page settle before the next command reaches its controls.
            Engine.Frame();
        }

        [Fact]
        public void CreatePageChecksTheNameCreatesUpToTheTierLimit()
        {
            // Ann has a Ready Player Me avatar, whose button shows its render.
            StartWith(() => { Character("Ann", avatar: JObject.Parse(Api("POST", "rentadex/models", "{\"name\":\"Robo\",\"url\":\"0123456789abcdef01234567\"}"))["id"].ToString()); Character("Bob"); });
            OpenPage("click DMA Canvas/Select Page/Side Buttons/Custom");
            Assert.Contains("Label \"Robot\"", Run("show " + Page + "Character/Model"));
            Assert.NotNull(Commands.Find("Models/Robot(Clone)"));
            Run("click " + Page + "Buttons/Create");
            // Create with an empty name saves nothing and puts the warning into the Description
            // field.
            Assert.Contains("Please fill the Fensadex's name field", Run("show " + Page + "Character/Description"));

            Run("type " + Page + "Character/Name Zara");
            Run("type " + Page + "Character/Description a cheerful pirate");
            // Pronoun option 1 is saved as "SHE" and one click right on Backdrop gives
            // environmentID "2", as asserted below.
            Run("select " + Page + "Character/Pronouns 1");
            Run("click " + Page + "Character/Backdrop/Right");
            Confirm("click " + Page + "Buttons/Create");
            // Hover polls until the new name appears in the list, so it also waits for the create
            // to finish.
            Hover("Zara");
            Assert.Contains("RentadexSaved", Run("show DMA Canvas/Toasts"));
            Assert.Null(Commands.Find(Page.TrimEnd('/')));
            // The last entry of the account's usage list is taken as the newest character.
            var zara = (JObject)JObject.Parse(Api("GET", "rentadex/usage", ""))["account"]["rentadexCharacters"].Last;
            Assert.Equal(("Zara", "SHE", "en-US-DavisNeural"), ((string)zara["name"], (string)zara["pronouns"], (string)zara["voice"]["voiceName"]));
            var local = MireVio.Blocks.RentadexUser.CustomCharacters.Last();
            // The local copy must agree with the server on both the backdrop and the avatar id.
            Assert.Equal(("2", (double?)zara["avatar_id"]), (local.EnvironmentID, local.Avatar_id));

            // Three characters now exist, which the test name treats as the tier limit, so the
            // side button opens the no-slots popup instead of the page.
            Run("click DMA Canvas/Select Page/Side Buttons/Custom");
            Assert.Contains("No more custom character slots!", Run("show DMA Canvas/PopUps"));
        }

        [Fact]
        public void EditSavesAndBackDropsTheUnsavedDocument()
        {
            long id = 0;
            // id is assigned inside the callback, which StartWith runs before restarting, so it is
            // set by the time the test reads it.
            StartWith(() => id = Character("Zara"));
            OpenPage("click " + Hover("Zara") + "/Buttons/Edit");
            // "a sailor" is the description that the Character helper always posts.
            Assert.Contains("[input \"a sailor\"]", Run("show " + Page + "Character/Description"));
            Run("type " + Page + "Character/Description a grumpy pirate");
            Run("click " + Page + "Character/Backdrop/Right");
            Confirm("click " + Page + "Buttons/Save");
            // Save closes the page, and waiting for it to close means the backend has the save
            // before Stored reads it.
            Assert.True(Engine.RunUntil(() => Commands.Find(Page.TrimEnd('/')) == null));
            Assert.Equal(("a grumpy pirate", "2"), ((string)Stored(id)["description"], (string)Stored(id)["environmentID"]));

            File.WriteAllText(Path.Combine(Folder, "zara.txt"), "Zara sails the Sea Lantern.\n\nHer treasure is buried on Coral Island.");
            File.WriteAllText(Path.Combine(Folder, "zara.pdf"), "not text");
            OpenPage("click " + Hover("Zara") + "/Buttons/Edit");
            Run("click " + Page + "Character/Document/Upload Document");
            // The .pdf holds plain text that is not a document, so after half a second nothing may
            // be stored.
            Run("pick " + Path.Combine(Folder, "zara.pdf"));
            Engine.RunFor(0.5);
            Assert.Empty(Stored(id)["documents"]);
            Run("pick " + Path.Combine(Folder, "zara.txt"));
            // The expected preview is the first paragraph followed by an ellipsis.
            Assert.True(Engine.RunUntil(() => Run("show " + Page + "Character/Document").Contains("Text \"Zara sails the Sea Lantern....\"")));
            // The picked file is stored on the server at once, before any Save.
            Assert.Single(Stored(id)["documents"]);
            Confirm("click " + Page + "Buttons/Back");
            Assert.True(Engine.RunUntil(() => Commands.Find(Page.TrimEnd('/')) == null));
            // Going Back with confirmation discards the upload, so the server's list must empty
            // again; it is polled because it empties only after the page closes.
            Assert.True(Engine.RunUntil(() => !Stored(id)["documents"].Any()));
        }

        [Fact]
        public void DeleteRemovesTheCharacterAndAFailedSaveShowsTheApiError()
        {
            long ann = 0;
            StartWith(() => { ann = Character("Ann"); Character("Bob"); });
            Confirm("click " + Hover("Bob") + "/Buttons/Delete");
            // The list is polled because the deleted entry disappears only after the confirmation
            // is processed.
            Assert.True(Engine.RunUntil(() => !Run("show " + List).Contains("\"Bob\"")));
            Assert.Contains("RentadexDeleted", Run("show DMA Canvas/Toasts"));
            Assert.Single(JObject.Parse(Api("GET", "rentadex/usage", ""))["account"]["rentadexCharacters"]);

            OpenPage("click " + Hover("Ann") + "/Buttons/Edit");
            // Deleting the character behind the open page's back makes its Save fail on the
            // server.
            Api("DELETE", "rentadex/characters/" + ann, "");
            Confirm("click " + Page + "Buttons/Save");
            Assert.True(Engine.RunUntil(() => Run("show DMA Canvas/PopUps").Contains("Fensadex API Error")));
            Assert.Contains("No such character.", Run("show DMA Canvas/PopUps"));
            // After the failure the page stays open with Save still available, and no saved toast
            // appears.
            Assert.Contains("Save [button]", Run("show " + Page + "Buttons"));
            Assert.DoesNotContain("RentadexSaved", Run("show DMA Canvas/Toasts"));
        }

        [Fact]
        public void EnhanceRevertVoiceTestAndTestChatOnThePage()
        {
            Store.Grant(Email, "CHARGEBEE", "RENTADEX_BASIC");
            StartWith();
            OpenPage("click DMA Canvas/Select Page/Side Buttons/Custom");
            Run("type " + Page + "Character/Name Zara");
            Run("type " + Page + "Character/Description a cheerful pirate");
            // Revert before any enhancement leaves the typed text as it is.
            Run("click " + Page + "Character/Revert");
            Assert.Contains("[input \"a cheerful pirate\"]", Run("show " + Page + "Character/Description"));
            Run("click " + Page + "Character/Enhance");
            Assert.True(Engine.RunUntil(() => Run("show " + Page + "Character/Description").Contains("You said: a cheerful pirate.")));
            Run("click " + Page + "Character/Revert");
            Assert.Contains("[input \"a cheerful pirate\"]", Run("show " + Page + "Character/Description"));

            // Voice option 2 maps to the en-US-JennyNeural name checked below.
            Run("select " + Page + "Character/Voice 2");
            Run("click " + Page + "Character/Test Voice");
            var behaviour = Object.FindObjectOfType<GameManager>().CharacterBehavior;
            Assert.Equal("en-US-JennyNeural", behaviour.GetVoiceName());
            Assert.True(Engine.RunUntil(() => Run("show Subtitles Canvas").Contains("Hi! This is how I sound.")));

            Run("click " + Page + "Character/Chat");
            // Of the chat handlers present, the one carrying a KnowledgeGrabber is the
            // character's.
            var chat = Object.FindObjectsOfType<ChatHandler>().First(c => c.GetComponent<KnowledgeGrabber>());
            Assert.Contains("green parrots", Turn(chat, "Do you like green parrots?"));
            // The first history message carries the name typed on the page, although nothing was
            // saved.
            Assert.Contains("Your name is Zara", chat.history.messageList[0].content);
            Assert.Contains("Test Voice [button, not interactable]", Run("show " + Page + "Character"));
            Run("click " + Page + "Character/Chat");
            // Clicking Chat a second time ends the test chat and enables Test Voice again.
            Assert.Contains("Test Voice [button]", Run("show " + Page + "Character"));
            Engine.RunFor(1);
            Run("say Are you still there?");
            Engine.RunFor(2);
            // Speech after the chat ended must not reach that handler's history.
            Assert.DoesNotContain(chat.history.messageList, m => m.content.Contains("still there"));
        }

        [Fact]
        public void KnowledgeFromTheDocumentReachesTheConversation()
        {
            StartWith(() =>
            {
                long id = Character("Zara");
                // fensadexIDs links the two-paragraph document to the new character.
                Api("POST", "rentadex/documents", "{\"body\":\"Zara sails a big ship.\\n\\nThe treasure is buried on Coral Island.\",\"fensadexIDs\":[" + id + "]}");
            });
            Select("Custom Character Button(Clone)");
            Assert.True(Engine.RunUntil(() => Commands.Find("Models/Robot(Clone)") != null, 15));
            var chat = Object.FindObjectsOfType<ChatHandler>().First(c => c.GetComponent<KnowledgeGrabber>());
            Assert.Contains("treasure", Turn(chat, "Where is the treasure?"));
            // The second message holds the knowledge passage: only the paragraph that matches the
            // question, not the unrelated first one.
            Assert.Contains("buried on Coral Island", chat.history.messageList[1].content);
            Assert.DoesNotContain("big ship", chat.history.messageList[1].content);

            Run("click DMA Canvas/Select Page/Side Buttons/Custom");
            // Opening the page during a conversation asks the user to leave the conversation
            // first.
            Assert.Contains("ExitCurrentConversation", Run("show DMA Canvas/PopUps"));
        }
    }
}
