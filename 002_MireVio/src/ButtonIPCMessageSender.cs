/*
 * Sends the configured IPC message through the shared RentadexDMAIPC instance each time the Button
 * on the same GameObject is clicked. Without a Button, the component logs an error and disables
 * itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonIPCMessageSender : MonoBehaviour
{
    public IpcMessage MessageSentOnClick;
    Button button;
    public void Start()
    {
        button = GetComponent<Button>();
        if (button == null)
        {
            this.enabled = false;
            Debug.LogError("No button attached");
        } 
        else
        {
            button.onClick.AddListener(onButtonClicked);
        }
    }

    private void onButtonClicked()
    {
        RentadexDMAIPC.instance.IpcSendMessage(MessageSentOnClick);
    }
}
