using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MireVio
{
    /// <summary>
    /// Calls made with an explicit access token. Errors map as in ApiClient.
    /// POST {endpoint}/api/fragments/search {documentId, content, matchThreshold, model, matchCount}
    /// -> [{content}], the document's fragments that best match the content, best first, at most matchCount.
    /// </summary>
    public static class ApiClientV2
    {
        public class FragmentsSearchRequest
        {
            [JsonProperty("documentId")] public double DocumentId { get; set; }
            [JsonProperty("content")] public string Content { get; set; }
            [JsonProperty("matchThreshold")] public double MatchThreshold { get; set; }
            [JsonProperty("model"), JsonConverter(typeof(StringEnumConverter))] public FragmentsSearchByPromptBodyModel Model { get; set; }
            [JsonProperty("matchCount")] public int MatchCount { get; set; }
        }

        public class FragmentSearchResult
        {
            [JsonProperty("content")] public string Content { get; set; }
        }

        public static async Task<FragmentSearchResult[]> FragmentSearchByPromt(string accessToken, FragmentsSearchRequest request)
        {
            var client = new UnityWebRequestHttpClient(Blocks.MireVioWebRequests.Servers.endpoint + "/api/");
            client.DefaultRequestHeaders.Add("Authorization", $"Bearer {accessToken}");
            return await new ApiClient(client).SendAsync<FragmentSearchResult[]>(HttpMethod.Post, "fragments/search", request);
        }
    }
}
