using UnityEngine;

/// <summary>
/// Marks a character root as a Ready Player Me one and hooks the avatar loaded for it into the
/// root's components.
/// </summary>
public class RPMRuntimeLoader : AvatarRuntimeLoader
{
    /// <summary>The loaded avatar, placed under this root.</summary>
    public GameObject avatar;

    public void SetupRPM(bool enableLipSync)
    {
        SetupAvatar(avatar, enableLipSync);
    }
}
