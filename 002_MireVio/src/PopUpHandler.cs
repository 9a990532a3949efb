/*
 * Central controller for modal popups. Each PopUpType indexes a preset GameObject in popupPresets,
 * and assigning CurrentType hides the previous popup, shows the new one, and turns the blur
 * backdrop on only when a popup was actually shown. While enabled it subscribes to character
 * buttons, timers, IPC messages, remote config, API errors and analytics. It turns each event into
 * a popup whose text is then filled in on the preset for the now-current type. Answers flow back
 * through public methods such as OnCharacterLaunch and OnCharacterEdit, or through
 * WaitForConfirmationAsync.
 */
using System;
using System.Threading.Tasks;
using MireVio;
using MireVio.Blocks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static RemoteConfigManager;


public class PopUpHandler : MonoBehaviour
{
    // singleton
    public static PopUpHandler instance;

    /// <summary>
    /// Backing field for CurrentType. Writing it directly skips the show and hide logic.
    /// </summary>
    internal PopUpType currentType = PopUpType.None;
    public GameObject[] popupPresets;
    public const string CUSTOM_BUTTON_TEXT = "Custom your character";

    public static UnityAction<string> OnCharacterSelect;
    public static UnityAction<string, string> OnErrorThrown;
    public static UnityAction<string> OnReachMax;
    public GameObject blurChild;
    private Evtalix2DUI evtalix2DUI = null;
    /// <summary>
    /// Id from the last EditCharacterPopUp message, used by OnCharacterEdit and reset to -1
    /// afterwards.
    /// </summary>
    private double characterId = -1;
    /// <summary>
    /// What OnCharacterLaunch passes on: a preset character's name, or a custom character's id as
    /// text.
    /// </summary>
    private string currentMsg = "";
    private SinglePopUp characterSelectPopUp
    {
        get
        {
            return popupPresets[0].GetComponent<SinglePopUp>();
        }
    }

    // enable popup
    public PopUpType CurrentType
    {
        get { return currentType; }
        set
        {
            // The old popup is hidden only when the type changes, so reassigning the same type
            // just shows it again.
            if (value != currentType && currentType != PopUpType.None) 
            {
                TogglePopUpByType(currentType, false);
            }
            var on = TogglePopUpByType(value, true);
            if (blurChild == null)
            {
                blurChild = transform.Find("BlurPopUp").gameObject;
            }
            // TogglePopUpByType returns false for a type with no preset, so the blur is hidden
            // instead of covering an empty screen.
            blurChild.SetActive(on);
            currentType = value;
        }
    }

    private void OnEnable()
    {
        if(instance == null)
        {
            instance = this;
        }
       // Resetting the field first makes the setter below skip hiding anything and just set the
       // blur.
       currentType = PopUpType.None;
       currentMsg = "";

       CurrentType = PopUpType.None;

       CharacterButtonHandler.OnCharacterClicked += OnCharacterSelected;
       CustomCharacterButton.OnCustomCharacterClicked += OnCustomCharacterSelected;
       GradientButtonController.OnSideButtonClicked += OnSideButtonClicked;
       TimeLeftDisplay.OnTimeOut += OnTimeOut;
       TimeLeftDisplay.OnTimeBack += OnTimeBack;
       RentadexDMAIPC.instance.OnMessageEvent += OnMessageEvent;
       // Every preset starts hidden, whatever the scene had active.
       foreach (var popup in popupPresets)
       {
            popup.SetActive(false);
       }

        evtalix2DUI = FindObjectOfType<Evtalix2DUI>();
        // FetchDone removes itself after one call, so the service-down check runs once per enable.
        RemoteConfigManager.FetchDone += FetchDone;
        OnErrorThrown += ErrorThrownPopUp;
        RentadexUser.OnException += ExceptionThrownPopUp;
        RentadexUser.OnRentadexApiError += APIErrorThrownPopUp;

        OnReachMax += ReachMaxPopUp;
        Analytics.ShowPopUp += ShowAnalyticsPopUp;

    }
    private void ShowAnalyticsPopUp()
    {
        CurrentType = PopUpType.Analytics;
    }
    public void NotificationPopUp(string title, string subtitle, string buttonYes, string buttonNo, UnityAction yesCallback, UnityAction noCallBack)
    {
        CurrentType = PopUpType.Notification;
        UpdatePopUpUIWithCallback(title, subtitle, buttonYes, buttonNo, yesCallback, noCallBack);
    }
    private void ReachMaxPopUp(string itemName)
    {
        string title;
        string subtitle;

        // The item name replaces the word character, so "voice" gives "No more custom voice
        // slots!".
        title = "No more custom character slots!".Replace("character", itemName);
        subtitle = "Delete a character to free up a slot or upgrade your plan.".Replace("character", itemName);

        UpgradePopUp(title, subtitle);

    }
    public void UpgradePopUp(string title, string subtitle)
    {

        CurrentType = PopUpType.ReachMaxCustomCharacter;
        UpdatePopUpUI(title, subtitle, "Upgrade", "Back");
    }

    private void APIErrorThrownPopUp(ApiException apiException)
    {
        string msg = apiException.Message;
        Debug.Log("show API error" + msg);
        CurrentType = PopUpType.Error;
        UpdatePopUpUI("Fensadex API Error", msg, "", "Close");
    }
    private void ExceptionThrownPopUp(string subtitle)
    {
        CurrentType = PopUpType.Error;
        Debug.Log($"show exception error");
        // Cuts the message at the first "Response", dropping that word and everything after it.
        int index = subtitle.IndexOf("Response");
        if(index > -1)
        {
            subtitle = subtitle.Substring(0, index);
        }
        UpdatePopUpUI("Exception", subtitle, "", "Close");
    }
    
    private void ErrorThrownPopUp(string subtitle, string title = "")
    {
        CurrentType = PopUpType.Error;
        Debug.Log($"show error");
        UpdatePopUpUI(title, subtitle, "", "Close");
    }
    private void OnDisable()
    {
        CharacterButtonHandler.OnCharacterClicked-= OnCharacterSelected;
        GradientButtonController.OnSideButtonClicked -= OnSideButtonClicked;
        TimeLeftDisplay.OnTimeOut -= OnTimeOut;
        TimeLeftDisplay.OnTimeBack -= OnTimeBack;
        RentadexDMAIPC.instance.OnMessageEvent -= OnMessageEvent;
       
        RemoteConfigManager.FetchDone -= FetchDone;
        OnErrorThrown -= ErrorThrownPopUp;
        RentadexUser.OnRentadexApiError -= APIErrorThrownPopUp;
        RentadexUser.OnException -= ExceptionThrownPopUp;
        CustomCharacterButton.OnCustomCharacterClicked -= OnCustomCharacterSelected;
        OnReachMax -= ReachMaxPopUp;
        Analytics.ShowPopUp -= ShowAnalyticsPopUp;
    }
    void FetchDone()
    {
        // The service-down popup appears only when the remote config's show flag is set.
        var config = RemoteConfigManager.instance.ServiceDown;
        if (config.show)
        {
            CurrentType = PopUpType.ServiceDown;
            UpdatePopUpUI(config.title, config.subtitle, config.buttonYes, config.buttonNo);
        }
        RemoteConfigManager.FetchDone -= FetchDone;
    }



    private void OnCustomCharacterEdit(double id)
    {
        // An empty CurrentRunningCharacter means no conversation is running. Otherwise the user
        // must exit it first, and the edit request is not sent.
        if(evtalix2DUI.CurrentRunningCharacter != "")
        {
            CurrentType = PopUpType.ExitCurrentConversation;
            return;
        }        
        // load lkg app
        RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.EditCharacter, id.ToString());
    }
    private bool ReachMaxCharacter()
    {
        // True once the user's custom characters reach the tier's CustomCharacterMax, for example
        // 5 of 5.
        return RentadexUser.CustomCharacters.Length >= RemoteConfigManager.instance.CurrentUserTierAccess.CustomCharacterMax;
    }
    void OnMessageEvent(IpcMessage message, string data = null)
    {
        switch (message)
        {
            case IpcMessage.OnInactivityTimeOut:
                OnInactivityTimeOut();
                break;
            case IpcMessage.EditCharacterPopUp:
                // Stored in the field so OnCharacterEdit can send the same id later.
                characterId = double.Parse(data);
                OnCustomCharacterEdit(characterId);
                break;
            case IpcMessage.LaunchCustomPagePopUp:
                // The slot limit is checked before the running conversation, so a full account
                // sees the upgrade popup first.
                if (ReachMaxCharacter())
                {
                    ReachMaxPopUp("character");
                    break;
                }
                if (evtalix2DUI.CurrentRunningCharacter != "")
                {
                    CurrentType = PopUpType.ExitCurrentConversation;
                    break;
                }
                RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.LaunchCustomPage, data);

                break;
            default:
                break;
        }
    }


    private void OnTimeBack()
    {
        // Closes the out-of-time popup only if it is still the current one.
        OnPopUpClosed(PopUpType.OutOfTime);
    }

    private void OnTimeOut()
    {
        CurrentType = PopUpType.OutOfTime;
    }


    private void OnInactivityTimeOut()
    {
        CurrentType = PopUpType.StillTalking;
    }

    internal void OnPopUpClosed(PopUpType type)
    {

        // A close for a type that is no longer current is ignored, so it cannot hide a newer
        // popup.
        if(currentType != PopUpType.None && type == currentType)
        {
            CurrentType = PopUpType.None;
        }
    }

    private PopUpType ButtonTextToType(string buttonText)
    {
        // Matched case-insensitively; unknown texts map to None.
        switch (buttonText.ToLower())
        {
            case "disconnect":
                return PopUpType.Disconnect;
            case "log out":
                return PopUpType.LogOut;
            case "connect":
                return PopUpType.Connect;
            default:
                return PopUpType.None;
        }

    }

    private void OnSideButtonClicked(GradientButtonController button)
    {
        var btnText = button.ButtonText;
        var type = ButtonTextToType(btnText);
        // Only types in this check open a popup; other side buttons are ignored here.
        if(type == PopUpType.LogOut || type == PopUpType.ExitCurrentConversation)
        {
            CurrentType = type;
        }
    }

    private bool TogglePopUpByType(PopUpType type, bool on)
    {
        // The enum value is the array index, so presets must be ordered to match PopUpType.
        int index = (int)type;
        var valid = (index >= 0 && index < (popupPresets.Length));
        if (valid && popupPresets[index]!= null)
        {
            // Acts only when the state differs, and then tags the preset's SinglePopUp with the
            // type it is shown for.
            if (popupPresets[index].activeInHierarchy != on) 
            {

                popupPresets[index].SetActive(on);
                
                if (popupPresets[index].TryGetComponent<SinglePopUp>(out SinglePopUp spop))
                {
                    spop.popupType = type;
                }

                
            }
            return on;
        }
        return false;
    }

    private void OnCustomCharacterSelected(double id, string characterName, Sprite sprite)
    {
        // Picking the character that is already running does nothing. Otherwise the id is kept as
        // text for OnCharacterLaunch, and the prompt warns when a conversation would be exited.
        if (evtalix2DUI.CurrentRunningCharacter != characterName)
        {
            currentMsg = id.ToString();
            CurrentType = PopUpType.SelectCharacter;
            if (evtalix2DUI.CurrentRunningCharacter == "")
            {
                UpdatePopUpUI("Select " + characterName + "?", "Do you want to choose this Fensadex?", "Yes", "No");
            }
            else
            {
                UpdatePopUpUI("Select new Fensadex?", "Choosing a new Fensadex will exit conversation mode. \nDo you wish to continue?", "Yes", "No");
            }
        }
    }

    private void OnCharacterSelected(string characterName, Sprite sprite)
    {
        // Placeholder entries whose name contains "coming soon", in any letter case, cannot be
        // selected.
        if (characterName.ToLower().Contains("coming soon"))
        {
            return;
        }

        if (evtalix2DUI.CurrentRunningCharacter != characterName)
        {
            currentMsg = characterName;
            CurrentType = PopUpType.SelectCharacter;
            if (evtalix2DUI.CurrentRunningCharacter == "")
            {
                UpdatePopUpUI("Select " + characterName + "?", "Do you want to choose this Fensadex?", "Yes", "No");
            }
            else
            {
                UpdatePopUpUI("Select new Fensadex?", "Choosing a new Fensadex will exit conversation mode. \nDo you wish to continue?", "Yes", "No");
            }
        }
    }

    private void UpdatePopUpUI(string title, string subtitle = "", string yes = "Yes", string no = "No")
    {
        // Writes into the preset for CurrentType, so callers set CurrentType first.
        popupPresets[(int)CurrentType].GetComponent<SinglePopUp>().UpdatePopUpUI(title, subtitle, yes, no);
    }
    private void UpdatePopUpUIWithCallback(string title, string subtitle = "", string yes = "Yes", string no = "No", UnityAction yesCallback = null, UnityAction noCallback = null)
    {
        // Checks for a type with no preset slot before indexing the array.
        if((int)CurrentType >= popupPresets.Length)
        {
            Debug.Log($"invalid current type {CurrentType} {popupPresets.Length}");
            return;
        }
        popupPresets[(int)CurrentType].GetComponent<SinglePopUp>().UpdatePopUpWithCallBack(title, subtitle, yes, no, yesCallback, noCallback);
    }
    public void OnCharacterLaunch()
    {
        // Sends the name or id kept in currentMsg by the last selection.
        OnCharacterSelect?.Invoke(currentMsg); // 2dHandler handler the rest

    }
    public void OnCharacterEdit()
    {
        // unload 2d scene
        RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.UnloadCharacter);
        // load lkg app
        RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.EditCharacter, characterId.ToString());
        // Reset after the edit request is sent.
        characterId = -1;
    }

    public void OnExit()
    {
        Application.Quit();
    }

    public static Task<bool> WaitForConfirmationAsync(string title, string subtitle)
    {
        var tcs = new TaskCompletionSource<bool>();

        UnityAction action = () =>
        {
            tcs.SetResult(true);
        };

        UnityAction noAction = () =>
        {
            tcs.SetResult(false);
        };

        // The popup's Yes and No callbacks complete the task with true or false, so callers can
        // await the user's answer. This needs instance to be set.
        PopUpHandler.instance.NotificationPopUp(title, subtitle, "Yes", "No", action, noAction);

        return tcs.Task;
    }



    
}
