/*
 * A single instance survives scene loads, and Start loads the local id-to-name map. Each public
 * method checks useLocal on every call. The local branch copies or deletes files and rewrites the
 * JSON map after every change. The remote branch asks RentadexUser for an upload slot and an
 * avatar id, posts the file with UploadVRM, and then saves the name, url and settings with
 * ModelsUpdate. Avatar assignment per character goes to PlayerPrefs in local mode and to the
 * character record in remote mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using MireVio;
using MireVio.Blocks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Avatar create, read, update, delete and assignment. It targets either a local
/// StreamingAssets/VRM folder (useLocal) or the remote model service through RentadexUser. Local
/// avatars are stored as "{id}.vrm" files, and an id-to-name map is persisted in
/// localVRMPaths.json.
/// </summary>
public class VRMBlocksAPI : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake. Later copies destroy themselves in Awake.
    /// </summary>
    public static VRMBlocksAPI instance;

    [Serializable]
    public class LocalVRMData
    {
        /// <summary>
        /// Each key is the number in a "{id}.vrm" file name, and its value is the avatar's display
        /// name.
        /// </summary>
        public Dictionary<int, string> avatarIdNameDict = new Dictionary<int, string>();
    }

    [Serializable]
    public class LocalVRMItem
    { }

    /// <summary>
    /// Reads the static AvatarSettingAPI.localAvatars on every access, so it always reflects that
    /// value.
    /// </summary>
    public AvatarSettingAPI.LocalAvatars localAvatars => AvatarSettingAPI.localAvatars;

    /// <summary>
    /// Read on every call, so changing it at runtime switches storage for all later calls.
    /// </summary>
    public bool useLocal;

    /// <summary>
    /// Replaced whenever the JSON file is read. If the file is absent, the current contents stay.
    /// </summary>
    public LocalVRMData localVRMData;

    private void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            // Returning keeps the duplicate from claiming instance before it is destroyed.
            return;
        }

        DontDestroyOnLoad(gameObject);
        instance = this;
    }

    public bool testFileBrowser;
    public int testCreateAvatarId;
    public bool testCreate;

    public int testId;
    public bool testRead;

    public bool testUpdate;

    public bool testDelete;

    public int customAvatarsCount;

    // Update is called once per frame
    void Update()
    {
        if (testDelete)
        {
            // Clearing the flag first makes one inspector tick delete testId exactly once.
            testDelete = false;
            TestDelete(testId);
        }
    }

    async void TestDelete(int testId)
    {
        await DeleteAvatar(testId);
    }

    void Start()
    {
        ReadAndLoadVRMListJson();
    }

    private void ReadAndLoadVRMListJson()
    {
        // Creates the folder so that later copies and JSON writes have a target directory.
        if (!Directory.Exists(Path.Combine(Application.streamingAssetsPath, "VRM")))
        {
            Directory.CreateDirectory(
                Path.Combine(Application.streamingAssetsPath, "VRM"));
        }

        string localVRMPaths = Path.Combine(Application.streamingAssetsPath, "VRM", "localVRMPaths.json");
        if (File.Exists(localVRMPaths))
        {
            string vrmListJson = File.ReadAllText(localVRMPaths);
            // Newtonsoft writes the int keys as JSON strings and parses them back as ints.
            localVRMData = JsonConvert.DeserializeObject<LocalVRMData>(vrmListJson);
        }
    }

    /// <returns>List of VRM</returns>
    public async Task<List<int>> GetUsersUploadedAvatars()
    {
        if (useLocal)
        {
            // Reloads from disk on each call, so files changed outside this class are picked up.
            ReadAndLoadVRMListJson();
            return localVRMData.avatarIdNameDict.Keys.ToList();
        }
        else
        {
            var avatars = await RentadexUser.GetModels();

            if (avatars == null)
            {
                // A null model list gives an empty result and leaves customAvatarsCount unchanged.
                return new List<int>();
            }

            List<int> uploadedAvatarsID = new List<int>();
            foreach (var avatar in avatars)
            {
                uploadedAvatarsID.Add((int)avatar.Id);
            }

            customAvatarsCount = uploadedAvatarsID.Count;
            return uploadedAvatarsID;
        }
    }

    public async Task<int> CreateOrUpdate(string customName, string filePath,
        AvatarSettings avatarSettings, int avatarId = -1)
    {
        if (useLocal)
        {
            // An id of -1 means create. The loop takes the lowest free "{n}.vrm" name, so if 0.vrm
            // and 2.vrm exist the new id is 1.
            if (avatarId == -1)
            {
                avatarId = 0;

                var newFilePath = Path.Combine(Application.streamingAssetsPath, "VRM", "0.vrm");
                while (File.Exists(newFilePath))
                {
                    avatarId += 1;
                    newFilePath = Path.Combine(Application.streamingAssetsPath, "VRM", $"{avatarId}.vrm");
                }

                File.Copy(filePath, newFilePath);
                // Dictionary.Add throws if the id is already a key, for example when a map entry
                // outlived its file.
                localVRMData.avatarIdNameDict.Add(avatarId, customName);
            }
            else
            {
                var newFilePath = Path.Combine(Application.streamingAssetsPath, "VRM", $"{avatarId}.vrm");
                // Skips the copy when the source already is the target file. Otherwise the old
                // file is deleted first, because File.Copy without overwrite throws on an existing
                // target.
                if (newFilePath != filePath)
                {
                    if (File.Exists(newFilePath))
                        File.Delete(newFilePath);
                    File.Copy(filePath, newFilePath);
                }

                if (localVRMData.avatarIdNameDict.ContainsKey(avatarId))
                {
                    localVRMData.avatarIdNameDict[avatarId] = customName;
                }
                else
                {
                    localVRMData.avatarIdNameDict.Add(avatarId, customName);
                }
            }

            // Rewrites the whole map after every local create or update, so the JSON matches the
            // files.
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "VRM", "localVRMPaths.json"),
                JsonConvert.SerializeObject(localVRMData));

            return avatarId;
        }

        // Remote mode treats any id of 0 or more as an update of that record.
        bool isUpdate = avatarId > -1;

        string url = "";

        // A file is uploaded only when filePath names an existing local file. Otherwise filePath
        // is taken as an already hosted url and passed to the update unchanged.
        if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
        {
            RentadexModelsUploadBody body = new RentadexModelsUploadBody()
            {
                Model_type = RentadexModelsUploadBodyModel_type.VRM,
                Name = customName
            };

            if (isUpdate)
            {
                body.Avatar_id = avatarId;
            }

            var uploadResp = await RentadexUser.ModelsUpload(body);
            // From here on, the id the server returns replaces the caller's id, including for the
            // ModelsUpdate call below.
            avatarId = (int)uploadResp.AvatarId;


            Debug.Log("uploading file... " + uploadResp.UploadUrl);
            if (!await UploadVRM(uploadResp.UploadForm, uploadResp.UploadUrl, filePath))
            {
                Debug.LogError("Failed to upload VRM for avatar id " + avatarId);
            }
            else
            {
                // url is set only after a successful upload. On failure it stays empty, and the
                // update carries the name and settings but no Url.
                url = uploadResp.UploadUrl;
            }
        }
        else
        {
            Debug.Log("seems no need to update model");
            url = filePath;
        }

        RentadexModelsUpdateBody updateBody = new RentadexModelsUpdateBody
        {
            Name = customName,
            Scale = avatarSettings.Scale,
            ArmSpacing = avatarSettings.ArmSpacing,
            LegSpacing = avatarSettings.LegSpacing,
            RootHeight = avatarSettings.RootHeight,
            Animations = RentadexUser.GetDic(avatarSettings.Animations)
        };
        // An empty url leaves Url unset instead of sending an empty string.
        if (!string.IsNullOrEmpty(url))
        {
            updateBody.Url = url;
        }

        await RentadexUser.ModelsUpdate(updateBody,
            avatarId);

        return avatarId;
    }

    /// <summary>
    /// Creates a new avatar that reuses an existing file's url, upload hash and size without
    /// uploading the file again. Returns the new local id or the server record id, or -1.
    /// </summary>
    public async Task<double> DuplicateVRM(string customName, string url, string uploadhash, double file_size,
        AvatarSettings avatarSettings)
    {
        // In local mode, url must be a local file path. It is copied to the lowest free id, chosen
        // the same way as in CreateOrUpdate.
        if (useLocal)
        {
            int avatarId = 0;

            var newFilePath = Path.Combine(Application.streamingAssetsPath, "VRM", "0.vrm");
            while (File.Exists(newFilePath))
            {
                avatarId += 1;
                newFilePath = Path.Combine(Application.streamingAssetsPath, "VRM", $"{avatarId}.vrm");
            }

            File.Copy(url, newFilePath);
            localVRMData.avatarIdNameDict.Add(avatarId, customName);
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "VRM", "localVRMPaths.json"),
                JsonConvert.SerializeObject(localVRMData));
            return avatarId;
        }
        else
        {
            // Model upload part ---------------------------------------------------
            var uploadResp = await RentadexUser.ModelsUpload(new RentadexModelsUploadBody()
            {
                Model_type = RentadexModelsUploadBodyModel_type.VRM,
                Name = customName
            });

            // The upload request only reserves a new record id. No file is sent, and the update
            // below points the record at the existing url, hash and size.
            int avatarId = (int)uploadResp.AvatarId;

            // ------------------------------------------------------------------------

            // Model save part ------------------------------------------

            var updateResp = await RentadexUser.ModelsUpdate(new RentadexModelsUpdateBody()
            {
                Url = url,
                Name = customName,
                UploadHash = uploadhash,
                File_size = file_size,
                Scale = avatarSettings.Scale,
                ArmSpacing = avatarSettings.ArmSpacing,
                LegSpacing = avatarSettings.LegSpacing,
                RootHeight = avatarSettings.RootHeight,
                Animations = RentadexUser.GetDic(avatarSettings.Animations)
            }, avatarId);

            // A null update response gives -1. Otherwise the id comes from the response rather
            // than from uploadResp.
            if (updateResp == null)
            {
                return -1;
            }
            else
            {
                return updateResp.Id;
            }
        }

        return -1;
    }
    public async Task<bool> UploadVRM(IDictionary<string, string> UploadForm, string UploadUrl, string filePath)
    {
        // Reads the whole file into memory before building the form.
        byte[] fileData = File.ReadAllBytes(filePath);

        // Create the form with fields from UploadForm and the file
        List<IMultipartFormSection> formData = new List<IMultipartFormSection>();
        // Every server-supplied form field is added before the file section.
        foreach (var field in UploadForm)
        {
            formData.Add(new MultipartFormDataSection(field.Key, field.Value));
        }

        // Update the Content-Type for the file section from the UploadForm
        string contentType = UploadForm.ContainsKey("Content-Type")
            ? UploadForm["Content-Type"]
            : "model/vrm";

        // Add the file to the form with the updated Content-Type
        formData.Add(new MultipartFormFileSection("file", fileData, filePath, contentType));

        // Create UnityWebRequest using the provided UploadUrl
        UnityWebRequest uploadRequest = UnityWebRequest.Post(UploadUrl, formData);

        // Send the request asynchronously
        await uploadRequest.SendWebRequest();

        // Check for errors
        if (uploadRequest.result != UnityWebRequest.Result.Success)
        {
            // A failed upload is logged and reported as false, and nothing is thrown.
            Debug.LogError("Failed to upload file" + uploadRequest.result.ToString());
            return false;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Bridges a coroutine to a Task. The coroutine runs on this component, so if this object is
    /// disabled or destroyed first, the task never completes.
    /// </summary>
    public Task StartAndAwaitCoroutine(IEnumerator coroutine)
    {
        TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();

        // Start the coroutine
        StartCoroutine(CoroutineRunner(coroutine, taskCompletionSource));

        // Return the task, which will complete once the coroutine finishes
        return taskCompletionSource.Task;
    }

    /// <summary>
    /// Yielding the nested StartCoroutine waits until that coroutine has finished, and only then
    /// completes the task.
    /// </summary>
    private IEnumerator CoroutineRunner(IEnumerator coroutine, TaskCompletionSource<bool> tcs)
    {
        // Run the actual coroutine
        yield return StartCoroutine(coroutine);

        // Once the coroutine finishes, set the task result as completed
        tcs.SetResult(true);
    }

    /// <summary>
    /// The tuple holds, in order: success, name, file path or url, upload hash, model type,
    /// settings and file size.
    /// </summary>
    public async Task<(bool, string, string, string, RentadexModelsReadResponseModel_type, AvatarSettings, double)>
        AvatarRead(int id)
    {
        // Default settings are returned on failure and in local mode, because local avatars store
        // no settings.
        AvatarSettings avatarSettings = AvatarSettingAPI.DefaultSettings;
        if (useLocal)
        {
            ReadAndLoadVRMListJson();
            if (!localVRMData.avatarIdNameDict.ContainsKey(id))
            {
                Debug.LogError("failed VRM read: no vrm at this ID");
                // A failed read returns empty strings, VRM type, default settings and size 0.
                return (false, "", "", "", RentadexModelsReadResponseModel_type.VRM, avatarSettings, 0);
            }

            string newFilePath = Path.Combine(Application.streamingAssetsPath, "VRM", $"{id}.vrm");
            Debug.Log("VRM Read: loading at " + newFilePath);

            // Local mode returns the mapped name, the "{id}.vrm" path, an empty hash and size 0.
            return (true, localVRMData.avatarIdNameDict[id], newFilePath, "",
                RentadexModelsReadResponseModel_type.VRM, avatarSettings, 0);
        }
        else
        {
            var readResult = await RentadexUser.ModelsRead(id);

            if (readResult != null)
            {
                Debug.Log(
                    $"read the name `{readResult.Name}` url `{readResult.Url}` upload hash `{readResult.Upload_hash}` updated at `{readResult.Updated_at}` file size `{readResult.File_size}`");
            }
            else
            {
                Debug.LogError("Failed to read avatar with id : " + id);
                return (false, "", "", "", RentadexModelsReadResponseModel_type.VRM, avatarSettings, 0);
            }

            avatarSettings = new AvatarSettings
            {
                Scale = readResult.Scale,
                ArmSpacing = readResult.ArmSpacing,
                LegSpacing = readResult.LegSpacing,
                RootHeight = readResult.RootHeight,
                Animations = RentadexUser.GetASDic(readResult.Animations)
            };

            // A null url or upload hash becomes an empty string, so callers can test with
            // IsNullOrEmpty.
            return (true, readResult.Name, readResult.Url ?? "", readResult.Upload_hash ?? "", readResult.Model_type,
                avatarSettings, readResult.File_size);
        }
    }

    public async Task DeleteAvatar(int id)
    {
        if (useLocal)
        {
            ReadAndLoadVRMListJson();
            if (!localVRMData.avatarIdNameDict.ContainsKey(id))
            {
                Debug.LogError("failed VRM delete: no vrm at this ID");
                return;
            }

            string newFilePath = Path.Combine(Application.streamingAssetsPath, "VRM", $"{id}.vrm");
            // File.Delete does not throw for a missing file, so the map entry below is removed
            // even if the file is already gone.
            File.Delete(newFilePath);

            localVRMData.avatarIdNameDict.Remove(id);

            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "VRM", "localVRMPaths.json"),
                JsonConvert.SerializeObject(localVRMData));
            Debug.Log("VRM delete: deleting " + newFilePath);
        }
        else
        {
            // The remote delete's result is not inspected.
            await RentadexUser.ModelsDelete(id);
        }
    }

    /// <returns>avatar id</returns>
    public double SetAvatarID(double character_id, double avatar_id)
    {
        // In local mode the PlayerPrefs key is the id's text followed by " avatar id ". Character
        // 7 uses "7 avatar id ", and a negative id is stored as is.
        if (useLocal)
        {
            PlayerPrefs.SetInt(character_id + " avatar id ", (int)avatar_id);
        }
        else
        {
            if (RentadexUser.isCustomCharacterValid(character_id))
            {
                // In remote mode any id of -1 or lower clears the assignment to null.
                if (avatar_id <= -1) //none
                {
                    RentadexUser.GetCharacterById(character_id).Avatar_id = null;
                }
                else
                {
                    RentadexUser.GetCharacterById(character_id).Avatar_id = avatar_id;
                }
            }
            else
            {
                Debug.Log("failed to find character with id " + character_id);
            }
        }

        // Returns the input id whatever branch ran and whether or not a character was found.
        return avatar_id;
    }

    public double? GetAvatarID(double character_id)
    {
        if (useLocal)
        {
            // Local mode returns -1 when no key was ever set. Remote mode returns the character
            // record's Avatar_id, where null means none.
            return PlayerPrefs.GetInt(character_id + " avatar id ", -1);
        }

        return RentadexUser.GetCharacterById(character_id).Avatar_id;
    }
}
