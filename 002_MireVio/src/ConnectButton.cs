/*
 * Drives the connect/disconnect button from IPC messages. The button starts hidden, appears with a
 * connecting label when the app starts, switches its label and isConnected on ready or disconnect,
 * and hides again when the character unloads. A click opens the connect or disconnect popup
 * through PopUpHandler, depending on isConnected.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectButton : MonoBehaviour
{
    public GameObject button;
    public bool isConnected = false;

    // Start is called before the first frame update
    void Start()
    {
        DisableConnectButton();
        RentadexDMAIPC.instance.OnMessageEvent += MessageEvent;
        if (button.GetComponent<Button>() == null)
        {
            Debug.LogError("cant find button component on Connect button");
            return;
        }
        // RemoveAllListeners clears listeners added from script, which leaves OnClick as the only
        // listener this code adds.
        button.GetComponent<Button>().onClick.RemoveAllListeners();
        button.GetComponent<Button>().onClick.AddListener(OnClick);

    }
    public void OnDestroy()
    {
        RentadexDMAIPC.instance.OnMessageEvent -= MessageEvent;
        button.GetComponent<Button>().onClick.RemoveAllListeners();
    }

    public void OnClick()
    {
        if (isConnected) PopUpHandler.instance.CurrentType = PopUpType.Disconnect;
        else PopUpHandler.instance.CurrentType = PopUpType.Connect;
    }

    /// <summary>
    /// Messages other than these four are ignored, and data is not used here.
    /// </summary>
    public void MessageEvent(IpcMessage message, string data = null)
    {
        switch (message)
        {
            case IpcMessage.StartLkgApp:
                EnableConnectButton();
                button.GetComponent<GradientButtonController>().SetText("Connecting...");
                break;
            case IpcMessage.OnLkgReady:
                SetConnectState(true);
                break;
            case IpcMessage.OnDisconnect:
                SetConnectState(false);
                break;
            case IpcMessage.OnLkgUnloadCharacter:
                DisableConnectButton();
                break;
        }
    }

    public void EnableConnectButton()
    {
        button.GetComponent<Button>().interactable = true;
        button.SetActive(true);
    }

    public void DisableConnectButton()
    {
        button.GetComponent<Button>().interactable = false;
        button.SetActive(false);
    }

    public void OnDisconnect()
    {
    }

    /// <summary>
    /// This also shows and re-enables the button, so a ready or disconnect message makes it visible
    /// even if an unload had hidden it.
    /// </summary>
    void SetConnectState(bool isConnect)
    {
        EnableConnectButton();
        if (isConnect)
        {
            isConnected = true;
            button.GetComponent<GradientButtonController>().SetText("Disconnect");
        }
        else
        {
            isConnected = false;
            button.GetComponent<GradientButtonController>().SetText("Connect");
        }
    }

}
