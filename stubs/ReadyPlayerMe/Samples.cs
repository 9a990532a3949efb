// Stand-in for the Ready Player Me Avatar Creator sample's framework (not its code): a state machine
// over screens (each state's object is active while it is the current state, with a history for
// going back), the creator data, a loading overlay and the profile panel.
using System;
using System.Collections.Generic;
using ReadyPlayerMe.AvatarCreator;
using UnityEngine;

namespace ReadyPlayerMe
{
    public enum StateType { SelectGenderAndBody, SelectBodyType, SelectBaseModel, SelectOutfit, SelectEditAvatar }

    [Serializable]
    public class AvatarCreatorData
    {
        public AvatarProperties AvatarProperties;
        public bool IsExistingAvatar;
    }

    /// <summary>One screen of the creator; StateType says which.</summary>
    public class State : MonoBehaviour
    {
        public StateType StateType;
        protected StateMachine StateMachine;
        protected AvatarCreatorData AvatarCreatorData;
        protected LoadingManager LoadingManager;

        public void Initialize(StateMachine stateMachine, AvatarCreatorData avatarCreatorData, LoadingManager loadingManager)
        {
            StateMachine = stateMachine;
            AvatarCreatorData = avatarCreatorData;
            LoadingManager = loadingManager;
        }
    }

    public abstract class StateMachine : MonoBehaviour
    {
        readonly Dictionary<StateType, State> states = new Dictionary<StateType, State>();
        readonly Stack<StateType> previousStates = new Stack<StateType>();
        bool hasState;

        public StateType CurrentState { get; private set; }

        /// <summary>Raised with the new state, then the one it replaced.</summary>
        public event Action<StateType, StateType> StateChanged;

        protected void Initialize(List<State> stateList)
        {
            foreach (var state in stateList)
            {
                states[state.StateType] = state;
                state.gameObject.SetActive(false);
            }
        }

        public void SetState(StateType stateType)
        {
            if (hasState) previousStates.Push(CurrentState);
            Show(stateType);
        }

        public virtual void GoToPreviousState()
        {
            if (previousStates.Count > 0) Show(previousStates.Pop());
        }

        protected void ClearPreviousStates() => previousStates.Clear();

        void Show(StateType stateType)
        {
            StateType previous = CurrentState;
            if (hasState && states.TryGetValue(previous, out var old)) old.gameObject.SetActive(false);
            CurrentState = stateType;
            hasState = true;
            if (states.TryGetValue(stateType, out var next)) next.gameObject.SetActive(true);
            StateChanged?.Invoke(stateType, previous);
        }
    }

    /// <summary>The loading overlay: its child objects show while loading.</summary>
    public class LoadingManager : MonoBehaviour
    {
        public enum LoadingType { Default }

        public void EnableLoading(string text, LoadingType type, bool enableButton, bool enableLoadingBar)
        {
            Debug.Log("Loading: " + text);
            foreach (Transform child in transform) child.gameObject.SetActive(true);
        }

        public void DisableLoading()
        {
            foreach (Transform child in transform) child.gameObject.SetActive(false);
        }
    }

    /// <summary>The signed-in user's panel; SignedOut is raised by its sign-out control.</summary>
    public class ProfileUI : MonoBehaviour
    {
        string username, initial;

        public event Action SignedOut;

        public void SetProfileData(string username, string initial)
        {
            this.username = username;
            this.initial = initial;
        }

        public void ClearProfile() => username = initial = null;
    }
}
