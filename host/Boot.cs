// Start-up of the stand-in player: settings defaults, the registered scenes and the first scene.
using System;
using System.IO;
using StandIn;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Boot
    {
        public const string FirstScene = "2D";

        /// <summary>The repository folder (found upward from the program), for the data files the scripts read.</summary>
        public static string RepositoryRoot()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "Program.csproj"))) return dir.FullName;
            return Directory.GetCurrentDirectory();
        }

        /// <summary>Registers everything and loads the first scene of the given role.</summary>
        public static void Start(string role)
        {
            Settings.StreamingAssetsPath ??= Path.Combine(RepositoryRoot(), "002_MireVio", "StreamingAssets");
            Engine.Reset();
            Scenes.Clear();
            TwoDScene.Register();
            CharacterScenes.Register();
            CustomPage.Register();
            AppShell.Register();
            DisplayScene.Register();
            SceneManager.LoadScene(role == "display" ? DisplayScene.Name : FirstScene);
        }
    }
}
