/*
 * Ties a child Toggle to a saved fullscreen preference. The stored value is shown on wake and on
 * each enable, and each change is saved to PlayerPrefs and applied at once by resizing the window.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class FullScreenToggleHandler : MonoBehaviour
{
    private Toggle toggle;
    public const string key = "";
    private void Awake()
    {
        toggle = GetComponentInChildren<Toggle>();
        if (toggle == null)
        {
            Debug.LogError("No toggle found for ");
            return;
        }
        toggle.isOn = isOn;
        toggle.onValueChanged.AddListener(SaveChange);


    }

    private void OnEnable()
    {
        UpdateToggle();
    }
    
    public virtual void SaveChange(bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
        // On switches to the monitor's current resolution in fullscreen. Off returns to a fixed
        // 1600 by 900 window.
        if(value)
        {
            // maximize screen
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
        }
        else
        {
            // restore original size
            Screen.SetResolution(1600, 900, false);
        }

    }


    
    void UpdateToggle()
    {
        if (toggle == null)
        {
            Debug.LogError("No toggle found");
            return;
        }
        toggle.isOn = isOn;
    }



    public static bool isOn
    {
        get{ return PlayerPrefs.GetInt(key, 0) > 0;}
    }

}
