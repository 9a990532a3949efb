/*
 * Declares the HttpClient members other code depends on, so any class providing these members can
 * be passed in.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Threading;
using System;

namespace MireVio
{
    public interface IHttpClient
    {
        Uri BaseAddress { get; set; }
        HttpRequestHeaders DefaultRequestHeaders { get; }
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage message, HttpCompletionOption option, CancellationToken token);
        void Dispose();
    }
}
