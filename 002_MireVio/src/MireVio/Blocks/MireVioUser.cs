using System;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;

namespace MireVio.Blocks
{
    /// <summary>
    /// The signed-in session of the sign-in service, kept in PlayerPrefs so it outlives the app.
    /// All members are static; product user classes derive from it to add their own calls.
    /// </summary>
    public class MireVioUser
    {
        private const string ACCESS_TOKEN_KEY = "MireVioUser.AccessToken";
        private const string REFRESH_TOKEN_KEY = "MireVioUser.RefreshToken";
        private const string USER_ID_KEY = "MireVioUser.UserId";
        private const string USERNAME_KEY = "MireVioUser.Username";
        private const string DISPLAY_NAME_KEY = "MireVioUser.DisplayName";
        private const string LOGIN_TIME_KEY = "MireVioUser.LoginTime";
        private const string EXPIRES_IN_KEY = "MireVioUser.ExpiresIn";
        private const string PERMANENT_LOGIN_KEY = "MireVioUser.PermanentLogin";

        public static event Action onLoginSucceeded;
        public static event Action onLoginFailed;
        public static event Action onLogout;

        /// <summary>
        /// True while a device-code login is polling; clearing it stops the polling.
        /// </summary>
        public static bool isLoggingIn = false;

        /// <summary>Longest wait for the user to approve a login, in milliseconds.</summary>
        public static int maxLoginTime = 600000;

        /// <summary>Time between two device-code polls, in milliseconds.</summary>
        public static int checkInterval = 5000;

        /// <summary>Null when no one is signed in.</summary>
        public static string AccessToken => GetStored(ACCESS_TOKEN_KEY);

        /// <summary>
        /// Set only for a permanent login; setting null or "" forgets it.
        /// </summary>
        public static string RefreshToken
        {
            get => GetStored(REFRESH_TOKEN_KEY);
            set
            {
                Store(REFRESH_TOKEN_KEY, value);
                PlayerPrefs.Save();
            }
        }

        public static int UserId => PlayerPrefs.GetInt(USER_ID_KEY, 0);
        public static string Username => GetStored(USERNAME_KEY);
        public static string DisplayName => GetStored(DISPLAY_NAME_KEY);

        public static bool IsLoggedIn => AccessToken != null && !IsSessionExpired;

        /// <summary>
        /// True when there is no access token or its lifetime (expires_in from the login time)
        /// has passed.
        /// </summary>
        public static bool IsSessionExpired =>
            AccessToken == null || IsTokenExpired(LOGIN_TIME_KEY, PlayerPrefs.GetInt(EXPIRES_IN_KEY, 0) / 60f);

        public static bool IsRefreshable => RefreshToken != null;

        /// <summary>
        /// A permanent login asks for a refresh token, so an expired session can be renewed
        /// without the user.
        /// </summary>
        public static bool isPermanentLogin
        {
            get => PlayerPrefs.GetInt(PERMANENT_LOGIN_KEY, 0) == 1;
            set
            {
                PlayerPrefs.SetInt(PERMANENT_LOGIN_KEY, value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Logs in by the device-code flow in the system browser: the same flow as the web view's,
        /// with the verification page opened by Application.OpenURL.
        /// </summary>
        public static Task LogIn(Action<object> responseCallback = null)
        {
            return RentadexUser.LogInByWebView((url, closeCallback) => Application.OpenURL(url), responseCallback);
        }

        /// <summary>
        /// Stores a session at once: the tokens, the user and the expiry (expiresIn seconds from
        /// now). Unless silent, onLoginSucceeded is raised; a failing subscriber is logged so it
        /// cannot undo the stored session.
        /// </summary>
        public static void ReLogInImmediate(string accessToken, int userId, string username, string displayName,
            int expiresIn, bool silent, string refreshToken)
        {
            Store(ACCESS_TOKEN_KEY, accessToken);
            Store(REFRESH_TOKEN_KEY, refreshToken);
            Store(USERNAME_KEY, username);
            Store(DISPLAY_NAME_KEY, displayName);
            Store(LOGIN_TIME_KEY, GetTimeString());
            PlayerPrefs.SetInt(USER_ID_KEY, userId);
            PlayerPrefs.SetInt(EXPIRES_IN_KEY, expiresIn);
            PlayerPrefs.Save();

            if (silent || onLoginSucceeded == null)
                return;
            foreach (Action handler in onLoginSucceeded.GetInvocationList())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Forgets the session, tokens included, and raises onLogout.
        /// </summary>
        public static void LogOut()
        {
            foreach (string key in new[] { ACCESS_TOKEN_KEY, REFRESH_TOKEN_KEY, USER_ID_KEY, USERNAME_KEY,
                         DISPLAY_NAME_KEY, LOGIN_TIME_KEY, EXPIRES_IN_KEY })
            {
                PlayerPrefs.DeleteKey(key);
            }
            PlayerPrefs.Save();

            onLogout?.Invoke();
        }

        /// <summary>
        /// True when the time stored under timeKey (written by GetTimeString) is missing or more
        /// than lifetimeMinutes ago.
        /// </summary>
        public static bool IsTokenExpired(string timeKey, float lifetimeMinutes)
        {
            if (!DateTime.TryParse(PlayerPrefs.GetString(timeKey, ""), CultureInfo.InvariantCulture,
                    DateTimeStyles.RoundtripKind, out DateTime time))
                return true;

            return (DateTime.UtcNow - time).TotalMinutes >= lifetimeMinutes;
        }

        /// <summary>
        /// The current time as IsTokenExpired reads it back.
        /// </summary>
        public static string GetTimeString()
        {
            return DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
        }

        private static string GetStored(string key)
        {
            string value = PlayerPrefs.GetString(key, "");
            return value == "" ? null : value;
        }

        private static void Store(string key, string value)
        {
            if (string.IsNullOrEmpty(value))
                PlayerPrefs.DeleteKey(key);
            else
                PlayerPrefs.SetString(key, value);
        }
    }
}
