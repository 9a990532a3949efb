/*
 * Shows the user's remaining usage time, driven by IPC messages. Scene and character load messages
 * switch to the red hh:mm:ss view, and unload messages switch back to the blue minutes view.
 * UserUsageUpdated carries JSON usage data that updates both texts. The display shows itself only
 * below the remote config threshold, raises OnTimeOut once at zero, and raises OnTimeBack when
 * time is added again.
 */
using UnityEngine;
using TMPro;
using System;
using MireVio.Blocks;
using UnityEngine.Events;

public class TimeLeftDisplay : MonoBehaviour
{
    public TextMeshProUGUI redTime;
    
    public TextMeshProUGUI blueTime;
    
    private double totalSecondsRemaining = 3600f;

    public static UnityAction OnTimeOut;
    public static UnityAction OnTimeBack;

    /// <summary>
    /// Makes OnTimeOut fire once each time time runs out, not on every zero update.
    /// </summary>
    bool timeoutSent = false;

    bool redView = false;

    void Start()
    {
        // The handler stays subscribed while the object is inactive, which lets UpdateTime
        // reactivate it.
        RentadexDMAIPC.instance.OnMessageEvent += OnMessageEvent;
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
        Evtalix2DUI.OnFensadexEmpty -= BlueTimeOn;
        RentadexDMAIPC.instance.OnMessageEvent -= OnMessageEvent;
    }


    private void OnEnable()
    {
        // default is blue, but a loaded character keeps the red view
        if (!redView) BlueTimeOn();
    }

    void RedTimeOn()
    {
        redView = true;
        blueTime.gameObject.SetActive(false);
        redTime.gameObject.SetActive(true);
    }

    void OnMessageEvent(IpcMessage message, string? data = null)
    {
        switch (message)
        {
            case IpcMessage.On2DSceneReady:
            case IpcMessage.OnLkgLoadCharacterReady:
                RedTimeOn();
                break;
            case IpcMessage.On2DSceneUnloaded:
            case IpcMessage.OnLkgUnloadCharacter:
                BlueTimeOn();
                break;
            case IpcMessage.UserUsageUpdated:
                // The payload is JSON for RentadexUsage and is expected to be present with this
                // message.
                RentadexUsage usage = JsonUtility.FromJson<RentadexUsage>(data!);
                RentadexUsageChanged(usage);
                break;
            default:
                break;
        }
    }    

    void RentadexUsageChanged(RentadexUsage usage)
    {
        if (usage == null)
        {
            Debug.LogError("RentadexUsageChanged: usage data missing!");
            return;
        }
        totalSecondsRemaining = usage.TotalSecondsRemaining;
        // Extract time components
        TimeSpan timeSpan = TimeSpan.FromSeconds(usage.TotalSecondsRemaining);
        UpdateTime(timeSpan);
    }

    void UpdateTime(TimeSpan t) {
        // Hours include whole days so the red view never wraps: 90065 seconds gives 25:01:05 and
        // 1501 min.
        int tHour = t.Days * 24 + t.Hours;
        try
        {
            string timeText = $"{tHour:D2}:{t.Minutes:D2}:{t.Seconds:D2}";
            SetText(redTime, timeText);
            timeText = $"{(int)t.TotalMinutes:D2} min";
            SetText(blueTime, timeText);
        }
        catch (System.Exception e)
        {
            Debug.LogError(e);
        }
        
        // The threshold is in minutes; with a threshold of 10, 9.5 minutes left shows the display
        // and 10 minutes hides it.
        gameObject.SetActive(t.TotalMinutes < RemoteConfigManager.instance.TimeleftDisplayThreshold);

        if (timeoutSent)
        {
            if (t.TotalSeconds > 0)
            {
                Debug.Log("time back sent");
                timeoutSent = false;
                OnTimeBack?.Invoke();
            }
        }
        else if (t.TotalSeconds == 0)
        {
            // Fires only when exactly zero seconds remain.
            Debug.Log("time out sent");
            OnTimeOut?.Invoke();
            timeoutSent = true;
        }
    }

    void SetText(TextMeshProUGUI textMesh, string newtext) {
        // Sets the characters and forces a mesh rebuild at once, so the new time shows without
        // waiting for the next text update.
        textMesh.SetCharArray(newtext.ToCharArray());
        textMesh.SetAllDirty();
        textMesh.ForceMeshUpdate(true);
    }

    void BlueTimeOn() {
        redView = false;
        blueTime.gameObject.SetActive(true);
        redTime.gameObject.SetActive(false);
    }
}
