/*
 * Name-entry popup for an avatar. InitName fills the field, remembers the original name and sets
 * the save label. Save raises OnRPMSave with the typed name, or shows an error toast if the name
 * is empty. Cancel restores the original name when there is one and hides the popup. Button
 * listeners are added in OnEnable and removed in OnDisable, so they do not pile up across
 * activations.
 */
using MireVio.Blocks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MireVio.Rentadex
{
    public class RPMNamePopUp : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField nameInput;

        [SerializeField]
        private Button saveButton;

        [SerializeField]
        private Button cancelButton;

        private string originalName = "";
        public string OriginalName => originalName;

        public void InitName(string name)
        {
            nameInput.text = name;
            originalName = name;
            // For example, InitName("") labels the button Create, and InitName("Hero") labels it
            // Save.
            saveButton.GetComponentInChildren<TMP_Text>().text = string.IsNullOrEmpty(name) ? "Create" : "Save";
        }

        public event System.Action<string> OnRPMSave;

        private void OnEnable()
        {
            saveButton.onClick.AddListener(OnSaveRPMAvatarClicked);
            cancelButton.onClick.AddListener(OnCancelRPMNameChange);
        }

        private void OnDisable()
        {
            saveButton.onClick.RemoveListener(OnSaveRPMAvatarClicked);
            cancelButton.onClick.RemoveListener(OnCancelRPMNameChange);
        }

        private void OnCancelRPMNameChange()
        {
            // With no original name, the typed text stays in the field when the popup is next
            // shown.
            if (!string.IsNullOrEmpty(originalName))
            {
                nameInput.text = originalName;
            }
            gameObject.SetActive(false);
        }

        private void OnSaveRPMAvatarClicked()
        {
            string name = nameInput.text;
            // Only an empty string is rejected, so a whitespace-only name passes. The popup stays
            // open after a save unless a subscriber closes it.
            if (string.IsNullOrEmpty(name))
            {
                ToastManager.ShowToastWMsgEvent.Invoke(ToastManager.ToastType.Error, "Name is required");
                return;
            }

            OnRPMSave?.Invoke(name);
        }
    }
}
