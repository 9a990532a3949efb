/*
 * Runs the display-side window. On Start it sends OnLkgReady, and it then loads whichever
 * character arrives with LoadCharacter through Evtalix2DUI's static scene helpers, answering with
 * OnLkgLoadCharacterReady. A loading overlay is shown on Start and on each load. For presets it is
 * hidden right after the load, for custom characters when ModelSwitcher.LoadFinish fires. Quit
 * messages end the application, or unload the scene in the Editor, and quitting sends OnLkgQuit
 * back.
 */
using MireVio;
using MireVio.DualMonitorApplication;
using ReadyPlayerMe;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class EvtalixLKG : RentadexDMAIPC
{
    private LoadingManager loadingManager;

    // Required for macOS to get mic access from the LKG window.
    [DllImport("libWindowController", EntryPoint = "request_mic_access_synchronous")]
    public static extern bool RequestMicAccessSynchronous();
    private void Awake()
    {
        base.Awake();
        // LoadFinish is subscribed here in Awake, before Start sends OnLkgReady.
        loadingManager = FindObjectOfType<LoadingManager>();
        ModelSwitcher.LoadFinish += OnLoadFinish;
       
    }

    private void Start()
    {
        loadingManager.EnableLoading("Loading", LoadingManager.LoadingType.Default, true, false);
        // The handler is attached before OnLkgReady is sent, so the LoadCharacter that the 2D
        // window answers with finds it in place.
        OnMessageReceived += MessageReceived;
        IpcSendMessage(IpcMessage.OnLkgReady);

        MireVio.Blocks.RentadexUser.OnRentadexUsageExceeded += OnUsageExceeded;

        MireVio.Blocks.RentadexUser.OnUnauthorizedAccess += OnRentadexAuthError;

        // request mic access on mac
        if (!RequestMicAccessSynchronous())
        {
            Debug.LogError("macOS mic access failed");
        }

  
    }

    void OnUsageExceeded() => IpcSendMessage(IpcMessage.OnUsageExceeded);

    void OnRentadexAuthError() => IpcSendMessage(IpcMessage.OnRentadexAuthError);

    private void OnLoadFinish()
    {
        loadingManager.DisableLoading();
    }

    public void MessageReceived(IpcMessage message, string data = null)
    {
        switch (message)
        {
            case IpcMessage.OnMicrophoneChanged:
                MicrophoneSettings.DefaultMicrophoneUID = data;
                break;
            case IpcMessage.LoadCharacter:
                // A LoadCharacter without data throws here.
                if (data == null)
                    throw new Exception("Missing data object");

                string characterName = (string)data;
                // Preset or not, a repeated name is ignored. A new name becomes currentCharacter
                // and the old one moves to preCharacter so SafteLoadAsyncScene can unload it.
                if (MireVio.Blocks.RentadexUser.RentaDexcenes.ContainsKey(characterName))
                {
                    if (characterName != currentCharacter)
                    {
                        preCharacter = currentCharacter;
                        currentCharacter = characterName;
                        StartCoroutine(LoadWithSceneReadyMsg());
                    }
                }
                else if (characterName != currentCharacter)
                {
                    preCharacter = currentCharacter;
                    currentCharacter = characterName;
                    StartCoroutine(LoadWithSceneReadyMsg());
                }
                break;
            
            case IpcMessage.QuitLkgApp:
            case IpcMessage.ExitRentadex:
            case IpcMessage.quit:
                // Application.Quit has no effect in the Editor, so there the current scene is
                // unloaded instead.
                if (!Application.isEditor)
                    Application.Quit();
                else
                    StartCoroutine(Evtalix2DUI.UnLoadAsyncScene(currentCharacter));
                break;
        }
    }

    IEnumerator SceneUnload()
    {
        yield return Evtalix2DUI.UnLoadAsyncScene(currentCharacter);
        IpcSendMessage(IpcMessage.OnLkgUnloadCharacter);
    }

    IEnumerator LoadWithSceneReadyMsg()
    {
        loadingManager.EnableLoading("Loading", LoadingManager.LoadingType.Default, true, false);
        // The hologram camera is left enabled here because no disable flag is passed.
        yield return Evtalix2DUI.SafteLoadAsyncScene(preCharacter, currentCharacter);
        Debug.Log("send scene ready");
        IpcSendMessage(IpcMessage.OnLkgLoadCharacterReady);
        // For presets the overlay is hidden right away; for custom characters it waits for
        // ModelSwitcher.LoadFinish.
        if (MireVio.Blocks.RentadexUser.isPresetCharacter(currentCharacter))
        {

            OnLoadFinish();
        }
    }

    void OnInactivityTimeOut()
    {
        Debug.Log("InactivityTimeOut");
        IpcSendMessage(IpcMessage.OnInactivityTimeOut);
    }

    void OnApplicationQuit()
    {
        // The 2D window's MessageReceived answers OnLkgQuit by dropping its process reference.
        IpcSendMessage(IpcMessage.OnLkgQuit);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        OnMessageReceived -= MessageReceived;
        ModelSwitcher.LoadFinish -= OnLoadFinish;
        MireVio.Blocks.RentadexUser.OnRentadexUsageExceeded -= OnUsageExceeded;
        MireVio.Blocks.RentadexUser.OnUnauthorizedAccess -= OnRentadexAuthError;
    }

    /// <summary>
    /// Both names start empty, and an empty name makes UnLoadAsyncScene and LoadAsyncScene do
    /// nothing.
    /// </summary>
    string preCharacter = "";
    String currentCharacter = "";
}
