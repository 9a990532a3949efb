using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MireVio
{
    /// <summary>
    /// Client of the backend under "{endpoint}/api/" (the IHttpClient's BaseAddress; it also carries
    /// the "Authorization: Bearer {access token}" header). Bodies and answers are JSON; keys are the
    /// model property names with the first letter lower-cased (see the model files), absent or null
    /// fields are left out, ids are JSON numbers (written as doubles, e.g. 5.0), enums are strings.
    /// <code>
    /// GET    rentadex/usage              -> {account:{email, entitlements:[{source:"SHOPIFY"|"CHARGEBEE"|"RECHARGE", type:"RENTADEX_BASIC"|"RENTADEX_PLUS"|"RENTADEX_CREATOR"|"RENTADEX_PRO"}],
    ///                                        rpmId, rpmToken, rentadexCharacters:[character]}, usage}
    /// GET    rentadex/speech_token       -> {token, region}
    /// POST   rentadex/chat_proxy         {model:"gpt-3.5-turbo"|..., messages:[{name?, role:"system"|"user"|"assistant", content}],
    ///                                     max_tokens, presence_penalty, frequency_penalty} -> {usage}
    /// POST   rentadex/images             {prompt, size:"256x256"|"512x512"|"1024x1024"} -> {urls:[string]}
    /// POST   rentadex/stt_usage          {seconds} -> {usage}
    /// POST   rentadex/tts_usage          {seconds, characters} -> {usage}
    /// POST   rentadex/characters         characterBody -> character
    /// GET    rentadex/characters/{id}    -> character
    /// PUT    rentadex/characters/{id}    characterBody (replaces all: no avatar_id = no avatar, documents:[] = no documents) -> character
    /// DELETE rentadex/characters/{id}    -> id (a JSON number)
    /// POST   rentadex/documents          {body, fensadexIDs:[id]} -> {id}
    /// GET    rentadex/documents/{id}     -> {id, body}
    /// PUT    rentadex/documents/{id}     {body} -> {id}
    /// DELETE rentadex/documents/{id}     -> id (a JSON number)
    /// GET    fragments/{documentId}      -> [{content}]
    /// POST   fragments/search            (ApiClientV2) {documentId, content, matchThreshold, model:"text-embedding-3-small"|..., matchCount} -> [{content}]
    /// POST   rentadex/models             {name, url (ReadyPlayerMe id), scale, armSpacing, legSpacing, rootHeight, animations} -> {id}
    /// GET    rentadex/models/{id}        -> {name, url, upload_hash, updated_at, file_size, model_type:"VRM"|"RPM", scale, armSpacing, legSpacing, rootHeight, animations}
    /// PUT    rentadex/models/{id}        {name, url?, uploadHash?, file_size?, scale, armSpacing, legSpacing, rootHeight, animations} (absent fields kept) -> {id}
    /// DELETE rentadex/models/{id}        -> {id}
    /// GET    rentadex/models/user/{userId} -> [{id}]
    /// POST   rentadex/models/upload      {model_type:"VRM", name, avatar_id?} -> {avatarId, uploadUrl, uploadForm:{field:value}}
    ///                                     (the client then POSTs multipart/form-data to uploadUrl: the uploadForm fields and the file as "file")
    /// PUT    user/rpm_id                 {id, token} -> {id}
    /// usage         = {totalSecondsRemaining, totalSeconds}
    /// character     = {id, name, description, sceneId, environmentID, pronouns:"HE"|"SHE"|"THEY", voice, documents:[{id, fragmentsCollection:[{content}]}], avatar_id?}
    /// characterBody = {name, description, sceneId, environmentID, pronouns, voice, documents?:[id], avatar_id?}
    /// voice         = {languageTag, voiceName, speakingStyle, pitch, rate}
    /// animations    = {"group":[{name, intensity, frequency}]}
    /// </code>
    /// Errors: 401 -> ApiException&lt;UnauthorizedError&gt; (body optional, {error, message});
    /// 402 Payment Required with {"error":"usage_exceeded","message":...} when the account has no seconds left
    /// -> ApiException&lt;UsageExceededError&gt;; any other non-2xx -> ApiException.
    /// </summary>
    public class ApiClient
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        readonly IHttpClient httpClient;

        public ApiClient(IHttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public Task<RentadexUsageResponse> RentadexUsageAsync() => SendAsync<RentadexUsageResponse>(HttpMethod.Get, "rentadex/usage");
        public Task<RentadexSpeechTokenResponse> RentadexSpeechTokenAsync() => SendAsync<RentadexSpeechTokenResponse>(HttpMethod.Get, "rentadex/speech_token");
        public Task<RentadexChatProxyResponse> RentadexChatProxyAsync(RentadexChatProxyBody body) => SendAsync<RentadexChatProxyResponse>(HttpMethod.Post, "rentadex/chat_proxy", body);
        public Task<RentadexImagesCreateResponse> RentadexImagesCreateAsync(RentadexImagesCreateBody body) => SendAsync<RentadexImagesCreateResponse>(HttpMethod.Post, "rentadex/images", body);
        public Task<RentadexAddSTTUsageResponse> RentadexAddSTTUsageAsync(RentadexAddSTTUsageBody body) => SendAsync<RentadexAddSTTUsageResponse>(HttpMethod.Post, "rentadex/stt_usage", body);
        public Task<RentadexAddTTSUsageResponse> RentadexAddTTSUsageAsync(RentadexAddTTSUsageBody body) => SendAsync<RentadexAddTTSUsageResponse>(HttpMethod.Post, "rentadex/tts_usage", body);

        public Task<RentadexCharactersCreateCharacterResponse> RentadexCharactersCreateCharacterAsync(RentadexCharactersCreateCharacterBody body) => SendAsync<RentadexCharactersCreateCharacterResponse>(HttpMethod.Post, "rentadex/characters", body);
        public Task<RentadexCharactersGetCharacterResponse> RentadexCharactersGetCharacterAsync(double id) => SendAsync<RentadexCharactersGetCharacterResponse>(HttpMethod.Get, "rentadex/characters/" + Id(id));
        public Task<RentadexCharactersUpdateCharacterResponse> RentadexCharactersUpdateCharacterAsync(RentadexCharactersUpdateCharacterBody body, double id) => SendAsync<RentadexCharactersUpdateCharacterResponse>(HttpMethod.Put, "rentadex/characters/" + Id(id), body);
        public Task<double> RentadexCharactersDeleteCharacterAsync(double id) => SendAsync<double>(HttpMethod.Delete, "rentadex/characters/" + Id(id));

        public Task<RentadexDocumentsCreateDocumentResponse> RentadexDocumentsCreateDocumentAsync(RentadexDocumentsCreateDocumentBody body) => SendAsync<RentadexDocumentsCreateDocumentResponse>(HttpMethod.Post, "rentadex/documents", body);
        public Task<RentadexDocumentsGetDocumentResponse> RentadexDocumentsGetDocumentAsync(double id) => SendAsync<RentadexDocumentsGetDocumentResponse>(HttpMethod.Get, "rentadex/documents/" + Id(id));
        public Task<RentadexDocumentsUpdateDocumentResponse> RentadexDocumentsUpdateDocumentAsync(RentadexDocumentsUpdateDocumentBody body, double id) => SendAsync<RentadexDocumentsUpdateDocumentResponse>(HttpMethod.Put, "rentadex/documents/" + Id(id), body);
        public Task<double> RentadexDocumentsDeleteDocumentAsync(double id) => SendAsync<double>(HttpMethod.Delete, "rentadex/documents/" + Id(id));
        public Task<ICollection<Anonymous3>> FragmentsGetFragmentsAsync(double id) => SendAsync<ICollection<Anonymous3>>(HttpMethod.Get, "fragments/" + Id(id));

        public Task<RentadexModelsCreateResponse> RentadexModelsCreateAsync(RentadexModelsCreateBody body) => SendAsync<RentadexModelsCreateResponse>(HttpMethod.Post, "rentadex/models", body);
        public Task<RentadexModelsReadResponse> RentadexModelsReadAsync(double id) => SendAsync<RentadexModelsReadResponse>(HttpMethod.Get, "rentadex/models/" + Id(id));
        public Task<RentadexModelsUpdateResponse> RentadexModelsUpdateAsync(RentadexModelsUpdateBody body, double id) => SendAsync<RentadexModelsUpdateResponse>(HttpMethod.Put, "rentadex/models/" + Id(id), body);
        public Task<RentadexModelsDeleteResponse> RentadexModelsDeleteAsync(double id) => SendAsync<RentadexModelsDeleteResponse>(HttpMethod.Delete, "rentadex/models/" + Id(id));
        public Task<ICollection<Anonymous2>> RentadexModelsGetByUserAsync(double userId) => SendAsync<ICollection<Anonymous2>>(HttpMethod.Get, "rentadex/models/user/" + Id(userId));
        public Task<RentadexModelsUploadResponse> RentadexModelsUploadAsync(RentadexModelsUploadBody body) => SendAsync<RentadexModelsUploadResponse>(HttpMethod.Post, "rentadex/models/upload", body);

        public Task<UserUpdateRpmIDResponse> UserUpdateRpmIDAsync(UserUpdateRpmIDBody body) => SendAsync<UserUpdateRpmIDResponse>(HttpMethod.Put, "user/rpm_id", body);

        static string Id(double id) => Uri.EscapeDataString(id.ToString(CultureInfo.InvariantCulture));

        /// <summary>
        /// Sends one request relative to the client's BaseAddress and maps the status (see the class
        /// comment). No ConfigureAwait(false): a UnityWebRequest client has to stay on the main thread.
        /// </summary>
        internal async Task<T> SendAsync<T>(HttpMethod method, string path, object body = null)
        {
            using var request = new HttpRequestMessage(method, new Uri(path, UriKind.Relative));
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body, settings), Encoding.UTF8, "application/json");
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            using var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, CancellationToken.None);
            var headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key, h => h.Value);
            string text = await response.Content.ReadAsStringAsync();
            int status = (int)response.StatusCode;

            if (status >= 200 && status < 300)
            {
                try
                {
                    return JsonConvert.DeserializeObject<T>(text, settings);
                }
                catch (JsonException e)
                {
                    throw new ApiException("Could not deserialize the response body string as " + typeof(T).FullName + ".", status, text, headers, e);
                }
            }
            if (status == 401)
                throw new ApiException<UnauthorizedError>("Unauthorized", status, text, headers, ReadError<UnauthorizedError>(text), null);
            if (status == 402)
                throw new ApiException<UsageExceededError>("Usage exceeded", status, text, headers, ReadError<UsageExceededError>(text), null);
            throw new ApiException("The HTTP status code of the response was not expected (" + status + ").", status, text, headers, null);
        }

        /// <summary>
        /// Error bodies are optional: an empty or foreign body gives a null Result.
        /// </summary>
        static TError ReadError<TError>(string text) where TError : class
        {
            try
            {
                return JsonConvert.DeserializeObject<TError>(text, settings);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    public class ApiException : Exception
    {
        public int StatusCode { get; private set; }
        public string Response { get; private set; }
        public IReadOnlyDictionary<string, IEnumerable<string>> Headers { get; private set; }

        public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, Exception innerException)
            : base(message + "\n\nStatus: " + statusCode + "\nResponse: \n" + (response == null ? "(null)" : response.Substring(0, Math.Min(response.Length, 512))), innerException)
        {
            StatusCode = statusCode;
            Response = response;
            Headers = headers;
        }
    }

    public class ApiException<TResult> : ApiException
    {
        public TResult Result { get; private set; }

        public ApiException(string message, int statusCode, string response, IReadOnlyDictionary<string, IEnumerable<string>> headers, TResult result, Exception innerException)
            : base(message, statusCode, response, headers, innerException)
        {
            Result = result;
        }
    }

    public class UnauthorizedError
    {
        [JsonProperty("error")] public string Error { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }

    public class UsageExceededError
    {
        [JsonProperty("error")] public string Error { get; set; }
        [JsonProperty("message")] public string Message { get; set; }
    }
}
