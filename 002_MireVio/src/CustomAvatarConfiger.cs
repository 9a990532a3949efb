/*
 * Applies avatar body settings to a loaded model: scale, hip height, arm and leg spacing, and
 * per-clip animation settings. SetAvatarSettings applies a whole AvatarSettings at load time, and
 * while the component is enabled, live slider edits arrive through
 * SpacingSettingsController.OnSettingChanged. Arm and leg spacing go to the custom behavior's
 * animation data. On models that have an RPMRuntimeLoader, leg spacing is remapped first.
 */
using MireVio.Rentadex;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

public class CustomAvatarConfiger : MonoBehaviour
{
    [SerializeField] Transform hipTrans;
    [SerializeField] bool isRPM; // Ready Player Me
    [SerializeField] CustomHumanFensadexBehavior customBehavior;

    private float originalScale = 0.66f; //same as default animator cache
    private float scale = 1f;  //default

    private void Awake()
    {
        originalScale = 0.66f;  //same as default animator cache;

        customBehavior = GetComponent<CustomHumanFensadexBehavior>();

        // isRPM comes from the components present and overrides any Inspector value.
        isRPM = GetComponent<RPMRuntimeLoader>() != null;
    }

    private void OnEnable()
    {
        SpacingSettingsController.OnSettingChanged += OnSpacingChanged;
    }

    private void OnDisable()
    {
        SpacingSettingsController.OnSettingChanged -= OnSpacingChanged;
    }

    void OnSpacingChanged(string key, float value)
    {
        switch(key)
        {
            case SpacingSettingsController.SCALE:
                SetScale(value); break;
            case SpacingSettingsController.ARMSPACE: 
                SetArmSpace(value); break;
            case SpacingSettingsController.LEGSPACE: 
                SetLegSpace(value); break;
            case SpacingSettingsController.ROOTHEIGHT: 
                SetRootHeightY(value); break;
        }
    }

    void SetArmSpace(float value)
    {
        customBehavior.customAnim.armSpace = value;
    }

    void SetLegSpace(float value)
    {
        if (isRPM)
        {
            // Example: 0 becomes 0.3688244, 0.5 becomes about 0.1844, and 1 becomes 0, so larger
            // settings give smaller spacing.
            value = 0.3688244f * (1f - value);

            Debug.Log(string.Format("project rpm {0} leg space to {1}", name, value));
        }

        customBehavior.customAnim.legSpace = value;
    }

    public void SetAvatarSettings(AvatarSettings avatarSettings)
    {
        if (avatarSettings == null)
        {
            return;
        }

        Debug.Log($"assign animations settings to model {name} when load " +
            $"{JsonConvert.SerializeObject(avatarSettings)}");

        // Load scale and root height first since these are not custom behaviors
        SetScale(avatarSettings.Scale);
        SetRootHeightY(avatarSettings.RootHeight);

        // The behavior is looked up again in case Awake has not run yet, as happens on an inactive
        // object; spacing and clip settings both need it.
        if (customBehavior == null)
        {
            customBehavior = GetComponent<CustomHumanFensadexBehavior>();
        }

        SetArmSpace(avatarSettings.ArmSpacing);
        SetLegSpace(avatarSettings.LegSpacing);
        customBehavior.SetClipSettings(avatarSettings.Animations);
    }

    public void SetRootHeightY(float value)
    {
        // With no hip transform assigned, the first Animator found on this object or its children
        // is used and kept; if there is neither, the height is ignored.
        if (hipTrans==null && GetComponentInChildren<Animator>())
        {
            hipTrans = GetComponentInChildren<Animator>().transform;
        }

        if(hipTrans)
        {
            // Keeps the hip's own local x and z and sets only y to the given value.
            hipTrans.localPosition = new Vector3(hipTrans.localPosition.x , value, hipTrans.localPosition.z);
        }
        
    }

    public void SetScale(float value)
    {
        // Values below 0.5 are raised to 0.5. Example: 1.2 gives 1.2 × 0.66 ≈ 0.792 on each axis,
        // and 0.3 gives 0.5 × 0.66 = 0.33.
        if (value < 0.5) value = 0.5f;
        scale = value;

        this.transform.localScale = value * Vector3.one * originalScale;
    }
}
