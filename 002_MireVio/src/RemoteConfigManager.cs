/*
 * Keeps a single instance that initializes Unity Services, signs in anonymously, fetches Remote
 * Config and copies its keys into read-only properties, JSON-backed lists and static prompt fields
 * on BaseCharacterBehavior. Awake runs the service setup only when the connection check passes,
 * but calls FetchConfigs in both cases, and afterwards subscribes to IPC messages so that a
 * UserTierUpdated message recomputes tier access. FetchConfigs and WaitForFetch share currentFetch
 * and isFetching, so overlapping callers wait on one request. Each successful fetch ends with
 * UpdateTier and then the FetchDone event. Properties read before the first fetch finishes hold
 * Awake's values or their type defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using MireVio;
using MireVio.Blocks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using Unity.Services.RemoteConfig;
using UnityEngine;
using UnityEngine.SceneManagement;
using UniGLTF;
using UnityEngine.Events;

public partial class RemoteConfigManager : MonoBehaviour
{
    /// <summary>
    /// Each list is wrapped in an object because JsonUtility cannot read a bare top-level JSON
    /// array.
    /// </summary>
    [Serializable]
    public class VoiceList{
        public List<LanguageStyle> voices;
    }
    [Serializable] 
    public class ModelInfo{
        public double modelID;
        public string displayName = "";
        public string url = "";
        public RentadexModelsReadResponseModel_type modelType;
        public AvatarSettings avatarSettings = null;
        public string uploadHash = "";
        public double fileSize = 0;
        public bool isCustom = false;
    }

    [Serializable] 
    public class ModelList{
        public List<ModelInfo> models;
    }

    [Serializable] 
    public class EnvInfo{
        /// <summary>
        /// Also the initial environmentID of every new EnvInfo.
        /// </summary>
        public const int DEFAULT_BACKDROP = 1;
        public string displayName = "";
        public double environmentID = DEFAULT_BACKDROP;
    }

    [Serializable] 
    public class BackDropList{
        public List<EnvInfo> environments;
    }

    /// <summary>
    /// Set by the first Awake and cleared in OnDestroy only by that same instance, so destroying a
    /// duplicate leaves it in place.
    /// </summary>
    public static RemoteConfigManager instance {get; private set;}
    /// <summary>
    /// True while one FetchConfigs call owns the request; other calls then await currentFetch
    /// instead of starting a new one.
    /// </summary>
    private bool isFetching = false;
    /// <summary>
    /// Raised after every successful fetch, once all properties and UpdateTier are done. It is not
    /// raised when the fetch throws or the component was destroyed meanwhile.
    /// </summary>
    public static System.Action FetchDone;

    public float TimeleftDisplayThreshold{get; private set;}
    public float MatchThreshold{get; private set;}
    public int MatchCountHistory{get; private set;}
    public int MatchCountLastPrompt{get; private set;}

    public bool IsProUser{get; private set;}

    public bool IsLLMVerifiedCharacterDescToggleable{get; private set;}
    public string CharacterDescChatGPTInstru{get; private set;}
 
    public UserTierAccess CurrentUserTierAccess{get; private set;}
    public VoiceList CurrentVoiceList{get; private set;}
    public ModelList CurrentModelList{get; private set;}
    public string LLMModel { get; private set; }
    public BackDropList CurrentBackdropList{ get; private set; }
    public string DefaultSystemInstructionIntroBoilerplate{get; private set; }
    public string DefaultSystemInstructionEndingBoilerplate{get; private set; }
    public ServiceDownConfig ServiceDown{get; private set; }
    public string VoiceTestScript{get; private set; }
    public string KnowledgePromptInstruction{get; private set; }


    [Serializable] public struct ContentUpdate
    {
        public string configKey;
    }
    [Serializable] public struct ContentUpdates
    {
        public List<ContentUpdate> updates;
    }
    [Serializable] public struct NewContent
    {
        public string prefabAddress;
    }


    public string DebugAPIKey
    {
        get{
            // Read from the last fetched config on every access; a missing key gives an empty
            // string.
            var val =  RemoteConfigService.Instance.appConfig.GetString("DebugAPIKey", "");
            return  val == null ? null : val;
        }
    }

    [Serializable] public class AzureAPICredentials{
        public string apiKey;
        public string region;
    }
    public AzureAPICredentials AzureAPIKey
    {
        get{
            // Parsed anew from the last fetched config on every access, so each call returns a
            // separate object.
            var val = JsonUtility.FromJson<AzureAPICredentials>(RemoteConfigService.Instance.appConfig.GetJson("AzureAPIKey", "{}"));
            return  val == null ? null : val;
        }
    }

    /// <summary>
    /// Set only by FetchConfigs, which falls back to 26 and 10 when the keys are absent; both are 0
    /// before the first fetch.
    /// </summary>
    public float MaxVRMFileSize{get; private set;}
    public float MaxTextFileSize{get; private set;}
 
    /// <summary>
    /// Unity does not await an async void Awake, so other components can run and read these
    /// properties before the fetch completes.
    /// </summary>
    private async void Awake()
    {
        // Interim values. FetchConfigs later overwrites TimeleftDisplayThreshold and
        // IsLLMVerifiedCharacterDescToggleable, with fallbacks of 0 and false, while IsProUser is
        // not touched there.
        TimeleftDisplayThreshold = 30;
        IsProUser = true;
        IsLLMVerifiedCharacterDescToggleable = true;
        // Instance elements
        if (instance != null && instance != this)
        {
            // Destroy(this) removes only this component; its GameObject stays.
            Destroy(this);
        }
        else
        {
            instance = this;
            // Without a connection the services are not initialized, but the fetch below still
            // runs.
            if (Utilities.CheckForInternetConnection())
            {
                await InitializeRemoteConfigAsync();
            }
        }
        await FetchConfigs();
        // A component destroyed during the await already ran OnDestroy, so it does not subscribe.
        if (this != null && RentadexDMAIPC.instance != null)
        {
            RentadexDMAIPC.instance.OnMessageEvent += MessageEvent;
        }
        Debug.Log("Done first remote fetch");
    }

    /// <summary>
    /// Unsubscribing here keeps the IPC singleton from calling into a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        if (RentadexDMAIPC.instance != null)
        {
            RentadexDMAIPC.instance.OnMessageEvent -= MessageEvent;
        }

        if (instance == this)
        {
            instance = null;
        }
    }

    async Task InitializeRemoteConfigAsync()
    {
        // The editor and debug builds read the development environment; release builds use the
        // default environment.
        if (Debug.isDebugBuild || Application.isEditor)
        {
            var options = new InitializationOptions()
            .SetEnvironmentName("development");
            await UnityServices.InitializeAsync(options);
            Debug.Log("Init remote config from dev env");
        }
        else
        {
            await UnityServices.InitializeAsync();
        }

        // Log in anonymously (AuthN/AuthZ service)
        if (!AuthenticationService.Instance.IsSignedIn)
        {
            // Skipped when a session already exists, so repeated initialization does not sign in
            // twice.
            await AuthenticationService.Instance.SignInAnonymouslyAsync();
        }
    }

    /// <summary>
    /// Only UserTierUpdated triggers any work; the data argument is ignored.
    /// </summary>
    private void MessageEvent(IpcMessage message, string data = null)
    {
        if (message == IpcMessage.UserTierUpdated)
        {
            UpdateTier();
        }
    }

    /// <summary>
    /// Rebuilds access from the remote JSON on every call, so earlier overrides do not carry over.
    /// Internal users get permanent login and limits of 5 custom characters and 5 custom avatars
    /// whatever their tier. This method can only clear MireVioUser.isPermanentLogin; it never sets
    /// it.
    /// </summary>
    private void UpdateTier()
    {
        CurrentUserTierAccess = GetUserTierAccess(RentadexUser.UserTier);
        if (RentadexUser.IsInternal)
        {
            CurrentUserTierAccess.PermanentLogin = true;
            CurrentUserTierAccess.CustomCharacterMax = 5;
            CurrentUserTierAccess.CustomAvatarMax = 5;
        }
        if (!CurrentUserTierAccess.PermanentLogin)
        {
            MireVio.Blocks.MireVioUser.isPermanentLogin = false;
        }
    }

    [Serializable]
    public class UserTierAccess {
        public int CustomCharacterMax = 0;
        public int CustomAvatarMax = 0;
        public string[] AvailableCharacters = new string[0] ;
        public bool VoiceDropDown = false;
        public bool VRMAccess = false;
        public bool PermanentLogin = false;
    }

    public UserTierAccess GetUserTierAccess(int tier)
    {
        // A missing key returns "{}", which is treated like an empty value: an error is logged and
        // a fresh UserTierAccess is returned with zero limits, no characters and every flag false.
        var json = RemoteConfigService.Instance.appConfig.GetJson(GetJsonName(tier), "{}");
        if (!String.IsNullOrEmpty(json) && json != "{}")
        {
            return JsonUtility.FromJson<UserTierAccess>(json);
        }
        else
        {
            Debug.LogError("[RemoteConfig] can't find " + GetJsonName(tier) + " to access tier information");
            return new UserTierAccess();
        }
    }

    /// <summary>
    /// Maps a tier number to a Remote Config key. A negative tier and RENTADEX_BASIC both give
    /// FreeTierUserAccess, RENTADEX_PLUS gives BasicTierUserAccess, and every other tier is handled
    /// below.
    /// </summary>
    private string GetJsonName(int tier)
    {
        if (tier > -1)
        {
            var t = (Entitlements2Type)tier;
            var typeString = "Free";
    
            switch ((Entitlements2Type)tier)
            {
                case Entitlements2Type.RENTADEX_BASIC:
                typeString = "Free";
                break;
                case Entitlements2Type.RENTADEX_PLUS:
                typeString = "Basic";
                break;
                default:
                typeString = ((Entitlements2Type)tier).ToString();
                // Other tiers take the word after the first underscore; "RENTADEX_PRO" becomes
                // "Pro", giving "ProTierUserAccess", and a name without an underscore throws.
                typeString = typeString.Split('_')[1].ToLower();
                typeString = typeString.ToUpperCamelCase();
                break;
            }
            return  typeString + "TierUserAccess";
        }
        else
        {
            return "FreeTierUserAccess"; 
        }
    }

    /// <summary>
    /// Coroutine form for callers that cannot await: it starts a fetch when none is in flight, and
    /// otherwise waits for the running one.
    /// </summary>
    public IEnumerator WaitForFetch()
    {
        if(currentFetch == null)
        {
            Task task = FetchConfigs();
            yield return new WaitUntil(() => task.IsCompleted);
        }
        else
        {
            // The fetch's finally clears the field, which also ends the wait.
            yield return new WaitUntil(() => currentFetch == null || currentFetch.IsCompleted);
        }
        
    }

    [Serializable]
    public class ServiceDownConfig
    {
        public bool show = false;
        public string title = "Rentadex is experiencing issues";
        public string subtitle = "Some parts of the application may not be functional. We're working to address the issue.";
        public string buttonNo = "Exit";
        public string buttonYes = "";
        
    }

    /// <summary>
    /// Shared request handle. The finally block in FetchConfigs sets it back to null, so it is
    /// non-null only while a request is pending.
    /// </summary>
    public Task<RuntimeConfig> currentFetch = null;
    public async Task FetchConfigs(){
        if(isFetching)
        {
            Debug.Log("wait for existing fetch");
            // A second caller returns as soon as the request finishes and copies nothing; the
            // first caller does the copying.
            await currentFetch;
            return;
        }
        isFetching = true;
        try
        {
            if(currentFetch == null)
            {
                currentFetch = RemoteConfigService.Instance.FetchConfigsAsync<UserAttributes, AppAttributes>(new UserAttributes(), new AppAttributes());
            }
            else
            {
                Debug.Log("await existing fetch");
            }
            await currentFetch;
            // Unity's overloaded equality makes a destroyed component compare equal to null. In
            // that case nothing is copied and FetchDone is not raised, though finally still resets
            // the state.
            if(this == null)
            {
                return;
            }
            // Each read falls back to the given default when the key is missing from the fetched
            // config.
            TimeleftDisplayThreshold = RemoteConfigService.Instance.appConfig.GetFloat("TimeleftDisplayThreshold", 0);
            MatchThreshold = RemoteConfigService.Instance.appConfig.GetFloat("MatchThreshold", .5f);
            MatchCountHistory = RemoteConfigService.Instance.appConfig.GetInt("MatchCountHistory", 3);
            MatchCountLastPrompt = RemoteConfigService.Instance.appConfig.GetInt("MatchCountLastPrompt", 3);
            
            IsLLMVerifiedCharacterDescToggleable = RemoteConfigService.Instance.appConfig.GetBool("IsLLMVerifiedCharacterDescToggleable", false);
            CharacterDescChatGPTInstru = RemoteConfigService.Instance.appConfig.GetString("CharacterDescChatGPTInstru", "");
                
            // New objects are parsed on every fetch, so a reference taken earlier keeps the old
            // list.
            CurrentVoiceList = JsonUtility.FromJson<VoiceList>(RemoteConfigService.Instance.appConfig.GetJson("VoiceList", "{}"));
            CurrentModelList = JsonUtility.FromJson<ModelList>(RemoteConfigService.Instance.appConfig.GetJson("ModelList", "{}"));
            CurrentBackdropList = JsonUtility.FromJson<BackDropList>(RemoteConfigService.Instance.appConfig.GetJson("BackDropList", "{}"));
            LLMModel = RemoteConfigService.Instance.appConfig.GetString("LLMModel", "gpt-4o");
            VoiceTestScript = RemoteConfigService.Instance.appConfig.GetString("VoiceTestScript", "");

            DefaultSystemInstructionIntroBoilerplate = RemoteConfigService.Instance.appConfig.GetString("DefaultSystemInstructionIntroBoilerplate", "");
            DefaultSystemInstructionEndingBoilerplate = RemoteConfigService.Instance.appConfig.GetString("DefaultSystemInstructionEndingBoilerplate", "");
            // Copied to static fields so that BaseCharacterBehavior code sees them without needing
            // this manager.
            BaseCharacterBehavior.DefaultSystemInstructionEndingBoilerplate = DefaultSystemInstructionEndingBoilerplate;
            BaseCharacterBehavior.DefaultSystemInstructionIntroBoilerplate = DefaultSystemInstructionIntroBoilerplate;
            // The chat prefix is replaced only when the flag is true; otherwise the static field
            // keeps its previous value.
            if (RemoteConfigService.Instance.appConfig.GetBool("DefaultChatPrefixBoilerplateIsUsed", false))
            {
                BaseCharacterBehavior.DefaultChatPrefixBoilerplate = RemoteConfigService.Instance.appConfig.GetString("DefaultChatPrefixBoilerplate", "");
            }
            KnowledgePromptInstruction = RemoteConfigService.Instance.appConfig.GetString("KnowledgePromptInstruction", "");
            ServiceDown = JsonUtility.FromJson<ServiceDownConfig>(RemoteConfigService.Instance.appConfig.GetJson("ServiceDownConfig", "{}"));
            MaxVRMFileSize = RemoteConfigService.Instance.appConfig.GetFloat("MaxVRMFileSize", 26);
            MaxTextFileSize = RemoteConfigService.Instance.appConfig.GetFloat("MaxTextFileSize", 10);
            // Tier access is recomputed after every fetch, since the tier JSON may have changed.
            UpdateTier();

            FetchDone?.Invoke();

        }
        catch(Exception ex){
            // Failures are logged and swallowed, so awaiting callers complete normally and
            // FetchDone is not raised.
            Debug.LogException(ex);
        }
        finally
        {
            // Reset in finally so that a failed or aborted fetch does not block later ones.
            currentFetch = null;
            isFetching = false;
        }

    }
}
