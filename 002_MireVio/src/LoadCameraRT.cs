/*
 * Shows the camera switcher's current render texture on this RawImage and keeps it up to date
 * through OnRenderTextureChanged. OnEnable saves the screen's fullscreen state and the static
 * IsRTFullScreen flag, then applies this component's own flag. OnDisable unsubscribes, puts the
 * saved flag back, asks the switcher to refresh, and restores the screen only if this component
 * had forced fullscreen.
 */
using UnityEngine;
using UnityEngine.UI;

//what its for: to make the RT input image play back on the small 2D3D photo frame.
public class LoadCameraRT : MonoBehaviour
{
    private RawImage rawImage;
    public bool isRTFullScreen = false;
    public bool fullScreenOnEnable = false;
    /// <summary>
    /// Saved values that OnDisable restores, so enabling and disabling leaves the shared state as
    /// it found it.
    /// </summary>
    private bool previousRTFullScreen;
    private CameraSwitcher cameraSwitcher;

    private bool previouseFullScreen;
    // Start is called before the first frame update
    void Awake()
    {
        rawImage = GetComponent<RawImage>();
    }

    private void OnEnable()
    {
        previouseFullScreen = Screen.fullScreen;
        previousRTFullScreen = CameraSwitcher.IsRTFullScreen;
        CameraSwitcher.IsRTFullScreen = isRTFullScreen;

        cameraSwitcher = FindObjectOfType<CameraSwitcher>();
        if (cameraSwitcher)
        {
            SetTexture(cameraSwitcher.RenderTexture);
        } else
        {
            Debug.LogWarning("Failed to find Camera Switcher RT when setting up the RT on RawImage");
        }
        // Subscribing after the first SetTexture means a later swap of the render texture also
        // reaches this image.
        CameraSwitcher.OnRenderTextureChanged += SetTexture;
        if (fullScreenOnEnable)
        {
            Screen.fullScreen = true;
            Debug.Log($"LoadCameraRT-Onenable {name} full screen from {previouseFullScreen} to {Screen.fullScreen}");
        }
    }

    private void OnDisable()
    {
        CameraSwitcher.OnRenderTextureChanged -= SetTexture;

        CameraSwitcher.IsRTFullScreen = previousRTFullScreen;
        if (cameraSwitcher)
        {
            // Called after the flag is restored, so the switcher refreshes using the value that
            // was in place before this component was enabled.
            cameraSwitcher.UpdateFullScreen();
        }
        if (fullScreenOnEnable)
        {
            Debug.Log($"LoadCameraRT-OnDisable {name} reset full screen from {Screen.fullScreen} to {previouseFullScreen}");
            Screen.fullScreen = previouseFullScreen;
        }
    }

    private void SetTexture(RenderTexture rt)
    {
        rawImage.texture = rt;
        // White keeps the texture from being tinted by any earlier colour on the image.
        rawImage.color = Color.white;
    }
}
