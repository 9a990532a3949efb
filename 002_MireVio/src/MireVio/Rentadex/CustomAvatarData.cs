/*
 * Stores a customizable avatar's properties as a Unity asset and exposes its avatar settings as
 * one AvatarSettings value. The value maps scale, arm spacing, leg spacing, root height and
 * animations to and from the stored avatarSettings fields.
 */
using UnityEngine;

namespace MireVio.Rentadex
{
    [CreateAssetMenu(fileName = "CustomAvatarData", menuName = "LKG/Avatar Data", order = 1)]
    public class CustomAvatarData : ScriptableObject
    {
        public CustomAvatarPropterties CustomAvatarProperties;

        /// <summary>
        /// Each get builds a new AvatarSettings from the stored fields, so changing a member of the
        /// returned value leaves the asset untouched. To store a change, assign the whole value
        /// back through set. Both accessors need CustomAvatarProperties and its avatarSettings to
        /// be non-null, which Awake ensures.
        /// </summary>
        public AvatarSettings AvatarSettings
        {
            get
            {
                return new AvatarSettings
                {
                    Scale = CustomAvatarProperties.avatarSettings.scale,
                    ArmSpacing = CustomAvatarProperties.avatarSettings.armSpace,
                    LegSpacing = CustomAvatarProperties.avatarSettings.legSpace,
                    RootHeight = CustomAvatarProperties.avatarSettings.rootHeight,
                    Animations = CustomAvatarProperties.avatarSettings.AnimationsDictionary
                };
            }
            set
            {
                CustomAvatarProperties.avatarSettings.scale = value.Scale;
                CustomAvatarProperties.avatarSettings.armSpace = value.ArmSpacing;
                CustomAvatarProperties.avatarSettings.legSpace = value.LegSpacing;
                CustomAvatarProperties.avatarSettings.rootHeight = value.RootHeight;
                CustomAvatarProperties.avatarSettings.AnimationsDictionary = value.Animations;
            }
        }

        /// <summary>
        /// Unity calls Awake when the asset instance is created or loaded; only missing
        /// CustomAvatarProperties and avatarSettings get empty defaults, saved values are kept.
        /// </summary>
        public void Awake()
        {
            if (CustomAvatarProperties == null)
                CustomAvatarProperties = new CustomAvatarPropterties();
            if (CustomAvatarProperties.avatarSettings == null)
                CustomAvatarProperties.avatarSettings = new AnimationsData();
        }
    }

}
