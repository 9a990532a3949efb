/*
 * Drives the avatar studio panel. SetupAvatarStudio fills the name field, spacing sliders and
 * animation panels from an AvatarSettings and chooses which buttons show. While enabled, the panel
 * listens to the static slider and clip events and writes each change straight into the
 * CustomAvatarData held by the parent CustomPageHandler, so a save sends the edited values
 * together with the typed name. Enabling hides the uisHideOnLaunch objects and disabling shows
 * them again. Edit, delete and cancel are forwarded to the page handler.
 */
using MireVio;
using MireVio.Rentadex;
using MireVio.Rentadex.Customization;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// This is a UI controller for avatar setting.
/// </summary>
public class AvatarStudioController : MonoBehaviour
{
    [SerializeField] TMP_InputField txtName;
    [SerializeField] Button btnEdit, btnSave, btnCreate, btnCancel, btnBack, btnDelete;
    [SerializeField] TextMeshProUGUI textEdit;
    [SerializeField] GradientButtonController btnEditNav, btnManageFileNav;
    [SerializeField] SpacingSettingsController spacingSettingsController;
    [SerializeField] AnimationSettingController animationSettingController;
    [SerializeField] CustomPageHandler customPageHandler;
    public GameObject[] uisHideOnLaunch;

    /// <summary>
    /// The data is read through the handler on every access, so edits always go to whatever avatar
    /// data the handler holds at that moment.
    /// </summary>
    CustomAvatarData customAvatarData => customPageHandler.customAvatarData;

    public void SetupAvatarStudio(string avatarName, AvatarSettings avatarSettings, RentadexModelsReadResponseModel_type model_Type, bool isCustom)
    {
        txtName.text = avatarName;

        // An empty name marks a new avatar: Create shows instead of Save, and Delete stays hidden.
        var isNewAvatar = avatarName == "";

        btnSave.gameObject.SetActive(!isNewAvatar);
        btnCreate.gameObject.SetActive(isNewAvatar);

        // A non-custom avatar gets locked sliders and no clip rows, so the user has nothing here
        // that can change its settings.
        if (isCustom)
        {
            spacingSettingsController.SetupSlider(
                avatarSettings.Scale,
                avatarSettings.ArmSpacing,
                avatarSettings.LegSpacing,
                avatarSettings.RootHeight);
            animationSettingController.CreateSettingsPanels(avatarSettings.Animations);

            // show corresponding btn by model type; the studio may still be closed (a model switch
            // sets it up), so the label is found among inactive children too
            switch (model_Type)
            {
                // A model type that matches no case leaves the labels and nav buttons as an
                // earlier call set them.
                case RentadexModelsReadResponseModel_type.VRM:
                    btnEdit.GetComponentInChildren<TextMeshProUGUI>(true).text = "Replace VRM";
                    textEdit.text = "Manage File";
                    btnEditNav.gameObject.SetActive(false);
                    btnManageFileNav.gameObject.SetActive(true);
                    break;
                case RentadexModelsReadResponseModel_type.RPM:
                    btnEdit.GetComponentInChildren<TextMeshProUGUI>(true).text = "Edit Appearance";
                    textEdit.text = "Appearance";
                    btnEditNav.gameObject.SetActive(true);
                    btnManageFileNav.gameObject.SetActive(false);
                    break;
            }
        }
        else
        {
            Debug.LogWarning("Opening Avatar Studio with a non-custom avatar");
            spacingSettingsController.DsiableSliders();
            animationSettingController.ClearSettings();
        }

        btnBack.gameObject.SetActive(false);
        btnDelete.gameObject.SetActive(!isNewAvatar);
    }

    /// <summary>
    /// Sets every object in uisHideOnLaunch to the same active state.
    /// </summary>
    void ToggleUIs(bool on)
    {

        foreach (var ui in uisHideOnLaunch)
        {
            ui.gameObject.SetActive(on);
        }
    }

    private void Awake()
    {
        // The parent lookup overwrites the serialized field, and it has to run before the btnEdit
        // listener below binds EditAppearance to that handler instance.
        customPageHandler = GetComponentInParent<CustomPageHandler>();

        btnSave.onClick.AddListener(OnAvatarSettingSave);
        // Save and Create share one handler; they differ only in which of the two
        // SetupAvatarStudio shows.
        btnCreate.onClick.AddListener(OnAvatarSettingSave);

        btnEdit.onClick.AddListener(customPageHandler.EditAppearance);
        btnBack.onClick.AddListener(OnBackClicked);
        btnCancel.onClick.AddListener(OnCancelClicked);
        btnDelete.onClick.AddListener(OnDeleteClicked);
    }

    void OnEnable()
    {
        // Because the events are subscribed only while the studio is enabled, slider changes made
        // while it is hidden do not edit the avatar data.
        ClipSettingsController.FrequencyChanged += OnFrequencyChanged;
        ClipSettingsController.IntensityChanged += OnIntensityChanged;
        SpacingSettingsController.OnSettingChanged += OnSettingChanged;

        ToggleUIs(false);
    }

    void OnDisable()
    {
        ToggleUIs(true);

        ClipSettingsController.FrequencyChanged -= OnFrequencyChanged;
        ClipSettingsController.IntensityChanged -= OnIntensityChanged;
        SpacingSettingsController.OnSettingChanged -= OnSettingChanged;
    }

    /// <summary>
    /// The keys are SpacingSettingsController's constants; an unknown key matches no case and
    /// changes nothing.
    /// </summary>
    void OnSettingChanged(string key, float value)
    {
        switch (key)
        {
            case SpacingSettingsController.SCALE:
                customAvatarData.CustomAvatarProperties.avatarSettings.scale = value;
                break;
            case SpacingSettingsController.ARMSPACE:
                customAvatarData.CustomAvatarProperties.avatarSettings.armSpace = value;
                break;
            case SpacingSettingsController.LEGSPACE:
                customAvatarData.CustomAvatarProperties.avatarSettings.legSpace = value;
                break;
            case SpacingSettingsController.ROOTHEIGHT:
                customAvatarData.CustomAvatarProperties.avatarSettings.rootHeight = value;
                break;
        }
    }

    void OnFrequencyChanged(string animationName, int index, float value)
    {
        // The dictionary is read, edited at the clip's entry and then assigned back through the
        // property. Example: moving the second clip slider of the "walk" set to 0.4 sets
        // ["walk"][1].Frequency to 0.4. A name or index that is not in the dictionary throws.
        var originAnimations = customAvatarData.CustomAvatarProperties.avatarSettings.AnimationsDictionary;
        originAnimations[animationName][index].Frequency = value;
        customAvatarData.CustomAvatarProperties.avatarSettings.AnimationsDictionary = originAnimations;
    }

    void OnIntensityChanged(string animationName, int index, float value)
    {
        // Uses the same read, edit and assign-back steps as OnFrequencyChanged, applied to the
        // intensity slider.
        var originAnimations = customAvatarData.CustomAvatarProperties.avatarSettings.AnimationsDictionary;
        originAnimations[animationName][index].Intensity = value;
        customAvatarData.CustomAvatarProperties.avatarSettings.AnimationsDictionary = originAnimations;
    }

    void OnAvatarSettingSave()
    {
        // The name is copied from the field only at save time, not while the user types.
        customAvatarData.CustomAvatarProperties.displayName = txtName.text;

        customPageHandler.AvatarSave();
    }

    void OnBackClicked()
    {
        // Deactivating the studio runs OnDisable, which shows the hidden UIs again and
        // unsubscribes from the events.
        this.gameObject.SetActive(false);
    }

    void OnDeleteClicked()
    {
        customPageHandler.DeleteAvatar();
    }

    void OnCancelClicked()
    {
        customPageHandler.CancelAvatarEdit();
    }
}
