/*
 * Shows its GameObject when an IPC message from onMessages arrives and hides it for one from
 * offMessages, starting hidden.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatusIndicatorHandler : MonoBehaviour
{
    public List<IpcMessage> onMessages;
    public List<IpcMessage> offMessages;
    private void Start()
    {
        RentadexDMAIPC.instance.OnMessageEvent += OnMessageEvent;
        RentadexDMAIPC.instance.OnMessageReceived += OnMessageEvent;
        gameObject.SetActive(false);
    }

    void OnMessageEvent(IpcMessage message, string? data = null)
    {
        // The on list is checked first, so a message in both lists shows the indicator.
        if (onMessages.Contains(message)) {
            gameObject.SetActive(true);
        }
        else if (offMessages.Contains(message)) {
            gameObject.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        RentadexDMAIPC.instance.OnMessageEvent -= OnMessageEvent;
        RentadexDMAIPC.instance.OnMessageReceived -= OnMessageEvent;
    }
}
