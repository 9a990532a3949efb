/*
 * Checks the update flow against a version file and a version registry written into the test
 * folder. A latest version above the installed 1.0.0 shows the update window and an equal one does
 * not; pressing Update downloads the build archive, extracts it under the persistent data path and
 * quits. Engine.Reset separates the scenarios within one test, and the files are rewritten before
 * each Start. The download test covers a local file link, an HTTP link with a query string served
 * by a one-request listener, and a missing file that is shown as failed without quitting.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using StandIn;
using Xunit;

namespace Tests
{
    public class UpdateTests : HostTest
    {
        /// <summary>
        /// The development version is the production version with "-dev" appended.
        /// </summary>
        void WriteLatest(string version)
            => File.WriteAllText(Path.Combine(Folder, "latest-version.json"),
                "{\"latestVersion\": {\"production\": \"" + version + "\", \"development\": \"" + version + "-dev\"}}");

        [Fact]
        public void NewerVersionPromptsAndEqualVersionDoesNot()
        {
            // Equal to the installed version, so no update window is expected.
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
            // A zip holding one entry whose text is "installer", which is compared after
            // extraction.
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("Rentadex.pkg").Open())) writer.Write("installer");
            // The registry maps version 1.2.0 on osx to a link that must reach the build.zip
            // written above.
            File.WriteAllText(Path.Combine(Folder, "version-registry.json"),
                "{\"defaultValues\": {\"main\": \"Rentadex\"}, \"versions\": {\"1.2.0\": {\"osx\": \"file:///${currentDirectory}/build.zip\"}}}");
            Start();
            Assert.True(Engine.RunUntil(() => Run("show DMA Canvas/Update Window").Length > 0));

            // The click itself produces no output text.
            Assert.Equal("", Run("click DMA Canvas/Update Window/Update Button"));
            Engine.Frame();
            // After one frame the progress display shows a percentage.
            Assert.Contains("%)", Run("show DMA Canvas/Update Progress"));
            Assert.True(Engine.RunUntil(() => Engine.HasQuit, 10));

            string folder = Path.Combine(Settings.PersistentDataPath, "Downloaded Versions");
            // The archive is kept as the version name with .zip, and its contents are extracted to
            // a folder named after the version.
            Assert.True(File.Exists(Path.Combine(folder, "1.2.0.zip")));
            Assert.Equal("installer", File.ReadAllText(Path.Combine(folder, "1.2.0", "Rentadex.pkg")));

            // A download link with a query after the file name (as a signed link has) is still a zip.
            Engine.Reset();
            // Deleted so the extracted file checked afterwards can only come from this download.
            Directory.Delete(folder, true);
            int port = FreePort();
            using var web = new HttpListener();
            web.Prefixes.Add("http://127.0.0.1:" + port + "/");
            web.Start();
            // The listener answers only the first request, sending the zip's bytes and closing the
            // response.
            web.GetContextAsync().ContinueWith(c => { c.Result.Response.OutputStream.Write(File.ReadAllBytes(zip)); c.Result.Response.Close(); });
            File.WriteAllText(Path.Combine(Folder, "version-registry.json"),
                "{\"defaultValues\": {\"main\": \"Rentadex\"}, \"versions\": {\"1.2.0\": {\"osx\": \"http://127.0.0.1:" + port + "/build.zip?signature=1\"}}}");
            Start();
            Assert.True(Engine.RunUntil(() => Run("show DMA Canvas/Update Window").Length > 0));
            Run("click DMA Canvas/Update Window/Update Button");
            Assert.True(Engine.RunUntil(() => Engine.HasQuit, 10));
            Assert.Equal("installer", File.ReadAllText(Path.Combine(folder, "1.2.0", "Rentadex.pkg")));

            // A download that fails is shown as failed, and the program does not quit.
            Engine.Reset();
            File.WriteAllText(Path.Combine(Folder, "version-registry.json"),
                "{\"defaultValues\": {\"main\": \"Rentadex\"}, \"versions\": {\"1.2.0\": {\"osx\": \"file:///${currentDirectory}/missing.zip\"}}}");
            Start();
            Assert.True(Engine.RunUntil(() => Run("show DMA Canvas/Update Window").Length > 0));
            Run("click DMA Canvas/Update Window/Update Button");
            // missing.zip is never written, so the download fails and the failure must be shown
            // within 10 seconds.
            Assert.True(Engine.RunUntil(() => Run("show DMA Canvas/Update Progress").Contains("Download Failed"), 10));
            Assert.False(Engine.HasQuit);
        }
    }
}
