/*
 * Shows toasts on request through two static events, which stay subscribed only while this manager
 * is enabled; every toast starts hidden.
 */
using UnityEngine;
using UnityEngine.Events;

public class ToastManager : MonoBehaviour
{
    public GameObject[] toasts;

    public static UnityAction<ToastType> ShowToastEvent;
    public static UnityAction<ToastType, string> ShowToastWMsgEvent;

    /// <summary>
    /// Each value indexes toasts, so ViewOnLG is toasts[0]; the array order must match, and None
    /// (-1) is out of range.
    /// </summary>
    public enum ToastType {
        None = -1,
        ViewOnLG,
        SelectLF,
        OnDesktop, 
        TimeLeft,
        UpgradeBridge,
        RentadexSaved,
        RentadexDeleted,
        SetupMic,
        Error
    }

    private void OnEnable()
    {
        foreach (GameObject toast in toasts)
            toast.SetActive(false);  
        ShowToastEvent += ShowToast;
        ShowToastWMsgEvent += ShowToastWMsg;
    }

    void Start()
    {
    }

    private void OnDisable()
    {
        ShowToastEvent -= ShowToast;
        ShowToastWMsgEvent -= ShowToastWMsg;
    }

    public void ShowToast(ToastType type) {
        toasts[(int)type].SetActive(true);
    }

    public void ShowToastWMsg(ToastType type, string text) {
        toasts[(int)type].SetActive(true);
        toasts[(int)type].GetComponent<ToastHandler>().SetText(text);
    }
}
