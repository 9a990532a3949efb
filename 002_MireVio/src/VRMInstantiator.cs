using UnityEngine;

/// <summary>
/// Creates character roots for VRM avatars. The prototype carries the character components and
/// a VRMRuntimeLoader; it is kept inactive, so a copy wakes only once its model is in.
/// </summary>
public class VRMInstantiator : MonoBehaviour
{
    public static VRMInstantiator instance;

    [SerializeField] private GameObject vrmRootPrototype;

    [SerializeField] private Transform modelsRoot;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Makes the root for the VRM at path; the model is loaded by the returned loader's LoadVRM.
    /// active shows the avatar as soon as it is loaded.
    /// </summary>
    public VRMRuntimeLoader InstantiateVRM(string avatarName, string path, AvatarSettings avatarSettings, bool active = true)
    {
        GameObject root = Instantiate(vrmRootPrototype, modelsRoot);
        root.name = avatarName;

        VRMRuntimeLoader loader = root.GetComponent<VRMRuntimeLoader>();
        loader.path = path;
        loader.avatarSettings = avatarSettings;
        loader.activateOnLoad = active;
        return loader;
    }
}
