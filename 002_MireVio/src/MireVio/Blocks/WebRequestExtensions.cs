using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace MireVio.Blocks
{
    /// <summary>
    /// What SendAsync does when a request fails.
    /// </summary>
    public enum NetworkErrorBehaviour
    {
        /// <summary>Network errors are retried until an answer arrives; HTTP errors throw.</summary>
        AlwaysRetry,
        /// <summary>Any failure, network or HTTP, gives the default value.</summary>
        Ignore
    }

    public static class WebRequestExtensions
    {
        private const int RETRY_DELAY_MS = 2000;

        /// <summary>
        /// Sends the request, waits for it on the main thread and reads the JSON answer as T (an
        /// empty body gives the default). timeoutMs, when above 0, is the request timeout. A
        /// request can be sent only once, so a retry sends a copy of it, disposed here; the
        /// caller still disposes the request it passed in.
        /// </summary>
        public static async Task<T> SendAsync<T>(this UnityWebRequest request, NetworkErrorBehaviour behaviour,
            int timeoutMs = 0)
        {
            if (timeoutMs > 0)
                request.timeout = Mathf.CeilToInt(timeoutMs / 1000f);

            UnityWebRequest current = request;
            try
            {
                while (true)
                {
                    var done = new TaskCompletionSource<bool>();
                    current.SendWebRequest().completed += _ => done.SetResult(true);
                    await done.Task;

                    if (current.result == UnityWebRequest.Result.Success)
                    {
                        string text = current.downloadHandler.text;
                        return string.IsNullOrEmpty(text) ? default : JsonConvert.DeserializeObject<T>(text);
                    }

                    if (behaviour == NetworkErrorBehaviour.Ignore)
                        return default;

                    if (current.result != UnityWebRequest.Result.ConnectionError)
                        throw new HttpRequestException($"{request.method} {request.url} failed: {current.error} {current.downloadHandler?.text}");

                    Debug.LogWarning($"{request.method} {request.url} failed: {current.error}. Retrying.");
                    await Task.Delay(RETRY_DELAY_MS);
                    if (current != request)
                        current.FullyDispose();
                    current = Copy(request);
                }
            }
            finally
            {
                if (current != request)
                    current.FullyDispose();
            }
        }

        /// <summary>
        /// Disposes the request together with its upload and download handlers.
        /// </summary>
        public static void FullyDispose(this UnityWebRequest request)
        {
            request.disposeUploadHandlerOnDispose = true;
            request.disposeDownloadHandlerOnDispose = true;
            request.Dispose();
        }

        /// <summary>
        /// A fresh request with the same verb, address, body and the headers these requests set.
        /// </summary>
        private static UnityWebRequest Copy(UnityWebRequest request)
        {
            UploadHandler upload = null;
            if (request.uploadHandler != null)
                upload = new UploadHandlerRaw(request.uploadHandler.data) { contentType = request.uploadHandler.contentType };

            var copy = new UnityWebRequest(request.url, request.method, new DownloadHandlerBuffer(), upload)
            {
                timeout = request.timeout
            };
            foreach (string header in new[] { "Content-Type", "Authorization" })
            {
                string value = request.GetRequestHeader(header);
                if (!string.IsNullOrEmpty(value))
                    copy.SetRequestHeader(header, value);
            }
            return copy;
        }
    }
}
