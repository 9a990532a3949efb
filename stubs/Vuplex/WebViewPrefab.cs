// Stand-in for Vuplex 3D WebView's prefabs (not its code): the prefab creates its web view when it
// starts; LoadUrl requests the page with a real GET (redirects followed, outside hosts mapped as
// UnityWebRequest maps them), then raises UrlChanged with the final URL and finishes the page load
// on the main thread. Nothing is drawn.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace Vuplex.WebView
{
    public class UrlChangedEventArgs : EventArgs
    {
        public string Url { get; }
        public UrlChangedEventArgs(string url) { Url = url; }
    }

    public interface IWebView
    {
        event EventHandler<UrlChangedEventArgs> UrlChanged;
        void LoadUrl(string url);
        Task WaitForNextPageLoadToFinish();
    }

    class StandInWebView : IWebView
    {
        static readonly HttpClient http = new HttpClient();
        TaskCompletionSource<bool> nextLoad;
        int loads;

        public event EventHandler<UrlChangedEventArgs> UrlChanged;

        public void LoadUrl(string url)
        {
            int load = Interlocked.Increment(ref loads);
            string target = UnityWebRequest.MapHost(url);
            Task.Run(async () =>
            {
                string final = url, error = null;
                try
                {
                    using var response = await http.GetAsync(target);
                    var reached = response.RequestMessage.RequestUri;
                    var asked = new Uri(url);
                    var mapped = new Uri(target);
                    // A page reached through a mapped host is reported under the outside host's name.
                    final = reached.Authority == mapped.Authority && asked.Authority != mapped.Authority
                        ? asked.GetLeftPart(UriPartial.Scheme) + asked.Authority + reached.PathAndQuery
                        : reached.AbsoluteUri;
                }
                catch (Exception ex) { error = ex.Message; }
                StandIn.Engine.Post(() =>
                {
                    if (load != loads) return;
                    if (error == null) UrlChanged?.Invoke(this, new UrlChangedEventArgs(final));
                    var done = nextLoad;
                    nextLoad = null;
                    if (error == null) done?.TrySetResult(true);
                    else
                    {
                        Debug.LogWarning("[WebView] page load failed: " + url + ": " + error);
                        done?.TrySetException(new Exception("The web page failed to load: " + error));
                    }
                });
            });
        }

        public Task WaitForNextPageLoadToFinish() => (nextLoad ??= new TaskCompletionSource<bool>()).Task;
    }

    public abstract class BaseWebViewPrefab : MonoBehaviour
    {
        readonly TaskCompletionSource<bool> initialized = new TaskCompletionSource<bool>();

        public IWebView WebView { get; private set; }

        public Task WaitUntilInitialized() => initialized.Task;

        void Start()
        {
            WebView = new StandInWebView();
            initialized.TrySetResult(true);
        }
    }

    public class CanvasWebViewPrefab : BaseWebViewPrefab { }
}
