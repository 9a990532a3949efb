/*
 * Serves as the update prompt and drives the UI around an update. OnUpdateAvailable stores the
 * system and check result, fills the message, shows the window and stays pending until Hide
 * completes closeTcs; while it is pending, GameUpdateSystem's check loop waits on this listener.
 * InspectorStartUpdate starts the update, shows the progress window and hooks its per-frame
 * callback so the system's title and progress are copied in. Just before the app quits, the
 * progress window is hidden and a full-screen image fades in.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;

namespace MireVio.DownloadableUpdates {
    public class GameUpdateCheckWindow : MonoBehaviour, IUpdateAvailableListener {
        [TextArea(5, 10)]
        [SerializeField]
        private string textFormat = 
"A newer version is available, would you like to update?\n\n<i>(<color=#ffff00>${currentVersion}</color> → <color=#00ff00>${latestVersion}</color>)</i>";
        [SerializeField]
        private GameObject window;
        [SerializeField]
        private TextMeshProUGUI text;
        [SerializeField]
        private AnimationCurve screenFadeCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        [MinAttribute(0f)]
        [SerializeField]
        private float screenFadeDuration = 0.8f;
        [MinAttribute(0f)]
        [SerializeField]
        private float postFadeDelay = 0.3f;

        [Space(20)]
        [SerializeField]
        private UpdateProgressWindow progressWindow;
        [SerializeField]
        private GameObject screenFadeCanvas;
        [SerializeField]
        private Image screenFadeImage;

        private GameUpdateSystem system;
        private UpdateCheckResults info;

        private bool isWindowOpen = false;
        /// <summary>
        /// Created for each prompt and completed by Hide; null when no prompt is waiting.
        /// </summary>
        private TaskCompletionSource<bool> closeTcs;

        public bool IsWindowOpen {
            get { return isWindowOpen; }
        }


        void OnEnable() {
            // Brings the flag back in step with the window's real active state after re-enabling.
            isWindowOpen = window != null && window.activeSelf;
        }

        public void Show() {
            if (window == null)
                return;
            window.SetActive(true);
            isWindowOpen = true;
        }

        public void Hide() {
            if (window == null)
                return;
            window.SetActive(false);
            isWindowOpen = false;
            if (closeTcs != null)
                closeTcs.SetResult(true);
        }


        public async Task OnUpdateAvailable(GameUpdateSystem system, UpdateCheckResults info) {
            this.system = system;
            this.info = info;

            // With no window the task finishes at once, so the check loop moves on without any
            // prompt.
            if (window == null)
                return;

            closeTcs = new TaskCompletionSource<bool>();

            if (text != null) {
                string t = textFormat;
                t = t.Replace("${currentVersion}", info.currentVersion.ToString());
                t = t.Replace("${latestVersion}", info.latestVersion.ToString());
                text.text = t;
            }

            Show();

            await closeTcs.Task;
            closeTcs = null;
        }

        /// <summary>
        /// UpdateTo is not awaited, so the progress window is shown once UpdateTo reaches its first
        /// await. Removing the handler before adding it keeps repeated calls from subscribing it
        /// twice.
        /// </summary>
        public void InspectorStartUpdate() {
            if (window != null)
                window.SetActive(false);

            if (system != null) {
                system.UpdateTo(info.latestVersion, onBeforeQuit: async () => {
                    if (progressWindow != null)
                        progressWindow.gameObject.SetActive(false);

                    if (screenFadeCanvas != null && screenFadeImage != null)
                        await ScreenFadeAsync();
                });

                if (progressWindow != null) {
                    progressWindow.gameObject.SetActive(true);
                    progressWindow.onUpdate -= UpdateProgress;
                    progressWindow.onUpdate += UpdateProgress;
                }
            }
        }

        private void UpdateProgress(UpdateProgressWindow progressWindow) {
            progressWindow.UpdateDisplayMessage(system.ProgressDisplayTitle, system.Progress);
        }


        /// <summary>
        /// Waits for the fade coroutine or 3 seconds, whichever ends first, so a stalled fade
        /// cannot hold back the quit.
        /// </summary>
        async Task ScreenFadeAsync() {
            var tcs = new TaskCompletionSource<bool>();
            StartCoroutine(ScreenFadeCoroutine(tcs));
            await Task.WhenAny(Task.Delay(3000), tcs.Task);
        }

        IEnumerator ScreenFadeCoroutine(TaskCompletionSource<bool> tcs = null) {
            screenFadeCanvas.gameObject.SetActive(true);

            Color c = screenFadeImage.color;
            c.a = 0f;

            float localTime;
            // Alpha follows the curve over screenFadeDuration: with 0.8 s and the default ease
            // curve, 0.4 s in gives curve(0.5) = 0.5.
            for (localTime = 0f; localTime < screenFadeDuration; localTime += Time.deltaTime) {
                c.a = screenFadeCurve.Evaluate(localTime / screenFadeDuration);
                screenFadeImage.color = c;
                yield return null;
            }

            // The loop exits before localTime reaches the duration, so the final curve value is
            // set explicitly; then postFadeDelay passes before the task is signalled.
            c.a = screenFadeCurve.Evaluate(1f);
            screenFadeImage.color = c;
            yield return null;

            yield return new WaitForSeconds(postFadeDelay);

            if (tcs != null)
                tcs.SetResult(true);
        }
    }
}
