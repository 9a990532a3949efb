/*
 * Confirms logout from a yes/no popup: yes sends the logout IPC message and closes the popup, and
 * no only closes it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogoutPopup : MonoBehaviour
{
    public GameObject yesButton;
    public GameObject noButton;

    public void OnEnable()
    {
        if (!yesButton)
        {
            Debug.LogError("No yes button found");
            return;
        }
        if (!noButton)
        {
            Debug.LogError("No no button found");
            return;
        }

        yesButton.GetComponent<Button>().onClick.AddListener(Logout);
        noButton.GetComponent<Button>().onClick.AddListener(Hide);
    }

    /// <summary>
    /// Clears the listeners added in OnEnable so they do not pile up across activations.
    /// </summary>
    private void OnDisable()
    {
        yesButton.GetComponent<Button>().onClick.RemoveAllListeners();
        noButton.GetComponent<Button>().onClick.RemoveAllListeners();
    }

    private void Hide()
    {
        gameObject.SetActive(false);
    }

    void Logout()
    {
        // Nothing is sent when no IPC instance exists; hiding disables the popup, which also
        // removes the button listeners.
        RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.OnLogout, null);
        PopUpHandler.instance.CurrentType = PopUpType.None;
        Hide();
    }

}
