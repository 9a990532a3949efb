/*
 * Drives a character customization screen. It fills the model, backdrop and voice selectors from
 * remote config and the user's uploaded avatars. It lets the user create, edit, duplicate and
 * delete custom avatars, built from a local VRM file or from an RPM creator UI loaded through
 * Addressables, and it creates or updates the character and its document remotely.
 * AvatarProperties holds the avatar being edited, avatarID and sceneID hold the model the
 * character uses, and docId and originDocId hold the pending and the saved document. Slow calls
 * run through AsyncWithProgressWindow. InitCreate or InitExistingFields must run first, because
 * only InitSelector finds the ModelSwitcher and builds ModelChoices.
 */
using System;
using Crosstales.FB;
using System.Collections;
using MireVio.Blocks;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using MireVio.DownloadableUpdates;
using VRM;
using System.ComponentModel.DataAnnotations;
using UnityEngine.Serialization;
using System.Linq;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System.Threading;
using System.IO;

namespace MireVio.Rentadex.Customization
{
    public class CustomPageHandler : MonoBehaviour
    {
        #region Custom Avatar Creator

        /// <summary>
        /// Cast to int, these values index pages: CreateAvatar is 0, UploadAvatar is 1 and
        /// AvatarStudio is 2. MainPage is -1 and is never used as an index in this class.
        /// </summary>
        enum CustomCharacterPageType
        {
            MainPage=-1,
            CreateAvatar,
            UploadAvatar,
            AvatarStudio
        }
        /// <summary>
        /// Ordered to match CustomCharacterPageType, so element 0 must be the create page and
        /// element 2 the avatar studio page. HideSubPages skips null entries, but the indexed
        /// lookups in LaunchCreateAvatarPage and LaunchAvatarStudio do not.
        /// </summary>
        [SerializeField] GameObject[] pages;
        [SerializeField] MultiGraphicButton createAvatarButton0;
        [SerializeField] MultiGraphicButton createAvatarButton;
        [SerializeField] MultiGraphicButton deleteAvatarButton;
        [SerializeField] MultiGraphicButton editAvatarButton;
        [SerializeField] MultiGraphicButton editAvatarButton2;
        [SerializeField] MultiGraphicButton duplicateAvatarButton;
        /// <summary>
        /// The same Addressables key is used twice: once to load the asset and check that it
        /// exists, then once to instantiate it.
        /// </summary>
        string rpmKey = "RPMUI";
        /// <summary>
        /// Holds the live instance returned by InstantiateAsync with trackHandle set, which is why
        /// DestroyRPMCreator passes it to Addressables.Release instead of Destroy.
        /// </summary>
        GameObject rpmCreator;//prefab for sdk creator ui
        public GameObject rpmCreatorPrefab;
        /// <summary>
        /// The unsaved model loaded from a local VRM file. It is destroyed when UsingCustomVRM is
        /// set to false, or handed to the ModelSwitcher and then dropped when
        /// CreateOrUpdateVRMAvatar succeeds.
        /// </summary>
        public GameObject currentVRMTestGameObject;
        public CustomAvatarData customAvatarData;
        public TMP_InputField uploadAvatarName;
        public TMP_Text avatarUploadSlotsRemaining;
        ModelSwitcher modelSwitcher;
        AvatarStudioController avatarStudioController;
        /// <summary>
        /// Every avatar read and write in this class goes through customAvatarData, so that field
        /// must be assigned before any avatar method runs.
        /// </summary>
        public CustomAvatarPropterties AvatarProperties => customAvatarData.CustomAvatarProperties;
        /// <summary>
        /// Copies the newly selected model into AvatarProperties and reconfigures the studio to
        /// match; SwitchModel calls this before the model itself loads. A model with no
        /// avatarSettings gets AvatarSettingAPI.DefaultSettings, so the studio never receives null
        /// settings from here.
        /// </summary>
        public void AssignTempProperties(RemoteConfigManager.ModelInfo modelInfo) { 
            AvatarProperties.displayName = modelInfo.displayName;
            AvatarProperties.modelID = modelInfo.modelID;
            AvatarProperties.url = modelInfo.url;
            AvatarProperties.isCustom = modelInfo.isCustom;
            if (modelInfo.avatarSettings != null) { 
                AvatarProperties.AvatarSettings = modelInfo.avatarSettings;
            }
            else
            {
                AvatarProperties.AvatarSettings = AvatarSettingAPI.DefaultSettings;
            }
            AvatarProperties.model_Type = modelInfo.modelType;
            avatarStudioController.SetupAvatarStudio(AvatarProperties.displayName, AvatarProperties.AvatarSettings, AvatarProperties.model_Type, AvatarProperties.isCustom);
        }        
        /// <summary>
        /// An empty rpmId opens the creator in create mode; any other value opens it in edit mode
        /// for that id. model_Type is set to RPM before loading, so a save made afterwards takes
        /// the RPM path. If the asset load does not succeed, the coroutine ends without creating
        /// anything.
        /// </summary>
        private IEnumerator LoadRPMUIFromAddressable(string rpmId = "", string avatarName = "")
        {
            AvatarProperties.model_Type = RentadexModelsReadResponseModel_type.RPM;
            AsyncOperationHandle<GameObject> loadOp = Addressables.LoadAssetAsync<GameObject>(rpmKey);
            yield return loadOp;
            if (loadOp.Status == AsyncOperationStatus.Succeeded)
            {
                // The instance is parented to this transform, and trackHandle lets
                // Addressables.Release on the instance free it later.
                AsyncOperationHandle<GameObject> instaitateOp = Addressables.InstantiateAsync(rpmKey, transform, trackHandle: true);
                // The instantiate is awaited before the instance is used.
                yield return instaitateOp;
                if (instaitateOp.IsDone)
                {
                    rpmCreator = instaitateOp.Result;
                    // The create mode creator takes the avatar studio's sibling index and the edit
                    // mode creator takes the toast transform's index. This sets where the creator
                    // sits in draw order among this transform's children.
                    if (rpmId == "")
                    {
                        rpmCreator.transform.SetSiblingIndex(avatarStudioController.transform.GetSiblingIndex());
                    }
                    else
                    {
                        rpmCreator.transform.SetSiblingIndex(toastTrans.GetSiblingIndex());
                    }
                    rpmCreator.SetActive(true);
                    // Hides every model in the scene so that only the creator's preview is visible
                    // while it is open.
                    modelSwitcher.DisableAllModels();
                    if (string.IsNullOrEmpty(rpmId))
                    {
                        rpmCreator.GetComponent<RPMAvatarCreatorStateMachine>().EnterCreate();
                    }
                    else
                    {
                        modelSwitcher.DeleteAvatar(avatarID);//delete custom on assigned id. use temp just created
                        rpmCreator.GetComponent<RPMAvatarCreatorStateMachine>().EnterEdit(rpmId, avatarName);
                    }
                }
            }
        }
        /// <summary>
        /// Also releases the RPM creator, so each page change tears down an open creator as well.
        /// </summary>
        private void HideSubPages()
        {
            foreach (var page in pages)
            {
                if (page != null)
                    page.SetActive(false);
            }
            DestroyRPMCreator();
        }

        /// <summary>
        /// Only the first create button is wired here; Start wires the edit, duplicate and delete
        /// avatar buttons.
        /// </summary>
        private void InitAvatarButtonEvents()
        {
            createAvatarButton0.onClick.AddListener(LaunchCreateAvatarPage);

        }

        
        /// <summary>
        /// The remaining count is the tier maximum minus the uploaded count. For example, a maximum
        /// of 5 with 5 uploaded gives 0, which raises the limit popup and returns true. A maximum
        /// of 5 with 3 uploaded sets the label to "2 Upload Slots Remaining" and returns false. The
        /// label is only refreshed when the limit is not reached.
        /// </summary>
        private bool ReachMax()
        {
            int avatarsRemaining = RemoteConfigManager.instance.CurrentUserTierAccess.CustomAvatarMax - VRMBlocksAPI.instance.customAvatarsCount;
            if (avatarsRemaining <= 0)
            {
                PopUpHandler.OnReachMax.Invoke("avatar");
                return true;
            }
            avatarUploadSlotsRemaining.text= string.Format("{0} Upload Slots Remaining",avatarsRemaining);
            return false;
        }
        /// <summary>
        /// Resets AvatarProperties to a blank avatar. modelID -1 is what later makes
        /// CreateOrUpdateRPMAvatar and CreateOrUpdateVRMAvatar show "Create" and pass -1 as the id.
        /// HideSubPages runs before the limit check, so open pages close even when the limit stops
        /// the create page from opening.
        /// </summary>
        public void LaunchCreateAvatarPage() {
            AvatarProperties.displayName = "";
            AvatarProperties.modelID = -1;
            AvatarProperties.url = "";
            AvatarProperties.AvatarSettings = AvatarSettingAPI.DefaultSettings;
            Debug.Log("set display name and id to empty "+JsonConvert.SerializeObject(AvatarProperties.AvatarSettings));
            HideSubPages();
            if (ReachMax()) return;
            
            pages[(int)CustomCharacterPageType.CreateAvatar].SetActive(true);
            createAvatarButton.GetComponentInChildren<TMP_Text>().text = "Create";
        }
        /// <summary>
        /// model_Type is set to VRM before the tier check, so a refused attempt still changes the
        /// edited avatar's type.
        /// </summary>
        public void OpenVRMFile() {
            AvatarProperties.model_Type = RentadexModelsReadResponseModel_type.VRM;
            if (!RemoteConfigManager.instance.CurrentUserTierAccess.VRMAccess) {
                PopUpHandler.instance?.UpgradePopUp("Unlock VRM feature with tier upgrade", "");
                return;
            }
            var filter = new[] { "vrm" };
            // The handler is added on each call and ValidateVRMFile removes it on its first
            // callback, so one open dialog is handled exactly once and repeated opens do not stack
            // handlers.
            FileBrowser.Instance.OnOpenFilesComplete += ValidateVRMFile;
            FileBrowser.Instance.OpenSingleFileAsync("Choose .VRM file", "", "", filter);
        }
        /// <summary>
        /// Only asks for confirmation, then loads the selected dropdown entry into AvatarProperties
        /// and opens the studio.
        /// </summary>
        private async void EditAvatar() {
            var result = await PopUpHandler.WaitForConfirmationAsync("Edit avatar?", "Would you like to edit the custom avatar you created?");
            if (!result)
            {
                return;
            }
            AvatarProperties.displayName = CurrentModelInfo.displayName;
            AvatarProperties.url = CurrentModelInfo.url;
            AvatarProperties.model_Type = CurrentModelInfo.modelType;
            AvatarProperties.modelID = CurrentModelInfo.modelID;
            // The settings are serialized and then deserialized, which gives AvatarProperties its
            // own AvatarSettings instance. Studio edits therefore do not change the ModelChoices
            // entry before a save.
            AvatarProperties.AvatarSettings = JsonConvert.DeserializeObject<AvatarSettings>(JsonConvert.SerializeObject(CurrentModelInfo.avatarSettings));
            AvatarProperties.isCustom = true;
            LaunchAvatarStudio();
        }
        /// <summary>
        /// Refuses when the upload limit is reached. A VRM is duplicated by the API from the
        /// existing url, upload hash and file size, and the duplicate's id is stored in avatarID.
        /// An RPM goes through CreateOrUpdateRPMAvatar with modelID -1, so it is created as new,
        /// and that method sets avatarID itself.
        /// </summary>
        private async void DuplicateAvatar() {
            if (ReachMax()) return;
            Debug.Log("duplicating");
            AvatarProperties.modelID = -1;
            if (CurrentModelInfo.avatarSettings!=null) {
                AvatarProperties.AvatarSettings = CurrentModelInfo.avatarSettings;
            }
            else
            {
                Debug.Log("cant find existing avatarSettings. use default");
                AvatarProperties.AvatarSettings = AvatarSettingAPI.DefaultSettings;
            }
            // For example, a source named "Knight" produces a duplicate named "Knight (Copy)".
            AvatarProperties.displayName = CurrentModelInfo.displayName + " (Copy)";
            AvatarProperties.url = CurrentModelInfo.url;
            switch (CurrentModelInfo.modelType) {
                case RentadexModelsReadResponseModel_type.VRM:                    
                    avatarID = await VRMBlocksAPI.instance.DuplicateVRM(AvatarProperties.displayName, CurrentModelInfo.url, CurrentModelInfo.uploadHash, CurrentModelInfo.fileSize, CurrentModelInfo.avatarSettings);                    
                    break;
                case RentadexModelsReadResponseModel_type.RPM:
                    await CreateOrUpdateRPMAvatar(AvatarProperties.displayName, AvatarProperties.url,AvatarProperties.modelID);
                    break;
            }
            // This writes the new id into the currently selected ModelChoices entry, which the
            // reload below then replaces by rebuilding the whole list.
            CurrentModelInfo.modelID = avatarID;
            // The settings save is called without await, so the reload below does not wait for it
            // to finish.
            AvatarSettingAPI.SaveAvatarSettingsAsync(CurrentModelInfo.modelID, AvatarProperties.AvatarSettings);
            await AsyncWithProgressWindow<double>("Loading avatar", ReLoadAvatarAsync);
        }
        /// <summary>
        /// For VRM it reopens the file picker. For RPM it reopens the creator in edit mode, passing
        /// url as the RPM id, because HideRPMUIAndLoadAvatarStudio stores the RPM id in url.
        /// </summary>
        public void EditAppearance() {
            switch (AvatarProperties.model_Type) {
                case RentadexModelsReadResponseModel_type.VRM:
                    OpenVRMFile();
                    break;
                case RentadexModelsReadResponseModel_type.RPM:
                    RPMEnterEditMode(AvatarProperties.url, AvatarProperties.displayName);
                    break;
            }
        }
        /// <summary>
        /// After confirmation, it closes the pages and removes the temporary avatar (id -1) from
        /// the switcher. It deletes the RPM avatar remotely unless another entry shares its url,
        /// then reloads the character's saved scene and avatar pair.
        /// </summary>
        public async void CancelAvatarEdit() {
            var result = await PopUpHandler.WaitForConfirmationAsync("Cancel avatar changes?", "Changes to the avatar will not be saved");
            if (!result)
            {
                return;
            }
            Debug.Log("reached cancel avatar edit hide sub pages, delete temp avatar");
            HideSubPages();
            modelSwitcher.DeleteAvatar(-1);
            await AsyncWithProgressWindow<bool>("Deleting temp RPM Avatar", async () => { return await DeleteRPMAvatarIfPossible(); }
            );
            await AsyncWithProgressWindow<double>("Loading avatar", async () =>await modelSwitcher.SetModel(this.sceneID, this.avatarID, null));
            // Must stay after DeleteRPMAvatarIfPossible: the setter blanks AvatarProperties.url,
            // which that method needs in order to find and delete the RPM avatar.
            UsingCustomVRM = false;
        }

        internal bool usingCustomVRM = false;
        /// <summary>
        /// Setting false blanks url, drops the test object reference, and destroys the object only
        /// if the flag was true before. Setting true only logs warnings when url or the test object
        /// is missing; it never refuses the value.
        /// </summary>
        public bool UsingCustomVRM { 
            get
            {
                return usingCustomVRM;
            }
            set
            {
                if (!value) {
                    AvatarProperties.url = "";
                    if (usingCustomVRM && currentVRMTestGameObject != null) {
                        Debug.Log("Destroy currentVRMTestGameObject when not using CustomVRM");
                        Destroy(currentVRMTestGameObject);
                    }                    
                    currentVRMTestGameObject = null;                    
                }
                else
                {
                    if (AvatarProperties.url == "")
                    {
                        Debug.LogWarning("vrm file cant be null when using CustomVRM");
                    }
                    if (currentVRMTestGameObject == null)
                    {
                        Debug.LogWarning("currentVRMTestGameObject cant be null when using CustomVRM");
                    }
                }                
                this.usingCustomVRM = value;
            } 
        }
        public void TryOnLKG() {
        }
        public void RPMEnterCreateMode()
        {
            this.StartCoroutine(LoadRPMUIFromAddressable());
        }
        void RPMEnterEditMode(string id, string displayName)
        {
            this.StartCoroutine(LoadRPMUIFromAddressable(id,displayName));
        }
        /// <summary>
        /// Does nothing when there is no creator, so HideSubPages can call it on every page change.
        /// </summary>
        public void DestroyRPMCreator()
        {
            if (rpmCreator != null)
            {
                Addressables.Release(rpmCreator);
            }
            rpmCreator = null;
        }
        /// <summary>
        /// Requires a display name, then saves through the path that matches model_Type; any other
        /// type leaves successful false and logs a warning. On success it closes the pages and
        /// rebuilds the dropdown with the saved avatar selected.
        /// </summary>
        public async void AvatarSave()
        {
            if(string.IsNullOrEmpty(AvatarProperties.displayName))
            {
                ToastManager.ShowToastWMsgEvent.Invoke(ToastManager.ToastType.Error, "Name is required");
                return;
            }
            bool successful=false;
            switch (AvatarProperties.model_Type)
            {
                case RentadexModelsReadResponseModel_type.RPM:
                    successful = await CreateOrUpdateRPMAvatar(AvatarProperties.displayName, AvatarProperties.url,(int)AvatarProperties.modelID);
                    break;
                case RentadexModelsReadResponseModel_type.VRM:
                    successful = await CreateOrUpdateVRMAvatar();
                    break;
            }
            if (!successful) {
                Debug.LogWarning("failed to update avatar "+ AvatarProperties.modelID.ToString());
                return;
            }
            HideSubPages();
            await AsyncWithProgressWindow<double>("Loading avatar", ReLoadAvatarAsync);
        }
        /// <summary>
        /// Points the temporary model at the saved id, then rebuilds the dropdown selecting that
        /// id; customAvatar true picks the uploaded avatar over a remote model with the same id.
        /// </summary>
        private async Task<double> ReLoadAvatarAsync() {
            Debug.Log("update avatar id of temp using avatarID " + avatarID.ToString());
            // The cast truncates the double id, so ids are expected to be whole numbers.
            modelSwitcher.UpdateTempAvatarID((int)avatarID);            
            await UpdateModelDropDown(avatarID.ToString(), true);
            return avatarID;
        }
        /// <summary>
        /// Releases the creator and reloads the RPM model from the stored modelID, url and
        /// settings. Within this class, only HideRPMUIAndLoadAvatarStudio overwrites url with a
        /// creator result, so after a cancel these still describe the avatar as it was before
        /// editing.
        /// </summary>
        public async void CancelRPMAvatarEdit() {//revert to original state
            var result = await PopUpHandler.WaitForConfirmationAsync("Cancel appearance changes?", "Changes to the avatar will not be saved");
            if (!result)
            {
                return;
            }
            DestroyRPMCreator();
            await AsyncWithProgressWindow<GameObject>("Loading avatar", () => modelSwitcher.LoadRPMAsync((int)AvatarProperties.modelID, AvatarProperties.url, AvatarProperties.AvatarSettings));
            Debug.Log(string.Format("cancel reload model done {0} rpm id {1}",AvatarProperties.modelID, AvatarProperties.url));
        }
        /// <summary>
        /// Stores the creator's RPM id as url, resets the settings to defaults and opens the
        /// studio. It then loads the preview under the current modelID, which is -1 for an avatar
        /// not yet saved.
        /// </summary>
        public async Task HideRPMUIAndLoadAvatarStudio(string rpmId) {
            DestroyRPMCreator();
            AvatarProperties.url = rpmId;
            AvatarProperties.AvatarSettings = AvatarSettingAPI.DefaultSettings;
            AvatarProperties.isCustom = true;
            LaunchAvatarStudio();
            await AsyncWithProgressWindow<GameObject>("Loading avatar", () => modelSwitcher.LoadRPMAsync((int)AvatarProperties.modelID, rpmId, AvatarProperties.AvatarSettings));
        }

        /// <summary>
        /// The studio is configured from AvatarProperties before it is shown, so callers fill those
        /// fields first, as EditAvatar, HideRPMUIAndLoadAvatarStudio and ValidateVRMFile do.
        /// </summary>
        private void LaunchAvatarStudio() {
            avatarStudioController.SetupAvatarStudio(AvatarProperties.displayName, AvatarProperties.AvatarSettings, AvatarProperties.model_Type, AvatarProperties.isCustom);
            pages[(int)CustomCharacterPageType.AvatarStudio].SetActive(true);
        }
        bool isCreatingRPMAvatar = false;
        public async Task<bool> CreateOrUpdateRPMAvatar(string name, string rpmID,double avatarId) {
            // Guards against a second concurrent create while the first await is pending; the flag
            // is reset in the finally below, so an exception in the call does not leave further
            // RPM saves refused.
            if (isCreatingRPMAvatar) {
                Debug.LogWarning("a rpm avatar is already creating");
                return false;
            }
            isCreatingRPMAvatar = true;
            // The label comes from AvatarProperties.modelID, not from the avatarId argument. With
            // modelID -1, "Create" loses its trailing "e" and becomes "Creating avatar"; with
            // modelID 7, it becomes "Updating avatar".
            string displayKeyword = AvatarProperties.modelID <= -1 ? "Create" : "Update";
            double result;
            try { result = await AsyncWithProgressWindow(displayKeyword.TrimEnd('e') + "ing avatar", async () => { return await RentadexUser.CreateOrUpdateRPM(rpmID, name, AvatarProperties.AvatarSettings, (int)avatarId); }); }
            finally { isCreatingRPMAvatar = false; }
            // A result above -1 counts as success. Both avatarID and modelID take the new id, so a
            // second save of the same avatar updates it instead of creating another.
            if (result > -1)
            {
                Debug.Log("CreateRPMAvatarAsync w avatar id " + result.ToString());
                avatarID = AvatarProperties.modelID= result;//update avatar id
            }
            return result > -1;
        }
        public async Task<bool> CreateOrUpdateVRMAvatar()
        {
            // A running chat is stopped before the save so that the preview model is not in use
            // during the update.
            if (chatting) { ChatStop(); }
            var idToUse = AvatarProperties.modelID;
            string displayKeyword = idToUse > -1 ? "Update" : "Create";
            // Only creation requires a chosen file; an update of an existing id, for example 7,
            // proceeds whatever url holds.
            if (idToUse < 0 && string.IsNullOrEmpty(AvatarProperties.url))
            {
                ToastManager.ShowToastWMsgEvent.Invoke(ToastManager.ToastType.Error, "Please select a VRM file");
                return false;
            }

            var result = await PopUpHandler.WaitForConfirmationAsync(displayKeyword + " avatar?", "Would you like to proceed with the avatar?");
            if (!result)
            {
                return false;
            }
            if (VRMBlocksAPI.instance == null) {
                ToastManager.ShowToastWMsgEvent.Invoke(ToastManager.ToastType.Error, "Fail to find VRMBlocksAPI instance");
                return false;
            }            
            //use avatarsetting data object
            double result_task = await AsyncWithProgressWindow<double>(displayKeyword.TrimEnd('e') + "ing custom avatar", async () => { return await VRMBlocksAPI.instance.CreateOrUpdate(AvatarProperties.displayName, AvatarProperties.url, AvatarProperties.AvatarSettings, (int)idToUse); });
            if (result_task > -1)
            {
                avatarID = AvatarProperties.modelID = result_task;//update avatar id
                if (currentVRMTestGameObject) {
                    currentVRMTestGameObject.name = AvatarProperties.displayName;
                    await StartAndAwaitCoroutine(modelSwitcher.UpdateCustomAvatar((int)AvatarProperties.modelID, currentVRMTestGameObject, false));
                    // The reference is cleared before UsingCustomVRM is set to false, so the
                    // setter finds no object to destroy and the model the switcher now owns stays
                    // alive.
                    currentVRMTestGameObject = null;
                    UsingCustomVRM = false;
                }
                return true;
            }
            ToastManager.ShowToastWMsgEvent.Invoke(ToastManager.ToastType.Error, "Failed to create VRM avatar");
            return false;
        }
        /// <summary>
        /// Returns true for any RPM avatar, whether or not a remote delete happened, and false for
        /// other types. The remote delete is skipped when a ModelChoices entry has the same url,
        /// because that RPM id is still in use.
        /// </summary>
        private async Task<bool> DeleteRPMAvatarIfPossible() { 
            if (AvatarProperties.model_Type == RentadexModelsReadResponseModel_type.RPM)
            {
                bool rpmIdAssignedByOtherAvatar = Array.FindIndex(ModelChoices.ToArray(), element => element.url == AvatarProperties.url) >= 0;
                if (!rpmIdAssignedByOtherAvatar)
                {
                    await new ReadyPlayerMe.AvatarCreator.AvatarAPIRequests().DeleteAvatar(AvatarProperties.url);
                    Debug.Log("delete rpm " + AvatarProperties.url);
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// After confirmation, it deletes the avatar remotely, removes it from the switcher, and
        /// sets the character's avatar id to -1 both locally and remotely. It then refreshes the
        /// dropdown and closes the pages.
        /// </summary>
        public async void DeleteAvatar()
        {
            var result = await PopUpHandler.WaitForConfirmationAsync( "Delete avatar?","Changes to the avatar will not be saved. One slot will be free to create new avatar.");
            if (!result)
            {
                return;
            }
            await AsyncWithProgressWindow<double>("Deleting avatar", async () =>
            {
                var avatarIDToDelete = AvatarProperties.modelID;
                Debug.Log(string.Format("use AvatarPropterties to delete {0}", avatarIDToDelete));
                // Uses the edited avatar's modelID, which EditAvatar and AssignTempProperties copy
                // from the selected entry.
                await VRMBlocksAPI.instance.DeleteAvatar((int)avatarIDToDelete);
                modelSwitcher.DeleteAvatar((int)avatarIDToDelete);
                avatarIDToDelete = -1;
                VRMBlocksAPI.instance.SetAvatarID(characterId, -1);
                await RentadexUser.UpdateCharacterAvatarID(characterId, -1);
                await this.UpdateModelDropDown();
                // Runs after the dropdown refresh, so the deleted avatar is no longer in
                // ModelChoices and its own RPM id does not count as shared.
                await DeleteRPMAvatarIfPossible();
                return -1;
            });
            HideSubPages();
        }
        /// <summary>
        /// Loads a VRM from disk as an unsaved test model, records the path in url and marks
        /// UsingCustomVRM so later cancel or save can clean it up. The returned task faults when
        /// the file does not load.
        /// </summary>
        Task LoadVRMFile(string path)
        {
            // Hides every scene model so that only the test model loaded from the file is shown.
            modelSwitcher.DisableAllModels();
            return AsyncWithProgressWindow<bool>("Loading VRM avatar", async () =>
            {
                var instance = VRMInstantiator.instance.InstantiateVRM("", path, AvatarProperties.AvatarSettings);
                await StartAndAwaitCoroutine(instance.LoadVRM(path));
                // The object is recorded before the LoadFinish check, so a later load or cancel
                // can find it even when this load fails.
                currentVRMTestGameObject = instance.gameObject;
                // LoadVRM logs a failed load and leaves LoadFinish false; the caller shows it.
                if (!instance.LoadFinish)
                {
                    throw new InvalidDataException("The file could not be loaded as a VRM model.");
                }
                AvatarProperties.url = path;
                UsingCustomVRM = true;
                return true;
            });
        }
        /// <summary>
        /// Bound one-shot to the file browser's completion event; an empty singleFile means no file
        /// was chosen.
        /// </summary>
        async void ValidateVRMFile(bool selected, string singleFile, string[] files)
        {
            FileBrowser.Instance.OnOpenFilesComplete -= ValidateVRMFile;
            if (string.IsNullOrEmpty(singleFile)) {
                return;
            }
            // The limit is rounded to whole megabytes and compared in bytes. For example, a
            // setting of 24.6 becomes 25, or 26,214,400 bytes, so a 30,000,000-byte file is
            // rejected with a popup.
            var maxFileSize = Mathf.RoundToInt(RemoteConfigManager.instance.MaxVRMFileSize);
            var fileInfo = new FileInfo(singleFile);
            if (fileInfo.Length > maxFileSize* 1024 * 1024)
            {
                PopUpHandler.OnErrorThrown.Invoke($"Please choose a file that is less than {maxFileSize} MB.", "File is too large");
                return;
            }
            Debug.Log("file size "+ (fileInfo.Length *1f / 1024 / 1024).ToString());
            string path = singleFile;    
            if(string.IsNullOrEmpty(path)) return;

            
            try
            {
                // Destroys any earlier test model so that only one unsaved VRM preview exists at a
                // time.
                if (currentVRMTestGameObject)//delete old test
                {
                    Destroy(currentVRMTestGameObject);
                }
                // Awaited, so a file that fails to load ends in the catch below instead of opening
                // the studio without a model.
                await LoadVRMFile(path);
                // Marked custom before the studio opens, so the studio is set up for an editable
                // custom avatar.
                AvatarProperties.isCustom = true;
                LaunchAvatarStudio();
            }
            catch (Exception ex)
            {
                Debug.Log(ex);
                PopUpHandler.OnErrorThrown.Invoke(ex.Message, "Failed to load VRM file");
            }
        }

        /// <summary>
        /// Bridges a Unity coroutine into a Task so async methods can await it; the task completes
        /// when the coroutine finishes and faults with the exception the coroutine throws.
        /// </summary>
        private Task StartAndAwaitCoroutine(IEnumerator coroutine)
        {
            // The bool result carries no data; the task only signals completion or failure.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

            // The runner is a coroutine of this component, so StopAllCoroutines in OnDestroy halts
            // it, and the returned task then never completes.
            StartCoroutine(CoroutineRunner(coroutine, tcs));

            return tcs.Task;
        }

        private IEnumerator CoroutineRunner(IEnumerator coroutine, TaskCompletionSource<bool> tcs)
        {
            // Stepped here rather than as a nested coroutine, so an exception ends the task instead
            // of leaving its awaiting caller and progress window waiting forever.
            while (true)
            {
                try
                {
                    if (!coroutine.MoveNext()) break;
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                    yield break;
                }
                // Yielded values go to Unity unchanged, so wait objects keep working. An
                // enumerator yielded here runs as Unity's own nested coroutine, outside the try
                // above.
                yield return coroutine.Current;
            }
            // Reached only when MoveNext returns false, which is the coroutine's normal end.
            tcs.SetResult(true);
        }
        #endregion

        //---------------------------------------------------

        //LEGACY Customization Code
        //---------------------------------------------------

        double avatarID = -1;
        /// <summary>
        /// Unity action for when doc id changes from knowledge grabber
        /// </summary>
        public static UnityAction<double> OnDocIDChanged;
        /// <summary>
        /// Unity action for when this customization chat is started (true) or paused (false); 
        /// </summary>
        public static UnityAction<bool> OnChatStartOrStop;

        /// <summary>
        /// -1 means the character does not exist remotely yet; UploadDoc refuses to run until
        /// CreateCustomCharacterToRemote or InitExistingFields sets it.
        /// </summary>
        internal double characterId = -1;
        /// <summary>
        /// The document saved with the character, as opposed to docId, the one currently shown.
        /// When they differ, docId is an unsaved upload: saving deletes the old original, and
        /// OnClosing deletes the unsaved one.
        /// </summary>
        double originDocId = -1;
        internal double docId = -1;
        /// <summary>
        /// The setter acts only on a change of value. It pushes the id into KnowledgeGrabber,
        /// truncated to int, and raises OnDocIDChanged; writing the docId field directly does
        /// neither.
        /// </summary>
        public double DocID
        {
            get { return docId; }
            set
            {
                if (docId != value)
                {
                    docId = value;
                    if (KnowledgeGrabber.instance != null)
                    {
                        KnowledgeGrabber.instance.docID = (int)value;
                    }
                    OnDocIDChanged?.Invoke(docId);
                }
            }
        }

        public double CharacterID
        {
            get 
            {
                return characterId;
            }
            set { 
                characterId = value;
            }
     }

        /// <summary>
        /// The id of the last selected remote model. It is kept while a custom avatar is selected,
        /// so the character carries both a scene id and an avatar id.
        /// </summary>
        double sceneID = -1;
        /// <summary>
        /// Its order matches the model selector's options: remote models first, then uploaded
        /// avatars appended by UpdateModelDropDown.
        /// </summary>
        [SerializeField] List<RemoteConfigManager.ModelInfo> ModelChoices = new List<RemoteConfigManager.ModelInfo>();

        [SerializeField] List<RemoteConfigManager.EnvInfo> EnvChoices = new List<RemoteConfigManager.EnvInfo>();
        public MultiGraphicButton BackButton;
        [SerializeField] LeftRightSelectorHandler modelDropDown;
        [SerializeField] LeftRightSelectorHandler envDropDown;
        [SerializeField] TMP_Dropdown voiceDropDown;
        [SerializeField] TMP_Dropdown pronounsDropdown;
        [SerializeField] TMP_InputField nameInput;
        [SerializeField] TMP_InputField descInput;

        [SerializeField] MultiGraphicButton saveButton;
        [SerializeField] MultiGraphicButton deleteButton;
        [SerializeField] MultiGraphicButton chatButton;
        [SerializeField] MultiGraphicButton createButton;


        /// <summary>
        /// Gives the sibling position of the RPM creator when it opens in edit mode.
        /// </summary>
        [SerializeField] Transform toastTrans;

        /// <summary>
        /// When this is null, AsyncWithProgressWindow still runs the task, just without any window.
        /// </summary>
        [SerializeField] UpdateProgressWindow updateProgressWindow;
        public GameObject ProgressBar;
        [SerializeField] TMP_Text documentText;
        [SerializeField] MultiGraphicButton uploadDocButton;
        [SerializeField] MultiGraphicButton deleteDocButton;

        #region initialization
        /// <summary>
        /// Starts in create mode with ToggleCreateSaveButton(false) and with the voice selector
        /// locked; InitExistingFields switches to save mode for an existing character. The
        /// description placeholder's text and colour are recorded before ValidateAndWarn can
        /// overwrite them.
        /// </summary>
        private void Start()
        {
            avatarStudioController = GetComponentInChildren<AvatarStudioController>(true);
            HideSubPages();
            defaultPlaceholder = placeholderTextComponent.text;
            defaultColor = placeholderTextComponent.color;
            saveButton.onClick.AddListener(OnSaveButtonClicked);
            createButton.onClick.AddListener(OnCreateButtonClicked);
            chatButton.onClick.AddListener(StartChat);
            editAvatarButton.onClick.AddListener(EditAvatar);
            editAvatarButton2.onClick.AddListener(EditAvatar);
            duplicateAvatarButton.onClick.AddListener(DuplicateAvatar);
            deleteAvatarButton.onClick.AddListener(DeleteAvatar);
            deleteButton.gameObject.SetActive(false);
            deleteButton.onClick.AddListener(OnDeleteButtonClicked);
            ToggleCreateSaveButton(false);
            voiceDropDown.interactable = false;
            modelDropDown.OnValueChanged += SwitchModel;
            envDropDown.OnValueChanged += SwitchEnv;
            uploadDocButton.gameObject.SetActive(true);
            deleteDocButton.onClick.AddListener(DeleteDoc);
            updateProgressWindow.gameObject.SetActive(false);
            InitAvatarButtonEvents();
        }

        /// <summary>
        /// Stopping coroutines here also halts any StartAndAwaitCoroutine runner still in progress.
        /// </summary>
        private void OnDestroy()
        {
            StopAllCoroutines();
            nameInput.onValueChanged.RemoveAllListeners();
            descInput.onValueChanged.RemoveAllListeners();
            modelDropDown.OnValueChanged -= SwitchModel;
        }

        /// <summary>
        /// The create flow: it waits for configs, fills the voice and backdrop selectors, finds the
        /// ModelSwitcher, and builds the model selector. With model 0, the lookup is for id "0" and
        /// falls back to index 0 if no entry has that id.
        /// </summary>
        IEnumerator InitSelector(int voice = 0, int model = 0)
        {
            var task = RemoteConfigManager.instance.FetchConfigs();
            // The task is polled every frame with WaitUntil because a coroutine cannot await it.
            yield return new WaitUntil(() => task.IsCompleted);
            VoiceDropDownSetUp();
            EnvDropDownSetUp();
            modelSwitcher = FindObjectOfType<ModelSwitcher>();
            var task2 =UpdateModelDropDown(model.ToString());
            yield return new WaitUntil(() => task2.IsCompleted);
        }

        string defaultPlaceholder;
        Color defaultColor;
        /// <summary>
        /// Rebuilds ModelChoices from the remote model list, then appends each uploaded avatar
        /// whose read succeeds. Failed reads add neither an option nor an entry, so option index
        /// and list index stay aligned.
        /// </summary>
        async Task UpdateModelDropDown(string modelIDStr = "", bool customAvatar = false)
        {
            var options = new List<string>();
            ModelChoices.Clear();
            ModelChoices.AddRange(RemoteConfigManager.instance.CurrentModelList.models);

            var custormModelData = await VRMBlocksAPI.instance.GetUsersUploadedAvatars();
            Debug.Log("Model drop down - refresh custom avatars" + custormModelData.Count);
            foreach (var model in ModelChoices)
            {
                options.Add(model.displayName);
            }
            foreach (var avatar_id in custormModelData)
            {
                (bool success, string avatarName, string avatarPathToRead, string hashValueToRead, RentadexModelsReadResponseModel_type type, AvatarSettings setting, double fileSize) = await VRMBlocksAPI.instance.AvatarRead(avatar_id);
                if (success)
                {
                    options.Add(avatarName);
                    Debug.Log("Model drop down - - add avatar " + avatarName);
                    ModelChoices.Add(new RemoteConfigManager.ModelInfo() { displayName = avatarName, modelID = avatar_id, url = avatarPathToRead, modelType = type, avatarSettings = setting, fileSize = fileSize, uploadHash = hashValueToRead, isCustom=true});
                }

            }
            int idx = 0;
            if (!string.IsNullOrEmpty(modelIDStr))
            {
                // Ids are compared as strings, so "12" matches a double id of 12. If a remote
                // model with id 12 is at index 3 and an uploaded avatar with id 12 is at index 9,
                // customAvatar true selects 9 and false selects 3.
                idx = customAvatar ? Array.FindLastIndex(ModelChoices.ToArray(), element => element.modelID.ToString().Equals(modelIDStr)) : Array.FindIndex(ModelChoices.ToArray(), element => element.modelID.ToString().Equals(modelIDStr));
                // An id with no match falls back to the first option rather than leaving the
                // selector without a selection.
                if (idx == -1)
                {
                    idx = 0;//defaul idx
                    Debug.Log("cant find matched model id "+ idx + JsonUtility.ToJson( ModelChoices));
                }
            }
            modelDropDown.InitSelector(options.ToArray(), idx);
            modelDropDown.interactable = true;
        }
        /// <summary>
        /// Replaces VoiceChoices, keeping its order equal to the dropdown options. The dropdown can
        /// only be used when the user's tier allows it, and it selects the given voice when Equals
        /// finds it, otherwise index 0.
        /// </summary>
        void VoiceDropDownSetUp(Voice voice = null)
        {
            var options = new List<string>();
            VoiceChoices = RemoteConfigManager.instance.CurrentVoiceList.voices.ToArray();
            foreach (var model in VoiceChoices)
            {
                options.Add(model.displayName);
            }
            voiceDropDown.ClearOptions();
            voiceDropDown.AddOptions(options);
            voiceDropDown.interactable = RemoteConfigManager.instance.CurrentUserTierAccess.VoiceDropDown;
            voiceDropDown.value = 0;
            if (voice != null)
            {
                int idx = Array.FindIndex(VoiceChoices, element => element.Equals(voice));
                if (idx != -1)
                {
                    voiceDropDown.value = idx;
                }
            }
        }
        /// <summary>
        /// Selects the backdrop whose environmentID, as text, equals envId; an empty envId or no
        /// match leaves index 0.
        /// </summary>
        void EnvDropDownSetUp(string envId = "")
        {
            var options = new List<string>();
            EnvChoices = RemoteConfigManager.instance.CurrentBackdropList.environments;
            foreach (var model in EnvChoices)
            {
                options.Add(model.displayName);
            }
            envDropDown.InitSelector(options.ToArray(), 0);
            envDropDown.Value = 0;
            if (envId != "")
            {
                int idx = Array.FindIndex(EnvChoices.ToArray(), element => element.environmentID.ToString() == envId);
                if (idx != -1)
                {
                    envDropDown.Value = idx;
                }
            }

        }
        /// <summary>
        /// For an existing character, avatarID comes from Avatar_id when present and otherwise
        /// keeps its current value. For example, Avatar_id 42 and SceneId "3" give sceneID 3 and
        /// select id "42", searching from the end. Without Avatar_id, the selector looks up "3"
        /// from the start. double.Parse throws on a SceneId that is not numeric.
        /// </summary>
        IEnumerator InitSelector(RentadexCharacters character)
        {

            var task = RemoteConfigManager.instance.FetchConfigs();
            yield return new WaitUntil(() => task.IsCompleted);
            VoiceDropDownSetUp(character.Voice);
            EnvDropDownSetUp(character.EnvironmentID);
            bool useCustomAvatarID = character.Avatar_id.HasValue;
            avatarID = useCustomAvatarID? character.Avatar_id.Value : avatarID;
            sceneID = double.Parse(character.SceneId);
            Debug.Log(string.Format("find avatar id {0} or scene id {1}", avatarID,character.SceneId));
            string modelIDStr = useCustomAvatarID ? avatarID.ToString() : character.SceneId;
            modelSwitcher = FindObjectOfType<ModelSwitcher>();
            if (useCustomAvatarID)
            {
                // Yielding the enumerator runs it as a nested coroutine, so the custom avatar is
                // loaded before the dropdown selects it.
                yield return modelSwitcher.UpdateCustomAvatar((int)this.avatarID);//preload
            }
            var task2 = UpdateModelDropDown(modelIDStr,useCustomAvatarID);
            yield return new WaitUntil(() => task2.IsCompleted);
            // The pronoun enum value is used directly as the option index, so the dropdown's
            // option order must follow the enum.
            pronounsDropdown.value = (int)character.Pronouns;
            deleteButton.gameObject.SetActive(true);
        }
        /// <summary>
        /// Reads the selector's current entry, not value. Picking remote id 5 gives sceneID 5 and
        /// avatarID -1; then picking custom avatar 42 gives avatarID 42 while sceneID stays 5. The
        /// edit, duplicate and delete buttons are shown only for custom entries.
        /// </summary>
        private async Task<double> SetModel(int value)
        {
            var confCharInfo = CurrentModelInfo;
            bool isCustomSelected =confCharInfo.isCustom;
            editAvatarButton.gameObject.SetActive(isCustomSelected);
            editAvatarButton2.gameObject.SetActive(isCustomSelected);
            deleteAvatarButton.gameObject.SetActive(isCustomSelected);
            duplicateAvatarButton.gameObject.SetActive(isCustomSelected);
            if (isCustomSelected)
            {
                avatarID = this.activeID;
            }
            else
            {
                avatarID = -1;
                this.sceneID = this.activeID;
            }
            await modelSwitcher.SetModel(this.sceneID, this.avatarID, this.CustomPersona, confCharInfo.avatarSettings);
            return avatarID;
        }
        /// <summary>
        /// Refuses while chatting, because the chat was started with the current model. Otherwise
        /// it updates AvatarProperties before loading, so the studio and the model agree.
        /// </summary>
        private async void SwitchModel(int value)
        {
            if (chatting)
            {
                ToastManager.ShowToastWMsgEvent.Invoke(ToastManager.ToastType.Error, "Stop chatting to change model");
                return;
            }
            AssignTempProperties(ModelChoices[value]);
            await AsyncWithProgressWindow<double>("Loading model " + this.ModelChoices[value].displayName, async () => { return await this.SetModel(value); });
        }
        BackDropLoader backDropHandler;
        /// <summary>
        /// The BackDropLoader is looked up once and cached; StartChat reads the current backdrop
        /// from the same cached field.
        /// </summary>
        void SwitchEnv(int value)
        {
            if (backDropHandler == null)
            {
                backDropHandler = GameObject.FindObjectOfType<BackDropLoader>();
            }
            if (backDropHandler == null)
            {
                Debug.LogError("cant find backDropHandler");
                return;
            }
            this.StartCoroutine(backDropHandler.SetBackdrop((int)this.EnvChoices[value].environmentID));
        }
        /// <summary>
        /// init the input fields with existing properties 
        /// on character selection
        /// </summary>
        /// <param name="character"></param>
        public async void InitExistingFields(RentadexCharacters character)
        {
            this.CharacterID = character.Id;
            ToggleCreateSaveButton(true);
            nameInput.text = character.Name;
            descInput.text = character.Description;
            if (character.Documents != null && character.Documents.Count > 0)
            {
                foreach (var doc in character.Documents)
                {
                    this.DocID = doc.Id;
                    this.originDocId = doc.Id;
                    Debug.Log("found attached document " + doc.Id);
                    if (doc.FragmentsCollection != null)
                    {
                        foreach (var fragment in doc.FragmentsCollection)
                        {
                            Debug.Log("content1" + fragment.Content);
                        }
                    }
                    UpdateDocPreview();
                    break;
                }
            }
            await AsyncWithProgressWindow<bool>("Loading character information...", async () =>
            {
                await StartAndAwaitCoroutine(InitSelector(character));
                return true;
            });
        }

        /// <summary>
        /// Shows the first 100 characters of the first fragment followed by "...". A 250-character
        /// fragment shows 100 characters, and a 40-character one shows all 40. A document with no
        /// fragments resets the ids: both of them when it was the saved document, otherwise only
        /// DocID, so the saved one is still known.
        /// </summary>
        async void UpdateDocPreview()
        {
            bool isEmpty = true;
            documentText.text = "";
            if (this.docId > -1)
            {
                var fragments = await RentadexUser.FragmentsGetFragmentsAsync(this.docId);
                if (fragments != null)
                {
                    foreach (var fragment in fragments)
                    {
                        documentText.gameObject.SetActive(true);
                        var content = fragment.Content;
                        documentText.text = content.Substring(0, Math.Min(100, content.Length)) + "...";
                        isEmpty = false;
                        break;//show only 1st fragment
                    }
                }

                if (isEmpty)
                {
                    if (this.docId == this.originDocId)
                    {
                        this.DocID = this.originDocId = -1;
                        Debug.Log("cant find conent of the doc reset both id to -1");
                    }
                    else
                    {
                        Debug.Log("cant find conent of the doc reset DocID to -1");
                        this.DocID = -1;
                    }
                }
            }

            documentText.gameObject.SetActive(!isEmpty);
            deleteDocButton.gameObject.SetActive(!isEmpty);
            uploadDocButton.GetComponentInChildren<TMP_Text>().text = isEmpty ? "Upload Document" : "Replace Document";
        }

        /// <summary>
        /// Entry point of the create flow; it fills the selectors without an existing character.
        /// </summary>
        public void InitCreate()
        {
            this.StartCoroutine(InitSelector());
        }
        /// <summary>
        /// Save mode is for a character that already exists and create mode for a new one. The back
        /// button's listeners are replaced each time, so exactly one confirmation handler is
        /// active, and each mode sends its own exit message.
        /// </summary>
        void ToggleCreateSaveButton(bool saveOn)
        {
            saveButton.gameObject.SetActive(saveOn);
            createButton.gameObject.SetActive(!saveOn);
            BackButton.onClick.RemoveAllListeners();
            if (saveOn)
            {
                BackButton.onClick.AddListener(
                    async () =>
                    {
                        var result = await PopUpHandler.WaitForConfirmationAsync("Exit Fensadex editing?", "Would you like to exit the custom Fensadex editing process?");
                        Debug.Log($"cancel edit response: {result}");
                        if (result)
                        {
                            RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.ExitEdit, null);
                        }
                    }
                    );
            }
            else
            {
                BackButton.onClick.AddListener(
                    async () =>
                    {
                        var result = await PopUpHandler.WaitForConfirmationAsync("Exit Fensadex creation?", "Would you like to exit the custom Fensadex creation process?");
                        Debug.Log($"cancel create response: {result}");
                        if (result)
                        {
                            RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.ExitCreation, null);
                        }
                    }
                    );
            }
        }
        #endregion

        #region custom Customization
        TMP_Text placeholderTextComponent => descInput.placeholder as TMP_Text;
        int voice => voiceDropDown.value;
        int model => modelDropDown.Value;
        double activeID => this.CurrentModelInfo.modelID;
        /// <summary>
        /// Indexes ModelChoices with the selector's value, so it throws while the list is empty,
        /// before UpdateModelDropDown has run.
        /// </summary>
        public RemoteConfigManager.ModelInfo CurrentModelInfo => ModelChoices[model];
        RentadexCharactersPronouns pronouns => (RentadexCharactersPronouns)pronounsDropdown.value;
        /// <summary>
        /// For example, the name "Ava" and a description give "Your name is Ava. Your pronouns are
        /// " followed by the enum name in lower case, then ". Think and act like " followed by the
        /// description.
        /// </summary>
        string systemInstru => $"Your name is {characterName}. Your pronouns are {pronouns.ToString().ToLower()}. Think and act like {characterDesc}";
        LanguageStyle languageStyle => VoiceChoices[voice];

        string characterName => nameInput.text;
        string characterDesc => descInput.text;

        string envId => EnvChoices[envDropDown.Value].environmentID.ToString();
        /// <summary>
        /// The name is checked first, so when both fields are empty only the name warning appears.
        /// Both warnings are written into the description field's placeholder in red.
        /// </summary>
        private bool ValidateAndWarn(string nameWarn, string descWarn)
        {
            var valid = true;
            if (nameInput.text == "")
            {
                placeholderTextComponent.color = Color.red;
                placeholderTextComponent.text = nameWarn;
                valid = false;
                return false;
            }
            if (descInput.text == "")
            {
                placeholderTextComponent.color = Color.red;
                placeholderTextComponent.text = descWarn;
                return false;
            }
            return valid;
        }

        /// <summary>
        /// A new Persona is built on each read, mapping English to the selected voice.
        /// </summary>
        Persona CustomPersona => new Persona
        {
            systemInstructionCustomizable = systemInstru,
            languageStyles = new LanguageStyleDict() { { Language.English, VoiceChoices[voice] } },
        };

        /// <summary>
        /// While true, model switching is refused and the fields are locked;
        /// CreateOrUpdateVRMAvatar stops the chat before saving.
        /// </summary>
        bool chatting = false;
        /// <summary>
        /// Validates the fields, then swaps the chat button's listener and label to Stop. It sends
        /// the scene, avatar, backdrop, persona, document and avatar data as JSON over IPC, and
        /// then locks the fields.
        /// </summary>
        private void StartChat()
        {
            if (!ValidateAndWarn("Please add the Rentadex name text to chat.", "Please add the Rentadex description text to chat."))
            {
                return;
            }
            chatting = true;
            chatButton.onClick.RemoveAllListeners();
            chatButton.onClick.AddListener(ChatStop);
            chatButton.GetComponentInChildren<TextMeshProUGUI>().text = "Stop";

            //plugin with persona
            var model = new ModelPersona(sceneID.ToString(),avatarID.ToString(), backDropHandler.Value,CustomPersona,(int)docId, AvatarProperties.url, AvatarProperties.model_Type,AvatarProperties.AvatarSettings);
            RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.SetModelAndPersona, JsonConvert.SerializeObject( model));
            ToggleAllTheFields(false);

        }
        /// <summary>
        /// The voice selector is enabled only when the tier allows it and On is true.
        /// OnChatStartOrStop receives On, which is false when a chat starts and true when it stops.
        /// </summary>
        void ToggleAllTheFields(bool On)
        {
            uploadDocButton.interactable = On;
            modelDropDown.interactable = On;
            deleteDocButton.interactable = On;
            voiceDropDown.interactable = RemoteConfigManager.instance.CurrentUserTierAccess.VoiceDropDown & On;
            createAvatarButton0.interactable = On;
            editAvatarButton.interactable = On;
            editAvatarButton2.interactable = On;
            deleteAvatarButton.interactable = On;
            duplicateAvatarButton.interactable = On;
            OnChatStartOrStop?.Invoke(On);
        }
        /// <summary>
        /// Restores the fields and the Chat button, and asks the other process to pause the
        /// conversation.
        /// </summary>
        private void ChatStop()
        {
            chatting = false;
            ToggleAllTheFields(true);
            chatButton.onClick.RemoveAllListeners();
            chatButton.onClick.AddListener(StartChat);
            chatButton.GetComponentInChildren<TextMeshProUGUI>().text = "Chat";

            RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.PauseConversation, null);
        }
        /// <summary>
        /// Passes the current id on, including -1 when the character was never created.
        /// </summary>
        void OnDeleteButtonClicked()
        {
            Evtalix2DUI.OnDeleteCharacterClicked(characterId);
        }
        /// <summary>
        /// Validates, asks for confirmation, and only then creates the character remotely.
        /// </summary>
        private async void OnCreateButtonClicked()
        {
            if (!ValidateAndWarn("Please fill the Fensadex's name field to create.", "Please fill the Fensadex's description field to create."))
            {
                return;
            }
            var result = await PopUpHandler.WaitForConfirmationAsync($"Create Fensadex?", "Would you like to create this custom Fensadex?");

            Debug.Log($"cancel create response: {result}");
            if (result)
            {
                CreateCustomCharacterToRemote();
            }
        }
        /// <summary>
        /// Validates, asks for confirmation, and only then sends the update.
        /// </summary>
        private async void OnSaveButtonClicked()
        {
            if (!ValidateAndWarn("!Please fill the Fensadex's name field to submit.", "!Please fill the Fensadex's description field to submit."))
            {
                return;
            }
            var result = await PopUpHandler.WaitForConfirmationAsync("Finished editing?", "Would you like to update this custom Fensadex with the new changes?");

            if (result)
            {
                SaveCustomCharacterToRemote();
            }
        }
        /// <summary>
        /// The create button is disabled during the request and re-enabled only on failure. On
        /// success the page switches to save mode, so further changes update this character instead
        /// of creating another.
        /// </summary>
        private async void CreateCustomCharacterToRemote()
        {
            createButton.interactable = false;
            try
            {
                Debug.Log("avatarID" + avatarID);
                var response = await AsyncWithProgressWindow<RentadexCharactersCreateCharacterResponse>(
                    "Rentadex creating",
                    async () =>
                    {
                        return await RentadexUser.CreateCharacter(characterName, characterDesc, VoiceChoices[voice], envId, sceneID, pronouns, docId, avatarID);
                    });
                Debug.Log($"hello here's the response: {response}");
                CharacterID = response.Id;
                VRMBlocksAPI.instance.SetAvatarID(characterId, avatarID);
                ToggleCreateSaveButton(true);
                ToastManager.ShowToastEvent.Invoke(ToastManager.ToastType.RentadexSaved);
                RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.CharacterCreateSuccess, null);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to create character " + e.Message);
                RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.CharacterCreateFail, null);
                createButton.interactable = true;
            }
        }
        /// <summary>
        /// The save button is disabled during the update and re-enabled only on failure; a null
        /// response is turned into an exception so it fails the same way. If the saved document was
        /// replaced, the old one is deleted: with origin 10 and docId 15, document 10 is deleted.
        /// With origin -1, nothing is deleted.
        /// </summary>
        private async void SaveCustomCharacterToRemote()
        {
            saveButton.interactable = false;
            try
            {
                await AsyncWithProgressWindow(
                    "Rentadex updating",
                    async () => {
                        var updateResponse = await RentadexUser.UpdateCharacter(characterName, characterDesc, languageStyle, envId, CharacterID, sceneID, pronouns, docId, avatarID);
                        // A failed update (already reported) ends in the catch below, not in "saved".
                        if (updateResponse == null)
                        {
                            throw new Exception("Failed to update character " + CharacterID);
                        }
                        VRMBlocksAPI.instance.SetAvatarID(characterId, avatarID);
                        if (originDocId != docId && originDocId != -1)
                        {
                            var did = await RentadexUser.RentadexDocumentDeleteDocumentAsync(originDocId);
                            Debug.Log("deleted document " + did);
                            return did;
                        }
                        else
                        {
                            return -1;
                        }
                    }
                   );
                // The saved document is now the original, so closing the page keeps it.
                originDocId = docId;
                ToastManager.ShowToastEvent.Invoke(ToastManager.ToastType.RentadexSaved);
                RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.CharacterUpdateSuccess, null);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to update character " + e.Message);
                RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.CharacterUpdateFail, null);
                saveButton.interactable = true;
            }
        }
        public LanguageStyle GetVoice()
        {
            int voice = voiceDropDown.value;
            var style = VoiceChoices[voice];
            return style;
        }
        /// <summary>
        /// Replaced by VoiceDropDownSetUp; its order matches the voice dropdown's options, which
        /// GetVoice and languageStyle index into.
        /// </summary>
        [SerializeField] LanguageStyle[] VoiceChoices;

        /// <summary>
        /// Requires a created character. With no unsaved document (docId equals originDocId or is
        /// -1), a new document is created; otherwise the unsaved one is updated in place. For
        /// example, origin 10 and docId 10 create document 16; a second upload then updates 16. So
        /// at most one unsaved document exists.
        /// </summary>
        public async void UploadDoc(string body)
        {
            if (characterId == -1)
            {
                PopUpHandler.OnErrorThrown.Invoke("", "Please create the character before adding document.");
                return;
            }
            if (this.docId == this.originDocId || this.docId == -1)
            {
                var createRes = await AsyncWithProgressWindow(
                        "Processing document",
                        async () =>
                        {
                            return await RentadexUser.RentadexDocumentsCreateDocumentAsync(body, characterId);
                        },
                        true
                       );
                // A null result is also what a cancelled progress window returns, so cancelling
                // ends here without changing DocID.
                if (createRes == null)
                {
                    return;
                }
                Debug.Log("create doc " + createRes.Id);
                this.DocID = createRes.Id;
            }
            else
            {
                var updateRes = await AsyncWithProgressWindow(
                    "Document updating",
                     async () =>
                     {
                         return await RentadexUser.RentadexDocumentUpdateDocumentAsync(body, this.DocID);
                     },
                     true
                   );
                if (updateRes == null)
                {
                    return;
                }
                if (updateRes != null)
                {
                    Debug.Log("update doc " + updateRes.Id);
                }
            }
            UpdateDocPreview();
            uploadDocButton.GetComponentInChildren<TMP_Text>().text = "Replace Document";
            documentText.text = "";
        }

        /// <summary>
        /// Only an unsaved document is deleted immediately. The saved one remains until the next
        /// save, where originDocId no longer equals docId. For example, origin 10 and docId 10 give
        /// DocID -1, and the next save then deletes document 10.
        /// </summary>
        private async void DeleteDoc()
        {
            deleteDocButton.interactable = false;
            if (this.docId > -1)
            {
                if (this.docId != this.originDocId)//after replace, don't delete doc when switching characters
                {
                    var did = await AsyncWithProgressWindow(
                    "Fensadex deleting",
                     async () =>
                     {
                         return await RentadexUser.RentadexDocumentDeleteDocumentAsync(this.docId);

                     }
                   );
                    Debug.Log("deleted document " + did);
                }

                this.DocID = -1;
            }

            UpdateDocPreview();
            deleteDocButton.interactable = true;
        }

        #endregion

        #region Local Methods

        /// <summary>
        /// Shows the message in the progress window and adds a cancel action only when isCancelable
        /// is set. The task is raced against a delay that only ends on cancellation. After a
        /// cancel, this returns default (null, 0 or false) while the task keeps running, and a
        /// failure of the task is passed on to the caller. The window is hidden in every case.
        /// </summary>
        async Task<TResult> AsyncWithProgressWindow<TResult>(string displayMsg, Func<Task<TResult>> asyncFunction, bool isCancelable = false)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;
            var useProgressWindow = updateProgressWindow != null;
                
            if (useProgressWindow)
            {
                var cancelEvent = isCancelable ? new UnityAction(() =>
                {
                    if (!cancellationTokenSource.IsCancellationRequested)
                        cancellationTokenSource.Cancel();
                    Debug.Log("Cancel triggered");
                }) : null;
                updateProgressWindow.UpdateDisplayMessage(displayMsg, cancelEvent);
                updateProgressWindow.gameObject.SetActive(true);
            }
            try
            {
                Task<TResult> customTask = asyncFunction.Invoke();
                // A delay of -1 is infinite, so this task only completes when the token is
                // cancelled.
                var cancellationTask = Task.Delay(-1, cancellationToken);
                Task completedTask = await Task.WhenAny(customTask, cancellationTask);
                // Throws after a cancel even if the work finished at the same moment, so the
                // caller sees the cancellation.
                cancellationToken.ThrowIfCancellationRequested();
                if (completedTask == customTask)
                {
                    // Task awaikted before cancellation
                    return await customTask;
                }
            }
            catch(OperationCanceledException)
            {
                Debug.Log("catch cancel");
            }
            finally
            {
                if (useProgressWindow)
                {
                    updateProgressWindow.gameObject.SetActive(false);
                }
                cancellationTokenSource.Dispose();
            }
            // Reached only after a cancel, because the delay task cannot otherwise be the one that
            // completes.
            return default;
        }
        #endregion

        //---------------------------------------------------

        //AVATAR UI CONTROL

        #region Avatar UI Only

        public async Task OnClosing()
        {
            // Written directly, not through DocID, so OnDocIDChanged is not raised on close.
            if (KnowledgeGrabber.instance != null)
            {
                KnowledgeGrabber.instance.docID =-1;
            }

            // An unsaved upload is discarded and the character is pointed back at its saved
            // document. For example, origin 10 and pending 16 delete 16 and reattach 10; origin -1
            // sets the character's document to -1.
            if (this.docId != this.originDocId && this.docId != -1)
            {
                //discard new doc if exit out
                await AsyncWithProgressWindow("Canceling changes",
                    async () =>
                    {
                        await RentadexUser.RentadexDocumentDeleteDocumentAsync(this.docId);
                        await RentadexUser.UpdateCharacterDocument(this.characterId, this.originDocId);
                        return 1;
                    }
                );
            }
        }
        #endregion
    }
}
