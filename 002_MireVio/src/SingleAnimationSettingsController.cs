/*
 * Builds the panel for one animation. The title shows the animation name, and one clip row is
 * instantiated per AnimationSetting, each given the animation name and its position in the list.
 */
using System.Collections.Generic;
using TMPro;
using UniGLTF;
using UnityEngine;

public class SingleAnimationSettingsController : MonoBehaviour
{
    [SerializeField] GameObject ClipSettingItemPrefab;
    [SerializeField] TextMeshProUGUI titleTxt;

    public void CreateClipSettings(string setName, List<AnimationSetting> animationSettings)
    {
        titleTxt.text = setName.ToUpperCamelCase();
        var count = 0;
        foreach (var clip in animationSettings)
        {
            CreateSingleClipSettings(setName, count, clip.Name, clip.Frequency,clip.Intensity);
            count++;
        }
    }

    void CreateSingleClipSettings(string animationName, int i, string clipName, float frequency, float intensity)
    {
        // Rows go under the second child of this object, so the prefab must keep its row container
        // at child index 1.
        var clipSettingItem = Instantiate(ClipSettingItemPrefab, transform.GetChild(1));
        clipSettingItem.GetComponent<ClipSettingsController>().SetupClipSettingUI(animationName, i, clipName, frequency, intensity);
    }
}
