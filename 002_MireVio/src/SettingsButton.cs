/*
 * Wires a button to open the popup held in PopUp.instance, taking the Button from this GameObject
 * when none is assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsButton : MonoBehaviour
{
    public Button button;

    public void Start()
    {
        if (!button)
        {
            button = GetComponent<Button>();
        }
        if (!button)
        {
            Debug.LogError("No button found");
            return;
        }

        button.onClick.AddListener(ShowSettings);
    }

    private void OnDestroy()
    {
        button.onClick.RemoveAllListeners();
    }

    void ShowSettings()
    {
        PopUp.instance.Show();
    }

}
