/*
 * Turns the yes and no buttons of the SinglePopUp on this GameObject into a static true or false
 * signal that any subscriber can use to start or stop analytics.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


public class AnalyticsPopup : MonoBehaviour
{
    SinglePopUp singlePopUp;
    public static UnityAction<bool> StartStopAnalytics;

    private void Start()
    {
        singlePopUp = GetComponent<SinglePopUp>();
        singlePopUp.BtnYes.onClick.AddListener(PIPLConsentGiven);
        singlePopUp.BtnNo.onClick.AddListener(OptOut);
    }

    void OptOut()
    {
        StartStopAnalytics?.Invoke(false);
    }

    void PIPLConsentGiven()
    {
        StartStopAnalytics?.Invoke(true);
    }
}
