using System.IO;
using System.IO.Compression;
using StandIn;
using Xunit;

namespace Tests
{
    public class UpdateTests : HostTest
    {
        void WriteLatest(string version)
            => File.WriteAllText(Path.Combine(Folder, "latest-version.json"),
                "{\"latestVersion\": {\"production\": \"" + version + "\", \"development\": \"" + version + "-dev\"}}");

        [Fact]
        public void NewerVersionPromptsAndEqualVersionDoesNot()
        {
            WriteLatest("1.0.0");
            Start();
            Assert.DoesNotContain("Update Window", Run("show"));
            Engine.Reset();

            WriteLatest("1.2.0");
            Start();
            Assert.True(Engine.RunUntil(() => Run("show DMA Canvas/Update Window").Length > 0));
            string screen = Run("show DMA Canvas/Update Window");
            Assert.Contains("1.0.0", screen);
            Assert.Contains("1.2.0", screen);
            Assert.Contains("Update Button [button]", screen);
        }

        [Fact]
        public void UpdateDownloadsExtractsAndQuits()
        {
            WriteLatest("1.2.0");
            string zip = Path.Combine(Folder, "build.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("Rentadex.pkg").Open())) writer.Write("installer");
            File.WriteAllText(Path.Combine(Folder, "version-registry.json"),
                "{\"defaultValues\": {\"main\": \"Rentadex\"}, \"versions\": {\"1.2.0\": {\"osx\": \"file:///${currentDirectory}/build.zip\"}}}");
            Start();
            Assert.True(Engine.RunUntil(() => Run("show DMA Canvas/Update Window").Length > 0));

            Assert.Equal("", Run("click DMA Canvas/Update Window/Update Button"));
            Engine.Frame();
            Assert.Contains("%)", Run("show DMA Canvas/Update Progress"));
            Assert.True(Engine.RunUntil(() => Engine.HasQuit, 10));

            string folder = Path.Combine(Settings.PersistentDataPath, "Downloaded Versions");
            Assert.True(File.Exists(Path.Combine(folder, "1.2.0.zip")));
            Assert.Equal("installer", File.ReadAllText(Path.Combine(folder, "1.2.0", "Rentadex.pkg")));
        }
    }
}
