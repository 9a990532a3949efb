// Stand-in for UnityEngine.Networking (not Unity's code): UnityWebRequest does real HTTP through
// HttpClient (and file:// reads) on a background task, streams the body into its download handler,
// and finishes its operation on the main thread. Hosts named in STANDIN_HOST_MAP go to this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using StandIn;
using Unity.Collections;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override float progress => isDone ? 1f : webRequest.downloadProgress;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST",
            kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        static readonly HttpClient http = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        readonly CancellationTokenSource abort = new CancellationTokenSource();
        UnityWebRequestAsyncOperation operation;
        long expectedBytes = -1, receivedBytes;

        public string url { get; set; }
        public Uri uri { get => new Uri(url); set => url = value.AbsoluteUri; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref receivedBytes);
        public float downloadProgress => isDone ? 1f : expectedBytes > 0 ? Mathf.Clamp01((float)Interlocked.Read(ref receivedBytes) / expectedBytes) : 0f;
        /// <summary>
        /// Upload progress stays at 0 until the request is done and then jumps to 1, whereas Unity
        /// reports the share of the body sent so far.
        /// </summary>
        public float uploadProgress => isDone ? 1f : 0f;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }
        public UnityWebRequest(Uri uri, string method) : this(uri.AbsoluteUri, method) { }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;
        public string GetRequestHeader(string name) => requestHeaders.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => responseHeaders != null && responseHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

        public void Abort() => abort.Cancel();

        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its field cannot be changed");
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            string target = MapHost(url);
            if (target.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) Task.Run(() => ReadFile(target));
            else Task.Run(() => SendHttp(target));
            return operation;
        }

        /// <summary>Points an outside host named in STANDIN_HOST_MAP at this machine.</summary>
        internal static string MapHost(string address)
        {
            // The stub adds this redirect. A host matches an entry like "name=host:port" only when
            // the names are exactly equal, ignoring case. The result is always plain http to the
            // mapped host and port, with the original path and query kept. The original scheme,
            // port and fragment are dropped.
            if (string.IsNullOrEmpty(Settings.HostMap) || !Uri.TryCreate(address, UriKind.Absolute, out var u) || u.IsFile) return address;
            foreach (var pair in Settings.HostMap.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = pair.Split('=', 2);
                if (kv.Length == 2 && string.Equals(kv[0].Trim(), u.Host, StringComparison.OrdinalIgnoreCase))
                    return "http://" + kv[1].Trim() + u.PathAndQuery;
            }
            return address;
        }

        void ReadFile(string target)
        {
            string path = Uri.UnescapeDataString(target.Substring("file:".Length));
            path = "/" + path.TrimStart('/');
            if (path.Length > 3 && path[2] == ':') path = path.Substring(1);
            try
            {
                byte[] bytes = File.ReadAllBytes(path);
                expectedBytes = bytes.Length;
                downloadHandler?.Receive(bytes, bytes.Length);
                Interlocked.Add(ref receivedBytes, bytes.Length);
                Finish(Result.Success, 200, null);
            }
            catch (Exception)
            {
                Finish(Result.ConnectionError, 0, "Cannot connect to destination host");
            }
        }

        async Task SendHttp(string target)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(abort.Token);
            if (timeout > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), target);
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                    string type = GetRequestHeader("Content-Type") ?? uploadHandler.contentType;
                    if (!string.IsNullOrEmpty(type)) message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                }
                foreach (var h in requestHeaders)
                {
                    if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                    if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
                using var response = await http.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, cts.Token);
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var h in response.Headers.Concat(response.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
                responseHeaders = headers;
                expectedBytes = response.Content.Headers.ContentLength ?? -1;
                using (var stream = await response.Content.ReadAsStreamAsync(cts.Token))
                {
                    var buffer = new byte[16384];
                    int n;
                    while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, cts.Token)) > 0)
                    {
                        downloadHandler?.Receive(buffer, n);
                        Interlocked.Add(ref receivedBytes, n);
                    }
                }
                int code = (int)response.StatusCode;
                if (code >= 400) Finish(Result.ProtocolError, code, "HTTP/1.1 " + code + " " + response.ReasonPhrase);
                else Finish(Result.Success, code, null);
            }
            catch (OperationCanceledException)
            {
                Finish(Result.ConnectionError, 0, abort.IsCancellationRequested ? "Request aborted" : "Request timeout");
            }
            catch (Exception)
            {
                // Every other failure, a name that cannot be resolved included, gives this one
                // message. Unity reports "Cannot resolve destination host" for an unknown name.
                Finish(Result.ConnectionError, 0, "Cannot connect to destination host");
            }
        }

        void Finish(Result r, long code, string err)
        {
            Engine.Post(() =>
            {
                result = r; responseCode = code; error = err;
                downloadHandler?.Complete(err);
                isDone = true;
                operation.Finish();
            });
        }

        public static UnityWebRequest Post(string uri, string postData)
        {
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (!string.IsNullOrEmpty(postData))
                request.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(System.Net.WebUtility.UrlEncode(postData))) { contentType = "application/x-www-form-urlencoded" };
            return request;
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            byte[] body = formData.data;
            var request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), body.Length > 0 ? new UploadHandlerRaw(body) : null);
            foreach (var h in formData.headers) request.SetRequestHeader(h.Key, h.Value);
            return request;
        }

        /// <summary>Sends the sections as a multipart/form-data body with a random boundary.</summary>
        public static UnityWebRequest Post(string uri, List<IMultipartFormSection> multipartFormSections)
        {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            string boundary = new string(Enumerable.Range(0, 40).Select(_ => chars[System.Random.Shared.Next(chars.Length)]).ToArray());
            var body = new MemoryStream();
            void Write(string s) { var b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
            foreach (var section in multipartFormSections)
            {
                Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + section.sectionName + "\"");
                if (section.fileName != null) Write("; filename=\"" + section.fileName + "\"");
                Write("\r\nContent-Type: " + section.contentType + "\r\n\r\n");
                body.Write(section.sectionData, 0, section.sectionData.Length);
                Write("\r\n");
            }
            Write("--" + boundary + "--\r\n");
            var upload = new UploadHandlerRaw(body.ToArray()) { contentType = "multipart/form-data; boundary=" + boundary };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }
    }

    public abstract class DownloadHandler : IDisposable
    {
        readonly MemoryStream received = new MemoryStream();

        public bool isDone { get; private set; }
        public string error { get; private set; }
        public virtual byte[] data { get { lock (received) return received.ToArray(); } }
        public virtual string text => Encoding.UTF8.GetString(data);
        /// <summary>
        /// Each read copies the downloaded bytes twice, once for data and once for the array. Unity
        /// returns a view of its own buffer without allocating.
        /// </summary>
        public NativeArray<byte>.ReadOnly nativeData => new NativeArray<byte>(data, Allocator.None).AsReadOnly();

        internal virtual void Receive(byte[] chunk, int length) { lock (received) received.Write(chunk, 0, length); }
        internal virtual void Complete(string err) { error = err; isDone = true; }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        /// <summary>
        /// The caller's array is kept by reference, so changing it before the send changes the
        /// body. Unity copies the data into its own memory here.
        /// </summary>
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        readonly T[] items;

        /// <summary>
        /// The allocator is ignored, so Allocator.None is accepted here. Unity rejects it with an
        /// ArgumentException.
        /// </summary>
        public NativeArray(T[] array, Allocator allocator) { items = (T[])array.Clone(); }
        public NativeArray(int length, Allocator allocator) { items = new T[length]; }

        public int Length => items.Length;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public T[] ToArray() => (T[])items.Clone();
        public ReadOnly AsReadOnly() => new ReadOnly(items);
        /// <summary>
        /// Dispose does nothing, so the array stays readable after it. Unity's safety checks throw
        /// an ObjectDisposedException on use after Dispose.
        /// </summary>
        public void Dispose() { }

        public struct ReadOnly
        {
            readonly T[] items;
            internal ReadOnly(T[] items) { this.items = items; }
            public int Length => items.Length;
            public T this[int index] => items[index];
            public T[] ToArray() => (T[])items.Clone();
        }
    }
}
