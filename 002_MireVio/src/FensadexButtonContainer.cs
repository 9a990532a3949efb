/*
 * Builds character selection buttons under this transform after each login and destroys them on
 * logout. A login starts InitButtons, which fetches remote config, adds one preset button per
 * character the tier allows, waits for a custom refresh and only then subscribes to IPC messages.
 * Character change messages rerun the custom refresh on its own. Preset and custom buttons sit in
 * separate lists so each set can be destroyed separately.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using MireVio;
using MireVio.Blocks;
using MireVio.Rentadex;
using MireVio.Rentadex.UI;
using ReadyPlayerMe.Core;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class FensadexButtonContainer : MonoBehaviour
{
    /// <summary>
    /// Holds the buttons this component instantiated; every entry is destroyed before its list is
    /// cleared, both on refresh and on logout.
    /// </summary>
    List<GameObject> customCharacterButtons = new List<GameObject>();
    List<GameObject> presetCharacterButtons = new List<GameObject>();

    [SerializeField] private GameObject buttonPrefab;
    [SerializeField] private GameObject customButtonPrefab;
    [SerializeField] private GameObject rpmButtonPrefab;
    [SerializeField]
    AvatarRenderSettings renderSettings;


    /// <summary>
    /// Set for the length of a custom refresh; a refresh requested while it is set is dropped, not
    /// queued.
    /// </summary>
    bool isRefreshingButtons = false;
    /// <summary>
    /// True once InitButtons has attached MessageEvent, so a rerun detaches it first and avoids a
    /// second subscription.
    /// </summary>
    bool isInited = false;

    Coroutine initCoroutine;
    private void Start()
    {
        LoginPage.onLogin += onLogin;
    }

    private void OnDestroy()
    {

        LoginPage.onLogin -= onLogin;
        MireVioUser.onLogout -= onLogout;

        RentadexDMAIPC.instance.OnMessageEvent -= MessageEvent;
    }

    void onLogin()
    {
        // Detaches itself so a repeated login event does not start another InitButtons; onLogout
        // attaches it again.
        LoginPage.onLogin -= onLogin;
        MireVioUser.onLogout += onLogout;
        Debug.Log("on login , start pulling custom buttons");

        initCoroutine = StartCoroutine(InitButtons());
    }
    void onLogout()
    {
        MireVioUser.onLogout -= onLogout;
        RentadexDMAIPC.instance.OnMessageEvent -= MessageEvent;
        // Stops InitButtons and any refresh part-way through, so both flags are reset by hand: a
        // stopped refresh never reaches the line that clears isRefreshingButtons.
        StopAllCoroutines();
        isInited = false;
        isRefreshingButtons = false;
        for (int i = 0; i < presetCharacterButtons.Count; i++)
        {
            Destroy(presetCharacterButtons[i]);
        }

        presetCharacterButtons.Clear();

        for (int i = 0; i < customCharacterButtons.Count; i++)
        {
            Destroy(customCharacterButtons[i]);
        }

        customCharacterButtons.Clear();
        LoginPage.onLogin += onLogin;
    }

    IEnumerator InitButtons()
    {
        if (isInited)
        {
            RentadexDMAIPC.instance.OnMessageEvent -= MessageEvent;
        }
        isInited = false;

        for (int i = 0; i < presetCharacterButtons.Count; i++)
        {
            Destroy(presetCharacterButtons[i]);
        }

        presetCharacterButtons.Clear();


        Task task = RemoteConfigManager.instance.FetchConfigs();

        yield return new WaitUntil(() => task.IsCompleted);
        // Read once the fetch task completes, whether it succeeded or failed; a character named X
        // produces the keys "X Button" and "X Preview".
        string[] availableCharacters = RemoteConfigManager.instance.CurrentUserTierAccess.AvailableCharacters;
        if (availableCharacters.Length > 0)

        {
            foreach (string characterName in availableCharacters)
            {
                string buttonKey = $"{characterName} Button";
                string previewKey = $"{characterName} Preview";
                AddCharacterButton(characterName, buttonKey, previewKey);
            }
        }

        yield return AddCustomCharacterButtons();

        // Subscribed only after the first custom refresh finishes, so character change messages
        // that arrive during initialisation are not acted on.
        RentadexDMAIPC.instance.OnMessageEvent += MessageEvent;

        isInited = true;
    }


    IEnumerator AddCustomCharacterButtons()
    {

        if (isRefreshingButtons)
        {
            Debug.LogWarning("refreshing is alreay in-process");
            yield break;
        }
        isRefreshingButtons = true;
        for (int i = 0; i < customCharacterButtons.Count; i++)
        {

            Destroy(customCharacterButtons[i]);
        }

        customCharacterButtons.Clear();
        // Read before the config fetch below, so it reflects the tier access already held; with 5
        // custom characters and a maximum of 3, only the first 3 get buttons.
        int maxShow = RemoteConfigManager.instance.CurrentUserTierAccess.CustomCharacterMax;

        Task task = RemoteConfigManager.instance.FetchConfigs();

        yield return new WaitUntil(() => task.IsCompleted);
        var customCharacters = RentadexUser.CustomCharacters;
        int characterCount = customCharacters.Length;

        Debug.Log($"found {characterCount} custom characters. maxshow is {maxShow}");
        for (int i = 0; i < Mathf.Min(maxShow, characterCount); i++)
        {
            string characterName = customCharacters[i].Name;
            string modelId = customCharacters[i].SceneId;

            // A missing avatar ID maps to -1, which sends the character straight to the
            // addressable preview path.
            double? avatarID = VRMBlocksAPI.instance.GetAvatarID(customCharacters[i].Id);
            double avatarIDValue = (!avatarID.HasValue || !avatarID.HasValue) ? -1 : avatarID.Value;
            if (avatarIDValue > -1)
            {
                var taskRead = RentadexUser.ModelsRead((int)avatarIDValue);
                yield return new WaitUntil(() => taskRead.IsCompleted);
                // RPM avatars get a rendered image from the avatar URL and skip the addressable
                // lookup; a failed read (e.g. a deleted model) falls through to the default preview.
                if (taskRead.IsCompletedSuccessfully && taskRead.Result?.Model_type == RentadexModelsReadResponseModel_type.RPM)
                {
                    var button = Instantiate(rpmButtonPrefab, transform);
                    var loader = new AvatarRenderLoader();
                    var ptag = taskRead.Result.Url;
                    // The avatar URL is the stored Url between RPMGameManager's prefix and
                    // extension; SetImage receives the image later, when the render completes.
                    var url = RPMGameManager.RPM_URL + ptag + RPMGameManager.RPM_EXT;
                    button.GetComponent<CustomCharacterButton>().CharacterName = characterName;
                    button.GetComponent<CustomCharacterButton>().SetID(customCharacters[i].Id);
                    loader.OnCompleted += button.GetComponent<CustomCharacterButton>().SetImage;
                    loader.LoadRender(url, renderSettings);
                    customCharacterButtons.Add(button);
                    continue;
                }


            }
            // Each character finishes before the next one starts, so buttons are added in the same
            // order as RentadexUser.CustomCharacters.
            yield return CheckAssetsAndLoad(modelId, avatarIDValue, customCharacters[i].Id, characterName);
            Debug.Log($"added custom character button for id {customCharacters[i].Id}");
        }

        isRefreshingButtons = false;
        Debug.Log("refresh done");
    }

    IEnumerator CheckAssetsAndLoad(string modelId, double avatarIDValue, double id, string characterName)
    {
        // Any character with an avatar ID asks for the shared preview key. The location lookup
        // checks whether an addressable exists for the key without loading it, and a key with no
        // location falls back to the shared preview.
        string key = GetButtonSpriteKeyByModelID(modelId, avatarIDValue);
        var handle = Addressables.LoadResourceLocationsAsync(key);
        yield return handle;
        if (handle.Result.Count < 1)
        {
            key = "model_preview_0";
        }

        AddCustomCharacterButton(characterName, key, key, id);
        Addressables.Release(handle);
    }

    /// <summary>
    /// Any character change message triggers a full custom refresh and other messages are ignored;
    /// if a refresh is already running, the new one returns at once.
    /// </summary>
    void MessageEvent(IpcMessage message, string data = null)
    {
        switch (message)
        {
            case IpcMessage.CharacterCreateSuccess:
            case IpcMessage.CharacterDeleteSuccess:
            case IpcMessage.CharacterUpdateSuccess:
            case IpcMessage.CharactersListChanged:
                Debug.Log("get event to update custom buttons");
                StartCoroutine(AddCustomCharacterButtons());
                break;
        }
    }

    /// <summary>
    /// An avatar ID above -1 gives the shared key model_preview_0; otherwise the model ID is
    /// appended, so model ID 7 gives model_preview_7.
    /// </summary>
    string GetButtonSpriteKeyByModelID(string modelID, double avatarid){
        if(avatarid > -1)
        {
            return "model_preview_0";
        }
        return $"model_preview_{modelID}";
    }

    string GetPreviewSpriteKeyByModelID(string modelID, double avatarid){
        if(avatarid > -1)
        {
            return "model_preview_0";
        }
        return $"model_preview_{modelID}";
    }
    void AddCharacterButton(string characterName, string buttonKey, string previewKey)
    {
        GameObject button = Instantiate(buttonPrefab, transform);
        button.GetComponent<CharacterButtonHandler>().UpdateButton(buttonKey, previewKey, characterName);
        presetCharacterButtons.Add(button);
    }

    void AddCustomCharacterButton(string characterName, string buttonKey, string previewKey, double id)
    {
        GameObject button = Instantiate(customButtonPrefab, transform);
        button.GetComponent<CustomCharacterButton>().UpdateButton(buttonKey, previewKey, characterName, id);
        customCharacterButtons.Add(button);
    }

}
