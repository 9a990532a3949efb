// The first scene, the 2D window, as its scene file would hold it: the IPC object, the app set-up,
// and "DMA Canvas" with the login page, the select page, the settings popup, the popups, the toasts
// and the update checker.
using System;
using System.Collections;
using System.Linq;
using MireVio.DownloadableUpdates;
using MireVio.DualMonitorApplication;
using MireVio.Rentadex;
using MireVio.Rentadex.UI;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vuplex.WebView;

namespace Host
{
    /// <summary>
    /// Builds the first scene in code rather than from a scene file. It registers a builder for the
    /// scene plus the resources and textures that scripts load by name. Each Build* helper creates
    /// one part under "DMA Canvas" and returns the objects that other components need to reference.
    /// </summary>
    public static class TwoDScene
    {
        /// <summary>
        /// Register has to run before Boot.FirstScene is loaded, because loading that name calls
        /// BuildScene. The other entries are looked up by the names given here, so a changed string
        /// here or in a script breaks the lookup.
        /// </summary>
        public static void Register()
        {
            Scenes.Register(Boot.FirstScene, BuildScene);
            // The prefab factory makes a "CurrentVersion" node whose CurrentVersion component gets
            // a child Text as its versionText.
            Scenes.Resource("CurrentVersion", Scenes.Prefab(() =>
            {
                var label = Build.Node("CurrentVersion");
                label.Add<CurrentVersion>(new { versionText = Build.Text("Text", label) });
                return label;
            }));
            // Blank placeholder art for the character buttons and previews.
            foreach (var name in MireVio.Blocks.RentadexUser.RentaDexcenes.Keys)
            {
                // Each key of RentaDexcenes gets two blank 2×2 textures, named key + " Button" and
                // key + " Preview"; a key "X" gives "X Button" and "X Preview".
                Scenes.Addressable(name + " Button", new Texture2D(2, 2) { name = name + " Button" });
                Scenes.Addressable(name + " Preview", new Texture2D(2, 2) { name = name + " Preview" });
            }
            // The bound is inclusive, so four textures are registered: model_preview_0 to
            // model_preview_3.
            for (int i = 0; i <= 3; i++) Scenes.Addressable("model_preview_" + i, new Texture2D(2, 2) { name = "model_preview_" + i });
        }

        /// <summary>
        /// Template for an ordinary character entry: an Image plus a CharacterButtonHandler whose
        /// Indicator child starts inactive. It is wrapped by Scenes.Prefab and becomes
        /// FensadexButtonContainer.buttonPrefab.
        /// </summary>
        static GameObject CharacterButton()
        {
            var button = Build.Node("Character Button");
            button.Add<Image>();
            button.Add<CharacterButtonHandler>(new { indicator = Build.Node("Indicator", button, active: false) });
            return button;
        }

        /// <summary>
        /// Template for a custom character entry. Its Chat, Edit and Delete buttons sit under a
        /// shared "Buttons" child, and its Preview child carries the Image that is set as
        /// characterPreview.
        /// </summary>
        static GameObject CustomCharacterButton()
        {
            var button = Build.Node("Custom Character Button");
            button.Add<Image>();
            var buttons = Build.Node("Buttons", button);
            button.Add<CustomCharacterButton>(new
            {
                indicator = Build.Node("Indicator", button, active: false),
                characterPreview = Build.Node("Preview", button).Add<Image>(),
                loadingImg = Build.Node("Loading", button),
                btnChat = Build.Button<MultiGraphicButton>("Chat", buttons, "Chat"),
                btnEdit = Build.Button<MultiGraphicButton>("Edit", buttons, "Edit"),
                btnDelete = Build.Button<MultiGraphicButton>("Delete", buttons, "Delete"),
            });
            return button;
        }

        /// <summary>
        /// BuildScene puts the IPC component, Evtalix2DUI, the manager and RentadexUISetup on one
        /// "DMA" object, and it gives the UI and the manager the Window2D display. It then builds
        /// "App", an EventSystem and the canvas, and wires the UI's fields last.
        /// </summary>
        static void BuildScene()
        {
            var dma = Build.Node("DMA");
            dma.Add<InterProcessCommunicator>();
            var ui = dma.Add<Evtalix2DUI>(new { display = DualMonitorApplicationDisplay.Window2D });
            dma.Add<RentadexDMAManager>(new { display = DualMonitorApplicationDisplay.Window2D });
            dma.Add<RentadexUISetup>();
            var app = Build.Node("App");
            app.Add<AppSetup>();
            app.Add<VRMBlocksAPI>();
            Build.Node("EventSystem").Add<EventSystem>();

            var canvas = Build.Node("DMA Canvas");
            BuildToasts(canvas); // enabled before the select page, which shows a toast when enabled
            // Pause and Resume come back through out parameters, because they are needed for the
            // Evtalix2DUI wiring at the end of this method.
            var select = BuildSelectPage(canvas, out var pause, out var resume);
            var login = BuildLoginPage(canvas);
            BuildSettings(canvas);
            BuildPopups(canvas);
            DisplayLink.Build2D(canvas);
            BuildUpdater(canvas);
            AppShell.Views(canvas);
            // These fields are set by name only after every page exists, since each value is an
            // object created above.
            Build.Set(ui, "Canvas", canvas);
            Build.Set(ui, "PauseButton", pause);
            Build.Set(ui, "ResumeButton", resume);
            Build.Set(ui, "loginPage", login);
            Build.Set(ui, "selectPage", select);
        }

        // ---- login ----
        static GameObject BuildLoginPage(GameObject canvas)
        {
            var page = Build.Node("Login Page", canvas);
            var content = Build.Node("Content", page);
            content.Add<VerticalLayoutGroup>();
            var icon = Build.Node("Icon", content).Add<Image>();
            var subtitle = Build.Text("Subtitle", content);
            var title = Build.Text("Title", content);
            var message = Build.Text("Message", content);
            var codeContainer = Build.Node("Code Container", content, active: false);
            var code = Build.Text("Code", codeContainer);
            // ButtonComponents is a nested type of LoginPage that is looked up by name and created
            // through Build.New.
            var buttonType = Build.Nested(typeof(LoginPage), "ButtonComponents");
            // Range(1, 2) makes exactly two slots, "Button 1" and "Button 2". Each slot pairs a
            // button with the TextMeshProUGUI found in its children, which serves as that slot's
            // text.
            var buttons = Enumerable.Range(1, 2).Select(i =>
            {
                var b = Build.Button<MultiGraphicButton>("Button " + i, content, "");
                return Build.New(buttonType, new { button = b, text = b.GetComponentInChildren<TextMeshProUGUI>() });
            }).ToArray();
            var disclaimer = Build.Text("Disclaimer", content, "By logging in you agree to the terms of service.").gameObject;

            var loginPage = page.Add<LoginPage>(new { buttons, icon, subtitle, title, message, disclaimer, codeContainer, codeText = code });
            // The spinner rotates the login icon by angularVelocity (0, 0, -180), and its
            // spinPageTypes is set to the LoggingIn flag.
            icon.gameObject.Add<IconSpinner>(new { loginPage, spinPageTypes = LoginPageTypeFlags.LoggingIn, angularVelocity = new Vector3(0, 0, -180) });
            // The page table, keyed by LoginPageType, is created by reflection from the nested
            // LoginPageDataDictionary type.
            var data = (IDictionary)Build.New(Build.Nested(typeof(LoginPage), "LoginPageDataDictionary"));
            // Page fills one table entry, and a repeated type overwrites the earlier entry. Every
            // subtitle is empty. Each (text, method, arg) tuple becomes a ButtonData that is
            // interactable and whose onClick calls that LoginPage method through Event.
            void Page(LoginPageType type, string t, string m, bool showDisclaimer, params (string text, string method, object arg)[] bs)
                => data[type] = Build.New(Build.Nested(typeof(LoginPage), "PageData"), new
                {
                    title = t, message = m, subtitle = "", disclaimer = showDisclaimer,
                    buttons = bs.Select(b => Build.New(Build.Nested(typeof(LoginPage), "ButtonData"), new
                    {
                        interactable = true, text = b.text, onClick = Event(loginPage, b.method, b.arg),
                    })).ToArray(),
                });
            // The LogIn page is the only one that sets disclaimer to true. LoggingIn and Success
            // get no buttons.
            Page(LoginPageType.LogIn, "Log in", "Log in to your account to start.", true, ("Log in", nameof(LoginPage.InspectorStartLogin), null));
            Page(LoginPageType.LoggingIn, "Logging in", "Confirm this code on the sign-in page.", false);
            Page(LoginPageType.NoAccess, "No access", "This account has no access.", false, ("Log in again", nameof(LoginPage.InspectorStartLogin), null));
            Page(LoginPageType.Error, "Something went wrong", "The login did not complete.", false, ("Try again", nameof(LoginPage.InspectorStartLogin), null));
            // The no-internet page offers Quit instead of a retry, so its one button calls
            // InspectorQuit.
            Page(LoginPageType.NoInternetError, "No internet connection", "Check your connection and start again.", false, ("Quit", nameof(LoginPage.InspectorQuit), null));
            Page(LoginPageType.Success, "Welcome", "You are logged in.", false);
            // The table is attached only after all six entries are in it.
            Build.Set(loginPage, "loginPageData", data);

            // The web view, its Close button and its Open in browser button all sit on the login
            // page. Both buttons start inactive, and WebViewHandler also gets a Device Code text.
            var webView = Build.Node("Web View", page).Add<CanvasWebViewPrefab>();
            var close = Build.Button("Close Web View", page, "Close", null, null);
            var openInBrowser = Build.Button("Open In Browser", page, "Open in browser", null, null);
            close.gameObject.SetActive(false);
            openInBrowser.gameObject.SetActive(false);
            page.Add<WebViewHandler>(new { btnClose = close, btnOpenInBrowser = openInBrowser, webView, deviceCodeText = Build.Text("Device Code", page) });
            return page;
        }

        /// <summary>
        /// Event returns a UnityEvent holding one persistent call to the named method on target.
        /// When argument is left null, no argument value is given.
        /// </summary>
        static UnityEngine.Events.UnityEvent Event(UnityEngine.Object target, string method, object argument = null)
        {
            var e = new UnityEngine.Events.UnityEvent();
            e.AddPersistentCall(target, method, argument);
            return e;
        }

        // ---- the page after login ----
        static GameObject BuildSelectPage(GameObject canvas, out GameObject pause, out GameObject resume)
        {
            var page = Build.Node("Select Page", canvas);
            var list = Build.Node("Character List", page);
            var custom = Scenes.Prefab(CustomCharacterButton);
            // The same custom factory fills both customButtonPrefab and rpmButtonPrefab, so both
            // kinds of entry share one layout.
            list.Add<FensadexButtonContainer>(new { buttonPrefab = Scenes.Prefab(CharacterButton), customButtonPrefab = custom, rpmButtonPrefab = custom });
            var preview = Build.Node("Character Preview", page);
            preview.Add<CharacterPreviewHandler>(new { CharacterText = Build.Text("Name", preview), CharacterImage = Build.Node("Image", preview).Add<Image>() });
            var side = Build.Node("Side Buttons", page);
            // The Settings button gets a SettingsButton component next to its button.
            Build.Button("Settings", side, "Settings", null, null).gameObject.Add<SettingsButton>();
            SideButton(side, "Log Out");
            CustomPage.SideButton(side);
            var controls = Build.Node("Conversation Controls", page);
            pause = Build.Button("Pause", controls, "Pause", null, null).gameObject;
            resume = Build.Button("Resume", controls, "Resume", null, null).gameObject;
            var interrupt = Build.Button("Interrupt", controls, "Interrupt", null, null).gameObject;
            interrupt.Add<InterruptButtonHandler>();
            // Interrupt carries both InterruptButtonHandler and a ButtonIPCMessageSender whose
            // click message is InterruptSpeaking.
            interrupt.Add<ButtonIPCMessageSender>(new { MessageSentOnClick = IpcMessage.InterruptSpeaking });
            // Reset Chat's handler is given ResetChat as its click message.
            Build.Button("Reset Chat", controls, "Reset chat", null, null).gameObject.Add<ResetChatButtonHandler>(new { MessageSentOnClick = IpcMessage.ResetChat });
            var time = Build.Node("Time Left", page);
            // TimeLeftDisplay gets two texts, "Red Time" and "Blue Time".
            time.Add<TimeLeftDisplay>(new { redTime = Build.Text("Red Time", time), blueTime = Build.Text("Blue Time", time) });
            return page;
        }

        /// <summary>
        /// The button's own label is passed as null. The visible label goes into a separate "Text"
        /// child, and GradientButtonController gets that child along with a plain icon and gradient
        /// variants of both.
        /// </summary>
        internal static GameObject SideButton(GameObject parent, string label)
        {
            var b = Build.Button(label, parent, null, null, null).gameObject;
            b.Add<GradientButtonController>(new
            {
                text = Build.Text("Text", b, label).gameObject,
                icon = Build.Node("Icon", b).Add<Image>().gameObject,
                gradientText = Build.Text("Gradient Text", b).gameObject,
                gradientIcon = Build.Node("Gradient Icon", b).Add<Image>().gameObject,
            });
            return b;
        }

        /// <summary>
        /// Builds the settings popup: a Blur node, a vertical Container with account and tier
        /// texts, two labelled toggles, shell controls and a Save button.
        /// </summary>
        static void BuildSettings(GameObject canvas)
        {
            var popup = Build.Node("Settings Popup", canvas);
            var blur = Build.Node("Blur", popup);
            var container = Build.Node("Container", popup);
            container.Add<VerticalLayoutGroup>();
            var account = Build.Text("Account", container);
            var tier = Build.Text("Tier", container);
            var permanent = Build.Node("Permanent Login", container);
            Build.Text("Label", permanent, "Stay logged in");
            Build.Node("Toggle", permanent).Add<Toggle>();
            permanent.Add<PermanentLoginHandler>();
            var listening = Build.Node("Always Listening", container);
            Build.Text("Label", listening, "Always listening");
            // The toggle's ToggleHandler carries two messages: AlwaysListeningOn for on and
            // AlwaysListeningOff for off.
            Build.Node("Toggle", listening).Add<Toggle>().gameObject.Add<ToggleHandler>(new { onMessage = IpcMessage.AlwaysListeningOn, offMessage = IpcMessage.AlwaysListeningOff });
            listening.Add<AlwaysListeningToggleHandler>();
            AppShell.SettingsControls(container);
            var save = Build.Button("Save", container, "Save", null, null).gameObject;
            // The "Permanent Login" node itself, not its Toggle, is passed as permanentHandler.
            popup.Add<SettingsPopUp>(new { popUpContainer = container, blurredBg = blur, saveButton = save, permanentHandler = permanent, txtAccount = account, txtTier = tier });
        }

        // ---- popups, one a PopUpType ----
        static void BuildPopups(GameObject canvas)
        {
            // Builds one SinglePopUp per PopUpType under "PopUps", alongside a BlurPopUp node that
            // starts inactive.
            var root = Build.Node("PopUps", canvas);
            var handler = root.Add<PopUpHandler>();
            Build.Node("BlurPopUp", root, active: false);
            // The array lists the types in enum order with None left out. Later lines index it by
            // (int)PopUpType, so each type's number must equal its position in this filtered list.
            var presets = Enum.GetValues(typeof(PopUpType)).Cast<PopUpType>().Where(t => t != PopUpType.None)
                .Select(t => Popup(root, t.ToString())).ToArray();
            var logout = presets[(int)PopUpType.LogOut];
            logout.Add<LogoutPopup>(new { yesButton = logout.GetComponent<SinglePopUp>().BtnYes.gameObject, noButton = logout.GetComponent<SinglePopUp>().BtnNo.gameObject });
            // buttonAutoClickEvent is set to false on the logout popup only, after LogoutPopup has
            // been given that popup's Yes and No buttons.
            Build.Set(logout.GetComponent<SinglePopUp>(), "buttonAutoClickEvent", false);
            presets[(int)PopUpType.Analytics].Add<AnalyticsPopup>();
            // The SelectCharacter popup's Yes button gets a persistent call to
            // PopUpHandler.OnCharacterLaunch.
            presets[(int)PopUpType.SelectCharacter].GetComponent<SinglePopUp>().BtnYes.onClick.AddPersistentCall(handler, nameof(PopUpHandler.OnCharacterLaunch));
            // The handler receives the whole preset array, so an index into it means the same
            // popup everywhere.
            Build.Set(handler, "popupPresets", presets);
            Texts(presets[(int)PopUpType.LogOut], "Log out?", "You will need to log in again.", "Yes", "No");
            // Passing an empty Yes text hides that button, so Out of time shows only Close.
            Texts(presets[(int)PopUpType.OutOfTime], "You're out of time", "Upgrade your plan to keep talking.", "", "Close");
            Texts(presets[(int)PopUpType.Analytics], "Help us improve", "Share anonymous usage data?", "Yes", "No");
            var still = presets[(int)PopUpType.StillTalking];
            // StillTalkingPopup is added by type name. Its confirm and cancel buttons are the
            // popup's existing Yes and No buttons.
            still.Add("StillTalkingPopup", new { confirmButton = still.GetComponent<SinglePopUp>().BtnYes, cancelButton = still.GetComponent<SinglePopUp>().BtnNo });
            Texts(still, "Are you still there?", "The conversation is paused.", "Keep talking", "Stop");
            AppShell.Popups(presets, handler);
        }

        /// <summary>
        /// Popup adds a SinglePopUp with a title, a subtitle, and Yes and No buttons.
        /// </summary>
        static GameObject Popup(GameObject parent, string name)
        {
            var go = Build.Node(name, parent);
            go.Add<VerticalLayoutGroup>();
            go.Add<SinglePopUp>(new
            {
                TitleText = Build.Text("Title", go),
                SubText = Build.Text("Subtitle", go),
                BtnYes = Build.Button<MultiGraphicButton>("Yes", go, "Yes"),
                BtnNo = Build.Button<MultiGraphicButton>("No", go, "No"),
            });
            // YesText and NoText are assigned after the Add, as the TextMeshProUGUI inside each
            // button.
            var p = go.GetComponent<SinglePopUp>();
            p.YesText = p.BtnYes.GetComponentInChildren<TextMeshProUGUI>();
            p.NoText = p.BtnNo.GetComponentInChildren<TextMeshProUGUI>();
            return go;
        }

        /// <summary>
        /// Texts sets all four labels and shows a button only when its text is not empty. For
        /// example, ("…", "…", "", "Close") hides Yes and shows No with the label Close.
        /// </summary>
        internal static void Texts(GameObject popup, string title, string subtitle, string yes, string no)
        {
            var p = popup.GetComponent<SinglePopUp>();
            p.TitleText.text = title; p.SubText.text = subtitle; p.YesText.text = yes; p.NoText.text = no;
            p.BtnYes.gameObject.SetActive(yes != "");
            p.BtnNo.gameObject.SetActive(no != "");
        }

        /// <summary>
        /// Makes one toast per ToastType except None, named after the type, and hands all of them
        /// to ToastManager in enum order.
        /// </summary>
        static void BuildToasts(GameObject canvas)
        {
            var root = Build.Node("Toasts", canvas);
            var toasts = Enum.GetValues(typeof(ToastManager.ToastType)).Cast<ToastManager.ToastType>()
                .Where(t => t != ToastManager.ToastType.None).Select(t =>
                {
                    var toast = Build.Node(t.ToString(), root);
                    toast.Add<HorizontalLayoutGroup>();
                    // UpgradeBridge is handed to AppShell.UpgradeToast. Every other type gets a
                    // ToastHandler whose text starts as the type's name.
                    if (t == ToastManager.ToastType.UpgradeBridge) AppShell.UpgradeToast(toast);
                    else toast.Add<ToastHandler>(new { m_TextMeshPro = Build.Text("Text", toast, t.ToString()) });
                    return toast;
                }).ToArray();
            root.Add<ToastManager>(new { toasts });
        }

        /// <summary>The update checker: the system, its listener window and the progress window on one object.</summary>
        static void BuildUpdater(GameObject canvas)
        {
            // The Game Title text is built here together with the updater, although it is a
            // separate node on the canvas.
            var title = Build.Node("Game Title", canvas);
            title.Add<GameTitleText>(new { text = Build.Text("Text", title) });
            var updater = Build.Node("Updater", canvas);
            // The Update Window and Update Progress nodes both start inactive.
            var window = Build.Node("Update Window", canvas, active: false);
            var prompt = Build.Text("Text", window);
            var progress = Build.Node("Update Progress", canvas, active: false);
            // The progress bar is a Filled image that starts with a fill amount of 0.
            var bar = Build.Node("Progress Bar", progress).Add<Image>(new { m_Type = Image.Type.Filled, m_FillAmount = 0f });
            var message = Build.Text("Message", progress);
            var no = Build.Button("No Button", progress, "Cancel", null, null);
            // The progress window's Cancel button starts hidden.
            no.gameObject.SetActive(false);
            var progressWindow = progress.Add<UpdateProgressWindow>(new { progressBar = bar, message, noButton = no });
            var fade = Build.Node("Screen Fade", canvas, active: false);
            // The fade image is black with alpha 0, so the inactive Screen Fade node starts fully
            // transparent.
            var fadeImage = fade.Add<Image>(new { m_Color = new Color(0, 0, 0, 0) });

            // The downloader, the check window and the update system share the Updater object, and
            // the system is given the downloader.
            var downloader = updater.Add<GameVersionDownloader>();
            var checkWindow = updater.Add<GameUpdateCheckWindow>(new
            {
                window, text = prompt, progressWindow, screenFadeCanvas = fade, screenFadeImage = fadeImage,
            });
            updater.Add<GameUpdateSystem>(new { gameVersionDownloader = downloader });
            // The window's two buttons come last because their clicks target checkWindow: Update
            // calls InspectorStartUpdate and Not now calls Hide.
            Build.Button("Update Button", window, "Update", checkWindow, nameof(GameUpdateCheckWindow.InspectorStartUpdate));
            Build.Button("Not Now Button", window, "Not now", checkWindow, nameof(GameUpdateCheckWindow.Hide));
        }
    }
}
