/*
 * Chooses at startup between a hologram camera and a 2D camera. On the 2D path it renders into a
 * RenderTexture that it owns. Awake registers the single instance, and when RentadexDMAIPC reports
 * that the dual monitor app is not running, it enables the 2D camera and builds the texture. The
 * texture size comes from static settings shared by all instances: the screen size when
 * IsRTFullScreen is set, otherwise the preferred size. The texture is rebuilt only when that size
 * changes, and listeners are told through OnRenderTextureChanged.
 */
using UnityEngine;

/// <summary>
/// Picks between the MireVio hologram camera and a plain 2D camera that renders into a
/// RenderTexture, and keeps that texture sized to the screen or to a preferred resolution.
/// </summary>
public class CameraSwitcher : MonoBehaviour
{
    [SerializeField] GameObject camera2D;
    public GameObject hologramCamera;
    /// <summary>
    /// Inspector toggle that works as a one-shot button in OnValidate; it is cleared as soon as it
    /// runs.
    /// </summary>
    [SerializeField] bool copyCameras;
    /// <summary>
    /// When false, Awake returns before registering the instance or choosing a camera.
    /// </summary>
    public bool active = true;

    RenderTexture renderTexture;
    public RenderTexture RenderTexture => renderTexture;

    /// <summary>
    /// Last size a texture was built for. Both start at 0, so the first UpdateFullScreen call with
    /// a nonzero size always builds one.
    /// </summary>
    float previousRTWidth;
    float previousRTHeight;

    Camera rtCamera;

    public static UnityEngine.Events.UnityAction<RenderTexture> OnRenderTextureChanged;

    public static CameraSwitcher instance = null;
    
    public static bool IsRTFullScreen = false;
    public static int preferredRTWidth = 544;
    public static int preferredRTHeight = 724;
    /// <summary>
    /// Switches to the fixed size but does not rebuild the texture. The change takes effect on the
    /// next UpdateFullScreen call, because Update only polls in full-screen mode.
    /// </summary>
    public static void SetRTRes(int width, int height)
    {
        CameraSwitcher.IsRTFullScreen = false;
        CameraSwitcher.preferredRTWidth = width;
        CameraSwitcher.preferredRTHeight = height;
    }
    int rtWidth => CameraSwitcher.IsRTFullScreen ? Screen.width : CameraSwitcher.preferredRTWidth;
    int rtHeight => CameraSwitcher.IsRTFullScreen ? Screen.height : CameraSwitcher.preferredRTHeight;



    void Awake()
    {
        if (!active) return;
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Debug.LogError("cant have more than one instance of Camera Switcher");
            return;
        }
        
        rtCamera = camera2D.GetComponent<Camera>();
             
        // With no RentadexDMAIPC instance, neither camera is switched and no RenderTexture is
        // created.
        if (RentadexDMAIPC.instance)
        {
            if (!RentadexDMAIPC.instance.isDualMonitorAppRunning)
            {
                print("DMA NOT NOT NOT RUNNING");
                hologramCamera.SetActive(false);
                camera2D.SetActive(true);
                InitRenderTexture();
            }
            else
            {
                print("DMA RUNNING");
                hologramCamera.SetActive(true);
                camera2D.SetActive(false);
            }
        }
    }

    void InitRenderTexture()
    {
        UpdateFullScreen();
    }

    void OnDestroy()
    {
        if (renderTexture != null)
        {
            renderTexture.Release();
        }
        renderTexture = null;

        if (instance == this)
        {
            instance = null;
        }
    }

    void Update()
    {
        // Polled each frame only in full-screen mode, so a window resize rebuilds the texture; the
        // size check in UpdateFullScreen makes unchanged frames a no-op.
        if (!CameraSwitcher.IsRTFullScreen) return;

        UpdateFullScreen();
    }

    void UpdateRenderTexture(int width, int height)
    {
        // The previous texture is released and destroyed before the new one is made, so only one
        // texture is held at a time; depth 0 requests no depth buffer.
        if (renderTexture != null)
        {
            renderTexture.Release();
            Destroy(renderTexture);
        }
        renderTexture = new RenderTexture(width, height, depth:0, format:RenderTextureFormat.ARGB32);
        rtCamera.targetTexture = renderTexture;

        OnRenderTextureChanged?.Invoke(renderTexture);
    }

    public void UpdateFullScreen()
    {
        UpdateFullScreen(rtWidth, rtHeight);
    }

    public void UpdateFullScreen(int width, int height)
    {
        if (previousRTWidth != width || previousRTHeight != height)
        {
            previousRTWidth = width;
            previousRTHeight = height;

            UpdateRenderTexture(width, height);
        }
    }

    void OnValidate()
    {
        if (copyCameras)
        {
            // Copies the pose and settings of the hologram camera's single-view camera onto the 2D
            // camera. Both objects are activated for the copy, and their earlier active states are
            // put back afterward.
            copyCameras = false;
            bool _2dActive = hologramCamera.activeSelf;
            bool camActive = camera2D.activeSelf;
            hologramCamera.SetActive(true);
            camera2D.SetActive(true);
            var oldCam = hologramCamera.GetComponent<MireVio.HologramCamera>();
            var newCam = camera2D.GetComponent<Camera>();
            newCam.transform.position = oldCam.SingleViewCamera.transform.position;
            newCam.transform.rotation = oldCam.SingleViewCamera.transform.rotation;
            newCam.CopyFrom(oldCam.SingleViewCamera);
            hologramCamera.SetActive(_2dActive);
            camera2D.SetActive(camActive);
        }
    }
}
