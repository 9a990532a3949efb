/*
 * Serializable avatar record with a custom flag, display name, model id, URL and model type, plus
 * stored animation settings. The stored settings are exposed through a property that converts them
 * to and from AvatarSettings.
 */
using MireVio.Blocks;
using UnityEngine;

namespace MireVio.Rentadex
{
    [System.Serializable]
    public class CustomAvatarPropterties
    {
        public bool isCustom;
        public string displayName;
        public double modelID;
        public string url;
        public RentadexModelsReadResponseModel_type model_Type;

        public AnimationsData avatarSettings;
        public AvatarSettings AvatarSettings {
            get
            {
                // Each get builds a new AvatarSettings from the stored fields, so changing Scale
                // or the spacings on the returned object does not reach avatarSettings until it is
                // assigned back.
                return new AvatarSettings()
                {
                    Scale = avatarSettings.scale,
                    ArmSpacing = avatarSettings.armSpace,
                    LegSpacing = avatarSettings.legSpace,
                    RootHeight = avatarSettings.rootHeight,
                    Animations = avatarSettings.AnimationsDictionary
                };
            }
            set 
            {
                // A null assignment is ignored and leaves the stored settings unchanged.
                if (value == null) return;
                avatarSettings.scale = value.Scale;
                avatarSettings.armSpace = value.ArmSpacing;
                avatarSettings.legSpace = value.LegSpacing;
                avatarSettings.rootHeight = value.RootHeight;
                avatarSettings.AnimationsDictionary = value.Animations;
            }
        }
    }
}
