/*
 * Connects a set of named sliders to the static OnSettingChanged event. SetupSlider first clears
 * and locks every slider, then reattaches one listener per slider that reports its dictionary key,
 * re-enables the slider and sets its value. DsiableSliders alone leaves all the sliders locked and
 * silent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// The settings controller is for control custom settings of an avatar (ready player me)
/// </summary>
public class SpacingSettingsController : MonoBehaviour
{
    public StringSliderDictionary SliderDic;

    public static UnityAction<string, float> OnSettingChanged;


    public const string SCALE = "scale";
    public const string ARMSPACE = "armSpace";
    public const string LEGSPACE = "legSpace";
    /// <summary>
    /// The root-height key is the string "hip", so SliderDic must use these string values as its
    /// keys.
    /// </summary>
    public const string ROOTHEIGHT = "hip";


    public void SetupSlider(float scale, float armSpace, float legSpace, float rootHeight)
    {
        DsiableSliders();
        var settingDic = new Dictionary<string, float>
        {
            {SCALE, scale },
            {ARMSPACE, armSpace },
            {LEGSPACE, legSpace },
            {ROOTHEIGHT, rootHeight }
        };

        foreach (var keyValuePair in SliderDic)
        {
            var key = keyValuePair.Key;
            keyValuePair.Value.interactable = true;
            keyValuePair.Value.onValueChanged.AddListener((value) => OnSliderValueChanged(key, value));
            // The listener is attached before the value is set, so setup raises OnSettingChanged
            // for each slider whose value actually changes, which passes the loaded values to
            // listeners. A SliderDic key that is not one of the four constants throws here.
            keyValuePair.Value.value = settingDic[key];
        }
    }

    public void DsiableSliders()
    {
        foreach (var keyValuePair in SliderDic)
        {
            keyValuePair.Value.onValueChanged.RemoveAllListeners();
            keyValuePair.Value.interactable = false;
        }
    }

    /// <summary>
    /// Raises the setting change with the slider name and value
    /// </summary>
    void OnSliderValueChanged(string key, float value)
    {
        OnSettingChanged?.Invoke(key, value);
    }
}
