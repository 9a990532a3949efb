// Stand-in for Cysharp UniTask (not its code): the scripts only await a UnityWebRequest's send with
// it. The await resumes on the main thread when the request is done and, as UniTask does, throws
// when the request ended in a connection, protocol or data error.
using System;
using System.Runtime.CompilerServices;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public static class UnityAsyncExtensions
    {
        public static UnityWebRequestAsyncOperationAwaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation)
            => new UnityWebRequestAsyncOperationAwaiter(asyncOperation);

        public readonly struct UnityWebRequestAsyncOperationAwaiter : INotifyCompletion
        {
            readonly UnityWebRequestAsyncOperation operation;

            public UnityWebRequestAsyncOperationAwaiter(UnityWebRequestAsyncOperation operation) { this.operation = operation; }

            public bool IsCompleted => operation.isDone;

            public void OnCompleted(Action continuation) => operation.completed += _ => continuation();

            public UnityWebRequest GetResult()
            {
                var request = operation.webRequest;
                if (request.result != UnityWebRequest.Result.Success)
                    throw new Exception(request.error + (request.responseCode > 0 ? " (" + request.responseCode + ")" : "") + ": " + request.url);
                return request;
            }
        }
    }
}
