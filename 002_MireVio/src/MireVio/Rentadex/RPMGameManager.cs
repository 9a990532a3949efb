/*
 * Passes avatar creator events to the CustomPageHandler on the same object: a canceled edit calls
 * CancelRPMAvatarEdit, and a saved avatar's id goes to HideRPMUIAndLoadAvatarStudio. Both
 * subscriptions are added in OnEnable and removed in OnDisable.
 */
using UnityEngine;
using ReadyPlayerMe.Core;
using Newtonsoft.Json;
using UnityEngine.Networking;
using MireVio.Blocks;
using System;

namespace MireVio.Rentadex
{
    public class RPMGameManager : MonoBehaviour
    {
        public static string RPM_URL = "https://models.readyplayer.me/";
        public static string RPM_EXT = ".glb";

        [SerializeField]
        private AvatarConfig inGameConfig;

        private Customization.CustomPageHandler customPageHandler;
        private AvatarObjectLoader avatarObjectLoader;

        private void OnEnable()
        {
            RPMAvatarCreatorStateMachine.AvatarEditCanceled += CancelRPMAvatarEdit;
            RPMCreatorSelection.OnAvatarSaved += GoToAvatarStudio;
        }

        private void OnDisable()
        {
            RPMCreatorSelection.OnAvatarSaved -= GoToAvatarStudio;
            RPMAvatarCreatorStateMachine.AvatarEditCanceled -= CancelRPMAvatarEdit;
            avatarObjectLoader?.Cancel();
        }

        private void Start()
        {
            // The handler is only fetched here, so both event handlers depend on Start having run
            // first.
            customPageHandler = GetComponent<Customization.CustomPageHandler>();
        }

        private void CancelRPMAvatarEdit()
        {
            customPageHandler.CancelRPMAvatarEdit();
        }

        /// <summary>
        /// As async void, the page switch finishes after the event raiser has returned, and any
        /// exception from it is not passed back to the raiser.
        /// </summary>
        private async void GoToAvatarStudio(string avatarId)
        {
            await customPageHandler.HideRPMUIAndLoadAvatarStudio(avatarId);
        }
    }
}
