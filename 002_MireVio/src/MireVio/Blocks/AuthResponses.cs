using System;

namespace MireVio.Blocks
{
    /// <summary>
    /// Answer to the device-code request: the user opens verification_uri_complete (or enters
    /// user_code) while the app polls the token endpoint with device_code.
    /// </summary>
    [Serializable]
    public class OAuthDeviceCodeResponse
    {
        public string device_code;
        public string user_code;
        public string verification_uri_complete;
    }

    /// <summary>
    /// Token answer to a device-code poll. refresh_token comes only when offline_access was asked
    /// for; expires_in is in seconds.
    /// </summary>
    [Serializable]
    public class AccessTokenResponse
    {
        public string access_token;
        public string refresh_token;
        public int expires_in;
    }

    /// <summary>
    /// Token answer to a refresh_token grant; expires_in is in seconds.
    /// </summary>
    [Serializable]
    public class RefreshTokenResponse
    {
        public string access_token;
        public int expires_in;
    }

    /// <summary>
    /// The signed-in user as the userinfo endpoint describes them.
    /// </summary>
    [Serializable]
    public class UserDataResponse
    {
        public int id;
        public string username;
        public string displayName;
    }
}
