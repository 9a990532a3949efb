using UnityEngine;

/// <summary>
/// Switches between the 2D side view and the 3D character preview based on IPC scene messages.
/// </summary>
public class TwoDViewManager : MonoBehaviour
{
	[SerializeField]
	private GameObject twoDSideView;
	[SerializeField]
	private GameObject twoDFullScreenView;
	[SerializeField]
	private GameObject characterPreview;

	void Start()
    {
        RentadexDMAIPC.instance.OnMessageEvent += OnMessageEvent;
		// Both views are initialised and only then hidden here; OnEnable has already hidden the side
		// view, so InitView finds its button among inactive objects too.
		twoDFullScreenView.GetComponent<TwoDViewHandler>().InitView();
		twoDSideView.GetComponent<TwoDViewHandler>().InitView();
        twoDSideView.SetActive(false);
        twoDFullScreenView.SetActive(false);
    }

    private void OnDestroy()
    {
        RentadexDMAIPC.instance.OnMessageEvent -= OnMessageEvent;
    }

    void OnMessageEvent(IpcMessage message, string? data = null)
    {
        switch (message)
        {
            case IpcMessage.On2DSceneReady:
                Turn2DViewOn();
                break;
            case IpcMessage.On2DSceneUnloaded:
                Turn2DViewOff();
                break;
            default:
                break;
        }
    }


    /// <summary>
    /// Each enable resets to the 3D preview until On2DSceneReady arrives.
    /// </summary>
    private void OnEnable()
    {
        // default is 3Dview
        Toggle2DView(false);
    }

    void Turn2DViewOn() {
        Toggle2DView(true);
    }

    void Turn2DViewOff() {
        Toggle2DView(false);
    }

    void Toggle2DView(bool on) {
        // Only the side view is toggled. The full-screen view stays as set elsewhere.
        twoDSideView.SetActive(on);
        // The preview's parent is hidden, taking its siblings with it, as the inverse of the 2D
        // side view.
        characterPreview.transform.parent.gameObject.SetActive(!on);
    }
}
