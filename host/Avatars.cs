// The avatar parts of the custom character page and of its template scene, as their prefabs would
// hold them: the create-avatar page (a Ready Player Me avatar or a VRM file), the avatar studio with
// its spacing sliders and clip settings, the Addressable "RPMUI" (the Ready Player Me creator with its
// profile and save step) and the character roots that VRM and Ready Player Me avatars are loaded into.
using MireVio.Rentadex;
using MireVio.Rentadex.Customization;
using ReadyPlayerMe;
using ReadyPlayerMe.Core;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Avatars
    {
        public static void Register() => Scenes.Addressable("RPMUI", Scenes.Prefab(Creator));

        static Slider Slider(string name, GameObject parent, float min, float max)
        {
            var go = Build.Node(name, parent);
            Build.Text("Label", go, name);
            return go.Add<Slider>(new { m_MinValue = min, m_MaxValue = max });
        }

        /// <summary>The studio's controls; the page's main panel and buttons hide while it is open.</summary>
        public static void Studio(GameObject studio, params GameObject[] hideOnLaunch)
        {
            GradientButtonController Nav(string label)
            {
                var b = Build.Button(label, studio, null, null, null).gameObject;
                return b.Add<GradientButtonController>(new
                {
                    text = Build.Text("Text", b, label).gameObject, icon = Build.Node("Icon", b).Add<Image>().gameObject,
                    gradientText = Build.Text("Gradient Text", b).gameObject, gradientIcon = Build.Node("Gradient Icon", b).Add<Image>().gameObject,
                    enableClickController = false,
                });
            }
            studio.Add<AvatarStudioController>(new
            {
                txtName = CustomPage.Input("Name", studio, "Avatar name"), textEdit = Build.Text("Edit Label", studio),
                btnEditNav = Nav("Appearance"), btnManageFileNav = Nav("Manage File"),
                btnEdit = Build.Button("Edit", studio, "Edit", null, null), btnSave = Build.Button("Save", studio, "Save", null, null),
                btnCreate = Build.Button("Create", studio, "Create", null, null), btnCancel = Build.Button("Cancel", studio, "Cancel", null, null),
                btnBack = Build.Button("Back", studio, "Back", null, null), btnDelete = Build.Button("Delete", studio, "Delete", null, null),
                spacingSettingsController = Spacing(Build.Node("Spacing", studio)),
                animationSettingController = Build.Node("Animations", studio).Add<AnimationSettingController>(new { singleSettingPrefab = Scenes.Prefab(AnimationSet) }),
                uisHideOnLaunch = hideOnLaunch,
            });
        }

        static SpacingSettingsController Spacing(GameObject spacing) => spacing.Add<SpacingSettingsController>(new
        {
            SliderDic = new StringSliderDictionary
            {
                [SpacingSettingsController.SCALE] = Slider("Scale", spacing, 0.5f, 1.5f),
                [SpacingSettingsController.ARMSPACE] = Slider("Arm Space", spacing, 0, 1),
                [SpacingSettingsController.LEGSPACE] = Slider("Leg Space", spacing, 0, 1),
                [SpacingSettingsController.ROOTHEIGHT] = Slider("Root Height", spacing, -0.5f, 0.5f),
            },
        });

        /// <summary>One animation set's panel (idle, thinking, talking): its title, then its clips under the second child.</summary>
        static GameObject AnimationSet()
        {
            var set = Build.Node("Animation Set");
            var title = Build.Text("Title", set);
            Build.Node("Clips", set);
            set.Add<SingleAnimationSettingsController>(new { ClipSettingItemPrefab = Scenes.Prefab(ClipSetting), titleTxt = title });
            return set;
        }

        static GameObject ClipSetting()
        {
            var clip = Build.Node("Clip");
            var name = Build.Text("Name", clip);
            var preview = Build.Button("Preview", clip, null, null, null);
            clip.Add<ClipSettingsController>(new { sliderFrequency = Slider("Frequency", clip, 0, 10), sliderIntensity = Slider("Intensity", clip, 0, 1), btnPreview = preview, txtClipName = name });
            preview.gameObject.Add<AnimationPreviewButtonController>(new { playIcon = new Sprite { name = "Play" }, stopIcon = new Sprite { name = "Stop" } });
            return clip;
        }

        /// <summary>The create-avatar page's choices and the page's Ready Player Me manager.</summary>
        public static void Wire(CustomPageHandler handler, GameObject createAvatarPage, Button create, TMP_InputField name)
        {
            create.onClick.AddPersistentCall(handler, nameof(CustomPageHandler.RPMEnterCreateMode));
            Build.Button("Upload VRM", createAvatarPage, "Upload VRM", handler, nameof(CustomPageHandler.OpenVRMFile));
            name.gameObject.Add<AvatarNameInputHandler>();
            handler.gameObject.Add<RPMGameManager>(new { inGameConfig = new AvatarConfig() });
        }

        /// <summary>The Ready Player Me creator: its screens (a start screen, then the avatar editor), buttons, loading overlay and profile.</summary>
        static GameObject Creator()
        {
            var creator = Build.Node("RPMUI");
            var start = Build.Node("Gender And Body", creator).Add<State>(new { StateType = StateType.SelectGenderAndBody });
            var editor = Build.Node("Avatar Editor", creator).Add<State>(new { StateType = StateType.SelectEditAvatar });
            var back = Build.Button("Back", creator, "Back", null, null);
            var save = Build.Button("Save", creator, "Save", null, null);
            var cancel = Build.Button("Cancel", creator, "Cancel", null, null);
            var delete = Build.Button("Delete", creator, "Delete", null, null);
            delete.gameObject.SetActive(false);
            var loading = Build.Node("Loading", creator).Add<LoadingManager>();
            Build.Text("Spinner", loading.gameObject, "Loading").gameObject.SetActive(false);
            var profile = creator.Add<RPMProfileManager>(new { profileUI = Build.Node("Profile", creator).Add<ProfileUI>() });
            var machine = creator.Add<RPMAvatarCreatorStateMachine>(new
            {
                states = new System.Collections.Generic.List<State> { start, editor }, backButton = back, saveButton = save, cancelButton = cancel,
                deleteButton = delete, loadingManager = loading, avatarCreatorData = new AvatarCreatorData(), profileManager = profile,
            });
            Build.Button("Next", start.gameObject, "Next", machine, nameof(machine.SetState), StateType.SelectEditAvatar);
            creator.Add<RPMCreatorSelection>(new { saveButton = save, stateMachine = machine });
            return creator;
        }

        /// <summary>The template scene's VRM instantiator and the switcher's root for Ready Player Me avatars.</summary>
        public static void Roots(ModelSwitcher switcher)
        {
            Build.Node("VRM Instantiator").Add<VRMInstantiator>(new { vrmRootPrototype = Root<VRMRuntimeLoader>("VRM Avatar"), modelsRoot = switcher.transform });
            Build.Set(switcher, "rpmRootPrototype", Root<RPMRuntimeLoader>("RPM Avatar"));
            switcher.avatarConfig = new AvatarConfig();
        }

        /// <summary>A custom avatar's root: a custom character without art of its own, kept inactive until its model is in.</summary>
        static GameObject Root<T>(string name) where T : AvatarRuntimeLoader => Scenes.Prefab(() =>
        {
            var root = CustomPage.Model(name);
            root.Add<T>();
            root.Add<CustomAvatarConfiger>();
            root.SetActive(false);
            return root;
        });
    }
}
