/*
 * Loads backdrop prefabs through Addressables and keeps one instance per environment id, with only
 * the current id's instance active. When the remote config fetch completes, a LoadBackDrop
 * coroutine starts for each listed environment not yet in backdropDic. LoadBackDrop fetches the
 * keys labelled "backdrop" when none are cached, picks the first key containing the id as a whole
 * number, and instantiates that key under this transform. SetBackdrop hides the previous backdrop,
 * records the new id, and either shows the stored instance or loads it.
 */
using MireVio;
using MireVio.Rentadex;
using MireVio.Rentadex.Customization;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

public class BackDropLoader : MonoBehaviour
{
    // BackdropLoader set the default non-sense value
    public const int DEFAULT_ID = 1;
    /// <summary>
    /// Returns "-1" until SetBackdrop has selected an id.
    /// </summary>
    public string Value => currentBackDropId.ToString();

    [SerializeField] private Dictionary<int, GameObject> backdropDic = new Dictionary<int, GameObject>();
    /// <summary>
    /// -1 means no backdrop is selected yet; any load that finishes in this state leaves its
    /// instance inactive.
    /// </summary>
    [SerializeField] private int currentBackDropId = -1;
    private List<string> backdropKeys = new List<string>();

    private CustomPageHandler customPageHandler;

    #region MonoBehaviour
    private void Awake()
    {
        // Subscribing in Awake means the handler is in place before this object's Start runs.
        RemoteConfigManager.FetchDone += LoadBackdrops;
    }

    private void Start()
    {
        // Start overwrites the serialized values, so play begins with no selection and no stored
        // instances.
        currentBackDropId = -1;
        customPageHandler = FindObjectOfType<CustomPageHandler>();
        backdropDic = new Dictionary<int, GameObject>();
    }

#endregion

    private void LoadBackdrops()
    {
        foreach (var environment in RemoteConfigManager.instance.CurrentBackdropList.environments)
        {
            // Only ids that already have a stored instance are skipped; an id whose load is still
            // running has none yet, which is one way LoadBackDrop can meet an id that already has
            // an instance.
            var id = (int)environment.environmentID;
            if (!backdropDic.ContainsKey(id))
            {
                StartCoroutine(LoadBackDrop(id));
            }
        }
    }

    /// <summary>
    /// A helper function to load all backdrop keys, currently label is "backdrop"
    /// </summary>
    /// <param name="label"></param>
    /// <returns></returns>
    private async Task<List<string>> LoadKeysByLabel(string label)
    {
        // Collects the primary key of each resource location under the label. On failure it logs
        // and returns an empty list, so LoadBackDrop fetches the keys again on its next call.
        var locationsHandle = Addressables.LoadResourceLocationsAsync(label); // pass label of keys
        await locationsHandle.Task;

        List<string> keys = new List<string>();
        if (locationsHandle.Status == AsyncOperationStatus.Succeeded)
        {
            foreach (var location in locationsHandle.Result)
            {
                keys.Add(location.PrimaryKey);
            }
            Debug.Log($"Keys with label '{label}': {string.Join(", ", keys)}");
        }
        else
        {
            Debug.LogError($"Failed to load locations for label '{label}'. Error: {locationsHandle.OperationException}");
        }
        // Release the locations handle after use
        Addressables.Release(locationsHandle);
        
        return keys;
    }

    public IEnumerator LoadBackDrop(int id)
    {
        // "Backdrop"+id serves only as the warning text; the key actually loaded is always one
        // from the label list.
        var key = "Backdrop" + id.ToString();

        var found = false;

        if(backdropKeys.Count < 1)
        {
            var labelTask = LoadKeysByLabel("backdrop");

            // The task is polled once per frame, because a coroutine cannot await it directly.
            yield return new WaitUntil(() => labelTask.IsCompleted);

            backdropKeys = labelTask.Result;
        }

        foreach (var item in backdropKeys)
        {
            // Whole-number match: id 1 matches "Backdrop1" but not a key that holds "12".
            if (System.Text.RegularExpressions.Regex.IsMatch(item, $@"(?<!\d){id}(?!\d)"))
            {
                key = item;  // make sure the id number string exist in the key 
                Debug.Log($"going to load with key {key} of back drop {id}");
                found = true;
                break;
            }
        }

        if (!found)
        {
            Debug.LogWarning("Cant find " + key);
            yield break;
        }

        // The asset is loaded before InstantiateAsync, so the status check catches a key that
        // fails to load and nothing is instantiated.
        var loadOp = Addressables.LoadAssetAsync<GameObject>(key);
        yield return loadOp;


        if (loadOp.Status == AsyncOperationStatus.Succeeded)
        {
            // Instantiation is asynchronous, so it is awaited before the result is used.
            var op = Addressables.InstantiateAsync(key, this.transform, false);
            yield return op;

            if (op.IsDone)
            {
                // An id can already have an instance when two loads for it overlap; the newer
                // result destroys and replaces the older one.
                if (backdropDic.ContainsKey(id))
                {
                    // if we already has existing id of background
                    // destroy and replace with a new one
                    if (backdropDic[id] != null)
                    {
                        Debug.Log("destroy old back drop and replacing with new ones.");
                        Destroy(backdropDic[id]);
                    }

                    backdropDic[id] = op.Result;
                }
                else
                {
                    backdropDic.Add(id, op.Result);
                }

                op.Result.AddComponent<LookAtCameraAssigner>(); // assign main camera after instantiated

                // only set up the back drop for current id
                op.Result.SetActive(id == currentBackDropId);
            }
        }
    }

    public IEnumerator SetBackdrop(int envId)
    {
        // Requesting the current id again does nothing, so the active backdrop is neither reloaded
        // nor toggled.
        if(currentBackDropId == envId)
        {
            Debug.Log($"Backdrop is already set to {envId}. skip duplicate set");
            yield break;
        }

        // When nothing is selected yet, -1 is not a key and nothing is hidden.
        if (backdropDic.ContainsKey(currentBackDropId) == true )
        {
            backdropDic[currentBackDropId].SetActive(false);
        }

        // The id is recorded before the load starts, so LoadBackDrop activates the new instance
        // when it finishes, while a later SetBackdrop made during the load leaves it inactive.
        currentBackDropId = envId;

        if (backdropDic.ContainsKey(envId) == true)
        {
            backdropDic[envId].SetActive(true);
        }
        else
        {
            Debug.Log($"env {envId} needs to be load to set up");
            // Yielding the nested coroutine makes the caller wait until the load finishes or gives
            // up.
            yield return LoadBackDrop(envId);
        }
    }

    private void OnDestroy()
    {
        RemoteConfigManager.FetchDone -= LoadBackdrops;
    }
}
