/*
 * A confirmation dialog that pauses the conversation over IPC while it is shown. Confirm resumes
 * the conversation, and both buttons clear PopUpHandler's current popup type.
 */
using UnityEngine;
using UnityEngine.UI;

internal class StillTalkingPopup : MonoBehaviour
{
    public Button confirmButton;
    public Button cancelButton;


    private void OnEnable()
    {
        // Clearing before adding stops repeated enables from stacking duplicate listeners.
        confirmButton.onClick.RemoveAllListeners();
        cancelButton.onClick.RemoveAllListeners();

        confirmButton.onClick.AddListener(OnConfirm);
        cancelButton.onClick.AddListener(OnCancel);
        RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.PauseConversation);
    }

    private void OnDisable()
    {
        confirmButton.onClick.RemoveAllListeners();
        cancelButton.onClick.RemoveAllListeners();
    }

    void OnConfirm() {
        Debug.Log("StillTalkingPopup confirm");
        PopUpHandler.instance.CurrentType = PopUpType.None;
        RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.ResumeConversation);

    }
    void OnCancel() {
        Debug.Log("StillTalkingPopup cancel");
        // Cancel leaves the conversation paused.
        PopUpHandler.instance.CurrentType = PopUpType.None;
    }
}
