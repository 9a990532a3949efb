/*
 * Turns a play/stop button into one of many preview toggles that coordinate through the shared
 * static PreviewPressed event. A click broadcasts the parent clip row's animation name, index,
 * requested state and intensity. Every live button receives it, including the sender, and adjusts
 * only its own icon. Disabling a button while its preview is on broadcasts an off request.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AnimationPreviewButtonController : MonoBehaviour
{
    [SerializeField] Sprite playIcon, stopIcon;
    [SerializeField] bool previewOn;

    ClipSettingsController clipSettingsController;
    Button button;
    Image image;

    public static UnityAction<string, int, bool, float> PreviewPressed;

    void Awake()
    {
        clipSettingsController = GetComponentInParent<ClipSettingsController>();
        button = GetComponent<Button>();
        image = GetComponent<Image>();

        button.onClick.AddListener(OnPreviewPressed);
        // Because the button subscribes to the event it raises, it also hears its own click, and
        // that is how its icon changes.
        PreviewPressed += OnPreviewPressed;
    }

    private void OnDestroy()
    {
        PreviewPressed -= OnPreviewPressed;
    }

    private void OnDisable()
    {
        if (previewOn)
            OnPreviewPressed();
    }

    void OnPreviewPressed(string animationName, int index, bool previewOn, float intensity)
    {
        // Example: a click on row (walk, 0) sends true, so that row switches to stop, while a row
        // (walk, 1) that was showing stop resets to play.
        if (animationName == clipSettingsController.AnimationName && index == clipSettingsController.Index)
        {
            if (this.previewOn != previewOn)
                TogglePreview();
        }
        else
            if (this.previewOn)
            TogglePreview();
    }

    void TogglePreview()
    {
        previewOn = !previewOn;
        image.sprite = previewOn ? stopIcon : playIcon;
    }

    void OnPreviewPressed()
    {
        PreviewPressed?.Invoke(clipSettingsController.AnimationName, clipSettingsController.Index, !previewOn,
            clipSettingsController.Intensity);
    }

}
