/*
 * Makes a button single-use per activation: a click turns it non-interactable, and each OnEnable
 * makes it clickable again.
 */
using UnityEngine;
using UnityEngine.UI;

public class InterruptButtonHandler : MonoBehaviour
{
    private Button button;

    private void Awake()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(OnClickButton);
    }

    void OnClickButton()
    {
        button.interactable = false;
    }

    private void OnEnable()
    {
        button.interactable = true;
    }
}
