using MireVio;
using System;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

namespace MireVio.Rentadex
{
    public class RentadexUISetup : UISetup
    {
        /// <summary>
        /// Callers await this to know the window has been resized; it is completed after np
        /// finishes, or at once when no display is found.
        /// </summary>
        public static TaskCompletionSource<bool> connectTcs = new TaskCompletionSource<bool>();

        private async Task WaitForLKGLoad()
        {
            // This has the possibility of taking place immediately because loading of
            // calibrations & displays happens independent of LKGPlayer
            // The Displays can potentially be wrong if there is a complete delay in
            // loading the Settings.LKGSettings.
            // Awake should be the main operation to set the values correct.
            if (LKGDisplaySystem.IsLoading)
            {
                Debug.Log("Waiting for displays & calibrations...");
                await LKGDisplaySystem.WaitForCalibrations();
            }
            else
            {
                Debug.Log("Reconnecting to LKG Bridge to get displays & calibrations...");
                var result = await LKGDisplaySystem.Reconnect();
                if (!result)
                    Debug.LogWarning("Connecting to LKG Bridge and retrieving LKG displays & calibration failed to complete fully.");
            }
        }

        async void Awake()
        {
            // Recreated per Awake so a second load does not hit an already-completed source, which
            // would make SetResult throw.
            connectTcs = new TaskCompletionSource<bool>();
            Screen.fullScreen = false;

            await WaitForLKGLoad();

            // Without a connected display the window stays in its default size and connectTcs is
            // completed at once.
            if (LKGDisplaySystem.LKGDisplayCount > 0)
            {
                Screen.SetResolution(1280, 720, false);
                StartCoroutine(np());
            }
            else
            {
                connectTcs.SetResult(true);
            }
        }

        /// <summary>
        /// The two-second waits give the windowing system time to apply each size change before the
        /// next one; the final size is 1600x900.
        /// </summary>
        internal static IEnumerator np()
        {
            yield return new WaitForSeconds(2);
            MacWindowing.SetWindowRect(Application.productName, 0, 0, (uint)1280, (uint)720);
            yield return new WaitForSeconds(2);
            Screen.SetResolution(1600, 900, false);
            // SetResult throws if the source was already completed, so this coroutine must run
            // once per connectTcs.
            connectTcs.SetResult(true);
        }
    }
}
