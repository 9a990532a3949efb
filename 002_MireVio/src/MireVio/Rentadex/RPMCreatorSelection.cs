using System;
using ReadyPlayerMe.AvatarCreator;
using UnityEngine;
using UnityEngine.UI;

namespace MireVio.Rentadex
{
    /// <summary>
    /// Save step of the RPM avatar editor: the save button commits the edited avatar on the RPM
    /// service, then OnAvatarSaved hands on the id the service answers (new in create mode) to the
    /// avatar studio.
    /// </summary>
    public class RPMCreatorSelection : MonoBehaviour
    {
        public static event Action<string> OnAvatarSaved;

        [SerializeField] private Button saveButton;
        [SerializeField] private RPMAvatarCreatorStateMachine stateMachine;

        private void OnEnable()
        {
            saveButton.onClick.AddListener(Save);
        }

        private void OnDisable()
        {
            saveButton.onClick.RemoveListener(Save);
        }

        private async void Save()
        {
            string avatarId = stateMachine.avatarCreatorData.AvatarProperties.Id;
            try
            {
                avatarId = await new AvatarAPIRequests().SaveAvatar(avatarId);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                PopUpHandler.OnErrorThrown.Invoke(e.Message, "Failed to save avatar");
                return;
            }
            OnAvatarSaved?.Invoke(avatarId);
        }
    }
}
