using UnityEngine;

/// <summary>
/// A camera that takes a square picture of what it sees, used as the selfie for image
/// variations.
/// </summary>
[RequireComponent(typeof(Camera))]
public class SelfieCamera : MonoBehaviour
{
    [SerializeField] private int size = 512;

    /// <summary>
    /// Renders the camera once into a new size x size texture.
    /// </summary>
    public Texture2D GetTexture()
    {
        Camera selfieCamera = GetComponent<Camera>();
        RenderTexture renderTexture = new RenderTexture(size, size, 24, RenderTextureFormat.ARGB32);
        RenderTexture previousTarget = selfieCamera.targetTexture;
        RenderTexture previousActive = RenderTexture.active;

        selfieCamera.targetTexture = renderTexture;
        selfieCamera.Render();
        RenderTexture.active = renderTexture;
        Texture2D texture = new Texture2D(size, size);
        texture.ReadPixels(new Rect(0, 0, size, size), 0, 0);
        texture.Apply();

        selfieCamera.targetTexture = previousTarget;
        RenderTexture.active = previousActive;
        Destroy(renderTexture);
        return texture;
    }
}
