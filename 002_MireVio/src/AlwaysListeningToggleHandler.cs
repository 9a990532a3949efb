/*
 * Keeps a child Toggle in sync with a saved on/off preference. The toggle is loaded from
 * PlayerPrefs on wake and on each enable, and every user change writes 1 or 0 back under key.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;


public class AlwaysListeningToggleHandler : MonoBehaviour
{
    private Toggle toggle;
    public const string key = "AlwaysListening";
    private void Awake()
    {
        toggle = GetComponentInChildren<Toggle>();
        if (toggle == null)
        {
            Debug.LogError("No always listening toggle found");
        }
        // Set before the listener is attached, so the initial load does not write the value back.
        toggle.isOn = isOn;
        toggle.onValueChanged.AddListener(SaveChange);
    }

    private void OnEnable() 
    {
        UpdateToggle();
    }

    void SaveChange(bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    void UpdateToggle()
    {
        if (toggle == null)
        {
            Debug.LogError("No always listening toggle found");
            return;
        }
        toggle.isOn = isOn;
    }



    public static bool isOn
    {
        get{ return PlayerPrefs.GetInt(key, 0) > 0;}
    }

}
