/*
 * Connects the avatar SDK's sign-in with the Rentadex user account. LoadSession builds a
 * UserSession from the id and token stored on Blocks.RentadexUser, hands it to AuthManager and
 * shows it in the profile UI. SaveSession writes a session back to that user. While the component
 * is enabled, a sign-out from the profile UI calls AuthManager.Logout, and AuthManager's
 * OnSignedOut event clears the locally held id and token and the profile display.
 */
using System;
using System.Threading.Tasks;
using ReadyPlayerMe;
using ReadyPlayerMe.AvatarCreator;
using ReadyPlayerMe.Core;
using UnityEngine;

namespace MireVio.Rentadex.Customization
{
    public class RPMProfileManager : MonoBehaviour
    {
        private const string TAG = "RPMProfileManager";
        private const string TOKEN_KEY = "RPM USER TOKEN";
        [SerializeField]
        private ProfileUI profileUI;
        
        private void OnEnable()
        {
            // Handlers are added here and removed in OnDisable as a pair, so a disabled component
            // leaves neither event attached.
            profileUI.SignedOut += AuthManager.Logout;
            AuthManager.OnSignedOut += DeleteSession;
        }

        private void OnDisable()
        {
            profileUI.SignedOut -= AuthManager.Logout;
            AuthManager.OnSignedOut -= DeleteSession;
        }

        /// <summary>
        /// Loads user session id and token from the Rentadex user and sets it.
        /// </summary>
        /// <returns>True if session is loaded successfully.</returns>
        public bool LoadSession()
        {
             // Both id and token must be non-empty; the id check also guarantees that
             // SetProfileData has a first character to read.
             if (string.IsNullOrEmpty(Blocks.RentadexUser.RpmId) || string.IsNullOrEmpty(Blocks.RentadexUser.RpmToken))
             {
                 SDKLogger.Log(TAG, "RPM id or token is missing via Rentadex API");
                 return false;
             }

             var rpmId = Blocks.RentadexUser.RpmId;
            var rpmToken = Blocks.RentadexUser.RpmToken;

            var userSession = new UserSession { Id = rpmId, Token = rpmToken };
            AuthManager.SetUser(userSession);
            SetProfileData(userSession);
             SDKLogger.Log(TAG, "Loaded session from Rentadex API");
             return true;
        }
        
        /// <summary>
        /// Saves user session id and token to the Rentadex user.
        /// </summary>
        /// <param name="userSession">User session instance to save.</param>
        public async Task SaveSession(UserSession userSession)
        {
            await Blocks.RentadexUser.UserUpdateRpmID(userSession.Id, userSession.Token);
            SDKLogger.Log(TAG, "Saved session");
        }

        private void SetProfileData(UserSession userSession)
        {
            // The second argument is the id's first character in upper case; for example, id
            // "abc123" gives "A".
            profileUI.SetProfileData(userSession.Id, char.ToUpperInvariant(userSession.Id[0]).ToString());
        }

        private async void DeleteSession()
        {
            Blocks.RentadexUser.ClearLocalRpmIDToken();

            
            profileUI.ClearProfile();
        }
    }
}
