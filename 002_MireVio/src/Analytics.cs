/*
 * Keeps each user's analytics consent in PlayerPrefs and sends named custom events to Unity
 * Analytics. Awake starts Unity Services. After login, CheckOptIn opts internal users out, asks
 * for a choice through ShowPopUp when none is stored, or applies the stored choice again. The
 * popup's StartStopAnalytics event feeds OnStartStopAnalytics, which saves the choice and starts
 * or stops data collection. The static helpers all go through CustomData.
 */
using System;
using System.Collections.Generic;
using MireVio.Blocks;
using Unity.Services.Analytics;
using Unity.Services.Core;
using Unity.Services.Core.Environments;
using UnityEngine;
using UnityEngine.Events;

public class Analytics : MonoBehaviour
{
    public static UnityAction ShowPopUp;

    /// <summary>
    /// Starts as opted out, so nothing is collected until a choice is applied; true means opted
    /// out.
    /// </summary>
    bool analyticsOptedOut = true;

    /// <summary>
    /// Per-user PlayerPrefs key: user id 42 gives 42analyticsOptedOut; the stored value is 1 for
    /// opted out and 0 for opted in.
    /// </summary>
    string userKey { get { return MireVioUser.UserId.ToString() + "analyticsOptedOut"; } }
    private void Awake()
    {
        InitAnalytics();

        MireVio.Rentadex.UI.LoginPage.onLogin += CheckOptIn;
        AnalyticsPopup.StartStopAnalytics += OnStartStopAnalytics;
    }

    void OnDestroy()
    {
        // Both events are static and hold this instance, so the handlers are removed here to stop
        // calls after destruction.
        MireVio.Rentadex.UI.LoginPage.onLogin -= CheckOptIn;
        AnalyticsPopup.StartStopAnalytics -= OnStartStopAnalytics;
    }

    void OnStartStopAnalytics(bool optIn)
    {
        // Prevent re-setting a choice that is already stored
        if (analyticsOptedOut == !optIn && PlayerPrefs.HasKey(userKey)) return;

        // Reaching here means the choice differs from memory or was never stored; either way it is
        // written and applied to the service.
        analyticsOptedOut = !optIn;
        int playerPref = analyticsOptedOut == true ? 1 : 0;
        PlayerPrefs.SetInt(userKey, playerPref);

        if (optIn)
        {
            Debug.Log("[AnalyticsPopup] Opt in");
            AnalyticsService.Instance.StartDataCollection();
        }
        else
        {
            Debug.Log("[Analytics] Opt out");
            AnalyticsService.Instance.StopDataCollection();
        }
    }

    void CheckOptIn()
    {
        // opt out for internal
        if (analyticsOptedOut == false && RentadexUser.IsInternal)
        {
            Debug.Log("[Analytics] Internal auto-opted out");
            // Only reached after an opt-in earlier in the session, since the flag starts true; no
            // preference is written, so the stored choice stays as it was.
            analyticsOptedOut = true;
            AnalyticsService.Instance.StopDataCollection();
            return;
        }

        if (!PlayerPrefs.HasKey(MireVioUser.UserId.ToString() + "analyticsOptedOut"))
        {
            // Wait for user to confirm
            ShowPopUp?.Invoke();
            return;
        }

        // A stored 1 means opted out and becomes optIn false; if memory already agrees,
        // OnStartStopAnalytics returns without calling the service.
        var optIn = PlayerPrefs.GetInt(userKey) > 0 ? false : true;
        OnStartStopAnalytics(optIn);
    }

    async void InitAnalytics()
    {
        try
        {
            InitializationOptions options = new InitializationOptions();
            string env = "production";
            // Editor sessions and debug builds report to the development environment, all others
            // to production.
            if (Application.isEditor || Debug.isDebugBuild)
                env = "development";
            options.SetEnvironmentName(env);
            await UnityServices.InitializeAsync(options);
            Debug.Log("[Analytics] Analytics is inited");
        }
        catch (ConsentCheckException)
        {
        }
    }

    public static void CharacterSelected(string characterName, bool isCustom, string deviceType)
    {
        var customEvent = (int)AnalyticsEvent.characterStarted;
        var eventParams = new Dictionary<string, object>();
        eventParams.Add("character_name", characterName);
        eventParams.Add("is_custom", isCustom);
        eventParams.Add("viewing_device", deviceType);
        CustomData((AnalyticsEvent)customEvent, eventParams);
    }

    public static void ConnectedToMireVio()
    {
        CustomData(AnalyticsEvent.lkgConnected);
    }

    public static void DisconnectedFromMireVio()
    {
        CustomData(AnalyticsEvent.lkgDisconnected);
    }

    public static void LoginClick()
    {
    }

    public static void LoginSuccess()
    {
        CustomData(AnalyticsEvent.loginSuccess);
    }

    public static void UpgradeClick()
    {
        CustomData(AnalyticsEvent.upgradeClick);
    }

    public static void RecordCustomEventWithParameters()
    {
    }

    public static void CustomData(AnalyticsEvent eventType, IDictionary<string, object> eventParams = null)
    {
        // Events raised before InitializeAsync finishes are dropped, not queued.
        if (UnityServices.State != ServicesInitializationState.Initialized) return;

        if (MireVioUser.UserId > 0)
        {
            eventParams ??= new Dictionary<string, object>();
            // Adds to the caller's own dictionary; if that dictionary already holds this key, Add
            // throws.
            eventParams.Add("lkguserId", MireVioUser.UserId);
        }
        Debug.Log("Analytics: Sending " + eventType.ToString());
        AnalyticsService.Instance.CustomData(eventType.ToString(), eventParams);
    }
}
