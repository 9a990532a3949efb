/*
 * Runs the avatar creator UI as a state machine over the serialized states, in either create or
 * edit mode. EnterCreate must run before Start for its starting state to take effect, because
 * Start enters startingState. Start checks the app ID, gives every state the shared
 * AvatarCreatorData and LoadingManager, and makes sure a session exists, signing in anonymously if
 * needed. It then enters the starting state unless editing. EnterEdit enters its own state once
 * the metadata arrives. State changes toggle the back and save buttons, and cancel goes either to
 * the parent CustomPageHandler or to the static AvatarEditCanceled event.
 */
using System;
using System.Collections.Generic;
using MireVio;
using UnityEngine;
using UnityEngine.UI;
using ReadyPlayerMe;
using ReadyPlayerMe.AvatarCreator;
using ReadyPlayerMe.Core;
using ReadyPlayerMe.Core.Analytics;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using MireVio.Blocks;
using MireVio.Rentadex.Customization;

namespace MireVio.Rentadex
{
    /// <summary>
    ///     Sample implementation of StateMachine for managing and manipulating states.
    /// </summary>
    public class RPMAvatarCreatorStateMachine : ReadyPlayerMe.StateMachine
    {
        private const string TAG = nameof(RPMAvatarCreatorStateMachine);

        [SerializeField]
        private List<State> states;

        [SerializeField]
        private Button backButton;

        [SerializeField]
        private Button saveButton;

        [SerializeField]
        private Button cancelButton;

        [SerializeField]
        private Button deleteButton;

        [SerializeField]
        private LoadingManager loadingManager;

        [SerializeField]
        private StateType startingState;

        [SerializeField]
        public AvatarCreatorData avatarCreatorData;

        [SerializeField]
        private RPMProfileManager profileManager;

        /// <summary>
        /// Raised by the cancel button in edit mode; RPMGameManager forwards it to
        /// CustomPageHandler.CancelRPMAvatarEdit.
        /// </summary>
        public static Action AvatarEditCanceled;

        private CustomPageHandler customPageHandler;

        /// <summary>
        /// Holds the name given to EnterEdit and is cleared by EnterCreate.
        /// </summary>
        public string AvatarName => avatarName;
        private string avatarName = "";

        /// <summary>
        /// Fetches the existing avatar's metadata and enters SelectEditAvatar directly; the name,
        /// the hidden back button and the cancel listener are applied only after the awaited fetch
        /// completes.
        /// </summary>
        public async void EnterEdit(string avatarId, string avatarName)
        {
            avatarCreatorData.AvatarProperties.Id = avatarId;
            avatarCreatorData.AvatarProperties = await new AvatarAPIRequests().GetAvatarMetadata(avatarId);
            avatarCreatorData.IsExistingAvatar = true;

            // With startingState set to SelectEditAvatar, Start skips its own SetState,
            // CanShowBackButton returns false, and GoToPreviousState stops at the edit screen.
            startingState = StateType.SelectEditAvatar;
            SetState(StateType.SelectEditAvatar);

            this.avatarName = avatarName;
            backButton.gameObject.SetActive(false);
            cancelButton.onClick.AddListener(BackToAvatarStudio);
        }

        /// <summary>
        /// Resets the shared data to a new neutral full-body avatar with an empty Id, and marks the
        /// flow to begin at SelectGenderAndBody.
        /// </summary>
        public void EnterCreate()
        {
            avatarCreatorData.AvatarProperties.Gender = OutfitGender.Neutral;
            avatarCreatorData.AvatarProperties.BodyType = BodyType.FullBody;
            avatarCreatorData.AvatarProperties.Id = "";
            avatarCreatorData.IsExistingAvatar = false;

            avatarName = "";
            startingState = StateType.SelectGenderAndBody;

            this.backButton.gameObject.SetActive(true);
            cancelButton.onClick.AddListener(OnCancelButtonClicked);
        }

        private async void Start()
        {
            AnalyticsRuntimeLoggerExtension.LogAvatarCreatorSample(AnalyticsRuntimeLogger.EventLogger,
                CoreSettingsHandler.CoreSettings.AppId);
            // Analytics is logged first; without an app ID the method returns before Initialize,
            // so no state is ever entered.
            if (String.IsNullOrEmpty(CoreSettingsHandler.CoreSettings.AppId))
            {
                Debug.LogError("App ID is missing. Please put your App-ID in Ready Player Me > Settings.");
                return;
            }

            avatarCreatorData.AvatarProperties.Partner = CoreSettingsHandler.CoreSettings.Subdomain;
            Initialize();

            // You MUST be authenticated for saving and editing avatars.
            if (!profileManager.LoadSession() || (!AuthManager.IsSignedIn && !AuthManager.IsSignedInAnonymously))
            {
                // LoadSession runs first so a stored session can be restored before the sign-in
                // flags are checked; if none loads or nobody is signed in, an anonymous login runs
                // and its session is saved for next time.
                await AuthManager.LoginAsAnonymous();
                await profileManager.SaveSession(AuthManager.UserSession);
            }

            // Edit mode is skipped here because EnterEdit sets its state itself.
            if (startingState != StateType.SelectEditAvatar)
            {
                SetState(startingState);
            }

            // This lookup happens only after the awaits above, and GoToPreviousState needs it when
            // backing out of SelectGenderAndBody.
            customPageHandler = GetComponentInParent<CustomPageHandler>();
        }

        private void OnEnable()
        {
            StateChanged += OnStateChanged;
            AuthManager.OnSignedOut += OnSignedOut;
            AuthManager.OnSessionRefreshed += OnSessionRefreshed;
            backButton.onClick.AddListener(GoToPreviousState);
        }

        /// <summary>
        /// The starting state has no earlier state to return to. From SelectGenderAndBody it
        /// reopens the create-avatar page, and in every case it only turns off loading instead of
        /// navigating back.
        /// </summary>
        public override void GoToPreviousState()
        {
            if (CurrentState == startingState)
            {
                if (startingState == StateType.SelectGenderAndBody)
                {
                    customPageHandler.LaunchCreateAvatarPage();
                }
                loadingManager.DisableLoading();
                return;
            }
            base.GoToPreviousState();
        }

        private void OnCancelButtonClicked()
        {
            this.GetComponentInParent<CustomPageHandler>().CancelAvatarEdit();
        }

        private void BackToAvatarStudio()
        {
            Debug.Log("cancel click");
            AvatarEditCanceled?.Invoke();
        }

        private void OnDeleteButtonClicked()
        {
            this.GetComponentInParent<CustomPageHandler>().DeleteAvatar();
        }

        private void OnDisable()
        {
            StateChanged -= OnStateChanged;
            AuthManager.OnSignedOut -= OnSignedOut;
            AuthManager.OnSessionRefreshed -= OnSessionRefreshed;
            backButton.onClick.RemoveListener(GoToPreviousState);
        }

        /// <summary>
        /// Clears the avatar Id, restarts at startingState and drops the back history, so back
        /// cannot return to states from the signed-out session.
        /// </summary>
        private void OnSignedOut()
        {
            avatarCreatorData.AvatarProperties.Id = String.Empty;

            SetState(startingState);
            ClearPreviousStates();
        }

        /// <summary>
        /// Saves each refreshed session so a later Start can restore it through LoadSession.
        /// </summary>
        private async void OnSessionRefreshed(UserSession userSession)
        {
            await profileManager.SaveSession(userSession);
            SDKLogger.Log(TAG, $"Session refreshed for userId: {userSession.Id}");
        }

        /// <summary>
        /// Every state receives this machine, the shared data and the loading manager before the
        /// list is registered with the base StateMachine.
        /// </summary>
        private void Initialize()
        {
            foreach (var state in states)
            {
                state.Initialize(this, avatarCreatorData, loadingManager);
            }

            // Let's initialize the state machine with our available states.
            Initialize(states);
        }

        private void OnStateChanged(StateType current, StateType previous)
        {
            // The back button is shown exactly when CanShowBackButton is false. For example, when
            // creating on SelectBodyType it returns true, so the button is hidden; on
            // SelectGenderAndBody it returns false, so the button is shown.
            backButton.gameObject.SetActive(!CanShowBackButton(current));

            // Example usage of saveButton for sample application. Feel free to change this structure.
            saveButton.gameObject.SetActive(current == StateType.SelectEditAvatar);
        }

        /// <summary>
        /// True only outside edit mode, and only on SelectBodyType, SelectBaseModel or
        /// SelectOutfit.
        /// </summary>
        private bool CanShowBackButton(StateType current)
        {
            // Example usage of backButton for sample application. Feel free to change this structure.
            return (startingState != StateType.SelectEditAvatar && (current == StateType.SelectBodyType ||
                   current == StateType.SelectBaseModel ||
                   current == StateType.SelectOutfit));
        }
    }
}
