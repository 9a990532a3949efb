using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CustomSideButtonHandler : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        GetComponent<Button>().onClick.AddListener(OnCustomButtonClicked);
    }

    private void OnCustomButtonClicked()
    {
        // The null check skips sending when the IPC instance does not exist yet.
        RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.LaunchCustomPagePopUp);
    }
}
