/*
 * Keeps and switches the character model shown under this transform. Built-in models are loaded
 * from Addressables by numeric id into one dictionary, and user avatars (VRM or RPM) fetched
 * through VRMBlocksAPI go into another. A SetModelAndPersona IPC message carries JSON that
 * InitCharacter parses into backdrop, avatar and model ids; it sets the backdrop, then SetModel
 * hides the models, loads the requested one when it is absent, activates it and hands its LipSync,
 * persona and behavior to SpeechSynthesis and GameManager. An avatar id above -1 selects the
 * avatar dictionary and takes precedence over the model id. The isLoading and isLoadingAvatars
 * flags make a second InitCharacter or UpdateCustomAvatars call end at once while one is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MireVio;
using MireVio.Rentadex;
using Newtonsoft.Json;
using ReadyPlayerMe.Core;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Assertions;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;

public class ModelSwitcher : MonoBehaviour
{    
    /// <summary>
    /// Serializable subclasses let Unity show and save the generic dictionaries in the inspector;
    /// keys are doubles, matching the ids InitCharacter parses.
    /// </summary>
    [Serializable]
    class IdModelRefDictionary : SerializableDictionary<double, AssetReference> {}
    
    [Serializable]
    class IdModelDictionary : SerializableDictionary<double, GameObject> {}

    [SerializeField]
    IdModelRefDictionary idModelsRefDic;
    
    [SerializeField]
    IdModelDictionary idModelsDic;

    /// <summary>
    /// Custom avatar objects by avatar id; UpdateTempAvatarID treats key -1 as a temporary entry
    /// and moves it to a real id.
    /// </summary>
    [SerializeField] IdModelDictionary idAvatarsDic = new();

    /// <summary>
    /// Id of the model SetModel last activated; stays -1 until a model is shown.
    /// </summary>
    double lastID = -1;

    [SerializeField] private GameManager gameManager;

    [SerializeField] private SpeechSynthesis speechSynthesis;

    public bool testSetModel = false;
    /// <summary>
    /// Set while UpdateCustomAvatars runs and cleared when it finishes or its fetch fails.
    /// </summary>
    bool isLoadingAvatars = false;

    bool isWithCustomPage = false;

    /// <summary>
    /// Raised at the end of InitCharacter once the model is set; InitCharacter logs a warning when
    /// nothing is subscribed.
    /// </summary>
    public static UnityAction LoadFinish;

    [SerializeField]
    private int defaultCharacterInEditor = 3;

    /* RPM */
    public static readonly Vector3 MODEL_LOCAL_POS = new Vector3(0, -0.026f, -0.07f);
    /// <summary>
    /// Scale used by LocateTempRPM for temporary RPM objects; MODEL_SCALE_IN_SCENE below is used by
    /// ProcessRPMAvatar.
    /// </summary>
    public const float MODEL_SCALE_IN_EDITOR = 0.6f;
    public const float MODEL_SCALE_IN_SCENE = 0.66f;

    public AvatarConfig avatarConfig;


    /// <summary>
    /// Cloned as the parent of each loaded RPM avatar; the clone must carry RPMRuntimeLoader and
    /// CustomAvatarConfiger, which ProcessRPMAvatar fetches with GetComponent.
    /// </summary>
    public GameObject rpmRootPrototype;
    /* RPM Ends*/
    private async void Start()
    {
        // Unity's object-to-bool conversion makes this true when a CustomPageHandler exists in the
        // scene.
        isWithCustomPage = FindObjectOfType<MireVio.Rentadex.Customization.CustomPageHandler>();

        if (!speechSynthesis) speechSynthesis = FindObjectOfType<SpeechSynthesis>();
        if (!gameManager) gameManager = FindObjectOfType<GameManager>();

        // Hides the models present at startup so none shows before the first SetModelAndPersona
        // message.
        DisableAllModels();


        // init ipc event and message listener
        if (RentadexDMAIPC.instance)
        {
            // Both IPC events route to the same handler; OnDestroy removes both subscriptions.
            RentadexDMAIPC.instance.OnMessageEvent +=
                OnMessageEvent;
            RentadexDMAIPC.instance.OnMessageReceived +=
                OnMessageEvent;
        }

    }


    /// <summary>
    /// use stored custom avatar json to update all vrm avatars in the characters root
    /// </summary>
    /// <returns></returns>
    public IEnumerator UpdateCustomAvatars()
    {
        // A run already in progress makes this call end at once; it does not wait for that run.
        if (isLoadingAvatars)
        {
            yield break;
        }

        isLoadingAvatars = true;
        //get how many avatar files
        Task<List<int>> getUploadedAvatars = VRMBlocksAPI.instance.GetUsersUploadedAvatars();

        // Coroutines cannot await, so the Task is polled each frame until it completes.
        yield return new WaitUntil(() => getUploadedAvatars.IsCompleted);

        // A failed fetch ends this run and clears the flag, so a later refresh can start.
        if (getUploadedAvatars.IsFaulted)
        {
            isLoadingAvatars = false;
            yield break;
        }

        Debug.Log("updating custom avatar count " + getUploadedAvatars.Result.Count);

        //make sure all custom avatars are deleted before insantiating new custom avatars
        foreach (KeyValuePair<double, GameObject> pair in idAvatarsDic)
        {
            if (pair.Value != null)
                Destroy(pair.Value);
        }

        idAvatarsDic.Clear();

        foreach (int avatarID in getUploadedAvatars.Result)
        {
            Debug.Log("add custom model to the root " + avatarID);
            // Avatars are read one after another. With loadRightNow false, VRM avatars are
            // instantiated but not loaded, RPM avatars are not fetched, and UpdateAvatar records
            // only the VRM objects.
            yield return StartCoroutine(UpdateCustomAvatar(avatarID));
        }

        isLoadingAvatars = false;
    }

    /// <summary>
    /// Reads one avatar record by id and hands its fields to UpdateAvatar; a failed read logs a
    /// warning and stops without touching the dictionary.
    /// </summary>
    public IEnumerator UpdateCustomAvatar(int avatar_id, GameObject gameObject = null, bool loadRightNow = false)
    {
        var loadVRMTask = VRMBlocksAPI.instance.AvatarRead(avatar_id);

        yield return new WaitUntil(() => loadVRMTask.IsCompleted);
        // A read that throws counts as a failed read.
        var result = loadVRMTask.IsFaulted ? default : loadVRMTask.Result;

        var success = result.Item1;
        var avatarName = result.Item2;
        var url = result.Item3;
        var status = result.Item4;
        var modelType = result.Item5;
        var avatarSettings = result.Item6;

        if (!success)
        {
            Debug.LogWarning("failed to read avatar when updating custom avatar");
            yield break;
        }

        yield return UpdateAvatar(avatar_id, success, avatarName, modelType, url, avatarSettings, gameObject, loadRightNow);
    }

    /// <summary>
    /// Moves the object stored under -1 to its real id, e.g. after the avatar is saved as 42 the
    /// same object becomes idAvatarsDic[42]; without a -1 entry nothing changes.
    /// </summary>
    public void UpdateTempAvatarID(int avatar_id)
    {
        if (idAvatarsDic.ContainsKey(-1))
        {
            idAvatarsDic[avatar_id] = idAvatarsDic[-1];
            idAvatarsDic.Remove(-1);
        }
    }

    /// <summary>
    /// Destroys and forgets one avatar; an unknown id is ignored, and a destroyed object still has
    /// its key removed.
    /// </summary>
    public void DeleteAvatar(double avatar_id)
    {
        if (idAvatarsDic.ContainsKey(avatar_id))
        {
            if (idAvatarsDic[avatar_id] != null)
            {
                Destroy(idAvatarsDic[avatar_id]);
            }

            idAvatarsDic.Remove(avatar_id);
        }
    }

    /// <summary>
    /// Creates or reuses the object for one avatar. With no gameObject passed, a VRM is
    /// instantiated through VRMInstantiator and loaded now only when loadRightNow is set; an RPM
    /// with a url is loaded only when loadRightNow is set, and LoadRPMAsync stores it itself.
    /// </summary>
    IEnumerator UpdateAvatar(int avatar_id, bool success, string avatar_name, RentadexModelsReadResponseModel_type model_type, string url, AvatarSettings avatarSettings, GameObject gameObject = null, bool loadRightNow = false)
    {
        // Failure is only logged; the method continues with the data it was given.
        if (!success)
        {
            Debug.LogError("fail to read avatar " + avatar_id);
        }

        if (gameObject == null)
        {
            // When the id already has an entry, the check below replaces the object created here
            // with the stored one.
            if (model_type == RentadexModelsReadResponseModel_type.VRM)
            {
                VRMRuntimeLoader newVRMLoader = VRMInstantiator.instance.InstantiateVRM(avatar_name, url,
                    avatarSettings,
                    false
                );
                if (loadRightNow)
                    yield return newVRMLoader.LoadVRM();

                gameObject = newVRMLoader.gameObject;
            }
            else if (!string.IsNullOrEmpty(url))
            {
                if (loadRightNow)
                    yield return LoadRPM(avatar_id, url, avatarSettings);
            }
            else
            {
                Debug.LogError("url is empty when load rpm avatar");
            }

            //avoid wrong avatar ID linkage due to author changes (new or duplicate)
            if (idAvatarsDic.ContainsKey(avatar_id))
            {
                gameObject = idAvatarsDic[avatar_id];
            }
        }

        //only add GameObject to the idAvatarDic if it's VRM model
        if (model_type == RentadexModelsReadResponseModel_type.VRM)
        {
            // RPM entries are not written here; the OnCompleted handler in LoadRPMAsync stores
            // them.
            if (idAvatarsDic.ContainsKey(avatar_id))
            {
                Debug.Log("amend existing custom avatar gameobject");
                idAvatarsDic[avatar_id] = gameObject;
            }
            else
            {
                Debug.Log("add new custom avatar gameobject");
                idAvatarsDic.Add(avatar_id, gameObject);
            }
        }
    }

    /// <summary>
    /// Wraps LoadRPMAsync for coroutine callers by polling until the task completes; the resulting
    /// root is already stored in idAvatarsDic by the loader callback.
    /// </summary>
    private IEnumerator LoadRPM(int avatarId, string rpmId, AvatarSettings avatarSettings)
    {
        var task = LoadRPMAsync(avatarId, rpmId, avatarSettings);
        yield return new WaitUntil(() => task.IsCompleted);
    }

    /// <summary>
    /// Wraps a freshly loaded RPM avatar in a clone of rpmRootPrototype under this transform,
    /// scaled by MODEL_SCALE_IN_SCENE at MODEL_LOCAL_POS, then sets up the RPM loader, skin
    /// roughness and custom settings; the returned root is what gets stored as the avatar.
    /// </summary>
    private GameObject ProcessRPMAvatar(GameObject avatar, AvatarSettings avatarSettings)
    {
        //instantiate root
        var avatarRoot = Instantiate(rpmRootPrototype, transform);
        avatarRoot.name = avatar.name;
        avatarRoot.SetActive(true);

        //insert avatar in the root
        avatar.transform.SetParent(avatarRoot.transform, false);
        avatarRoot.transform.localScale = Vector3.one * MODEL_SCALE_IN_SCENE;
        avatarRoot.transform.localPosition = MODEL_LOCAL_POS;

        //setup components in the avatar
        var rpmLoader = avatarRoot.GetComponent<RPMRuntimeLoader>();
        rpmLoader.avatar = avatar;
        rpmLoader.SetupRPM(true);

        SetRPMSkinRoughness(avatar.transform);

        Debug.Log("process custom avatar setting on rpm " + JsonConvert.SerializeObject(avatarSettings));
        avatarRoot.GetComponent<CustomAvatarConfiger>().SetAvatarSettings(avatarSettings);
        return avatarRoot;
    }

    /// <summary>
    /// Sets roughnessFactor to 0.7 on each child named Renderer_Body; every transform in the
    /// hierarchy, including the root, is checked, and break stops after the first match under each
    /// parent. Reading .material gives that renderer its own material instance.
    /// </summary>
    public void SetRPMSkinRoughness(Transform avatarTransform)
    {
        foreach (var tr in avatarTransform.transform.GetComponentsInChildren<Transform>())
        {
            for (int i = 0; i < tr.childCount; i++)
            {
                if (tr.GetChild(i).name == "Renderer_Body")
                {
                    tr.GetChild(i).gameObject
                        .GetComponent<SkinnedMeshRenderer>()
                        .material.SetFloat(
                            "roughnessFactor"
                            , 0.7f
                        );
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Parents an existing temporary RPM object under this transform at editor scale; it is not
    /// added to any dictionary.
    /// </summary>
    public void LocateTempRPM(GameObject tempGo)
    {
        //instantiate root
        var avatarRoot = tempGo;
        avatarRoot.transform.SetParent(transform, false);
        avatarRoot.transform.localScale = Vector3.one * MODEL_SCALE_IN_EDITOR;
        avatarRoot.transform.localPosition = MODEL_LOCAL_POS;
    }

    /// <summary>
    /// Loads an RPM avatar from RPM_URL + rpmId + RPM_EXT. The OnCompleted handler wraps it with
    /// ProcessRPMAvatar and stores the root under avatarId, overwriting any entry, and the return
    /// reads that entry back after the load is awaited.
    /// </summary>
    public async Task<GameObject> LoadRPMAsync(int avatarId, string rpmId, AvatarSettings avatarSettings)
    {
        AvatarObjectLoader avatarObjectLoader = new AvatarObjectLoader(true);
        avatarObjectLoader.AvatarConfig = avatarConfig;

        avatarObjectLoader.OnCompleted +=
            (sender, args) =>
        {
            var avatar = args.Avatar;
            idAvatarsDic[avatarId] = ProcessRPMAvatar(avatar, avatarSettings);
        };
        await avatarObjectLoader.LoadAvatarAsync(RPMGameManager.RPM_URL + rpmId + RPMGameManager.RPM_EXT);
        return idAvatarsDic[avatarId];
    }
    
    private void OnDestroy()
    {
        if (RentadexDMAIPC.instance)
        {
            RentadexDMAIPC.instance.OnMessageEvent -=
                OnMessageEvent;
            RentadexDMAIPC.instance.OnMessageReceived -=
                OnMessageEvent;
        }
    }
    
    /// <summary>
    /// Only SetModelAndPersona is handled and other messages are ignored; null data is logged and
    /// dropped, and a JSON parse error is caught and logged.
    /// </summary>
    private void OnMessageEvent(IpcMessage message, string data = null)
    {
        if (message == IpcMessage.SetModelAndPersona)
        {
            if (data == null)
            {
                Debug.LogError("Persona recevied is null");
                return;
            }

            try
            {
                Debug.Log("get persona and model" + data);
                StartCoroutine(InitCharacter(JsonConvert.DeserializeObject<ModelPersona>(data)));
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message + $"; Failed to set model with {data}");
            }
        }
    }

    /// <summary>
    /// Set while InitCharacter runs; a second call ends at once instead of queueing.
    /// </summary>
    private bool isLoading = false;

    /// <summary>
    /// Sets the backdrop, parses the ids, loads a custom avatar from the message when the chosen
    /// dictionary is empty, shows the model through SetModel, passes the document id on, raises
    /// LoadFinish and starts the chat, in that order.
    /// </summary>
    public IEnumerator InitCharacter(ModelPersona modelPersona)
    {
        if (isLoading)
        {
            Debug.Log("loading is already in process");
            yield break;
        }

        isLoading = true;

        int backdropID;
        // An unparseable backdrop id falls back to backdrop 1 and logs an error.
        if (int.TryParse(modelPersona.backdropID, out backdropID))
        {
            yield return FindObjectOfType<BackDropLoader>().SetBackdrop(backdropID);
        }
        else
        {
            yield return FindObjectOfType<BackDropLoader>().SetBackdrop(1);
            Debug.LogError($"Failed to parse backdrop id {modelPersona.backdropID}. Use default");
        }

        // -1 marks an id that failed to parse; e.g. avatarID "abc" stays -1, so the built-in path
        // with modelID is taken.
        double avatarID = -1;
        double modelID = -1;

        double parsedAvatarID;
        double parsedModelID;
        if (double.TryParse(modelPersona.avatarID, out parsedAvatarID))
        {
            avatarID = parsedAvatarID;
        }
        else
        {
            Debug.Log("fail to parse avatar id " + modelPersona.avatarID);
        }

        if (double.TryParse(modelPersona.modelID, out parsedModelID))
        {
            modelID = parsedModelID;
        }
        else
        {
            Debug.Log("fail to parse scene id " + modelPersona.modelID);
        }

        // Any avatar id above -1 selects the custom avatar dictionary and ignores modelID.
        var isCustom = avatarID > -1;
        var dictionary = isCustom ? idAvatarsDic : idModelsDic;

        // When the avatar dictionary is still empty, the avatar is loaded from the message's url
        // with loadRightNow set before SetModel runs; the name passed is empty.
        if (dictionary == null || dictionary.Keys.Count == 0)
        {
            if (isCustom)
            {
                yield return UpdateAvatar((int)avatarID, true, "", modelPersona.modelType, modelPersona.avatarUrl, modelPersona.avatarSettings, null, true);
            }
        }

        var setModelTask = SetModel(
            modelID,
                avatarID,
                modelPersona.persona,
                modelPersona.avatarSettings
            );


        // Waits for SetModel; isLoading is only cleared after it completes.
        yield return new WaitUntil(() => setModelTask.IsCompleted);


        // Hands the document id to KnowledgeGrabber when one exists.
        if (KnowledgeGrabber.instance != null)
            KnowledgeGrabber.instance.docID = modelPersona.docID;

        isLoading = false;

        LoadFinish?.Invoke();
        if (LoadFinish == null)
        {
            Debug.LogWarning("load finish has no listener");
        }

        // The first StartChat enables GameManager; later ones ask the host to resume the
        // conversation.
        StartChat();
    }

    /// <summary>
    /// Loads the avatar when the id has no entry or its object is destroyed: a VRM is instantiated
    /// and stored, an RPM goes through LoadRPMAsync, which stores it. A VRM whose data is not yet
    /// loaded is then loaded and awaited through VRMBlocksAPI.
    /// </summary>
    private async Task LoadCustomAvatar(IdModelDictionary dictionary, double modelID)
    {
        //load augment data & vrm

        VRMRuntimeLoader loader = null;
        var modelType = RentadexModelsReadResponseModel_type.VRM; // assume is VRM until the data is retrieved.
        if (!dictionary.ContainsKey(modelID) || dictionary[modelID] == null)
        {
            var data = await VRMBlocksAPI.instance.AvatarRead((int)modelID);
            var success = data.Item1;
            var name = data.Item2;
            var url = data.Item3;
            var status = data.Item4;
            modelType = data.Item5;
            var avatarSettings = data.Item6;

            if (success)
            {
                if (modelType == RentadexModelsReadResponseModel_type.VRM)
                {
                    loader = VRMInstantiator.instance.InstantiateVRM(name, url, avatarSettings, false);
                    dictionary[modelID] = loader.gameObject;
                }
                else
                {
                    await LoadRPMAsync((int)modelID, url, avatarSettings);
                }

                Debug.Log($"assign animations settings to model {modelID} when load");
            }
            else
            {
                Debug.Log("model switcher = Fails to find to-load vrm models at set by id" + modelID);
            }
        }

        // When no read happened, modelType keeps its VRM default, so an existing entry also passes
        // through here; GetComponent gives null when that object has no VRMRuntimeLoader, and
        // loading is skipped.
        if (modelType == RentadexModelsReadResponseModel_type.VRM)
        {
            // A failed read leaves no entry to look in.
            if (!loader && dictionary.ContainsKey(modelID) && dictionary[modelID])
                loader = dictionary[modelID].GetComponent<VRMRuntimeLoader>();

            // LoadFinish false means the VRM data is not loaded yet; loaded avatars are not loaded
            // again.
            if (loader && !loader.LoadFinish)
            {
                await VRMBlocksAPI.instance.StartAndAwaitCoroutine(loader.LoadVRM());
            }
        }
    }

    /// <summary>
    /// Hides the models, loads the requested one if needed and activates it. The return is the
    /// avatarID argument, not the shown id: SetModel(3, -1) shows built-in model 3 and returns -1,
    /// while SetModel(3, 42) shows custom avatar 42 and returns 42.
    /// </summary>
    public async Task<double> SetModel(double modelID, double avatarID, Persona persona = null,
        AvatarSettings avatarSettings = null)
    {
        DisableAllModels();

        var isCustom = avatarID > -1;
        var dictionary = isCustom ? idAvatarsDic : idModelsDic;

        // For custom avatars the avatar id replaces the model id, so the lookups below use it.
        modelID = isCustom ? avatarID : modelID;

        if (isCustom)
        {
            await LoadCustomAvatar(dictionary, modelID);
        }
        else
        {
            // Built-in models are loaded only when their id has no entry; an existing entry is
            // reused as is.
            if (!dictionary.ContainsKey(modelID))
            {
                await LoadModelFromAddressable(modelID);
            }
        }

        // If loading failed and the key is missing or its model is gone, nothing is shown and
        // lastID stays unchanged.
        if (dictionary.ContainsKey(modelID) && dictionary[modelID])
        {
            lastID = modelID;
            GameObject model = dictionary[modelID];
            model.SetActive(true);

            LipSync lipSync = model.GetComponentInChildren<LipSync>();
            if (lipSync != null)
            {
                // Visemes from speech synthesis now drive this model; without a LipSync the
                // previous receiver stays set.
                speechSynthesis.visemeReceiver = lipSync;
            }
            else
            {
                Debug.LogWarning("No lipSync found on the model " + modelID);
            }

            BaseCharacterBehavior characterBehavior = model.GetComponent<BaseCharacterBehavior>();

            if (characterBehavior != null)
            {
                // A null persona or one with an empty systemInstructionCustomizable leaves the
                // behavior's current persona in place.
                if (persona != null && persona.systemInstructionCustomizable != "")
                {
                    characterBehavior.persona = persona;
                }
                else
                {
                    Debug.LogWarning("person is null to be assigned");
                }
                  

                gameManager.CharacterBehavior = characterBehavior;

                // Animancer is initialized only on an enabled behavior.
                if (characterBehavior.enabled)
                {
                    characterBehavior.InitializeAnimancer();
                }

                //to fix reimport settings not being applied to the new avatars
                if (avatarSettings != null & isCustom)
                {
                    // Reapplies the settings each time the custom avatar is shown; built-in models
                    // skip this.
                    var customConfiger = model.GetComponent<CustomAvatarConfiger>();
                    if (customConfiger != null)
                    {
                        customConfiger.SetAvatarSettings(avatarSettings);
                    }
                    else
                    {
                        Debug.LogWarning("cant find custom configer on avatar");
                    }
                }
            }
            else
            {
                Debug.LogError("CharacterBehavior is missing on the model " + modelID);
            }
        }

        return avatarID;
    }

    /// <summary>
    /// Deactivates every model in both dictionaries; destroyed or null custom avatars are skipped.
    /// </summary>
    public void DisableAllModels()
    {
        foreach (var model in idModelsDic)
        {
            model.Value.SetActive(false);
        }

        foreach (var model in idAvatarsDic)
        {
            if (model.Value)
                model.Value.SetActive(false);
        }
    }

    /// <summary>
    /// The first call only enables GameManager and sends no IPC message; later calls send
    /// ResumeConversation.
    /// </summary>
    public void StartChat()
    {
        if (!gameManager.enabled)
        {
            gameManager.enabled = true;
            return;
        }

        RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.ResumeConversation);
    }

    /// <summary>
    /// Loads the asset for a built-in id, instantiates it under this transform with its handle
    /// tracked, and records the instance in idModelsDic; an unknown id logs an error and stores
    /// nothing, so SetModel shows no model.
    /// </summary>
    async Task LoadModelFromAddressable(double id)
    {
        if (!idModelsRefDic.ContainsKey(id))
        {
            Debug.LogError("cant find id in the built-in model Assets Reference dic");
            return;
        }

        AssetReference assetReference = idModelsRefDic[id];

        AsyncOperationHandle<GameObject> loadOp = Addressables.LoadAssetAsync<GameObject>(assetReference);
        await loadOp.Task; // This line is to let this function actually wait for addressables to finish loading before instantiating.

        // A failed asset load leaves nothing instantiated or stored.
        if (loadOp.Status == AsyncOperationStatus.Succeeded)
        {
            // Instantiate the loaded model from the AssetReference and set it as a child of the model switcher.
            AsyncOperationHandle<GameObject> instantiateOp =
                Addressables.InstantiateAsync(
                    assetReference,
                     transform,
                    false, // instantiateinworldspace
                    true // trackHandle
                    );

            // Waits for the instance, so it is recorded once the instantiate handle has finished.
            await instantiateOp.Task;
            // A null result is still stored, and SetModel's existence check then treats that entry
            // as having no model.
            if (instantiateOp.IsDone)
            {
                if (instantiateOp.Result)
                {
                    instantiateOp.Result.SetActive(true);
                }

                if (idModelsDic.ContainsKey(id))
                {
                    idModelsDic[id] = instantiateOp.Result;
                }
                else
                {
                    idModelsDic.Add(id, instantiateOp.Result);
                }
            }
        }
    }
}
