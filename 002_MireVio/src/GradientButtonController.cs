/*
 * Swaps a button between plain and gradient versions of its label and icon. Pointer enter shows
 * the gradient copies, while pointer exit, deselect and disabling show the plain ones. Start
 * copies the plain text and sprite into the gradient objects, and SetText keeps both texts equal
 * afterwards. When enableClickController is set, selecting the button raises a static event that
 * carries this controller.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GradientButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDeselectHandler, ISelectHandler
{
    public GameObject text;
    public GameObject icon;
    public GameObject gradientText;
    public GameObject gradientIcon;
    /// <summary>
    /// This is captured once in Start. If the icon was inactive then, the icon is never swapped, so
    /// a hidden icon stays hidden.
    /// </summary>
    private bool iconOn;

    public static UnityEngine.Events.UnityAction<GradientButtonController> OnSideButtonClicked;
    public bool enableClickController = true;

    public string ButtonText
    {
        get
        {
            // Returns null when the text object or its TextMeshProUGUI is missing.
            if (text == null) return null;
            TMPro.TextMeshProUGUI tmp;
            if (!text.TryGetComponent<TMPro.TextMeshProUGUI>(out tmp)) return null;
            return tmp.text;
        }
    }


    // Start is called before the first frame update
    void Start()
    {
        iconOn = icon.gameObject.activeInHierarchy;
        gradientText.GetComponent<TMPro.TextMeshProUGUI>().text = text.GetComponent<TMPro.TextMeshProUGUI>().text;
        gradientIcon.GetComponent<UnityEngine.UI.Image>().sprite = icon.GetComponent<UnityEngine.UI.Image>().sprite;
        SwithGradient(false);
    }

    private void OnDisable()
    {
        SwithGradient(false);
    }

    public void OnSelect(BaseEventData data)
    {
        if (enableClickController) OnSideButtonClicked.Invoke(this);
    }

    public void OnDeselect(BaseEventData data)
    {
        SwithGradient(false);
    }


    void SwithGradient(bool gradientOn)
    {
        text.SetActive(!gradientOn);
        gradientText.SetActive(gradientOn);
        if (iconOn)
        {
            icon.SetActive(!gradientOn);
            gradientIcon.SetActive(gradientOn);
        }
        
    }

    public void SetText(string content)
    {
        text.GetComponent<TMPro.TextMeshProUGUI>().text = gradientText.GetComponent<TMPro.TextMeshProUGUI>().text = content;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        SwithGradient(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        SwithGradient(false);
    }
}
