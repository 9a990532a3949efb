/*
 * Shows or hides a pause screen and turns Escape into a view switch, both driven by IPC messages.
 * InitView must run before messages can arrive: it caches the LoadCameraRT and the view switch
 * Button and subscribes to OnMessageEvent; OnDestroy removes that subscription.
 */
using UnityEngine;
using UnityEngine.UI;

public class TwoDViewHandler : MonoBehaviour
{
    #region private properties

    [SerializeField] private GameObject pauseScreen;
    private LoadCameraRT loadCameraRT;
    private Button viewSwitchButton;

    #endregion

    #region public methods

    /// <summary>
    /// initiate the single instance of loading 3D scene
    /// </summary>
    public void InitView()
    {
        //init for ESC from iframe
        loadCameraRT = GetComponent<LoadCameraRT>();
        // The true argument includes inactive children, and the search checks this object before
        // its children.
        viewSwitchButton = GetComponentInChildren<Button>(true);

        RentadexDMAIPC.instance.OnMessageEvent +=
            OnMessageEvent;
    }

    #endregion

    #region private methods

    private void OnDestroy()
    {
        RentadexDMAIPC.instance.OnMessageEvent -=
            OnMessageEvent;
    }

    /// <summary>
    /// PauseConversation shows the pause screen; the 2D scene ready and unloaded messages and
    /// ResumeConversation hide it. Other messages are ignored.
    /// </summary>
    private void OnMessageEvent(IpcMessage message, string data = null)
    {
        switch (message)
        {
            case IpcMessage.On2DSceneReady:
                //keep the model scene around
                //don't quit root
                pauseScreen.SetActive(false);
                break;
            case IpcMessage.On2DSceneUnloaded:
                //keep the model scene around
                //don't quit root
                pauseScreen.SetActive(false);
                break;

            case IpcMessage.ResumeConversation:
                pauseScreen.SetActive(false);
                break;
            case IpcMessage.PauseConversation:
                pauseScreen.SetActive(true);
                break;

            case IpcMessage.OnEscapePressed:
                // Escape acts only while this object is active and the render texture is full
                // screen, by invoking the view switch button's click.
                if (gameObject.activeInHierarchy && loadCameraRT.isRTFullScreen)
                {
                    viewSwitchButton.onClick.Invoke();
                }

                break;
        }
    }

    #endregion
}
