/*
 * Drives the 2D window's character flow. A selection either starts the display executable through
 * RentadexDMAManager or, if that fails, loads the character's scene additively into this process.
 * Progress and control are exchanged as IpcMessage values in both directions. The instance keeps
 * the requested, shown and previous character names together with two flags, and
 * UpdatePauseResumeUI turns those flags into Pause/Resume button visibility. The static scene
 * helpers (UnLoadAsyncScene, SafteLoadAsyncScene, LoadAsyncScene) are shared with EvtalixLKG.
 * Preset characters load a named scene through SceneManager; custom characters are numeric ids
 * that share one addressable scene and get their persona sent as JSON. A separate customization
 * page is instantiated from addressables, and OnCloseCustomPage tears it down.
 */
using MireVio;
using MireVio.Blocks;
using MireVio.DualMonitorApplication;
using ReadyPlayerMe;
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MireVio.Rentadex;
using MireVio.Rentadex.UI;
using MireVio.Rentadex.Customization;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using Unity.Services.RemoteConfig;

public class Evtalix2DUI : RentadexDMAIPC
{
    private RentadexDMAManager manager;

    [SerializeField]
    private GameObject Canvas;
    public GameObject PauseButton;
    public GameObject ResumeButton;
    public GameObject loginPage;
    public GameObject selectPage;
    public static UnityAction onConnectFailed;
    public static UnityAction OnFensadexEmpty;
    /// <summary>
    /// Set only while SafteLoadAsyncScene runs. Load2DScene returns at once while it is true, so a
    /// second 2D load requested mid-load is dropped rather than queued.
    /// </summary>
    public static bool isSceneLoading = false;

    // string to store currently requested character
    string currentRunningCharacter = "";

    // string to store currently loaded character
    string current2DCharacter = "";

    // string to store previously requested character
    string prevCharacter = "";

    // string to store currently requested character
    public string CurrentRunningCharacter
    {
        get { return currentRunningCharacter; }
    }

    /// <summary>
    /// The two flags pick the button state in UpdatePauseResumeUI: not loaded hides both buttons,
    /// loaded and playing shows Pause, and loaded but paused shows Resume.
    /// </summary>
    private bool isCharacterLoaded = false;
    private bool isConversationPlaying = false;

    private ToastManager toastManager;

    public override void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // While the render-texture view is fullscreen, Escape is only forwarded as
            // OnEscapePressed, and the return keeps IPCQuit from running.
            if (CameraSwitcher.instance && CameraSwitcher.IsRTFullScreen)
            {
                IpcSendMessage(IpcMessage.OnEscapePressed);
                return;
            }

            IPCQuit();
        }
    }

    /// <summary>
    /// Guards the one-time launch of the saved character in the LaunchCustomCharacter case. It
    /// starts true when the saved launch option is "None", so nothing is launched automatically
    /// then.
    /// </summary>
    private bool isStarted = false;

    private void Start()
    {
        toastManager = FindObjectOfType<ToastManager>();
        manager = RentadexDMAManager.instanceL;
        PopUpHandler.OnCharacterSelect += OnCharacterSelected;
    
        TimeLeftDisplay.OnTimeOut += OnTimeOut;
        TimeLeftDisplay.OnTimeBack += OnTimeBack;

        OnMessageReceived += MessageReceived;
        OnMessageEvent += MessageEvent;

        // remove any existing listeners
        PauseButton.GetComponent<Button>().onClick.RemoveAllListeners();
        ResumeButton.GetComponent<Button>().onClick.RemoveAllListeners();

        // Because the listeners were cleared just above, each button ends up with exactly one
        // handler even if it already carried listeners.
        PauseButton.GetComponent<Button>().onClick.AddListener(PauseConversation);
        ResumeButton.GetComponent<Button>().onClick.AddListener(ResumeConversation);
        UpdatePauseResumeUI();

        // Exceeding usage only sends a message. An unauthorized response sends the auth error,
        // reopens the login page and then announces the logout.
        RentadexUser.OnRentadexUsageExceeded += () => IpcSendMessage(IpcMessage.OnUsageExceeded);
        RentadexUser.OnUnauthorizedAccess += () =>
        {
            IpcSendMessage(IpcMessage.OnRentadexAuthError);
            loginPage.gameObject.SetActive(true);
            IpcSendMessage(IpcMessage.OnLogout);
        };

        LoginPage.onLogin += HideLogInPage;

        if (LaunchOnStartToggleHandler.savedOption == "None")
        {
            isStarted = true;
        }
    }

    private void HideLogInPage()
    {
        loginPage.SetActive(false);
    }

    private void OnTimeOut()
    {
        // An empty currentRunningCharacter means no character is requested, so timeouts and their
        // return are ignored.
        if (currentRunningCharacter!= "")
            PauseConversation();
    }

    private void OnTimeBack()
    {
        // Only the Resume button is shown here; the conversation stays paused until the user
        // presses it.
        if (currentRunningCharacter != "")
            ResumeButton.SetActive(true);
    }
    public override void OnDestroy()
    {
        base.OnDestroy();

        // The events are static, so unsubscribing here keeps them from calling into a destroyed
        // instance.
        PopUpHandler.OnCharacterSelect -= OnCharacterSelected;
        TimeLeftDisplay.OnTimeOut -= OnTimeOut;
        TimeLeftDisplay.OnTimeBack -= OnTimeBack;
        OnMessageReceived -= MessageReceived;
        OnMessageEvent -= MessageEvent;

        LoginPage.onLogin -= HideLogInPage;
    }

    /// <summary>
    /// Handles messages raised through OnMessageEvent. As an async void method, the cases that
    /// await (DeleteCharacter, ExitCreation/ExitEdit, LaunchCustomCharacter) finish after the
    /// caller has already returned.
    /// </summary>
    public async void MessageEvent(IpcMessage message, string data = null)
    {
        switch (message)
        {
            case IpcMessage.ResumeConversation:
                // These two cases only mirror the state into the buttons. The buttons themselves
                // only send the requests, through PauseConversation and ResumeConversation.
                isConversationPlaying = true;
                UpdatePauseResumeUI();
                break;
            case IpcMessage.PauseConversation:
                isConversationPlaying = false;
                UpdatePauseResumeUI();
                break;
            case IpcMessage.OnDisconnect:
                OnPopupDisconnectClick();
                break;
            case IpcMessage.On2DSceneReady:
                ResumeConversation();
                break;

            case IpcMessage.OnUsageExceeded:
                Debug.Log("PauseConversation OnUsageExceeded");
                PauseConversation();
                break;
            case IpcMessage.ExitRentadex:
                ExitRentadex();
                break;
            case IpcMessage.UnloadCharacter:
                ExitConversation();
                break;

            case IpcMessage.LaunchCustomPage:
                LaunchCustomPage();
                break;
            case IpcMessage.DeleteCharacter:
                try
                {
                    // double.Parse sits inside the try, so null or non-numeric data also ends in
                    // the catch and reports CharacterDeleteFail.
                    await RentadexUser.DeleteCharacter(double.Parse(data));
                    OnCloseCustomPage();
                    ToastManager.ShowToastEvent.Invoke(ToastManager.ToastType.RentadexDeleted);

                    RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.CharacterDeleteSuccess);
                }
                catch (Exception e)
                {
                    Debug.LogError("Failed to delete character " +e.Message);
                    RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.CharacterDeleteFail);
                }
                break;
            case IpcMessage.EditCharacter:
                // The data is the character id as text, for example "42" opens character 42 in
                // editing mode.
                LaunchCustomPage(double.Parse(data));
                break;

            case IpcMessage.CharacterCreateSuccess:
            case IpcMessage.CharacterUpdateSuccess:
            case IpcMessage.CharacterDeleteSuccess:
                OnCloseCustomPage();
                break;
            case IpcMessage.ExitCreation:
            case IpcMessage.ExitEdit:
                // The page's own closing work is awaited before OnCloseCustomPage releases it, so
                // customPage must still be set when these messages arrive.
                await customPage.GetComponent<CustomPageHandler>().OnClosing();
                OnCloseCustomPage();
                break;

            case IpcMessage.LaunchCustomCharacter:
                if (!isStarted)
                {
                    // Waits for the UI connection task before selecting the saved option;
                    // isStarted is set only after that selection.
                    await RentadexUISetup.connectTcs.Task;
                    Debug.Log("wait for ui dancing");
                    OnCharacterSelected(LaunchOnStartToggleHandler.savedOption);

                   isStarted = true;
                }
                break;


            case IpcMessage.OnLogout:
                // Only a logged-in user is logged out; OnLogout repeats this check itself.
                if (MireVioUser.IsLoggedIn)
                {
                    Debug.Log("log out");
                    IpcSendMessage(IpcMessage.OnRentadexAuthError);
                    StartCoroutine(OnLogout());
                }
                break;
        }
    }

    public static async void OnDeleteCharacterClicked(double characterId)
    {
        // Asks the user for confirmation. The id then travels as its ToString text, which the
        // DeleteCharacter case of MessageEvent parses back with double.Parse.
        bool confirmDelete = await PopUpHandler.WaitForConfirmationAsync("Delete Fensadex?", "Deleting this Fensadex will remove the character from selection and open up a new slot for custom creation.");
        Debug.Log($"cancel delete response: {confirmDelete}");

        if (confirmDelete)
        {
            RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.DeleteCharacter, characterId.ToString());
        }
    }

    private void ExitConversation()
    {
        // The display process is killed first, then any in-process 2D scene is unloaded. All
        // character state is cleared, so the next StartLkgAndLoad2DScene finds no previous
        // character to unload.
        ForceLkgExeKill();

        IpcSendMessage(IpcMessage.OnLkgUnloadCharacter);
        StartCoroutine(UnloadCurrent2DScene());

        prevCharacter = "";
        currentRunningCharacter = "";
        isCharacterLoaded = false;
        isConversationPlaying = false;
        UpdatePauseResumeUI(); 
    }

    private void ExitRentadex()
    {
        ExitConversation();
        SpeechRecognition speechRecognition = FindObjectOfType<SpeechRecognition>();
        // When a speech recognizer exists, the quit waits for it to stop, and the return keeps
        // Application.Quit from running before that.
        if (speechRecognition != null)
        {
            WaitForSpeechRecognitionStopThenQuit(speechRecognition);
            return;
        }

        Application.Quit();
    }

    public async void WaitForSpeechRecognitionStopThenQuit(SpeechRecognition speechRecognition)
    {
        await speechRecognition.StopRecognition();
        Application.Quit();
    }
   
    /// <summary>
    /// Handles messages raised through OnMessageReceived.
    /// </summary>
    public void MessageReceived(IpcMessage message, string data = null)
    {
        switch (message)
        {
            case IpcMessage.OnUsageExceeded:
                Debug.Log("PauseConversation OnUsageExceeded");
                PauseConversation();
                break;
            case IpcMessage.OnLkgQuit:
                // Dropping the process reference marks the display program as gone, which OnLogout
                // checks before sending unload and kill.
                manager.Process = null;
                break;
            case IpcMessage.OnLkgReady:
                Debug.Log("lkg ready now " + currentRunningCharacter);
                // The character is sent again once the display program reports ready, which covers
                // a LoadCharacter sent while it was still starting.
                IpcSendMessage(IpcMessage.LoadCharacter, currentRunningCharacter);
                Analytics.ConnectedToMireVio();
                break;
            case IpcMessage.OnLkgLoadCharacterReady:
                ResumeConversation();
                isCharacterLoaded = true;
                isConversationPlaying = true;
                UpdatePauseResumeUI();

                // Numeric names are custom character ids, and for those the persona is sent with
                // isLKG true. For example "17" parses to 17, while a preset name fails TryParse
                // and is skipped.
                if (double.TryParse(currentRunningCharacter, out double id))
                {
                    SetupCustomCharater(id, isLKG: true);
                }
                break;
            case IpcMessage.ExitRentadex:
                ExitRentadex();
                break;
            case IpcMessage.LoadCharacter:
                break;
        }
    }

    /// <summary>
    /// The order is: unload the 2D scene, unload the character and kill the display process if one
    /// is tracked, then log out and show the login page.
    /// </summary>
    public IEnumerator OnLogout()
    {
        if (!MireVioUser.IsLoggedIn)
        {
            Debug.LogWarning("cant logout users that is not logged in");
            yield break;
        }
        Debug.Log("logging out");
        yield return UnloadCurrent2DScene();
        if (manager.Process != null)
        {
            IpcSendMessage(IpcMessage.OnLkgUnloadCharacter);
            ForceLkgExeKill();
        }
        manager.Process = null;
        MireVioUser.LogOut();
        loginPage.SetActive(true);
    }

    void OnCharacterSelected(string characterName)
    {
        isCharacterLoaded = false;
        string dmaType = "2D";

        // dmaType stays "2D" unless a display is attached, in which case it is the first display's
        // device type as text. It is used only for analytics.
        if (LKGDisplaySystem.LKGDisplayCount > 0)
        {
            var deviceType = LKGDisplaySystem.Get(0).calibration.GetDeviceType();
            dmaType = deviceType.ToString();
        }

        //case 1: selected premade characters; launch a separate exe; wait .. and send id to unity
        if (RentadexUser.isPresetCharacter(characterName))
        {
            prevCharacter = currentRunningCharacter;
            currentRunningCharacter = characterName;
            // The display program is started only when it is not already running. LoadCharacter is
            // sent either way, and OnLkgReady sends it again once a freshly started program is
            // ready.
            if (!isDualMonitorAppRunning)
            {
                StartCoroutine(StartLkgAndLoad2DScene());
            }
            IpcSendMessage(IpcMessage.LoadCharacter, currentRunningCharacter);
            Analytics.CharacterSelected(characterName, false, dmaType);
            return;
        }

        //case 2: selected custome character; launch exe and send persona info; launch 2D scene
        if (double.TryParse(characterName, out double id) && RentadexUser.isCustomCharacterValid(id))
        {
            Analytics.CharacterSelected(RentadexUser.GetCharacterById(id).Name, true, dmaType);
            prevCharacter = currentRunningCharacter;
            currentRunningCharacter = characterName;
            if (!isDualMonitorAppRunning)
            {
                StartCoroutine(StartLkgAndLoad2DScene());
            }
            IpcSendMessage(IpcMessage.LoadCharacter, currentRunningCharacter);
            return;
        }

        // For an unknown name, prevCharacter is cleared while currentRunningCharacter keeps its
        // old value, and both the 2D scene and the display process are shut down.
        prevCharacter = "";

        Debug.LogError("Invalid character " + characterName);
        StartCoroutine(UnloadCurrent2DScene());
        ForceLkgExeKill();
    }

    private void ForceLkgExeKill()
    {
        manager.CloseProcess();
        // Clearing the flag makes the next selection start the executable again.
        isDualMonitorAppRunning = false;
    }

    private IEnumerator StartLkgAndLoad2DScene()
    {
        UpdatePauseResumeUI(); // disable buttons until loading is done.
        
        // Removes the previous character's scene first. If StartMireVioExe returns false, the
        // requested character is shown in this process instead.
        yield return UnLoadAsyncScene(prevCharacter);

        if (!manager.StartMireVioExe())
        {
            Debug.LogWarning("couldn't initialize LKGDisplay.exe, falling back to 2D scene");
            yield return Load2DScene();
        }
    }

    /// <summary>
    /// Preset names map through RentaDexcenes. Every other name gets the single key from
    /// GetSceneKey, the same key LoadSceneFromAddressable loads.
    /// </summary>
    public static string GetSceneName(string characterName)
    {
        if (RentadexUser.RentaDexcenes.ContainsKey(characterName))
        {
            return RentadexUser.RentaDexcenes[characterName];
        }

        return RentadexUser.GetSceneKey();
    }

    /// <summary>
    /// Unloads whatever 2D scene is shown, loads the requested one with the hologram camera
    /// disabled, and only then records it in current2DCharacter, so UnloadCurrent2DScene knows what
    /// to remove.
    /// </summary>
    private IEnumerator Load2DScene()
    {
        Debug.Log("isSceneLoading" + isSceneLoading);
        if (isSceneLoading)
        {
            yield break;
        }
        UpdatePauseResumeUI(); // disable buttons until loading is done.
        Debug.Log("loaded 2d scene, and turn button on");
        yield return SafteLoadAsyncScene(current2DCharacter, currentRunningCharacter, true);
        current2DCharacter = currentRunningCharacter;
        IpcSendMessage(IpcMessage.On2DSceneReady, GetSceneName(currentRunningCharacter));
        isCharacterLoaded = true;
        isConversationPlaying = true;
        UpdatePauseResumeUI();
    }

    private IEnumerator UnloadCurrent2DScene()
    {
        // current2DCharacter is cleared before the first yield, so a second call made during the
        // unload finds it empty and does nothing.
        if (current2DCharacter != "")
        {
            string tmpChar = current2DCharacter;
            current2DCharacter = "";
            yield return UnLoadAsyncScene(tmpChar);
            IpcSendMessage(IpcMessage.On2DSceneUnloaded, GetSceneName(current2DCharacter));
            isCharacterLoaded = false;
            isConversationPlaying = false;
            UpdatePauseResumeUI();
        }
    }
   

    /// <summary>
    /// Only one addressable scene is tracked, shared by all custom characters. On a failed load it
    /// keeps its previous value.
    /// </summary>
    private static SceneInstance addressableSceneInstance;
    /// <summary>
    /// An empty name does nothing. Preset scenes are unloaded by name, and the coroutine waits for
    /// that unload. The addressable scene's unload is started without being waited on, and an
    /// exception from it is only logged.
    /// </summary>
    public static IEnumerator UnLoadAsyncScene(string characterName)
    {
        if (characterName != "")
        {
            instance.IpcSendMessage(IpcMessage.On2DSceneUnloaded, GetSceneName(characterName));
            Debug.Log($"Unload character {characterName}");
            if (!RentadexUser.isPresetCharacter(characterName))
            {
                if (addressableSceneInstance.Scene.isLoaded)
                {
                    Debug.Log("unload addressableSceneInstance");
                    try
                    {
                        Addressables.UnloadSceneAsync(addressableSceneInstance, true);
                    }
                    catch(Exception e)
                    {
                        Debug.LogError(e);
                    }
                }
                else
                {
                    Debug.Log(" addressableSceneInstance is not loaded, no need to unload");
                }
            }
            else
            {
                string sceneName = GetSceneName(characterName);

                if (SceneManager.GetSceneByName(sceneName).isLoaded)
                {
                    Debug.Log("unload scene starts " + characterName);
                    AsyncOperation asyncLoad = SceneManager.UnloadSceneAsync(sceneName);
                    while (asyncLoad != null && !asyncLoad.isDone)
                    {
                        yield return null;
                    }
                    Debug.Log("unload scene ends " + characterName);
                }
            }
        }
    }

    /// <summary>
    /// isSceneLoading stays true through both steps, and the unload always runs before the load.
    /// </summary>
    public static IEnumerator SafteLoadAsyncScene(string prevCharacter, string currentCharacter, bool disableHologramCamera = false)
    {
        isSceneLoading = true;
        yield return UnLoadAsyncScene(prevCharacter);
        yield return LoadAsyncScene(currentCharacter, disableHologramCamera);
        isSceneLoading = false;
    }

    private static IEnumerator LoadSceneFromAddressable(string characterName)
    {
        // The key comes from GetSceneKey rather than from the character, and the scene activates
        // on load with priority 100.
        AsyncOperationHandle<SceneInstance> loadOp = Addressables.LoadSceneAsync(RentadexUser.GetSceneKey(), LoadSceneMode.Additive, true, 100);

        while (loadOp.PercentComplete < 1f && !loadOp.IsDone)
        {
            yield return null;
        }

        // The result is stored only on success, so UnLoadAsyncScene's isLoaded check decides
        // whether there is anything to unload.
        if (loadOp.Status == AsyncOperationStatus.Succeeded)
        {
            addressableSceneInstance = loadOp.Result;
        }
        // The persona is sent here in the display process, and in the 2D window when it shows the
        // scene itself; with the display process running the 2D window sends it after
        // OnLkgLoadCharacterReady instead.
        if ((instance.display == DualMonitorApplicationDisplay.MireVio || !instance.isDualMonitorAppRunning) && double.TryParse(characterName, out var characterId))
        {
            SetupCustomCharater(characterId, isLKG: false);
        }
    }

    /// <summary>
    /// An empty name returns before the camera step. A preset whose scene name is empty also
    /// returns early.
    /// </summary>
    public static IEnumerator LoadAsyncScene(string characterName, bool disableHologramCamera = false)
    {
        if (characterName == "")
        {
            yield break;
        }
        if (!RentadexUser.isPresetCharacter(characterName))
        {
            Debug.Log("load addressable scene for" + characterName);
            yield return LoadSceneFromAddressable(characterName);
        }
        else
        {
            string sceneName = GetSceneName(characterName);
            if (sceneName == "")
            {
                yield break;
            }
            AsyncOperation asyncLoad = null;
            try
            {
                Debug.Log("load scene starts " + sceneName);
                asyncLoad = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if (asyncLoad != null)
            {
                while (!asyncLoad.isDone)
                {
                    yield return null;
                }
                Debug.Log("load scene ends " + sceneName + (HologramCamera.Instance != null).ToString());
            }
        }

        // Only the 2D window's Load2DScene passes true; the display process keeps its hologram
        // camera.
        if (disableHologramCamera)
        {
            if (HologramCamera.Instance)
            {
                HologramCamera.Instance.gameObject.SetActive(false);
            }
        }
    }


    public void UpdatePauseResumeUI()
    {
        if (!isCharacterLoaded)
        {
            PauseButton.SetActive(false);
            ResumeButton.SetActive(false);
            return;
        }
        if (isConversationPlaying)
        {
            PauseButton.SetActive(true);
            ResumeButton.SetActive(false);
        }
        else
        {
            PauseButton.SetActive(false);
            ResumeButton.SetActive(true);
        }
    }

    /// <summary>
    /// Only sends the request. Button state changes in the ResumeConversation and PauseConversation
    /// cases of MessageEvent.
    /// </summary>
    public void ResumeConversation()
    {
        IpcSendMessage(IpcMessage.ResumeConversation);
    }

    public void PauseConversation()
    {
        IpcSendMessage(IpcMessage.PauseConversation);
    }

    public void OnPopupConnectClick()
    {
        // The 2D scene is unloaded only once the display program starts, so a failed connect keeps it.
        if (RentadexDMAManager.instanceL?.StartMireVioExe() == true)
            StartCoroutine(UnloadCurrent2DScene());
    }

    public void OnPopupDisconnectClick()
    {
        // Stops the display program and then shows the current character in this process.
        // Load2DScene does nothing if a scene load is already running.
        IpcSendMessage(IpcMessage.QuitLkgApp);
        ForceLkgExeKill();
        Debug.Log("disconnect and load 2d scene " + currentRunningCharacter);
        StartCoroutine(Load2DScene());
        Analytics.DisconnectedFromMireVio();
    }

    /// <summary>
    /// Builds the JSON persona message for a custom character. A missing persona is logged, but the
    /// message is still sent with it null.
    /// </summary>
    private static async void SetupCustomCharater(double id, bool isLKG)
    {
        RentadexCharacters customCharacter = RentadexUser.GetCharacterById(id);

        var persona = RentadexUser.GetPersona(customCharacter);

        // The doc id is narrowed to int before it goes into the message.
        int docID = (int)RentadexUser.GetDocIDByCharacterId(id);

        if (persona == null)
        {
            Debug.LogError("cant find persona for character " + id);
        }

        // Without an avatar id the message carries "-1", an empty URL, the VRM type and default
        // settings; with one, these come from AvatarRead.
        double avatarId = -1;
        string avatarUrl = "";
        RentadexModelsReadResponseModel_type avatarType = RentadexModelsReadResponseModel_type.VRM;
        AvatarSettings avatarSettings = new();
        if (customCharacter.Avatar_id.HasValue)
        {
            avatarId = (double)customCharacter.Avatar_id;
            (_, _, avatarUrl, _, avatarType, avatarSettings, _) = await VRMBlocksAPI.instance.AvatarRead((int)avatarId);
        }

        string data = JsonConvert.SerializeObject(new ModelPersona(customCharacter.SceneId, avatarId.ToString(), customCharacter.EnvironmentID, persona, docID, avatarUrl, avatarType, avatarSettings));
        Debug.Log(id + "send persona " + data);

        RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.SetModelAndPersona, data);
    }

    /// <summary>
    /// Set only while the instantiated page exists. LoadPage and LoadCustomizationTemplateScene
    /// treat it becoming null as the page having been closed.
    /// </summary>
    [SerializeField]
    private GameObject customPage = null;
    private SceneInstance customTemplateSceneInstance;
    /// <summary>
    /// LoadPage never clears this, and only OnCloseCustomPage resets it, so a second launch before
    /// closing is refused.
    /// </summary>
    private Coroutine loadPageCoroutine = null;

    /// <summary>
    /// Load custom character creation page.
    /// </summary>
    /// <param name="id">Unblocks character and loads editing mode. Pass -1 if creating a new character.</param>
    private void LaunchCustomPage(double id = -1)
    {
        // The running conversation and its scenes are shut down before the page loads.
        ExitConversation();
        if (loadPageCoroutine == null)
        {
            loadPageCoroutine = StartCoroutine(LoadPage(id));
        }
        else
        {
            Debug.LogWarning("A page is already open. Not opening page additively.");
        }
    }

    /// <summary>
    /// Closes the custom character creation page and releases addressables. Not an IPC call.
    /// </summary>
    private async void OnCloseCustomPage()
    {
        // let everyone know we're done here
        RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.UnloadCharacter);

        // unload custom character
        if (customPage != null)
        {
            IpcSendMessage(IpcMessage.On2DSceneUnloaded);
            Addressables.Release(customPage);
            customPage = null;
        }
        else if (loadPageCoroutine != null)
        {
            StopCoroutine(loadPageCoroutine);
        }
        // Cleared in both branches so the next LaunchCustomPage can start a load.
        loadPageCoroutine = null;

        // stop speech recognition
        SpeechRecognition speechRecognition = FindObjectOfType<SpeechRecognition>();
        if (speechRecognition != null)
        {
            await speechRecognition.StopRecognition();
        }

        //stop speech synthesis
        SpeechSynthesis speechSynthesis = FindObjectOfType<SpeechSynthesis>();
        if (speechSynthesis != null)
        {
            speechSynthesis.StopAllCoroutines();
        }

        //unload Template Scene
        if (customTemplateSceneInstance.Scene.isLoaded) {
            Addressables.UnloadSceneAsync(customTemplateSceneInstance, true);
        }
    }

    /// <summary>
    /// Loads custom creation addressables.
    /// </summary>
    /// <param name="id">Unblocks character and loads editing mode. Pass -1 if creating a new character.</param>
    private IEnumerator LoadPage(double id = -1) {
        // Makes up to 10 load attempts. For example, a page that instantiates on the third try
        // leaves tryCount at 3 and goes on to the template scene.
        int tryCount = 0;
        while (customPage == null && tryCount < 10)
        {
            yield return LoadPrefab(id);
            tryCount++;
        }

        if (customPage == null)
        {
            Debug.LogError("Failed to load customization page");
            yield break;
        }

        // load in customization template 
        yield return LoadCustomizationTemplateScene();
        yield return null;

        // check if cancelled loading page during loading
        if (customPage == null) { yield break; }

        // add update customization fields
        CustomPageHandler pageHandler = customPage.GetComponent<CustomPageHandler>();

        if (pageHandler == null)
        {
            Debug.LogError("Can't find CustomPageHandler for initing");
            yield break;
        }

        if (id >= 0) // i.e. anything other than the default value
        {
            RentadexCharacters character = RentadexUser.GetCharacterById(id);

            // An id with no matching character falls back to create mode.
            if (character == null)
            {
                Debug.LogError("Can't find character by id " + id);
                pageHandler.InitCreate();
                yield break;
            }

            pageHandler.InitExistingFields(character);
        }
        else
        {
            pageHandler.InitCreate();
        }
    }

    /// <summary>
    /// Loads Custom Creation prefab. Prefab loaded under Fensadex UI.
    /// </summary>
    /// <param name="id">Editing character if int given. Pass -1 if creating a new character.</param>
    private IEnumerator LoadPrefab(double id = -1)
    {
        string key = "CustomizationPage";
        // load in custom creation prefab
        AsyncOperationHandle<GameObject> handle = Addressables.LoadAssetAsync<GameObject>(key);
        yield return handle;
        if (handle.Status == AsyncOperationStatus.Succeeded)
        {
            AsyncOperationHandle<GameObject> prefabHandle = Addressables.InstantiateAsync(key, selectPage.transform, false);
            yield return prefabHandle;

            // The instance is stored once instantiation has finished; only a failed one leaves
            // customPage null for LoadPage to try again.
            if (prefabHandle.Status == AsyncOperationStatus.Succeeded)
            {
                customPage = prefabHandle.Result;
            }
        }
    }

    /// <summary>
    /// Loads template scene to init dropdowns for voice and mats. Additive.
    /// </summary>
    private IEnumerator LoadCustomizationTemplateScene()
    {
        string setPath = "CustomizationTemplate";

        // Reads the bar from the page before loading; it is hidden again once the loop ends.
        GameObject progressBar = customPage.GetComponent<CustomPageHandler>().ProgressBar;
        progressBar.SetActive(true);

        AsyncOperationHandle<SceneInstance> loadOp = Addressables.LoadSceneAsync(setPath, LoadSceneMode.Additive);

        // The loop also stops when customPage becomes null, that is when the page is closed
        // mid-load.
        while (loadOp.PercentComplete < 1f && !loadOp.IsDone && customPage != null)
        {
            // The "Fill" child is looked up again on every frame.
            progressBar.transform.Find("Fill").GetComponent<Image>().fillAmount = loadOp.PercentComplete;
            yield return null;
        }

        // The page, and its bar with it, is gone when it was closed mid-load.
        if (progressBar != null) progressBar.SetActive(false);

        if (loadOp.Status == AsyncOperationStatus.Succeeded)
        {
            customTemplateSceneInstance = loadOp.Result;
        }
    }
}
