/*
 * Lists the analytics event names the program can report, as plain enum values.
 */
using Unity.Services.Analytics;
using UnityEngine;

public enum AnalyticsEvent {
  characterStarted, lkgConnected, lkgDisconnected, loginClick, loginSuccess, upgradeClick
}
