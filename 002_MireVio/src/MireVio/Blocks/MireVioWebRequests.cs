using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

namespace MireVio.Blocks
{
    /// <summary>
    /// The sign-in service's requests (OAuth device-code flow) and the server addresses.
    /// </summary>
    public static class MireVioWebRequests
    {
        private const string SERVERS_FILE = "servers.json";

        [Serializable]
        public class BlocksAPIServers
        {
            /// <summary>Base address of the app's API; its paths are under /api/.</summary>
            public string endpoint;
            /// <summary>Base address of the sign-in service (/oauth/..., /userinfo).</summary>
            public string authEndpoint;
            public string clientId;
        }

        private static BlocksAPIServers servers;

        /// <summary>
        /// Read once from the servers setting file in StreamingAssets.
        /// </summary>
        public static BlocksAPIServers Servers
        {
            get
            {
                if (servers == null)
                {
                    string path = Path.Combine(Application.streamingAssetsPath, SERVERS_FILE);
                    servers = JsonUtility.FromJson<BlocksAPIServers>(File.ReadAllText(path));
                }
                return servers;
            }
        }

        /// <summary>
        /// Asks for a device code. A permanent login also asks for offline_access, so the token
        /// answer carries a refresh token.
        /// </summary>
        public static UnityWebRequest CreateRequestForUserAuthorization(bool permanent)
        {
            WWWForm webForm = new WWWForm();
            webForm.AddField("client_id", Servers.clientId);
            webForm.AddField("scope", permanent ? "openid profile offline_access" : "openid profile");
            return CreateFormRequest("/oauth/device/code", webForm);
        }

        /// <summary>
        /// Polls for the tokens of a device code; the service answers 400 authorization_pending
        /// until the user has approved it.
        /// </summary>
        public static UnityWebRequest CreateRequestToCheckDeviceCode(string device_code)
        {
            WWWForm webForm = new WWWForm();
            webForm.AddField("grant_type", "urn:ietf:params:oauth:grant-type:device_code");
            webForm.AddField("device_code", device_code);
            webForm.AddField("client_id", Servers.clientId);
            return CreateFormRequest("/oauth/token", webForm);
        }

        /// <summary>
        /// Gets the user that the access token belongs to, or null when the request fails.
        /// </summary>
        public static async Task<UserDataResponse> SendRequestToGetUserData(string access_token)
        {
            UnityWebRequest request = UnityWebRequest.Get(Servers.authEndpoint + "/userinfo");
            request.SetRequestHeader("Authorization", "Bearer " + access_token);
            try
            {
                return await request.SendAsync<UserDataResponse>(NetworkErrorBehaviour.Ignore);
            }
            finally
            {
                request.FullyDispose();
            }
        }

        private static UnityWebRequest CreateFormRequest(string path, WWWForm webForm)
        {
            var webRequest = UnityWebRequest.Post(Servers.authEndpoint + path, webForm);
            webRequest.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return webRequest;
        }
    }
}
