/*
 * Shows update progress as a fill bar and a formatted message; onUpdate runs every frame from
 * Update so a subscriber can push fresh values.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

namespace MireVio.DownloadableUpdates {
    public class UpdateProgressWindow : MonoBehaviour {
        [SerializeField]
        private string messageFormat = "${displayTitle}... (${percent}%)";
        [SerializeField]
        private Image progressBar;
        [SerializeField]
        private TextMeshProUGUI message;
        [SerializeField]
        private Button noButton;

        /// <summary>
        /// Reads and writes the bar's fillAmount; with no bar it reads 0 and ignores writes.
        /// </summary>
        public float Progress {
            get {
                if (progressBar == null)
                    return 0f;

                return progressBar.fillAmount;
            }
            set {
                if (progressBar != null)
                    progressBar.fillAmount = value;
            }
        }
        public System.Action<UpdateProgressWindow> onUpdate = null;

        /// <summary>
        /// Example: title Downloading 1.3.0 with progress 0.375 gives "Downloading 1.3.0... (38%)".
        /// </summary>
        public void UpdateDisplayMessage(string displayTitle, float progress) {
            this.Progress = progress;

            if (message != null) {
                string msg = messageFormat;
                msg = msg.Replace("${displayTitle}", displayTitle);
                msg = msg.Replace("${percent}", Mathf.RoundToInt(100f * progress).ToString());

                message.text = msg;
            }
        }

        /// <summary>
        /// Shows raw text; a callback is added to the button's existing listeners and makes the
        /// button visible, otherwise the button is hidden. Nothing changes when message is null.
        /// </summary>
        public void UpdateDisplayMessage(string displayTitle, UnityEngine.Events.UnityAction cancelCallBack = null) {
            if (message != null) {
                message.text = displayTitle;
                if (cancelCallBack != null) {
                    noButton.onClick.AddListener(cancelCallBack);
                    noButton.gameObject.SetActive(true);
                } else
                    noButton.gameObject.SetActive(false);
            }
        }

        void Update()
            => onUpdate?.Invoke(this);
    }
}
