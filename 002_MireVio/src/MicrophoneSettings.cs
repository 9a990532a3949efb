/*
 * Lets the user pick a microphone from a dropdown and remembers the choice in PlayerPrefs by both
 * name and device id. On enable, the dropdown is filled from AudioInputDevices and preselects the
 * saved name. Choosing an option stores the name, then looks up that device's uid. Storing the uid
 * also forwards it over RentadexDMAIPC when this instance runs as the launcher.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class MicrophoneSettings : MonoBehaviour
{
    public TMP_Dropdown microphoneDropdown;
    public static string DefaultMicrophoneName
    {
        // With null as the default, this returns null when nothing is saved, which
        // PopulateMicrophoneList checks before selecting.
        get { return PlayerPrefs.GetString("MicrophoneName", null); }
        set { PlayerPrefs.SetString("MicrophoneName", value); }
    }

    public static string DefaultMicrophoneUID
    {
        get { return PlayerPrefs.GetString("MicrophoneDeviceId", null); }
        set {
            PlayerPrefs.SetString("MicrophoneDeviceId", value);
            if(RentadexDMAIPC.instance && RentadexDMAIPC.instance.display == MireVio.DualMonitorApplication.DualMonitorApplicationDisplay.Launcher) {   // send mic change messages to kiosk
                RentadexDMAIPC.instance.IpcSendMessage(IpcMessage.OnMicrophoneChanged, value);
            }
        }
    }
    private void OnEnable()
    {
        if (!microphoneDropdown)
        {
            Debug.LogError("No microphone dropdown found");
            return;
        }

        PopulateMicrophoneList();
        
        // The listener ignores the index argument and passes the text of the selected option.
        microphoneDropdown.onValueChanged.AddListener((int d) =>
        {
            OnMicSelect(microphoneDropdown.options[microphoneDropdown.value].text);
        });
    }

    async private void OnMicSelect(string micName)
    {
        DefaultMicrophoneName = micName;
        // The uid is found by matching the device name against a fresh device list.
        DefaultMicrophoneUID = (await AudioInputDevices.Get()).Find(x => x.name == micName).uid;
        Debug.Log($"Selected mic: {micName} ({DefaultMicrophoneUID})");
    }

    private void OnDisable()
    {
        // Clears every listener, so re-enabling doesn't stack duplicate handlers.
        microphoneDropdown.onValueChanged.RemoveAllListeners();
    }

    async private void PopulateMicrophoneList()
    {
        List<string> options = new List<string>();

        foreach (var device in await AudioInputDevices.Get())
        {
            options.Add(device.name);
        }

        microphoneDropdown.ClearOptions();
        microphoneDropdown.AddOptions(options);

        if (null != DefaultMicrophoneName)
        {
            microphoneDropdown.value = options.IndexOf(DefaultMicrophoneName);
        }
    }
}
