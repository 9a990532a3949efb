/*
 * Clicking this object's Button starts a coroutine that scrolls scrollView to itemToFocus, passing
 * 5f; the listener is added only when itemToFocus is set, and OnDestroy stops coroutines and
 * removes all of the Button's listeners.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollViewScrollTo : MonoBehaviour
{
    [SerializeField] private RectTransform itemToFocus;
    [SerializeField] private ScrollRect scrollView;

    void Start()
    {
        if (itemToFocus != null)
        {
            GetComponent<Button>().onClick.AddListener(OnButtonClicked);
        }
    }

    void OnDestroy()
    {
        StopAllCoroutines();
        if (itemToFocus != null)
        {
            GetComponent<Button>().onClick.RemoveAllListeners();
        }
    }

    private void OnButtonClicked()
    {
        StartCoroutine(ScrollViewFocusFunctions.FocusOnItemCoroutine(scrollView, itemToFocus, 5f));
    }
}
