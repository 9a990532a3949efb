/*
 * Searches a document for text fragments matching a prompt and joins them with blank lines into a
 * shared ResponseObj, which stands in for a return value a coroutine cannot give. SearchCoroutine
 * wraps the async Search so callers can yield on it; instance holds the most recently awakened
 * component.
 */
using static MireVio.ApiClientV2;
using MireVio.Blocks;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

public class KnowledgeGrabber : MonoBehaviour
{
    /// <summary>
    /// -1 means no document is selected, and GameManager then skips searching.
    /// </summary>
    public int docID = -1;

    public static KnowledgeGrabber instance;

    private void Awake()
    {
        instance = this;
    }

    public class ResponseObj
    {
        public string value;
    }

    public System.Collections.IEnumerator SearchCoroutine(int docID, string searchString, ResponseObj responseObj, int matchCount)
    {
        Debug.Log($"start searching in doc {docID}");

        var task = Search(docID, searchString, responseObj, matchCount);
        // A faulted task also counts as completed, so the coroutine ends without reporting the
        // error.
        yield return new WaitUntil(() => task.IsCompleted);
    }

    public async Task Search(int docID, string searchString, ResponseObj responseObj, int matchCount)
    {
        var response = await RentadexUser.FragmentsSearchByPromptAsync(docID, searchString, matchCount);
        
        // A null response leaves responseObj.value untouched.
        if (response == null)
        {
            Debug.Log("response is null");
            return;
        }

        var p = "";
        for (int i = 0; i < response.Length; i++)
        {
            Debug.Log($"{i} {response[i].Content}");
            p += $"{response[i].Content}\n\n";
        }

        Debug.Log($"Search done, number of responses: {response.Length}");

        responseObj.value = p;
    }
}
