/*
 * A reusable dialog with a title, a subtitle and up to two buttons. When buttonAutoClickEvent is
 * set, enabling it wires both buttons to close it and report its popupType to the nearest
 * PopUpHandler, and disabling removes that wiring. UpdatePopUpWithCallBack fills the texts, hides
 * any button whose label is empty, can add extra callbacks, and reruns the layout coroutine.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
public class SinglePopUp : MonoBehaviour
{
    public TextMeshProUGUI TitleText;

    [SerializeField]
    private bool buttonAutoClickEvent = true;

    public TextMeshProUGUI SubText;
    public TextMeshProUGUI NoText;
    public TextMeshProUGUI YesText;

    public MultiGraphicButton BtnYes;
    public MultiGraphicButton BtnNo;
    public static UnityAction onButtonClick;
    internal PopUpType popupType;

    [SerializeField]
    private bool removeAllCallbackAtDisbale;

    private void OnButtonClick() 
    {
        // GetComponentInParent also checks this object itself; with no PopUpHandler found, the
        // popup only hides.
        var parent = GetComponentInParent<PopUpHandler>();
        if (parent != null) {
            parent.OnPopUpClosed(popupType);
        }
        this.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        StartCoroutine(LayoutHelper.ChangeUpdate(GetComponent<VerticalLayoutGroup>()));
        if (buttonAutoClickEvent)
        {
            BtnYes.onClick.AddListener(OnButtonClick);
            BtnNo.onClick.AddListener(OnButtonClick);
        }
    }

    void OnDisable()
    {
        if (buttonAutoClickEvent)
        {
            BtnYes.onClick.RemoveListener(OnButtonClick);
            BtnNo.onClick.RemoveListener(OnButtonClick);
        }

        if (removeAllCallbackAtDisbale)
        {
            BtnYes.onClick.RemoveAllListeners();
            BtnNo.onClick.RemoveAllListeners();
        }
    }

    public void UpdatePopUpUI(string title, string subtitle = "", string yes = "", string no = "")
    {
        UpdatePopUpWithCallBack(title, subtitle, yes, no);
    }

    public void UpdatePopUpWithCallBack(string title, string subtitle = "", string yes = "", string no = "", UnityAction yesCallback = null, UnityAction noCallback = null)
    {
        TitleText.text = title;
        SubText.text = subtitle;
        BtnYes.gameObject.SetActive(yes != "");
        YesText.text = yes;
        BtnNo.gameObject.SetActive(no != "");
        NoText.text = no;
        // Stops the layout coroutine from OnEnable or from an earlier update before a new one
        // starts.
        StopAllCoroutines();
        if (yesCallback != null)
        {
            BtnYes.onClick.AddListener(yesCallback);
            removeAllCallbackAtDisbale = true;
        }
        if (noCallback != null)
        {
            BtnNo.onClick.AddListener(noCallback);
            removeAllCallbackAtDisbale = true;
        }
        StartCoroutine(LayoutHelper.ChangeUpdate(GetComponent<VerticalLayoutGroup>()));
    }
}
