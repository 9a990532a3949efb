/*
 * Lets a UnityWebRequest be awaited as a Task.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Threading.Tasks;
using System;

public static class UnityWebRequestExtensions
{
    public static Task<UnityWebRequest> SendWebRequestAsync(this UnityWebRequest request)
    {
        var tcs = new TaskCompletionSource<UnityWebRequest>();

        // The task completes from the completed event. Success yields the request itself, and any
        // other result faults the task with the request's error text.
        request.SendWebRequest().completed += operation =>
        {
            if (request.result == UnityWebRequest.Result.Success)
            {
                tcs.SetResult(request);
            }
            else
            {
                tcs.SetException(new Exception(request.error)); // Handle errors if necessary
            }
        };

        return tcs.Task;
    }
}
