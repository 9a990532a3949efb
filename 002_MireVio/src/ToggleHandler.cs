using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sends onMessage or offMessage over IPC whenever the attached Toggle changes.
/// </summary>
public class ToggleHandler : MonoBehaviour
{
    public IpcMessage onMessage;
    public IpcMessage offMessage;
    private Toggle toggle;

    void Start()
    {
        toggle = GetComponent<Toggle>();
        if (toggle == null)
        {
            // Disabled without a Toggle so later callbacks cannot hit a null toggle.
            enabled = false;
            Debug.LogError("No toggle attached");
            return;
        }
        toggle.onValueChanged.AddListener(onValueChanged);
        RentadexDMAIPC.instance.OnMessageEvent += OnMessageEvent;
    }

    void onValueChanged(bool on) {
        if (on) {
            RentadexDMAIPC.instance.IpcSendMessage(onMessage);
        }
        else {
            RentadexDMAIPC.instance.IpcSendMessage(offMessage);
        }
    }

    public void OnMessageEvent(IpcMessage message, string? data = null)
    {
        // The current toggle state is resent when a scene or character becomes ready, so the new
        // view matches the UI without the user touching it.
        if (message == IpcMessage.On2DSceneReady || message == IpcMessage.OnLkgLoadCharacterReady)
        {
            // just on 2d scene ready: for time remaining toggle it true if already in 3d, false if already in 2d.
            // just on lkg character load: for frust alpha toggle it false if loaded inside bridge.
            onValueChanged(toggle.isOn);
        }
    }

    private void OnDestroy()
    {
        RentadexDMAIPC.instance.OnMessageEvent -= OnMessageEvent;
    }
}
