using System.Linq;
using Animancer;
using UnityEngine;

/// <summary>
/// Base of the run-time avatar loaders, which sit on a character root (behaviour, Animancer,
/// lip sync, configer) and put a loaded avatar model under it.
/// </summary>
public abstract class AvatarRuntimeLoader : MonoBehaviour
{
    /// <summary>
    /// Points the root's Animancer at the model's Animator and its LipSync at the model's face
    /// mesh (the one that has the lip-sync blend shapes). The LipSync reads that mesh when it is
    /// enabled, so it is switched on here only when asked and a face was found.
    /// </summary>
    protected void SetupAvatar(GameObject model, bool enableLipSync)
    {
        AnimancerComponent animancer = GetComponent<AnimancerComponent>();
        if (animancer != null)
        {
            animancer.Animator = model.GetComponentInChildren<Animator>();
        }

        LipSync lipSync = GetComponentInChildren<LipSync>(true);
        if (lipSync == null)
        {
            return;
        }
        string mouthShape = lipSync.VisemeShapes.First().Value.name;
        lipSync.blendshapeLerper.meshRenderer = model.GetComponentsInChildren<SkinnedMeshRenderer>(true)
            .FirstOrDefault(r => r.sharedMesh != null && r.sharedMesh.GetBlendShapeIndex(mouthShape) >= 0);
        lipSync.enabled = enableLipSync && lipSync.blendshapeLerper.meshRenderer != null;
    }
}
