using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using static MireVio.ApiClientV2;
using Newtonsoft.Json;
using ReadyPlayerMe.AvatarCreator;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;

namespace MireVio.Blocks
{
    /// <summary>
    /// Represents a user in the Blocks system.
    /// Inherits from the MireVioUser class.
    /// </summary>
    public class RentadexUser : MireVioUser
    {
        internal static RentadexUsage _rentadexUsage = new RentadexUsage();

        /// <summary>
        /// Event triggered when the user is not authorized.
        /// </summary>
        public static event System.Action OnUnauthorizedAccess = null;

        /// <summary>
        /// Event triggered when the Rentadex usage is exceeded.
        /// </summary>
        public static event System.Action OnRentadexUsageExceeded = null;

        /// <summary>
        /// Event triggered when an API error occurs in Rentadex.
        /// </summary>
        public static event System.Action<ApiException> OnRentadexApiError = null;

        /// <summary>
        /// Event triggered when an exception occurs.
        /// </summary>
        public static event System.Action<string> OnException = null;

        /// <summary>
        /// Event triggered when the login attempt fails.
        /// </summary>
        public static event System.Action OnLoginFailed = null;

        /// <summary>
        /// Event triggered when the login attempt succeeds.
        /// </summary>
        public static event System.Action OnLoginSucceeded = null;

        private static bool _isInternal = false;
        internal static int _tier = -1;
        internal static string _rpmId = "";
        internal static string _rpmToken = "";
        private static bool _UnauthorizedAccess = false;
        private const string SPEECH_TOKEN_KEY = "RentadexSpeechToken";
        private const string SPEECH_TOKEN_FETCH_TIME_KEY = "RentadexSpeechTokenFetchTime_v2";
        private const string SPEECH_TOKEN_REGION_KEY = "RentadexSpeechTokenRegion";
        internal static string _email = "";

        /// <summary>
        /// Gets fragments for document with id
        /// </summary>
        /// <param name="id"> The id of the document to fetch fragments for.</param>
        /// <returns></returns>
        public static async Task<List<Anonymous3>> FragmentsGetFragmentsAsync(double id)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var client = GetRentadexClient();
                var apiClient = new ApiClient(client);

                return await apiClient.FragmentsGetFragmentsAsync(id) as List<Anonymous3>;
            });
        }

        /// <summary>
        /// Create a document in database
        /// </summary>
        /// <param name="body">The content of the document to create</param>
        /// <param name="FensadexID">The id of fensadex that the document was associated with at creation</param>
        /// <returns></returns>
        public static async Task<RentadexDocumentsCreateDocumentResponse> RentadexDocumentsCreateDocumentAsync(string body, double FensadexID)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var client = GetRentadexClient();
                var apiClient = new ApiClient(client);

                var RentadexDocumentsCreateDocumentBody = new RentadexDocumentsCreateDocumentBody
                {
                    Body = body,
                    FensadexIDs = new List<double> { FensadexID }
                };

                return await apiClient.RentadexDocumentsCreateDocumentAsync(RentadexDocumentsCreateDocumentBody);
            });
        }

        /// <summary>
        /// Retrieve a specific document by id
        /// </summary>
        /// <param name="id">Document ID (required)</param>
        /// <returns></returns>
        public static async Task<RentadexDocumentsGetDocumentResponse> RentadexDocumentGetDocumentAsync(double id)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var client = GetRentadexClient();
                var apiClient = new ApiClient(client);

                return await apiClient.RentadexDocumentsGetDocumentAsync(id);
            });
        }

        /// <summary>
        /// Updates the content of a document by id
        /// </summary>
        /// <param name="body">New content of the Document to update</param>
        /// <param name="id">Document ID (required)</param>
        /// <returns></returns>
        public static async Task<RentadexDocumentsUpdateDocumentResponse> RentadexDocumentUpdateDocumentAsync(string body, double id)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var client = GetRentadexClient();
                var apiClient = new ApiClient(client);

                var RentadexDocumentsUpdateDocumentBody = new RentadexDocumentsUpdateDocumentBody
                {
                    Body = body
                };

                return await apiClient.RentadexDocumentsUpdateDocumentAsync(RentadexDocumentsUpdateDocumentBody, id);
            });
        }

        /// <summary>
        /// Delete a specific document by id
        /// </summary>
        /// <param name="id">Document ID (required)</param>
        /// <returns></returns>
        public static async Task<double> RentadexDocumentDeleteDocumentAsync(double id)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var client = GetRentadexClient();
                var apiClient = new ApiClient(client);

                return await apiClient.RentadexDocumentsDeleteDocumentAsync(id);
            });
        }

        public static async Task<FragmentSearchResult[]> FragmentsSearchByPromptAsync(double documentId, string content, int matchCount)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var requestBody = new FragmentsSearchRequest
                {
                    DocumentId = documentId,
                    Content = content,
                    MatchThreshold = RemoteConfigManager.instance.MatchThreshold,
                    Model = FragmentsSearchByPromptBodyModel.TextEmbedding3Small,
                    MatchCount = matchCount
                };

                return await ApiClientV2.FragmentSearchByPromt(AccessToken, requestBody);
            });
        }

        /// <summary>
        /// Gets the current Rentadex usage information.
        /// </summary>
        public static RentadexUsage RentadexUsage
        {
            get { return _rentadexUsage; }

            set
            {
                _rentadexUsage = value;
                RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.UserUsageUpdated, JsonUtility.ToJson(value));
            }
        }

        /// <summary>
        /// Gets a value indicating whether the Rentadex usage limit has been exceeded.
        /// </summary>
        public static bool UsageExceeded => RentadexUsage.TotalSecondsRemaining == 0;

        /// <summary>
        /// Gets a value indicating whether the current user is an internal account.
        /// </summary>
        public static bool IsInternal { get { return AccessToken != null && _isInternal; } }

        /// <summary>
        /// Gets the current user's tier. The default is -1 = Basic tier. <br/>
        /// Tiers: <br/>
        /// | Tier Name   | Value |
        /// |-------------|-------|
        /// | TRIAL       | 0     |
        /// | BASIC       | 0     |
        /// | PLUS        | 1     |
        /// | PRO         | 2     |
        /// | SENTENCE    | 3     |
        /// | PARAGRAPH   | 4     |
        /// | ESSAY       | 5     |
        /// | ENTERPRISE  | 999   |
        /// </summary>
        public static int UserTier
        {
            get
            {
                if (AccessToken == null)
                    return -1;

                return _tier;
            }

            set
            {
                if (_tier != value)
                {
                    _tier = value;
                    RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.UserTierUpdated, value.ToString());
                }
            }
        }

        /// <summary>
        /// Gets the current user's ReadyPlayerMe unique identifier.
        /// </summary>
        public static string RpmId { get { return _rpmId; } }

        /// <summary>
        /// Gets the current user's one-time ReadyPlayerMe bearer token.
        /// </summary>
        public static string RpmToken { get { return _rpmToken; } }

        /// <summary>
        /// Gets a value indicating whether the user account is unauthorized for an API call.
        /// </summary>
        public static bool UnauthorizedAccess
        {
            get { return _UnauthorizedAccess; }
            set
            {
                if (value) OnUnauthorizedAccess?.Invoke();

                _UnauthorizedAccess = value;
            }
        }

        private static bool isRefreshing = false;

        public static string Email
        {
            get { return _email; }
        }

        /// <summary>
        /// Sends a request to refresh the access token by using the current refresh token.<br />
        /// This method will throw an exception if the refreshing is already in progress.
        /// </summary>
        /// <returns>A task representing the asynchronous initial request.</returns>
        public static async Task GetRefreshToken(Action<object> responseCallback = null)
        {
            // Refreshes are not queued. A second call while one is running throws instead of
            // waiting.
            if (isRefreshing)
                throw new InvalidOperationException("Failed to refresh: refreshing in is already in-progress!");

            isRefreshing = true;
            try
            {
                // With AlwaysRetry, network errors are retried inside SendAsync, not by this
                // method.
                RefreshTokenResponse response = await CreateRequestForRefreshToken(RefreshToken)
                                                        .SendAsync<RefreshTokenResponse>(
                                                            NetworkErrorBehaviour.AlwaysRetry);

                responseCallback?.Invoke(response);

                // A null response falls through without logging out. Only a thrown exception
                // clears the session below.
                if (response != null)
                {
                    // The user id, name and display name are reused from the current session. Only
                    // the access token and expiry change, and the same refresh token is passed
                    // back.
                    ReLogInImmediate(response.access_token, UserId, Username, DisplayName, response.expires_in, false,
                        RefreshToken);

                    isRefreshing = false;

                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // Any failure during refresh ends the session before the exception is rethrown to
                // the caller.
                LogOut();
                throw;
            }
            finally
            {
                isRefreshing = false;
            }
        }

        /// <summary>
        /// Builds a form-encoded OAuth refresh_token grant. The caller is responsible for sending
        /// and disposing the request.
        /// </summary>
        internal static UnityWebRequest CreateRequestForRefreshToken(string refresh_token)
        {
            MireVioWebRequests.BlocksAPIServers servers = MireVioWebRequests.Servers;
            WWWForm webForm = new WWWForm();
            webForm.AddField("grant_type", "refresh_token");
            webForm.AddField("client_id", servers.clientId);
            webForm.AddField("refresh_token", refresh_token);
            var webRequest = UnityWebRequest.Post(servers.authEndpoint + "/oauth/token", webForm);
            webRequest.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return webRequest;
        }

        /// <summary>
        /// Gets the Rentadex client based on the API endpoint.
        /// </summary>
        private static UnityWebRequestHttpClient GetRentadexClient()
        {
            var client = new UnityWebRequestHttpClient(MireVioWebRequests.Servers.endpoint + "/api/");

            client.DefaultRequestHeaders.Add("Authorization", $"Bearer {AccessToken}");

            return client;
        }

        /// <summary>
        /// Sends the usage request and updates the user's Rentadex usage information.
        /// </summary>
        /// <returns>A task representing the asynchronous usage request.</returns>
        public static async Task<RentadexUsageResponse> GetRentadexUsage()
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                RentadexUsageResponse response = await new ApiClient(GetRentadexClient()).RentadexUsageAsync();
                // Internal status is decided only from the account email suffix. IsInternal also
                // needs a non-null AccessToken.
                _isInternal = response.Account.Email.EndsWith("@company.example");
                _email = response.Account.Email;
                var entitlementsCount = response.Account.Entitlements.Count;
                // The tier starts at 0, so an account with no sourced entitlements becomes tier 0,
                // not -1. Entitlements without a Source are skipped.
                var tier = 0;
                for (int i = 0; i < entitlementsCount; i++)
                {
                    if (response.Account.Entitlements.ElementAt(i).Source.HasValue)
                    {
                        var Source = response.Account.Entitlements.ElementAt(i).Source.Value;
                        var type = response.Account.Entitlements.ElementAt(i).Type;

						// Lookup List for ChargeBee BASIC as PLUS
						if (Source == Entitlements2Source.CHARGEBEE && type == Entitlements2Type.RENTADEX_BASIC)
                        {
                            Debug.Log("[Tier] read ChargeBee basic as Plus"); //this tell us basic is actually plus so we don't rely on the cms change since we have patch
                            type = Entitlements2Type.RENTADEX_PLUS;
                        }

                        // The highest entitlement type wins, using the enum's numeric value. For
                        // example, with PLUS (1) and PRO (2), the tier is 2.
                        tier = Math.Max((int)type, tier);
                        Debug.Log(
                            $"[Tier] find entitlement {Source} and type {type} so far the highest tier is {tier}");
                    }
                }

                // The setter sends an IPC message only when the value actually changes.
                UserTier = tier;
				if (UserTier > -1 )// Don't need to relay on BE return -1 as default branching condition
                {
                    Debug.Log("[Tier] Current User tier is " + ((Entitlements2Type)UserTier).ToString()); //We need to tell where we use tier
				}
                _rpmId = response.Account.RpmId;
                _rpmToken = response.Account.RpmToken;
                if (IsInternal)
                {
                    Debug.Log(" Current user is detected as internal account");
                }

                // Replacing the collection sends LaunchCustomCharacter once and subscribes to
                // later changes in the new collection.
                UserCharacters = new ObservableCollection<RentadexCharacters>(response.Account.RentadexCharacters);
                // Assigning through the property, rather than the field, broadcasts the new usage
                // over IPC.
                RentadexUsage = new RentadexUsage
                {
                    TotalSecondsRemaining = response.Usage.TotalSecondsRemaining,
                    TotalSeconds = response.Usage.TotalSeconds
                };
                Debug.Log(
                    $"API: GetRentadexUsage success. totalSecondsRemaining:{response.Usage.TotalSecondsRemaining}");
                return response;
            });
        }

        /// <summary>
        /// Sends the request to get the Rentadex speech token and region.
        /// </summary>
        /// <returns>A task representing the asynchronous speech token request.</returns>
        public static async Task<RentadexSpeechTokenResponse> GetRentadexSpeechToken()
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                RentadexSpeechTokenResponse response = LoadCachedSpeechToken();
                // A cached token is reused until IsSpeechTokenExpired reports true. The region is
                // cached together with the token.
                if (response == null || IsSpeechTokenExpired())
                {
                    response = await new ApiClient(GetRentadexClient()).RentadexSpeechTokenAsync();

                    // SaveSpeechToken dereferences the response, so a null API result throws here.
                    // ExecuteWithExceptionHandling then reports it through OnException.
                    SaveSpeechToken(response);

                    Debug.Log($"API: GetRentadexSpeechToken renewed. region:{response.Region}");
                }

                return response;
            });
        }

        /// <summary>
        /// Returns a cached token only when both the token and the region keys exist. The fetch
        /// time is checked separately by IsSpeechTokenExpired.
        /// </summary>
        private static RentadexSpeechTokenResponse LoadCachedSpeechToken()
        {
            if (PlayerPrefs.HasKey(SPEECH_TOKEN_KEY) && PlayerPrefs.HasKey(SPEECH_TOKEN_REGION_KEY))
            {
                return new RentadexSpeechTokenResponse
                {
                    Token = PlayerPrefs.GetString(SPEECH_TOKEN_KEY),
                    Region = PlayerPrefs.GetString(SPEECH_TOKEN_REGION_KEY)
                };
            }

            return null;
        }

        private static void SaveSpeechToken(RentadexSpeechTokenResponse token)
        {
            PlayerPrefs.SetString(SPEECH_TOKEN_KEY, token.Token);
            PlayerPrefs.SetString(SPEECH_TOKEN_REGION_KEY, token.Region);
            // The fetch time is written along with the token so the expiry check has a reference
            // point.
            PlayerPrefs.SetString(SPEECH_TOKEN_FETCH_TIME_KEY, GetTimeString());
            PlayerPrefs.Save();
        }

        public static bool IsSpeechTokenExpired()
        {
            // Passes 9 as the lifetime for the speech token, measured from the stored fetch time.
            return IsTokenExpired(SPEECH_TOKEN_FETCH_TIME_KEY, 9f);
        }

        /// <summary>
        /// Sends a chat request to the Rentadex open AI and updates the user's Rentadex usage information.
        /// </summary>
        /// <param name="body">The chat request details.</param>
        /// <returns>A task representing the asynchronous chat request.</returns>
        public static async Task<RentadexChatProxyResponse> GetRentadexOpenAiProxy(RentadexChatProxyBody body)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var response = await new ApiClient(GetRentadexClient()).RentadexChatProxyAsync(body);
                RentadexUsage = new RentadexUsage
                {
                    TotalSecondsRemaining = response.Usage.TotalSecondsRemaining,
                    TotalSeconds = response.Usage.TotalSeconds
                };
                return response;
            });
        }

        public static async Task<RentadexImagesCreateResponse> GenerateImages(RentadexImagesCreateBody body)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var apiClient = new ApiClient(GetRentadexClient());

                return await apiClient.RentadexImagesCreateAsync(body);
            });
        }

        /// <summary>
        /// Sends a chat request to the Rentadex open AI and updates the user's Rentadex usage information.
        /// </summary>
        /// <param name="body">The chat request details.</param>
        /// <returns>A task representing the asynchronous chat request.</returns>
        public static async Task<RentadexChatProxyResponse> GetRentadexChat(RentadexChatProxyBody body)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var apiClient = new ApiClient(GetRentadexClient());
                var response = await apiClient.RentadexChatProxyAsync(body);
                RentadexUsage = new RentadexUsage
                {
                    TotalSecondsRemaining = response.Usage.TotalSecondsRemaining,
                    TotalSeconds = response.Usage.TotalSeconds
                };
                return response;
            });
        }

        /// <summary>
        /// Sends a request to update the user's Rentadex speech-to-text (STT) usage.
        /// </summary>
        /// <param name="seconds">The number of seconds of STT usage.</param>
        /// <returns>A task representing the asynchronous STT usage update request.</returns>
        public static async Task<RentadexAddSTTUsageResponse> UpdateRentadexSTTUsage(double seconds)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var apiClient = new ApiClient(GetRentadexClient());
                var response = await apiClient.RentadexAddSTTUsageAsync(new RentadexAddSTTUsageBody
                {
                    Seconds = seconds
                });

                RentadexUsage = new RentadexUsage
                {
                    TotalSecondsRemaining = response.Usage.TotalSecondsRemaining,
                    TotalSeconds = response.Usage.TotalSeconds
                };
                Debug.Log($"API: UpdateRentadexSTTUsage succes. seconds:{seconds} " +
                          $"totalSecondsRemaining:{response.Usage.TotalSecondsRemaining}");

                return response;
            });
        }

        public static double sttUsageSeconds = 0;

        /// <summary>
        /// Local per-second usage. It is counted in sttUsageSeconds and sent to the server later by
        /// RentadexFlushSTTUsage.
        /// </summary>
        public static void IncrementSTTUsageLocal()
        {
            sttUsageSeconds++;
            RentadexUsage = new RentadexUsage()
            {
                TotalSeconds = RentadexUsage.TotalSeconds,
                TotalSecondsRemaining = RentadexUsage.TotalSecondsRemaining - 1
            };
        }

        /// <summary>
        /// Flushes the neccessary usage to the server
        /// </summary>
        /// <returns></returns>
        public static async Task<RentadexAddSTTUsageResponse> RentadexFlushSTTUsage()
        {
            // Zero accumulated seconds means there is nothing to send and no request is made.
            if (sttUsageSeconds == 0) return null;
            double seconds = sttUsageSeconds;
            // The counter is reset before the request, so seconds counted while it runs are kept
            // for the next flush; a failed update still drops the seconds it carried.
            sttUsageSeconds = 0;
            var usage = await RentadexUser.UpdateRentadexSTTUsage(seconds);
            return usage;
        }

        /// <summary>
        /// Sends a request to update the user's Rentadex text-to-speech (TTS) usage.
        /// </summary>
        /// <param name="body">The TTS usage details.</param>
        /// <returns>A task representing the asynchronous TTS usage update request.</returns>
        public static async Task<RentadexAddTTSUsageResponse> UpdateRentadexTTSUsage(RentadexAddTTSUsageBody body)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var apiClient = new ApiClient(GetRentadexClient());
                var response = await apiClient.RentadexAddTTSUsageAsync(body);

                RentadexUsage = new RentadexUsage
                {
                    TotalSecondsRemaining = response.Usage.TotalSecondsRemaining,
                    TotalSeconds = response.Usage.TotalSeconds
                };
                Debug.Log(
                    $"API: UpdateRentadexTTSUsage success. seconds:{body.Seconds} characters:{body.Characters} " +
                    $"totalSecondsRemaining: {response.Usage.TotalSecondsRemaining}");
                return response;
            });
        }

        /// <summary>
        /// Executes the given operation with exception handling.
        /// </summary>
        /// <typeparam name="T">The type of the operation result.</typeparam>
        /// <param name="operation">The operation to execute.</param>
        /// <returns>A task representing the asynchronous operation.</returns>
        public static async Task<T> ExecuteWithExceptionHandling<T>(Func<Task<T>> operation)
        {
            try
            {
                // Reset 401 Unauthorized access warning flag
                UnauthorizedAccess = false;

                return await operation();
            }
            catch (ApiException<UnauthorizedError> e)
            {
                Debug.LogWarning(e);
                UnauthorizedAccess = true;
            }
            catch (ApiException<UsageExceededError> e)
            {
                Debug.LogWarning(e);
                OnRentadexUsageExceeded?.Invoke();
            }
            catch (ApiException e)
            {
                Debug.LogWarning(e);
                OnRentadexApiError?.Invoke(e);
            }
            catch (Exception e)
            {
                OnException?.Invoke(e.Message);
                Debug.LogWarning(e);
            }

            // The caller cannot tell a failed call from a legitimate default value. For example,
            // DeleteCharacter returns 0 on failure.
            return default;
        }

        public delegate void OpenURL(string url, UnityAction closeCallback);

        public static async Task LogInByWebView(OpenURL openURL, Action<object> responseCallback = null)
        {
            if (isLoggingIn)
                throw new InvalidOperationException("Failed to log in: logging in is already in-progress!");
            isLoggingIn = true;

            // The maximum wait and the poll interval are in milliseconds, as the timeout message
            // divides by 1000.
            int maxLoginTime = MireVioUser.maxLoginTime;
            int checkInterval = MireVioUser.checkInterval;

            try
            {
                UnityWebRequest loginRequest = MireVioWebRequests.CreateRequestForUserAuthorization(isPermanentLogin);
                OAuthDeviceCodeResponse response;

                try
                {
                    response = await loginRequest.SendAsync<OAuthDeviceCodeResponse>(NetworkErrorBehaviour.AlwaysRetry);
                }
                finally
                {
                    // The request is disposed even if sending throws.
                    loginRequest.FullyDispose();
                }

                responseCallback?.Invoke(response);

                if (response != null)
                {
                    bool isCancel = false;

                    // Closing the web view before login completes cancels polling. A close that
                    // happens after a successful login has no effect.
                    UnityEngine.Events.UnityAction closeCallback = () =>
                    {
                        if (!IsLoggedIn)
                        {
                            isCancel = true;
                            isLoggingIn = false;
                        }
                    };

                    openURL(response.verification_uri_complete, closeCallback);

                    // Waits one interval before the first poll, giving the user time to open the
                    // page.
                    await Task.Delay(checkInterval);

                    int awaitedTime = checkInterval;

                    while (!isCancel && isLoggingIn && awaitedTime <= maxLoginTime)
                    {
                        UnityWebRequest isDoneRequest =
                            MireVioWebRequests.CreateRequestToCheckDeviceCode(response.device_code);
                        // The delay starts before the poll, so each iteration lasts about one
                        // interval including request time.
                        Task delay = Task.Delay(checkInterval);

                        AccessTokenResponse accessTokenResponse;

                        try
                        {
                            // Ignore means a pending or failed poll yields null and the loop
                            // continues. The request timeout equals the poll interval.
                            accessTokenResponse = await isDoneRequest
                                .SendAsync<AccessTokenResponse>(NetworkErrorBehaviour.Ignore, checkInterval);
                        }
                        finally
                        {
                            isDoneRequest.FullyDispose();
                        }

                        if (accessTokenResponse != null && !string.IsNullOrEmpty(accessTokenResponse.access_token))
                        {
                            var user =
                                await MireVioWebRequests.SendRequestToGetUserData(accessTokenResponse.access_token);
                            if (user == null)
                                Debug.LogError("cant get user data");
                            // If the user data request fails, the null is only logged, and the
                            // next line dereferences it. The resulting exception is handled by the
                            // outer catch.
                            ReLogInImmediate(accessTokenResponse.access_token,
                                user.id,
                                user.username,
                                user.displayName,
                                accessTokenResponse.expires_in, //seconds
                                false,
                                isPermanentLogin ? accessTokenResponse.refresh_token : ""
                            );

                            isLoggingIn = false;
                            responseCallback?.Invoke(accessTokenResponse);
                            OnLoginSucceeded?.Invoke();

                            break;
                        }

                        await delay;
                        awaitedTime += checkInterval;
                    }

                    // This exception is thrown both when the maximum wait is exceeded and when the
                    // user closes the view, so both paths fire OnLoginFailed.
                    if (!IsLoggedIn)
                        throw new TimeoutException("Login wait time exceed the maximum of " +
                                               (maxLoginTime / 1000f).ToString("F2") + "sec!");
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                OnLoginFailed?.Invoke();
                throw;
            }
            finally
            {
                isLoggingIn = false;
            }
        }

        #region CharactersAndAvatars

        public static Dictionary<string, string> RentaDexcenes = new Dictionary<string, string>()
        {
            { "Uncle Rabbit", "Uncle Rabbit" },
            { "Little Inu", "Little Inu" },
            { "Android Andi", "Andi" }
        };

        /// <summary>
        /// setter will fire DMA when set
        /// </summary>
        internal static ObservableCollection<RentadexCharacters> _RentadexCharacters =
            new ObservableCollection<RentadexCharacters>();

        private static void OnListChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.LaunchCustomCharacter, null);
        }

        public static string GetSceneKey()
        {
            return "CustomizationTemplate";
        }

        private static ObservableCollection<RentadexCharacters> UserCharacters
        {
            set
            {
                _RentadexCharacters = value;
                RentadexDMAIPC.instance?.IpcSendMessage(IpcMessage.LaunchCustomCharacter, null);
                // The handler is attached to the new collection only. The old collection keeps its
                // own subscription.
                _RentadexCharacters.CollectionChanged += OnListChanged;
            }
            get
            {
                return _RentadexCharacters;
            }
        }

        public static RentadexCharacters[] CustomCharacters
        {
            get
            {
                // Signed-out users always get an empty array, even if characters are still cached.
                if (AccessToken == null)
                    return new RentadexCharacters[0];
                return UserCharacters.ToArray();
            }
        }

        /// <summary>
        /// Sends a request to create a new character.
        /// </summary>
        /// <param name="name">The name of the character.</param>
        /// <param name="desc">The description of the character.</param>
        /// <param name="style">The language style of the character.</param>
        /// <param name="envId">The environment ID associated with the character.</param>
        /// <param name="modelId">The ID of the model associated with the character.</param>
        /// <param name="pronouns">The pronouns of the character.</param>
        /// <param name="documentId">The ID of the document associated with the character (optional).</param>
        /// <returns>A task representing the asynchronous request to create the character.</returns>
        public static async Task<RentadexCharactersCreateCharacterResponse> CreateCharacter(string name, string desc,
            LanguageStyle style, string envId, double modelId, RentadexCharactersPronouns pronouns,
            double documentId = -1, double avatarId = -1)
        {
            var characterBody = new RentadexCharactersCreateCharacterBody
            {
                Name = name,
                Description = desc,
                Pronouns = (RentadexCharactersCreateCharacterBodyPronouns)pronouns,
                SceneId = modelId.ToString(),
                Voice = new Voice
                {
                    LanguageTag = style.languageTag,
                    VoiceName = style.voiceName,
                    SpeakingStyle = style.speakingStyle,
                    Pitch = style.pitch,
                    Rate = style.rate,
                },
                EnvironmentID = envId
            };
            // A negative documentId means the character is created with no document. A negative
            // avatarId leaves Avatar_id unset.
            if (documentId >= 0) characterBody.Documents = new List<double>() { documentId };
            if (avatarId > -1) characterBody.Avatar_id = avatarId;

            return await CreateCharacter(characterBody);
        }

        private static async Task<RentadexCharactersCreateCharacterResponse> CreateCharacter(
            RentadexCharactersCreateCharacterBody body)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                RentadexCharactersCreateCharacterResponse response =
                    await new ApiClient(GetRentadexClient()).RentadexCharactersCreateCharacterAsync(body);
                RentadexCharacters fensadex = new RentadexCharacters
                {
                    Id = response.Id,
                    Name = response.Name,
                    SceneId = response.SceneId,
                    Pronouns = (RentadexCharactersPronouns)response.Pronouns,
                    Description = response.Description,
                    Voice = response.Voice,
                    Documents = response.Documents,
                    EnvironmentID = response.EnvironmentID,
                    Avatar_id = response.Avatar_id
                };
                // An empty list is replaced instead of appended to, so adding the first character
                // also sends LaunchCustomCharacter through the setter.
                if (UserCharacters.Count > 0)
                {
                    UserCharacters.Add(fensadex);
                }
                else
                {
                    UserCharacters = new ObservableCollection<RentadexCharacters>() { fensadex };
                }

                return response;
            });
        }

        public static double[] GetAllCustomCharacterIDs
        {
            get
            {
                return UserCharacters.Select(x => x.Id).ToArray();
            }
        }

        public static Persona GetPersona(RentadexCharacters customCharacter)
        {
            if (customCharacter == null) return null;

            string name = customCharacter.Name;
            string description = customCharacter.Description;

            // Unknown pronoun values fall back to they/them.
            string pronouns = "they/them";
            switch (customCharacter.Pronouns)
            {
                case RentadexCharactersPronouns.HE:
                    pronouns = "he/him";
                    break;
                case RentadexCharactersPronouns.SHE:
                    pronouns = "she/her";
                    break;
                case RentadexCharactersPronouns.THEY:
                    pronouns = "they/them";
                    break;
                default:
                    pronouns = "they/them";
                    break;
            }
            string systemInstructions =
                "Whenever possible, think and act like " + description + ". Your name is " + name +
                ". Your pronouns are " + pronouns + ".";

            var persona = new Persona
            {
                systemInstructionCustomizable = systemInstructions,
            };
            // Only an English language style is registered, built from the character's stored
            // voice.
            LanguageStyle languageStyle = new LanguageStyle(customCharacter.Voice);
            persona.languageStyles = new LanguageStyleDict
            {
                { global::Language.English, languageStyle }
            };
            return persona;
        }

        /// <summary>
        /// Sends a request to Character by id to the Rentadex user.
        /// </summary>
        /// <param name="id">The ID of the Character.</param>
        /// <returns>A task representing the asynchronous request to Character STT usage.</returns>
        public static async Task<RentadexCharacters> GetFensadexCharacter(double id)
        {
            // The fetched character is discarded. The lookup below searches only the local list,
            // so it returns null if the character was never cached.
            await GetCharacter(id);

            return Array.Find(UserCharacters.ToArray(), element => element.Id == id);
        }

        /// <summary>
        /// check if a character is valid
        /// </summary>
        /// <param name="id"></param>
        public static bool isCustomCharacterValid(double id)
        {
            return GetCharacterById(id) != null;
        }

        /// <summary>
        /// check if a character is in the supported list
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool isPresetCharacter(string name)
        {
            //check if the key exist
            return RentaDexcenes.ContainsKey(name);
        }

        public static RentadexCharacters GetCharacter(string name)
        {
            var character = Array.Find(UserCharacters.ToArray(), element => element.Name == name);

            return character;
        }

        public static RentadexCharacters GetCharacterById(double id)
        {
            var character = Array.Find(UserCharacters.ToArray(), element => element.Id == id);

            return character;
        }

        /// <summary>
        /// Gets the document ID (maximum 1) from a character by id.
        /// Returns -1 if there are no documents associated with the character.
        /// </summary>
        /// <param name="characterId">The ID of the character.</param>
        /// <returns>The document ID if found, otherwise -1.</returns>
        public static double GetDocIDByCharacterId(double characterId)
        {
            return GetDocIDByCharacter(GetCharacterById(characterId));
        }

        /// <summary>
        /// Only the first document is returned. The result is -1 when the character is null or has
        /// no documents.
        /// </summary>
        public static double GetDocIDByCharacter(RentadexCharacters character)
        {
            var docs = character?.Documents;
            if (docs != null && docs.Count > 0)
            {
                foreach (var doc in docs)
                {
                    return doc.Id;
                }
            }

            return -1;
        }

        /// <summary>
        /// Sends a request to retrieve a Character by ID and add it to the collection
        /// </summary>
        /// <param name="id">The ID of the Character.</param>
        /// <returns>A task representing the asynchronous request to Character STT usage.</returns>
        private static async Task<RentadexCharactersGetCharacterResponse> GetCharacter(double id)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                RentadexCharactersGetCharacterResponse response =
                    await new ApiClient(GetRentadexClient()).RentadexCharactersGetCharacterAsync(id);
                
                return response;
            });
        }

        /// <summary>
        /// Sends a request to delete a Character by ID.
        /// </summary>
        /// <param name="id">The ID of the Character to delete.</param>
        /// <returns>A task representing the asynchronous request to Character STT usage.</returns>
        public static async Task<double> DeleteCharacter(double id)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var apiClient = new ApiClient(GetRentadexClient());

                var response = await apiClient.RentadexCharactersDeleteCharacterAsync(id);
                
                // The local list is updated only after the server delete succeeds. A failed delete
                // throws before this point and leaves the list unchanged.
                int index = Array.FindIndex(UserCharacters.ToArray(), element => element.Id == id);
                if (index >= 0)
                {
                    UserCharacters.RemoveAt(index);
                }
                else
                {
                    Debug.LogError("Cant find index that is deleted " + index);
                }

                return response;
            });
        }

        /// <summary>
        /// Sends a request to update the document of a Character.
        /// </summary>
        /// <param name="characterId">The ID of the character.</param>
        /// <param name="documentId">The ID of the document to update associate with the character. If declared the character will remove the doc association.</param>
        /// <returns>A task representing the asynchronous request to update a Character with fragments.</returns>
        public static async Task<RentadexCharactersUpdateCharacterResponse> UpdateCharacterDocument(double characterId,
            double documentId = -1)
        {
            var character = GetCharacterById(characterId);
            if (character == null) return null;
            var body = new RentadexCharactersUpdateCharacterBody
            {
                Name = character.Name,
                Description = character.Description,
                SceneId = character.SceneId,
                Pronouns = (RentadexCharactersUpdateCharacterBodyPronouns)character.Pronouns,
                Voice = character.Voice,
                Avatar_id = character.Avatar_id,
                EnvironmentID = character.EnvironmentID

            };
            // A negative documentId sends an empty list, which removes all document links from the
            // character.
            if (documentId >= 0) body.Documents = new List<double>() { documentId };
            else body.Documents = new List<double>();

            return await UpdateCharacter(body, characterId);
        }
        /// <summary>
        /// update a character with the given avatar
        /// </summary>
        /// <param name="characterId"></param>
        /// <param name="avatartId"></param>
        /// <returns></returns>
        public static async Task<RentadexCharactersUpdateCharacterResponse> UpdateCharacterAvatarID(double characterId,
            double avatartId = -1)
        {
            var character = GetCharacterById(characterId);
            if (character == null) return null;
            // Avatar_id is not copied from the existing character. A negative avatartId sends the
            // update without an avatar.
            var body = new RentadexCharactersUpdateCharacterBody
            {
                Name = character.Name,
                Description = character.Description,
                SceneId = character.SceneId,
                Pronouns = (RentadexCharactersUpdateCharacterBodyPronouns)character.Pronouns,
                Voice = character.Voice,
                Documents = character.Documents?.Select(d => d.Id).ToList(),
                EnvironmentID = character.EnvironmentID

            };
            if (avatartId > -1) body.Avatar_id = avatartId;
            return await UpdateCharacter(body, characterId);
        }
        /// <summary>
        /// Sends a request to update a character. Make sure to call getCharacter before calling this if you
        /// want to keep existing property values.
        /// </summary>
        /// <param name="name">The name of the character.</param>
        /// <param name="desc">The description of the character.</param>
        /// <param name="style">The language style of the character.</param>
        /// <param name="envId">The environment ID associated with the character.</param>
        /// <param name="id">The ID of the character.</param>
        /// <param name="modelId">The ID of the model associated with the character.</param>
        /// <param name="pronouns">The pronouns of the character.</param>
        /// <param name="documentId">The ID of the document associated with the character (optional).</param>
        /// <returns>A task representing the asynchronous request to update the character.</returns>
        public static async Task<RentadexCharactersUpdateCharacterResponse> UpdateCharacter(string name, string desc,
            LanguageStyle style, string envId, double id, double modelid, RentadexCharactersPronouns pronouns,
            double documentId = -1, double avatartId = -1)
        {
            var body = new RentadexCharactersUpdateCharacterBody
            {
                Name = name,
                Description = desc,
                SceneId = modelid.ToString(),
                Pronouns = (RentadexCharactersUpdateCharacterBodyPronouns)pronouns,
                Voice = new Voice
                {
                    LanguageTag = style.languageTag,
                    VoiceName = style.voiceName,
                    SpeakingStyle = style.speakingStyle,
                    Pitch = style.pitch,
                    Rate = style.rate,
                },
                EnvironmentID = envId
            };
            // As in UpdateCharacterDocument, a negative documentId clears the document links
            // rather than keeping them.
            if (documentId >= 0)
                body.Documents = new List<double>() { documentId };
            else
                body.Documents = new List<double>();
            if (avatartId > -1)
            {
                body.Avatar_id = avatartId;
                Debug.Log($"update avatar id {body.Avatar_id.Value}");
            }
            else Debug.Log("clear avatar id");

            return await UpdateCharacter(body, id);
        }

        private static async Task<RentadexCharactersUpdateCharacterResponse> UpdateCharacter(
            RentadexCharactersUpdateCharacterBody body, double id)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                RentadexCharactersUpdateCharacterResponse response =
                    await new ApiClient(GetRentadexClient()).RentadexCharactersUpdateCharacterAsync(body, id);
                // The index is found after the server call returns. A character that is missing
                // locally is appended.
                int index = Array.FindIndex(UserCharacters.ToArray(), element => element.Id == id);
                RentadexCharacters fensadex = new RentadexCharacters
                {
                    Name = response.Name,
                    Id = response.Id,
                    SceneId = response.SceneId,
                    EnvironmentID = response.EnvironmentID,
                    Pronouns = (RentadexCharactersPronouns)response.Pronouns,
                    Description = response.Description,
                    Voice = response.Voice,
                    Avatar_id = response.Avatar_id,
                };
                // Documents are rebuilt from the request body, not the response, and only the
                // first id is kept.
                if (body.Documents != null && body.Documents.Count > 0)
                {
                    fensadex.Documents = new List<Documents>() { new Documents() { Id = body.Documents.FirstOrDefault() } };
                }

                if (index < 0)
                {
                    UserCharacters.Add(fensadex);
                }
                else
                {
                    UserCharacters[index] = fensadex;
                }

                return response;
            });
        }

        #endregion

        #region Models

        /// <summary>
        /// Sends a request to create a model that is used for lipsync
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public static async Task<RentadexModelsCreateResponse> ModelsCreate(RentadexModelsCreateBody body)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var client = GetRentadexClient();
                var apiClient = new ApiClient(client);

                return await apiClient.RentadexModelsCreateAsync(body);
            });
        }

        /// <summary>
        /// Get the configuration of a model registered under the given Model ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task<RentadexModelsReadResponse> ModelsRead(int id)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var client = GetRentadexClient();
                var apiClient = new ApiClient(client);

                return await apiClient.RentadexModelsReadAsync(id);
            });
        }
        /// <summary>
        /// Update the configuration of a model registered under the given Model ID.
        /// Please make sure to call the read first to retrieve existing avlue and assign to the update body if
        /// you want to preserve some values
        /// </summary>
        /// <param name="body"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task<RentadexModelsUpdateResponse> ModelsUpdate(RentadexModelsUpdateBody body, int id)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var client = GetRentadexClient();
                var apiClient = new ApiClient(client);
                return await apiClient.RentadexModelsUpdateAsync(body, id);
            });
        }
        /// <summary>
        /// Delete a model registered under the Model ID
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static async Task<RentadexModelsDeleteResponse?> ModelsDelete(int id)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var client = GetRentadexClient();
                var apiClient = new ApiClient(client);

                return await apiClient.RentadexModelsDeleteAsync(id);
            });
        }

        /// <summary>
        /// Gets the models of the current user
        /// </summary>
        /// <returns></returns>
        public static async Task<List<Anonymous2>> GetModels()
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var client = GetRentadexClient();
                var apiClient = new ApiClient(client);

                return await apiClient.RentadexModelsGetByUserAsync(UserId) as List<Anonymous2>;
            });
        }

        public static IDictionary<string, ICollection<Anonymous5>> GetDic(
            Dictionary<string, List<AnimationSetting>> aniSetDic)
        {
            IDictionary<string, ICollection<Anonymous5>> newDic =
                new Dictionary<string, ICollection<Anonymous5>>();

            // A null or empty settings map is replaced by the default animations before
            // conversion.
            if (aniSetDic == null || aniSetDic.Count == 0)
            {
                aniSetDic = AvatarSettingAPI.DefaultSettings.Animations;
            }

            foreach (var item in aniSetDic)
            {
                List<Anonymous5> list = new List<Anonymous5>();
                foreach (var ani in item.Value)
                {
                    list.Add(new Anonymous5 { Name = ani.Name, Intensity = ani.Intensity, Frequency = ani.Frequency });
                }

                // Add throws on a duplicate key. Only keys from the source dictionary are used, so
                // duplicates cannot arise from it.
                newDic.Add(item.Key, list);
            }

            return newDic;
        }

        public static Dictionary<string, List<AnimationSetting>> GetASDic(
            IDictionary<string, ICollection<Anonymous5>> aniSetDic)
        {
            Dictionary<string, List<AnimationSetting>> newDic = new Dictionary<string, List<AnimationSetting>>();

            if (aniSetDic == null || aniSetDic.Count == 0)
            {
                // A null or empty input returns a copy of the default animations.
                return AvatarSettingAPI.DefaultSettings.Animations;
            }

            foreach (var item in aniSetDic)
            {
                List<AnimationSetting> list = new List<AnimationSetting>();
                foreach (var ani in item.Value)
                {
                    list.Add(new AnimationSetting { Name = ani.Name, Intensity = ani.Intensity, Frequency = ani.Frequency });
                }

                newDic.Add(item.Key, list);
            }

            return newDic;
        }

        /// <summary>
        /// Upload a graphql file to the server and store it along with the configuration user has set
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public static async Task<RentadexModelsUploadResponse> ModelsUpload(RentadexModelsUploadBody body)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var client = GetRentadexClient();
                var apiClient = new ApiClient(client);

                return await apiClient.RentadexModelsUploadAsync(body);
            });
        }

        #endregion

        /// <summary>
        /// method to create or update ModelA
        /// </summary>
        /// <param name="rpmId"></param>
        /// <param name="customName"></param>
        /// <param name="avatarSettings"></param>
        /// <returns>model id on success, -1 on falure</returns>
        public static async Task<double> CreateOrUpdateRPM(string rpmId, string customName,
            AvatarSettings avatarSettings, int avatarId = -1)
        {
            // A non-negative avatarId updates the existing model. Otherwise a new model is created
            // with rpmId as its Url.
            if (avatarId > -1)
            {
                //Update avatar
                RentadexModelsUpdateResponse response = await ModelsUpdate(new RentadexModelsUpdateBody()
                {
                    Name = customName,
                    Scale = avatarSettings.Scale,
                    ArmSpacing = avatarSettings.ArmSpacing,
                    LegSpacing = avatarSettings.LegSpacing,
                    RootHeight = avatarSettings.RootHeight,
                    Animations = GetDic(avatarSettings.Animations)
                }, avatarId);
                // A failed update returns null here, which is answered with -1.
                return response?.Id ?? -1;
            }

            //Post a new avatar
            RentadexModelsCreateResponse response1 = await ModelsCreate(new RentadexModelsCreateBody
            {
                Name = customName,
                Url = rpmId,
                Scale = avatarSettings.Scale,
                ArmSpacing = avatarSettings.ArmSpacing,
                LegSpacing = avatarSettings.LegSpacing,
                RootHeight = avatarSettings.RootHeight,
                Animations = GetDic(avatarSettings.Animations)
            });
            return response1?.Id ?? -1;
        }

        #region RPM

        /// <summary>
        /// Save RPM id and token to user account
        /// </summary>
        /// <param name="id"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        /// 
        public static async Task<UserUpdateRpmIDResponse?> UserUpdateRpmID(string id, string token)
        {
            return await ExecuteWithExceptionHandling(async () =>
            {
                var client = GetRentadexClient();
                var apiClient = new ApiClient(client);


                var rep = await apiClient.UserUpdateRpmIDAsync(new UserUpdateRpmIDBody { Id = id, Token = token });
                // The local RPM values change only after the server accepts the update.
                _rpmId = id;
                _rpmToken = token;
                return rep;
            });
        }

        public static void ClearLocalRpmIDToken()
        {
            _rpmToken = _rpmId = "";
        }

        #endregion
    }
}
