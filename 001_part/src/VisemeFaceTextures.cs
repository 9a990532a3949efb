/*
 * Shows one face texture per viseme group by swapping the main texture of faceRenderer.
 */
using UnityEngine;

public class VisemeFaceTextures : VisemeReceiver {
    public MeshRenderer faceRenderer;

    [System.Serializable]
    public class VisemeTextureDict : SerializableDictionary<VisemeGroup, Texture2D> { }
    public VisemeTextureDict faceTextures;

    public override void SetViseme(Viseme viseme) {
        VisemeGroup visemeGroup = GetVisemeGroup(viseme);
        // Each viseme is mapped to its group first, so visemes in the same group share one
        // texture.
        faceRenderer.material.mainTexture = faceTextures[visemeGroup];
    }
}
