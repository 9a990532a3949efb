/*
 * Drives the avatar customization page through text commands and checks the results on the
 * server's model records and on the shown avatar. The helpers build fixture data, which is a
 * three-set animation clip JSON and a minimal .vrm binary. They also create models over the API,
 * open the page and wait until a view shows an expected text. Each test starts a logged-in
 * session, walks the page by path, and then compares what is on screen with what the API returns.
 * Restart checks that saved settings survive a relaunch.
 */
using System.IO;
using System.Linq;
using System.Text;
using Host;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class AvatarTests : ServerTest
    {
        /// <summary>
        /// Page paths end in '/' so child names can be appended, and callers trim that '/' when
        /// showing the node itself. Rpm is a 24-character id that RpmModel saves as the model url,
        /// so a model built from it is shown under that name.
        /// </summary>
        const string Page = "DMA Canvas/Select Page/CustomizationPage(Clone)/", Studio = Page + "Avatar Studio/", Creator = Page + "RPMUI(Clone)/",
            Model = Page + "Character/Model", Rpm = "0123456789abcdef01234567";
        /// <summary>
        /// intensity is spliced in unquoted, so it becomes a JSON number, for example "0.5".
        /// </summary>
        static string Clip(string name, int frequency, string intensity = "1") => "{\"name\":\"" + name + "\",\"frequency\":" + frequency + ",\"intensity\":" + intensity + "}";
        /// <summary>
        /// In each set exactly one clip has a nonzero frequency: Idle 2 (intensity 0.5), Think 1
        /// and Talk 2. These are the clips the conversation test expects to play.
        /// </summary>
        static readonly string Clips = "{\"idle\":[" + Clip("Idle 1", 0) + "," + Clip("Idle 2", 1, "0.5") + "],\"thinking\":[" + Clip("Think 1", 1) + "," + Clip("Think 2", 0) +
            "],\"talking\":[" + Clip("Talk 1", 0) + "," + Clip("Talk 2", 1) + "]}";

        /// <summary>A model on the server as the logged-in account; returns its id.</summary>
        static long RpmModel() => (long)JObject.Parse(Api("POST", "rentadex/models", "{\"name\":\"Robo\",\"url\":\"" + Rpm + "\",\"scale\":1.2,\"animations\":" + Clips + "}"))["id"];

        /// <summary>
        /// Lists the models owned by the Email account, looked up through the store's account id,
        /// in the order the server returns them.
        /// </summary>
        JArray Models() => JArray.Parse(Api("GET", "rentadex/models/user/" + Store.AccountFor(Email).Id, ""));
        /// <summary>
        /// Fetches the full record of a listed model by its id, which carries fields such as url
        /// and model_type.
        /// </summary>
        static JObject Read(JToken model) => JObject.Parse(Api("GET", "rentadex/models/" + model["id"], ""));

        /// <summary>A .vrm as the importer reads it: a glTF binary whose JSON chunk names the model and its blend shapes.</summary>
        static byte[] Vrm(string title)
        {
            // The meta title becomes the loaded instance's name and the lip-sync mesh's parent
            // name in the tests below.
            var json = Encoding.UTF8.GetBytes("{\"asset\":{\"version\":\"2.0\"},\"extensions\":{\"VRM\":{\"meta\":{\"title\":\"" + title + "\"}}},\"meshes\":[{\"primitives\":[{\"extras\":" +
                "{\"targetNames\":[\"Mouth_A\",\"Mouth_I\",\"Mouth_U\",\"Mouth_E\",\"Mouth_O\",\"Mouth_S\",\"Blink\"]}}]}]}");
            var bytes = new MemoryStream();
            // These five little-endian 32-bit integers are the binary glTF header (magic, version
            // 2, total length) and the JSON chunk header (chunk length, chunk type). Total length
            // is 20 plus the JSON length, because the 12-byte file header and the 8-byte chunk
            // header come before the JSON.
            foreach (var n in new[] { 0x46546C67, 2, 20 + json.Length, json.Length, 0x4E4F534A }) bytes.Write(System.BitConverter.GetBytes(n));
            bytes.Write(json);
            return bytes.ToArray();
        }

        /// <summary>
        /// With edit set, the page is reached through the hovered Zara character's Edit button,
        /// which needs a Zara character to exist. Otherwise it is reached through the side Custom
        /// button.
        /// </summary>
        static void OpenPage(bool edit = false)
        {
            if (edit) Run("click " + Hover("Zara") + "/Buttons/Edit");
            else Run("click DMA Canvas/Select Page/Side Buttons/Custom");
            // Waits until the model selector shows a label and exactly one model is shown, then
            // runs one more frame so the page settles.
            Assert.True(Engine.RunUntil(() => Run("show " + Model).Contains("Label \"") && Shown()));
            Engine.Frame();
        }

        /// <summary>
        /// Waits up to 10 for the node's show output to contain the text. On failure, the current
        /// output becomes the assertion message.
        /// </summary>
        static void Until(string path, string text) => Assert.True(Engine.RunUntil(() => Run("show " + path.TrimEnd('/')).Contains(text), 10), Run("show " + path.TrimEnd('/')));

        static void Name(string name, string button)
        {
            // Waits for the button before typing, because the studio may still be opening.
            Until(Studio, button + " [button]");
            Run("type " + Studio + "Name " + name);
            Run("click " + Studio + button);
        }

        /// <summary>Create Avatar, the Ready Player Me creator's start screen and save; the studio opens.</summary>
        static void CreateRpm()
        {
            Run("click " + Page + "Character/Avatar/Create Avatar");
            Run("click " + Page + "Create Avatar Page/Create");
            // The creator only accepts clicks once its Next button appears.
            Until(Creator, "Next [button]");
            Run("click " + Creator + "Gender And Body/Next");
            Run("click " + Creator + "Save");
        }

        /// <summary>The one model shown, or null while none or more than one are.</summary>
        static GameObject Shown() => Commands.Find("Models").GetComponentsInChildren<CustomHumanFensadexBehavior>() is { Length: 1 } shown ? shown[0].gameObject : null;

        [Fact]
        public void CreatesAReadyPlayerMeAvatarUpToTheSlotLimit()
        {
            StartWith();
            OpenPage();
            Run("click " + Page + "Character/Avatar/Create Avatar");
            // A free account starts with one upload slot.
            Assert.Contains("Slots \"1 Upload Slots Remaining\"", Run("show " + Page + "Create Avatar Page"));
            CreateRpm();
            Name("Robo", "Create");
            Until(Model, "Label \"Robo\"");
            var model = Read(Models().Single());
            string rpm = (string)model["url"];
            // The url of a creator-made model has the same 24-character length as Rpm, and the
            // shown avatar is named after that url.
            Assert.Equal(("Robo", "RPM", 24), ((string)model["name"], (string)model["model_type"], rpm.Length));
            Assert.Equal(rpm, Shown().name);
            // Saving from the creator also stores an RpmId on the account.
            Assert.False(string.IsNullOrEmpty(Store.AccountFor(Email).RpmId));

            Run("click " + Page + "Character/Avatar/Create Avatar");
            // With the single slot used, Create Avatar offers a popup in place of the creator.
            Assert.Contains("No more custom avatar slots!", Run("show DMA Canvas/PopUps"));
            Run("click DMA Canvas/PopUps/ReachMaxCustomCharacter/No");

            // A cancelled studio edit of the saved avatar is not kept.
            string idle1 = Studio + "Animations/Animation Set(Clone)#1/Clips/Clip(Clone)#1";
            Confirm("click " + Page + "Character/Avatar/Edit Avatar");
            // The first idle clip starts at frequency 1, the default idle frequency asserted in
            // DuplicateDeleteAndCancelEdits. It is set to 3 and must read 1 again after the
            // cancel.
            Until(idle1, "Frequency [slider 1]");
            Run("select " + idle1 + "/Frequency 3");
            Confirm("click " + Studio + "Cancel");
            Assert.True(Engine.RunUntil(() => !Commands.Find(Studio.TrimEnd('/')).activeSelf));
            Confirm("click " + Page + "Character/Avatar/Edit Avatar");
            Until(idle1, "Frequency [slider 1]");
        }

        [Fact]
        public void VrmNeedsAPaidTierAndAFileUnderTheSizeLimit()
        {
            StartWith();
            OpenPage();
            Run("click " + Page + "Character/Avatar/Create Avatar");
            Run("click " + Page + "Create Avatar Page/Upload VRM");
            // VRM upload is refused on the free tier.
            Assert.Contains("Unlock VRM feature with tier upgrade", Run("show DMA Canvas/PopUps"));

            Store.Grant(Email, "CHARGEBEE", "RENTADEX_PRO");
            // Restarts after the grant so the session picks up the paid tier.
            Restart();
            string big = Path.Combine(Folder, "big.vrm"), small = Path.Combine(Folder, "vee.vrm"), broken = Path.Combine(Folder, "broken.vrm");
            // 27L << 20 is 27 MiB, just over the 26 MB limit the popup names, so only the size
            // check should refuse it.
            using (var f = File.Create(big)) f.SetLength(27L << 20);
            File.WriteAllBytes(small, Vrm("Vee Model"));
            File.WriteAllText(broken, "not a model");
            OpenPage();
            Run("click " + Page + "Character/Avatar/Create Avatar");
            Run("click " + Page + "Create Avatar Page/Upload VRM");
            Run("pick " + big);
            Until("DMA Canvas/PopUps", "less than 26 MB");
            Run("click " + Page + "Create Avatar Page/Upload VRM");
            Run("pick " + broken);
            Until("DMA Canvas/PopUps", "Failed to load VRM file");
            // A file that fails to load leaves the studio closed.
            Assert.False(Commands.Find(Studio.TrimEnd('/')).activeSelf);
            Run("click " + Page + "Create Avatar Page/Upload VRM");
            Run("pick " + small);
            // Waits until the runtime loader has finished loading the picked file.
            Assert.True(Engine.RunUntil(() => Object.FindObjectsOfType<VRMRuntimeLoader>().Any(l => l.LoadFinish)));
            Assert.Equal("Vee Model", Shown().GetComponentInChildren<UniGLTF.RuntimeGltfInstance>().name);
            Name("Vee", "Create");
            Engine.Frame();
            // Saving a VRM asks for confirmation in a notification popup before the model is
            // created.
            Run("click DMA Canvas/PopUps/Notification/Yes");
            Until(Model, "Label \"Vee\"");
            var model = Read(Models().Single());
            // Vrm is deterministic, so a fresh call gives the same byte count that the server
            // should record as file_size.
            Assert.Equal(("VRM", (double)Vrm("Vee Model").Length), ((string)model["model_type"], (double)model["file_size"]));
            using var http = new System.Net.Http.HttpClient();
            // Downloads the stored file from the model's url and compares it with the uploaded
            // bytes.
            Assert.Equal(Vrm("Vee Model"), System.Threading.Tasks.Task.Run(() => http.GetByteArrayAsync((string)model["url"])).Result);
        }

        [Fact]
        public void StudioSlidersClipsAndNameAreAppliedSavedAndKept()
        {
            long id = 0;
            // The lambda runs inside StartWith, so RpmModel posts as the logged-in account, and
            // the closure hands the new model id out to id.
            StartWith(() => Character("Zara", avatar: (id = RpmModel()).ToString()));
            OpenPage(edit: true);
            Confirm("click " + Page + "Character/Avatar/Edit Avatar");
            // The scale slider shows 1.2, the value RpmModel saved.
            Until(Studio + "Spacing", "Scale [slider 1.2]");
            foreach (var (slider, value) in new[] { ("Scale", "1.3"), ("Arm Space", "0.4"), ("Leg Space", "0.5"), ("Root Height", "0.1") })
                Run("select " + Studio + "Spacing/" + slider + " " + value);
            var avatar = Shown();
            var anim = avatar.GetComponent<CustomAnimationController>();
            var hip = avatar.GetComponentInChildren<Animator>().transform.localPosition;
            var applied = new double[] { avatar.transform.localScale.x, anim.armSpace, anim.legSpace, hip.y, hip.z };
            // These are the applied values after rounding to 4 places: scale 1.3 gives localScale
            // 0.858 and leg space 0.5 gives 0.1844. Root height 0.1 sets the hip's y while its z
            // stays 0.
            Assert.Equal(new[] { 0.858, 0.4, 0.1844, 0.1, 0 }, applied.Select(v => System.Math.Round(v, 4)));
            string idle2 = Studio + "Animations/Animation Set(Clone)#1/Clips/Clip(Clone)#2/";
            Run("select " + idle2 + "Frequency 5");
            Run("select " + idle2 + "Intensity 0.8");
            Run("click " + Studio + "Animations/Animation Set(Clone)#2/Clips/Clip(Clone)#1/Preview");
            // Preview plays the first thinking clip on animancer layer 1.
            Assert.Equal("Think 1", anim.animancer.Layers[1].CurrentState.Clip.name);
            Name("Robo Two", "Save");
            Until(Model, "Label \"Robo Two\"");
            var model = JObject.Parse(Api("GET", "rentadex/models/" + id, ""));
            // The save writes the slider and clip values onto the same server record, which is
            // read back by id.
            Assert.Equal((1.3f, 0.4f, 5f, 0.8f), ((float)model["scale"], (float)model["armSpacing"], (float)model["animations"]["idle"][1]["frequency"], (float)model["animations"]["idle"][1]["intensity"]));

            // After a restart the studio reloads the saved spacing, the clip frequency and the new
            // name.
            Restart();
            OpenPage(edit: true);
            Confirm("click " + Page + "Character/Avatar/Edit Avatar");
            Until(Studio + "Spacing", "Arm Space [slider 0.4]");
            Until(idle2, "Frequency [slider 5]");
            Assert.Contains("[input \"Robo Two\"]", Run("show " + Studio + "Name"));
        }

        [Fact]
        public void DuplicateDeleteAndCancelEdits()
        {
            Store.Grant(Email, "CHARGEBEE", "RENTADEX_PRO");
            long zara = 0, robo = 0;
            // The document links to Zara, so deleting her avatar below can be checked to keep the
            // character's documents.
            StartWith(() => Api("POST", "rentadex/documents", "{\"body\":\"Zara sails.\",\"fensadexIDs\":[" + (zara = Character("Zara", avatar: (robo = RpmModel()).ToString())) + "]}"));
            OpenPage(edit: true);
            Run("click " + Page + "Character/Avatar/Duplicate Avatar");
            Until(Model, "Label \"Robo (Copy)\"");
            // The copy is added as a second record named with " (Copy)", after the original.
            Assert.Equal(new[] { "Robo", "Robo (Copy)" }, Models().Select(m => (string)Read(m)["name"]));
            // The copy shares the original url, so the shown avatar keeps the Rpm name.
            Assert.True(Engine.RunUntil(() => Shown()?.name == Rpm));

            Confirm("click " + Page + "Character/Avatar/Delete Avatar");
            // Deleting the shown copy falls back to the Robot label. The character's avatar_id is
            // cleared while its document stays.
            Until(Model, "Label \"Robot\"");
            Assert.Equal("Robo", (string)Read(Models().Single())["name"]);
            Assert.Null((long?)JObject.Parse(Api("GET", "rentadex/characters/" + zara, ""))["avatar_id"]);
            Assert.Single(JObject.Parse(Api("GET", "rentadex/characters/" + zara, ""))["documents"]);

            CreateRpm();
            Until(Studio, "Create [button]");
            Run("select " + Studio + "Animations/Animation Set(Clone)#1/Clips/Clip(Clone)#1/Frequency 3");
            Confirm("click " + Studio + "Cancel");
            // Cancelling a new creator avatar shows the built-in Robot again and saves no model.
            Assert.True(Engine.RunUntil(() => Shown()?.name == "Robot(Clone)"));
            Assert.Single(Models());
            // The slider edit before the cancel must not change the shared default settings.
            Assert.Equal(1f, AvatarSettingAPI.DefaultSettings.Animations["idle"][0].Frequency);

            Run("click " + Page + "Character/Model/Left");
            Until(Model, "Label \"Robo\"");
            Confirm("click " + Page + "Character/Avatar/Edit Avatar");
            Run("click " + Studio + "Edit");
            Until(Creator, "Save [button]");
            Confirm("click " + Creator + "Cancel");
            // Cancelling the creator opened from the studio's Edit removes the creator and keeps
            // the Rpm avatar shown.
            Assert.True(Engine.RunUntil(() => Commands.Find(Creator.TrimEnd('/')) == null && Shown()?.name == Rpm));

            // A save that the server refuses leaves later saves possible.
            Api("DELETE", "rentadex/models/" + robo, "");
            // The model being edited was deleted on the server, so this save is refused with the
            // server's message.
            Name("Robo", "Save");
            Until("DMA Canvas/PopUps", "No such model.");
            Confirm("click " + Studio + "Cancel");
            Run("click " + Page + "Character/Avatar/Duplicate Avatar");
            Until(Model, "Label \"Robo (Copy)\"");
        }

        [Fact]
        public void SwitchesModelAndBackdropAndKeepsTheVoiceToTheTier()
        {
            StartWith();
            OpenPage();
            // A fresh account shows the built-in Robot first, and Right moves on to Fox.
            Assert.Equal("Robot(Clone)", Shown().name);
            Run("click " + Page + "Character/Model/Right");
            Assert.True(Engine.RunUntil(() => Shown()?.name == "Fox(Clone)"));
            Run("click " + Page + "Character/Backdrop/Left");
            Assert.Contains("Label \"Night Sky\"", Run("show " + Page + "Character/Backdrop"));
            // The Night Sky backdrop is loaded with the value "3".
            Assert.True(Engine.RunUntil(() => Object.FindObjectOfType<BackDropLoader>().Value == "3"));
            // Voice choice is locked on the free tier.
            Assert.Contains("is not interactable", Run("select " + Page + "Character/Voice 2"));
        }

        [Fact]
        public void AConversationLoadsTheCustomVrmAndPlaysItsClipsByWeight()
        {
            string vrm = Path.Combine(Folder, "vee.vrm");
            File.WriteAllBytes(vrm, Vrm("Vee Model"));
            StartWith(() =>
            {
                // The upload call returns the new model's avatarId, and the PUT then points its
                // url at the local .vrm path. JsonConvert.ToString quotes and escapes that path.
                var id = JObject.Parse(Api("POST", "rentadex/models/upload", "{\"model_type\":\"VRM\",\"name\":\"Vee\"}"))["avatarId"];
                Api("PUT", "rentadex/models/" + id, "{\"url\":" + JsonConvert.ToString(vrm) + ",\"animations\":" + Clips + "}");
                Character("Zara", avatar: id.ToString());
            });
            Select("Custom Character Button(Clone)");
            // Waits up to 15 for both the listening turn and the finished VRM load.
            Assert.True(Engine.RunUntil(() => GameManager.loopState == LoopState.Listening && Object.FindObjectOfType<VRMRuntimeLoader>()?.LoadFinish == true, 15));
            var behaviour = Object.FindObjectOfType<VRMRuntimeLoader>().GetComponent<CustomHumanFensadexBehavior>();
            Assert.Equal("Vee Model", behaviour.GetComponentInChildren<LipSync>().blendshapeLerper.meshRenderer.transform.parent.name);
            var layer = behaviour.animancer.Layers[1];
            Engine.RunFor(1.5);
            // After 1.5 seconds idle, layer 1 plays Idle 2, the only idle clip with nonzero
            // frequency, and its weight equals that clip's intensity of 0.5.
            Assert.Equal(("Idle 2", 0.5f), (layer.CurrentState.Clip.name, layer.Weight));
            Run("say Tell me about the old ships with their tall masts.");
            // The spoken turn moves through the thinking clip and then the talking clip, each the
            // nonzero-frequency clip of its set.
            Assert.True(Engine.RunUntil(() => layer.CurrentState.Clip.name == "Think 1", 10));
            Assert.True(Engine.RunUntil(() => layer.CurrentState.Clip.name == "Talk 2", 10));
            Run("click DMA Canvas/Select Page/Conversation Controls/Interrupt");
            Engine.Frame();
            // Interrupting returns to the idle clip and restores its 0.5 intensity.
            Assert.Equal(("Idle 2", 0.5f), (layer.CurrentState.Clip.name, behaviour.customAnim.animationIntensity));
        }
    }
}
