/*
 * Rebuilds the animation settings list. Each call clears the existing child panels, then
 * instantiates one prefab panel per animation name and passes that name's clip settings to the
 * panel's SingleAnimationSettingsController.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AnimationSettingController : MonoBehaviour
{
    [SerializeField] GameObject singleSettingPrefab;
    
    public void CreateSettingsPanels(Dictionary<string, List<AnimationSetting>> Animations)
    {
        // Destroy is deferred to the end of the frame, so the old children still exist while the
        // new ones are added.
        ClearSettings();
        foreach (var name in Animations.Keys)
        {
            CreateSingleSettingsPanel(name, Animations[name]);
        }
    }

    public void ClearSettings()
    {
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }
    }

    void CreateSingleSettingsPanel(string aniName, List<AnimationSetting> animationSettings)
    {
        var singleSetting = Instantiate(singleSettingPrefab, transform);

        singleSetting.GetComponent<SingleAnimationSettingsController>().CreateClipSettings(aniName, animationSettings);
    }
}
