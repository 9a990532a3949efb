/*
 * Backs one clip row. SetupClipSettingUI stores the animation name and clip index and fills the
 * label and the two sliders. Each slider move is re-raised on a static event with that name and
 * index, so listeners can find the clip in the avatar settings. Preview buttons use the same name
 * and index to identify the row they belong to.
 */
using TMPro;
using UniGLTF;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ClipSettingsController : MonoBehaviour
{
    [SerializeField] Slider sliderFrequency;
    [SerializeField] Slider sliderIntensity;
    [SerializeField] Button btnPreview;
    [SerializeField] TextMeshProUGUI txtClipName;

    public string AnimationName => animationName;
    public string ClipName => txtClipName.text;
    public int Index => index;

    /// <summary>
    /// This is the clip's position in its animation's list, as counted by
    /// SingleAnimationSettingsController.
    /// </summary>
    int index = -1; // this is to indicate which animation this is
    string animationName = "";

    public static UnityAction<string, int, float> FrequencyChanged;
    public static UnityAction<string, int, float> IntensityChanged;
    public static UnityAction<string, int, bool, int> PreviewPressed;

    public float Intensity
    {
        get { return sliderIntensity.value; }
    }

    public void SetupClipSettingUI(string animationName, int index, string clipName, float frequency, float intensity)
    {
        this.index = index;
        this.animationName = animationName;
        // Only the displayed label is converted, and ClipName returns this converted text, not the
        // raw clip name.
        txtClipName.text = clipName.ToUpperCamelCase();
        // On the first setup the values are set before any listener is attached, so filling the
        // row raises no change event.
        sliderFrequency.value = frequency;
        sliderFrequency.onValueChanged.RemoveAllListeners();
        sliderFrequency.onValueChanged.AddListener(OnFrequencyChanged);

        sliderIntensity.value = intensity;
        sliderIntensity.onValueChanged.RemoveAllListeners();
        sliderIntensity.onValueChanged.AddListener(OnIntensityChanged);

    }

    void OnFrequencyChanged(float value)
    {
        FrequencyChanged?.Invoke(animationName, index, value);
    }

    void OnIntensityChanged(float value)
    {
        IntensityChanged?.Invoke(animationName, index, value);
    }

    private void OnDestroy()
    {
        sliderFrequency.onValueChanged.RemoveAllListeners();
        sliderIntensity.onValueChanged.RemoveAllListeners();
    }
}
