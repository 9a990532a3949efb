using System.Collections;
using System.IO;
using System.Threading.Tasks;
using UniGLTF;
using UnityEngine;
using UnityEngine.Networking;
using VRM;

/// <summary>
/// Loads a VRM model, from a file or a URL, into this character root at run time.
/// </summary>
public class VRMRuntimeLoader : AvatarRuntimeLoader
{
    public string path;
    public AvatarSettings avatarSettings;

    /// <summary>
    /// Activates the root once the model is in; otherwise it stays hidden until selected.
    /// </summary>
    public bool activateOnLoad;

    public bool LoadFinish { get; private set; }

    public IEnumerator LoadVRM()
    {
        return LoadVRM(path);
    }

    /// <summary>
    /// Runs as a coroutine of the caller, so it works while this root is inactive. A failed load
    /// is logged and leaves LoadFinish false.
    /// </summary>
    public IEnumerator LoadVRM(string path)
    {
        this.path = path;
        LoadFinish = false;

        byte[] bytes;
        if (File.Exists(path))
        {
            bytes = File.ReadAllBytes(path);
        }
        else
        {
            using (UnityWebRequest request = UnityWebRequest.Get(path))
            {
                yield return request.SendWebRequest();
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"Failed to download VRM {path}: {request.error}");
                    yield break;
                }
                bytes = request.downloadHandler.data;
            }
        }

        Task<RuntimeGltfInstance> load = VrmUtility.LoadBytesAsync(path, bytes);
        yield return new WaitUntil(() => load.IsCompleted);
        if (load.IsFaulted)
        {
            Debug.LogError($"Failed to load VRM {path}: {load.Exception.GetBaseException().Message}");
            yield break;
        }

        RuntimeGltfInstance model = load.Result;
        model.transform.SetParent(transform, false);
        model.ShowMeshes();
        SetupAvatar(model.gameObject, true);
        if (activateOnLoad)
        {
            gameObject.SetActive(true);
        }

        CustomAvatarConfiger configer = GetComponent<CustomAvatarConfiger>();
        if (configer != null)
        {
            configer.SetAvatarSettings(avatarSettings);
        }
        LoadFinish = true;
    }
}
