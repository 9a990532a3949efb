// The first scene, the 2D window, as its scene file would hold it.
using MireVio.DownloadableUpdates;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class TwoDScene
    {
        public static void Register() => Scenes.Register(Boot.FirstScene, BuildScene);

        static void BuildScene()
        {
            var canvas = Build.Node("DMA Canvas");
            var title = Build.Node("Game Title", canvas);
            title.Add<GameTitleText>(new { text = Build.Text("Text", title) });
            BuildUpdater(canvas);
        }

        /// <summary>The update checker: the system, its listener window and the progress window on one object.</summary>
        static void BuildUpdater(GameObject canvas)
        {
            var updater = Build.Node("Updater", canvas);
            var window = Build.Node("Update Window", canvas, active: false);
            var prompt = Build.Text("Text", window);
            var progress = Build.Node("Update Progress", canvas, active: false);
            var bar = Build.Node("Progress Bar", progress).Add<Image>(new { m_Type = Image.Type.Filled, m_FillAmount = 0f });
            var message = Build.Text("Message", progress);
            var no = Build.Button("No Button", progress, "Cancel", null, null);
            no.gameObject.SetActive(false);
            var progressWindow = progress.Add<UpdateProgressWindow>(new { progressBar = bar, message, noButton = no });
            var fade = Build.Node("Screen Fade", canvas, active: false);
            var fadeImage = fade.Add<Image>(new { m_Color = new Color(0, 0, 0, 0) });

            var downloader = updater.Add<GameVersionDownloader>();
            var checkWindow = updater.Add<GameUpdateCheckWindow>(new
            {
                window, text = prompt, progressWindow, screenFadeCanvas = fade, screenFadeImage = fadeImage,
            });
            updater.Add<GameUpdateSystem>(new { gameVersionDownloader = downloader });
            Build.Button("Update Button", window, "Update", checkWindow, nameof(GameUpdateCheckWindow.InspectorStartUpdate));
            Build.Button("Not Now Button", window, "Not now", checkWindow, nameof(GameUpdateCheckWindow.Hide));
        }
    }
}
