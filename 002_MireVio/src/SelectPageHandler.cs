/*
 * Shows guidance toasts for the selection page. On each enable it waits for any calibration in
 * progress and then shows the SelectLF toast. Whenever the 2D scene reports ready over IPC, it
 * shows the OnDesktop toast.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelectPageHandler : MonoBehaviour
{
    private void Start()
    {
        // Subscribed in Start and removed in OnDestroy, so messages are handled even while the
        // page is disabled.
        RentadexDMAIPC.instance.OnMessageEvent += MessageEvent;
    }

    private async void OnEnable()
    {
        if (MireVio.LKGDisplaySystem.IsLoading)
        {
            await MireVio.LKGDisplaySystem.WaitForCalibrations();
        }
        ToastManager.ShowToastEvent.Invoke(ToastManager.ToastType.SelectLF);
    }

    private void MessageEvent(IpcMessage message, string data = null)
    {
        switch (message)
        {
            case IpcMessage.On2DSceneReady:
                on2DViewLoaded();
                break;
            default:
                break;
        }
    }

    private void on2DViewLoaded()
    {
        ToastManager.ShowToastEvent.Invoke(ToastManager.ToastType.OnDesktop);
    }

    private void OnDestroy()
    {
        RentadexDMAIPC.instance.OnMessageEvent -= MessageEvent;
    }

}
