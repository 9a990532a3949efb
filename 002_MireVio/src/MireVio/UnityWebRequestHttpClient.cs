/*
 * Adapts UnityWebRequest to the HttpRequestMessage and HttpResponseMessage types of IHttpClient.
 * SendAsync resolves the address, copies headers and body onto a UnityWebRequest, awaits its
 * completion through a TaskCompletionSource and rebuilds a response from the status, body and
 * headers.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace MireVio
{
    /// <summary>
    /// IHttpClient over UnityWebRequest. Create it and await SendAsync on the main thread: the request
    /// is sent there and its completed event resumes the caller there. The whole body is buffered,
    /// whatever the completion option. Headers come from DefaultRequestHeaders and the message; the
    /// caller sets Authorization.
    /// </summary>
    public class UnityWebRequestHttpClient : IHttpClient
    {
        public Uri BaseAddress { get; set; }
        /// <summary>
        /// Taken from a throwaway HttpRequestMessage to get a typed header collection; every
        /// request this client sends shares it.
        /// </summary>
        public HttpRequestHeaders DefaultRequestHeaders { get; } = new HttpRequestMessage().Headers;

        public UnityWebRequestHttpClient(string baseUrl)
        {
            BaseAddress = new Uri(baseUrl);
        }

        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage message, HttpCompletionOption option, CancellationToken token)
        {
            // Relative paths follow Uri rules: a base path /api/ with rentadex/usage gives
            // /api/rentadex/usage, but a base path /api without the trailing slash gives
            // /rentadex/usage.
            Uri uri = message.RequestUri.IsAbsoluteUri ? message.RequestUri : new Uri(BaseAddress, message.RequestUri);
            using var request = new UnityWebRequest(uri.AbsoluteUri, message.Method.Method) { downloadHandler = new DownloadHandlerBuffer() };
            foreach (var header in DefaultRequestHeaders.Concat(message.Headers))
                request.SetRequestHeader(header.Key, string.Join(", ", header.Value));
            if (message.Content != null)
            {
                // The content is read fully first; Content-Type lives in the content's headers,
                // not message.Headers, so it is copied on its own.
                request.uploadHandler = new UploadHandlerRaw(await message.Content.ReadAsByteArrayAsync());
                if (message.Content.Headers.ContentType != null)
                    request.SetRequestHeader("Content-Type", message.Content.Headers.ContentType.ToString());
            }

            var done = new TaskCompletionSource<bool>();
            // Cancelling aborts the request; the registration ends after the await, so a later
            // cancel touches nothing.
            using (token.Register(request.Abort))
            {
                request.SendWebRequest().completed += _ => done.TrySetResult(true);
                await done.Task;
            }
            // An aborted request completes too, so cancellation is checked first and throws
            // OperationCanceledException instead of returning.
            token.ThrowIfCancellationRequested();
            // HTTP error statuses are not thrown: a ProtocolError still becomes a response with
            // its status code.
            if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.DataProcessingError)
                throw new HttpRequestException(request.error);

            var response = new HttpResponseMessage((HttpStatusCode)request.responseCode)
            {
                RequestMessage = message,
                Content = new ByteArrayContent(request.downloadHandler.data ?? new byte[0]),
            };
            // Content-Length is dropped since ByteArrayContent computes its own; headers the
            // response collection refuses, such as Content-Type, go to the content headers.
            var headers = request.GetResponseHeaders();
            if (headers != null)
                foreach (var header in headers)
                    if (!string.Equals(header.Key, "Content-Length", StringComparison.OrdinalIgnoreCase) && !response.Headers.TryAddWithoutValidation(header.Key, header.Value))
                        response.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            return response;
        }

        public void Dispose()
        {
        }
    }
}
