/*
 * Shows this IPC-sending button only while a character view is loaded. It hides itself at Start
 * and then follows IPC messages, appearing when the 2D scene or LKG character is ready and hiding
 * on unload or quit.
 */
using UnityEngine;

public class ResetChatButtonHandler : ButtonIPCMessageSender
{
    // Start is called before the first frame update
    void Start()
    {
        base.Start();
        RentadexDMAIPC.instance.OnMessageEvent += OnMessageEvent;
        // The handler stays subscribed while the object is inactive, since it is removed only in
        // OnDestroy.
        gameObject.SetActive(false);
    }

    private void OnMessageEvent(IpcMessage message, string data = null)
    {
        switch (message)
        {
            case IpcMessage.On2DSceneReady:
            case IpcMessage.OnLkgLoadCharacterReady:
            gameObject.SetActive(true);
                break;
            case IpcMessage.On2DSceneUnloaded:
            case IpcMessage.OnLkgQuit:
            case IpcMessage.OnLkgUnloadCharacter:
            gameObject.SetActive(false);
                break;
            default:
                break;

        }
    }

    public void Quit()
    {
        Application.Quit();
    }

    private void OnDestroy()
    {        RentadexDMAIPC.instance.OnMessageEvent -= OnMessageEvent;
    }
}
