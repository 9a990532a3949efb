// The app shell as the scene files would hold it: the settings popup's controls (full screen, launch on
// start, microphone, upgrade and contact links), the upgrade and service-down popups' buttons, the
// bridge upgrade toast, the 2D views of a character (side view, full-screen view, pause screens), and
// each character scene's stage (2D and hologram cameras, zoom, backdrops). Art is a blank placeholder.
using System.Collections.Generic;
using MireVio;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.UI;

namespace Host
{
    public static class AppShell
    {
        public const string UpgradeUrl = "https://vendor.example/rentadex/upgrade";
        public const string BridgeUrl = "https://vendor.example/bridge/download";

        /// <summary>The backdrops that the remote BackDropList names, under the Addressables label "backdrop".</summary>
        public static void Register()
        {
            for (int id = 1; id <= 3; id++)
            {
                var backdrop = Scenes.Prefab(() =>
                {
                    var root = Build.Node("Backdrop" + id);
                    var picture = Build.Node("Picture", root);
                    picture.Add<RawImage>();
                    Build.Set(picture.Add<LookAtConstraint>(), "m_Sources", new List<ConstraintSource> { new ConstraintSource() });
                    return root;
                });
                Scenes.Addressable("Backdrop" + id, backdrop, "backdrop");
            }
        }

        static GameObject Row(GameObject parent, string name, string label)
        {
            var row = Build.Node(name, parent);
            Build.Text("Label", row, label);
            return row;
        }

        static Button Link<T>(GameObject parent, string name, string method, object fields = null) where T : MonoBehaviour
        {
            var button = Build.Button(name, parent, name, null, null);
            button.onClick.AddPersistentCall(button.gameObject.Add<T>(fields), method);
            return button;
        }

        public static void SettingsControls(GameObject container)
        {
            var full = Row(container, "Full Screen", "Full screen");
            Build.Node("Toggle", full).Add<Toggle>();
            full.Add<FullScreenToggleHandler>();
            var launch = Row(container, "Launch On Start", "Launch on start");
            Build.Node("Dropdown", launch).Add<TMP_Dropdown>();
            launch.Add<LaunchOnStartToggleHandler>();
            var mic = Row(container, "Microphone", "Microphone");
            mic.Add<MicrophoneSettings>(new { microphoneDropdown = Build.Node("Dropdown", mic).Add<TMP_Dropdown>() });
            Link<URLHandler>(container, "Upgrade", nameof(URLHandler.OpenLink), new { link = UpgradeUrl });
            Link<MailToHandler>(container, "Contact Sales", nameof(MailToHandler.SendEmails));
        }

        public static void Popups(GameObject[] presets, PopUpHandler handler)
        {
            var upgrade = presets[(int)PopUpType.ReachMaxCustomCharacter];
            upgrade.GetComponent<SinglePopUp>().BtnYes.onClick.AddPersistentCall(upgrade.Add<URLHandler>(new { link = UpgradeUrl }), nameof(URLHandler.OpenLink));
            presets[(int)PopUpType.ServiceDown].GetComponent<SinglePopUp>().BtnNo.onClick.AddPersistentCall(handler, nameof(PopUpHandler.OnExit));
        }

        public static void UpgradeToast(GameObject toast)
        {
            var text = Build.Text("Text", toast);
            toast.Add<UpgradeToastHandler>(new { text, m_TextMeshPro = text });
            Link<URLHandler>(toast, "Download", nameof(URLHandler.OpenLink), new { link = BridgeUrl });
        }

        /// <summary>The character's picture beside the list (in place of the preview) and full screen, each with its pause screen.</summary>
        public static void Views(GameObject canvas)
        {
            var page = canvas.transform.Find("Select Page").gameObject;
            page.Add<SelectPageHandler>();
            var full = View(canvas, "2D Full Screen View", true);
            var side = View(page, "2D Side View", false);
            Build.Button("Full Screen", side, "Full screen", full, "SetActive", true).transform.SetAsFirstSibling();
            Build.Button("Exit Full Screen", full, "Exit full screen", full, "SetActive", false).transform.SetAsFirstSibling();
            Build.Node("2D Views", page).Add<TwoDViewManager>(new
            {
                twoDSideView = side, twoDFullScreenView = full,
                characterPreview = page.transform.Find("Character Preview/Image").gameObject,
            });
        }

        /// <summary>The full-screen view starts active, so that InitView finds its button; the manager hides both views at start.</summary>
        static GameObject View(GameObject parent, string name, bool fullScreen)
        {
            var view = Build.Node(name, parent, active: fullScreen);
            view.Add<RawImage>();
            view.Add<LoadCameraRT>(new { isRTFullScreen = fullScreen, fullScreenOnEnable = fullScreen });
            var pause = Build.Node("Pause Screen", view, active: false);
            Build.Text("Text", pause, "Paused");
            view.Add<TwoDViewHandler>(new { pauseScreen = pause });
            return view;
        }

        /// <summary>A character scene's cameras (the 2D one renders into the views' texture), zoom and backdrops.</summary>
        public static void Stage()
        {
            var stage = Build.Node("Stage");
            var hologram = Build.Node("Hologram Camera", stage);
            hologram.Add<HologramCamera>();
            var camera2D = Build.Node("2D Camera", stage);
            camera2D.Add<Camera>();
            stage.Add<CameraSwitcher>(new { camera2D, hologramCamera = hologram });
            var zoomIn = Build.Node("Zoom In", stage);
            zoomIn.transform.position = new Vector3(0, 0.2f, 1);
            var zoomOut = Build.Node("Zoom Out", stage);
            zoomOut.transform.position = new Vector3(0, 0, -1);
            stage.Add<HologramZoom>(new { zoomTime = 0.5f, zoomResetTime = 2f, zoomIn = zoomIn.transform, zoomInSize = 0.6f, zoomOut = zoomOut.transform, zoomOutSize = 1.5f });
            Build.Node("Backdrops", stage).Add<BackDropLoader>();
        }
    }
}
