// The custom character page, as its Addressables prefab "CustomizationPage" would hold it (the
// fields, the description enhancer, the document upload, the voice test, the avatar buttons and the
// studio that CustomPageHandler reaches), and the scene "CustomizationTemplate" that custom
// characters talk in: the conversation components of a character scene, the backdrop loader and the
// model switcher with the built-in models and backdrops as Addressables. Art is a blank placeholder.
using System.Collections;
using System.Collections.Generic;
using Animancer;
using MireVio.Rentadex;
using MireVio.Rentadex.Customization;
using MireVio.DownloadableUpdates;
using RootMotion.FinalIK;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Registers the custom character page, the scene custom characters talk in and three built-in
    /// models. BuildPage makes the page's controls and hands them all, in one object, to
    /// CustomPageHandler, with description, upload, voice-test and avatar parts wired around it.
    /// The template scene builds the conversation, keeps its game manager off and gives a model
    /// switcher a reference dictionary. That dictionary holds models 1 to 3 from here and 4 to 6
    /// from PresetScenes, each under a double id matching the Addressable "Model " plus that id.
    /// Model builds one such character with leg IK and clip lists.
    /// </summary>
    public static class CustomPage
    {
        /// <summary>The built-in models by the ids of the remote config's model list (1, 2, 3).</summary>
        static readonly string[] models = { "Robot", "Fox", "Bear" };

        public static void Register()
        {
            Scenes.Addressable("CustomizationPage", Scenes.Prefab(BuildPage));
            Scenes.Register("CustomizationTemplate", BuildTemplate);
            Avatars.Register();
            // Ids start at 1 so the Addressable names match the switcher's keys: i = 2 names
            // "Model 2" and builds "Fox".
            for (int i = 1; i <= models.Length; i++)
            {
                // Copied into a local made fresh each iteration, because a C# for loop's variable
                // is shared by all iterations; a lambda capturing i would read it after the loop,
                // at 4, and index past the array.
                string name = models[i - 1];
                Scenes.Addressable("Model " + i, Scenes.Prefab(() => Model(name)));
            }
        }

        /// <summary>The select page's side button that opens the page.</summary>
        public static void SideButton(GameObject side)
            => Build.Button("Custom", side, "Custom", null, null).gameObject.Add<CustomSideButtonHandler>();

        static void BuildTemplate()
        {
            // Only recognition, synthesis and the chat handler are kept; the first two parts of
            // the conversation are not needed here.
            var (_, _, recognition, synthesis, chatHandler) = CharacterScenes.BuildConversation();
            // Off until the model switcher has a character and starts the chat.
            var manager = Build.Node("Game Manager").Add<GameManager>(new { speechRecognition = recognition, chatHandler });
            manager.enabled = false;
            AppShell.Stage();
            var switcher = typeof(ModelSwitcher);
            // The dictionary is a type nested in ModelSwitcher, made by reflection and used
            // through the non-generic IDictionary, so its key and value types need not be named
            // here.
            var references = (IDictionary)Build.New(Build.Nested(switcher, "IdModelRefDictionary"));
            // Keys are written as double, as PresetScenes.BuiltInModels also does, so ids 1 to 6
            // share one key type in the same dictionary.
            for (int i = 1; i <= models.Length; i++) references[(double)i] = new AssetReference("Model " + i);
            // Adds models 4 to 6 after 1 to 3, giving the switcher six references.
            PresetScenes.BuiltInModels(references);
            // The switcher gets the disabled manager and the synthesis, and starts with an empty
            // id-to-model dictionary beside the references.
            Avatars.Roots(Build.Node("Models").Add<ModelSwitcher>(new
            {
                idModelsRefDic = references, idModelsDic = Build.New(Build.Nested(switcher, "IdModelDictionary")),
                gameManager = manager, speechSynthesis = synthesis,
            }));
        }

        /// <summary>A built-in model: the character of a scene with the custom characters' behaviour and its clip lists.</summary>
        internal static GameObject Model(string name)
        {
            // The preset models pass their prompt as the second argument; these models pass an
            // empty one.
            var behaviour = CharacterScenes.BuildModel<CustomHumanFensadexBehavior>(name, "");
            var go = behaviour.gameObject;
            // Each leg is an IK node on the model whose third bone is a child Foot node, so the
            // solver has a transform to reach.
            LimbIK Leg(string side)
            {
                var leg = Build.Node(side + " Leg", go).Add<LimbIK>();
                leg.solver.bone3.transform = Build.Node(side + " Foot", leg.gameObject).transform;
                return leg;
            }
            // Each list holds two variants: Clips("Idle") gives "Idle 1" of length 3 and "Idle 2"
            // of length 4.
            List<ClipTransition> Clips(string clip) => new() { CharacterScenes.Transition(clip + " 1", 3), CharacterScenes.Transition(clip + " 2", 4) };
            // The strings here must match the behaviour's field names, since the values are set by
            // name.
            Build.Set(behaviour, "customAnim", go.Add<CustomAnimationController>(new { leftLegIK = Leg("Left"), rightLegIK = Leg("Right") }));
            Build.Set(behaviour, "idlePoseAnimation", CharacterScenes.Transition("Pose", 1));
            Build.Set(behaviour, "armSpaceAnimation", CharacterScenes.Transition("Arm Space", 1));
            Build.Set(behaviour, "legSpaceAnimation", CharacterScenes.Transition("Leg Space", 1));
            Build.Set(behaviour, "idleAnimations", Clips("Idle"));
            Build.Set(behaviour, "thinkAnimations", Clips("Think"));
            Build.Set(behaviour, "talkAnimations", Clips("Talk"));
            return go;
        }

        /// <summary>
        /// The label defaults to the node name: "Enhance" reads "Enhance", while "Edit Avatar 2"
        /// passes "Edit".
        /// </summary>
        static MultiGraphicButton Button(string name, GameObject parent, string label = null) => Build.Button<MultiGraphicButton>(name, parent, label ?? name);

        internal static TMP_InputField Input(string name, GameObject parent, string placeholder)
        {
            var go = Build.Node(name, parent);
            // The placeholder is a text child of the field's own node.
            return go.Add<TMP_InputField>(new { m_Placeholder = Build.Text("Placeholder", go, placeholder) });
        }

        static TMP_Dropdown Dropdown(string name, GameObject parent, params string[] options)
        {
            var go = Build.Node(name, parent);
            // Options are added in the given order, so index 0 is the first string, such as
            // "He/Him" for pronouns; called with none, as for Voice, the list starts empty.
            var dropdown = go.Add<TMP_Dropdown>(new { m_CaptionText = Build.Text("Label", go) });
            dropdown.AddOptions(new List<string>(options));
            return dropdown;
        }

        static LeftRightSelectorHandler Selector(string name, GameObject parent)
        {
            var go = Build.Node(name, parent);
            // The label sits between the < and > buttons, which get no click call here;
            // LeftRightSelectorHandler is given all three.
            return go.Add<LeftRightSelectorHandler>(new { leftButton = Build.Button("Left", go, "<", null, null), label = Build.Text("Label", go), rightButton = Build.Button("Right", go, ">", null, null) });
        }

        static GameObject BuildPage()
        {
            var page = Build.Node("CustomizationPage");
            // The progress bar starts hidden; its Fill child is a filled image, so a fill amount
            // can show progress.
            var progressBar = Build.Node("Progress Bar", page, active: false);
            Build.Node("Fill", progressBar).Add<Image>(new { m_Type = Image.Type.Filled });

            var main = Build.Node("Character", page);
            main.Add<VerticalLayoutGroup>();
            var name = Input("Name", main, "Name");
            var desc = Input("Description", main, "Describe your Fensadex");
            var enhance = Button("Enhance", main);
            var revert = Button("Revert", main);
            var pronouns = Dropdown("Pronouns", main, "He/Him", "She/Her", "They/Them");
            // The description handler sits on the description field and also gets the name field,
            // the pronouns and both buttons, so one component reads all three inputs.
            desc.gameObject.Add<CustomCharacterDescHandler>(new { m_NameInputfield = name, m_DescInputField = desc, m_pronounsDropdown = pronouns, btnEnhance = enhance, btnRevert = revert });
            var voice = Dropdown("Voice", main);
            var model = Selector("Model", main);
            var backdrop = Selector("Backdrop", main);
            var document = Build.Node("Document", main);
            var upload = Button("Upload Document", document);
            upload.gameObject.Add<UploadCustomDataHandler>();
            var deleteDoc = Button("Delete Document", document);
            var documentText = Build.Text("Text", document);
            // Only the upload button shows at first; delete and the document text start hidden.
            deleteDoc.gameObject.SetActive(false);
            documentText.gameObject.SetActive(false);
            var avatar = Build.Node("Avatar", main);
            var createAvatar0 = Button("Create Avatar", avatar);
            var editAvatar = Button("Edit Avatar", avatar);
            var editAvatar2 = Button("Edit Avatar 2", avatar, "Edit");
            var deleteAvatar = Button("Delete Avatar", avatar);
            var duplicateAvatar = Button("Duplicate Avatar", avatar);
            var chat = Button("Chat", main);

            var buttons = Build.Node("Buttons", page);
            var back = Button("Back", buttons);
            var create = Button("Create", buttons);
            var save = Button("Save", buttons);
            var delete = Button("Delete", buttons);

            // These three pages start inactive and reach the handler, in this order, as its pages
            // array.
            var createAvatarPage = Build.Node("Create Avatar Page", page, active: false);
            var createAvatar = Button("Create", createAvatarPage);
            var uploadAvatarName = Input("Name", createAvatarPage, "Avatar name");
            var slots = Build.Text("Slots", createAvatarPage);
            var uploadAvatarPage = Build.Node("Upload Avatar Page", page, active: false);
            var studio = Build.Node("Avatar Studio", page, active: false);
            // Called before the handler exists, with the main column and the bottom buttons.
            Avatars.Studio(studio, main, buttons);

            var toast = Build.Node("Toast", page);
            var window = Build.Node("Progress Window", page, active: false);
            var cancel = Build.Button("Cancel", window, "Cancel", null, null);
            // The progress window's cancel button starts hidden.
            cancel.gameObject.SetActive(false);
            var progress = window.Add<UpdateProgressWindow>(new { progressBar = Build.Node("Bar", window).Add<Image>(new { m_Type = Image.Type.Filled }), message = Build.Text("Message", window), noButton = cancel });

            // Avatars.Wire below takes this handler, so it must come after this call.
            var handler = page.Add<CustomPageHandler>(new
            {
                pages = new[] { createAvatarPage, uploadAvatarPage, studio },
                createAvatarButton0 = createAvatar0, createAvatarButton = createAvatar, deleteAvatarButton = deleteAvatar,
                editAvatarButton = editAvatar, editAvatarButton2 = editAvatar2, duplicateAvatarButton = duplicateAvatar,
                customAvatarData = ScriptableObject.CreateInstance<CustomAvatarData>(), uploadAvatarName, avatarUploadSlotsRemaining = slots,
                BackButton = back, modelDropDown = model, envDropDown = backdrop, voiceDropDown = voice, pronounsDropdown = pronouns,
                nameInput = name, descInput = desc, saveButton = save, deleteButton = delete, chatButton = chat, createButton = create,
                toastTrans = toast.transform, updateProgressWindow = progress, ProgressBar = progressBar,
                documentText, uploadDocButton = upload, deleteDocButton = deleteDoc,
            });
            Avatars.Wire(handler, createAvatarPage, createAvatar, uploadAvatarName);
            // Made after the handler because VoiceTestHandler is given the handler as pageHandler.
            var test = Build.Button("Test Voice", main, "Test voice", null, null);
            test.gameObject.Add<VoiceTestHandler>(new { pageHandler = handler });
            return page;
        }
    }
}
