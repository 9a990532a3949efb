/*
 * A toast that recalculates its layout group when shown and hides itself after timeout seconds; a
 * timeout of zero or less keeps it shown until it is hidden.
 */
using TMPro;
using UnityEngine;

public class ToastHandler : MonoBehaviour
{
    public float timeout = 3;

    [SerializeField]
    private TextMeshProUGUI m_TextMeshPro;

    public virtual void OnEnable()
    {
        StartCoroutine(LayoutHelper.ChangeUpdate(GetComponentInChildren<UnityEngine.UI.HorizontalLayoutGroup>()));
        if (timeout > 0)
        {
            Invoke("Hide", timeout);
        }
    }

    private void OnDisable()
    {
        // Cancels the pending Hide so that a later enable starts a fresh countdown.
        HideImmediately();
    }

    void Hide()
    {
        gameObject.SetActive(false);
    }

    public void HideImmediately()
    {
        CancelInvoke();
        Hide();
    }

    public void SetText(string text) {
        m_TextMeshPro.text = text; 
    }
}
