/*
 * Base for a modal popup with a shared blurred background. The first popup to start becomes the
 * static instance, and each popup hides itself on start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PopUp : MonoBehaviour
{
    public static PopUp instance;
    public GameObject popUpContainer;
    public GameObject blurredBg;

    public virtual void Start()
    {
        if (!instance)
        {
            instance = this;
        }
        Hide();
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public virtual void Show()
    {
        // Coroutines cannot be started on an inactive GameObject, so Show does nothing while this
        // object is inactive.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        StartCoroutine(ShowAsync());
    }

    IEnumerator ShowAsync()
    {
        popUpContainer.SetActive(true);
        blurredBg.SetActive(true);
        // Waits until the end of the frame in which the container was activated before its
        // vertical layout group is handed to LayoutHelper.
        yield return new WaitForEndOfFrame();
        if (popUpContainer.GetComponent<VerticalLayoutGroup>() != null)
        {
            StartCoroutine(LayoutHelper.ChangeUpdate(popUpContainer.GetComponent<VerticalLayoutGroup>()));
        }
    }

    public void Hide()
    {
        popUpContainer.SetActive(false);
        blurredBg.SetActive(false);
    }
}
