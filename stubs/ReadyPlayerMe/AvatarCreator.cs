// Stand-in for Ready Player Me's Avatar Creator package (not its code): the sign-in state, an
// anonymous sign-in that gives a user session with a new id and token, and avatar requests that
// answer without the service (metadata holds the id; a save gives the avatar's id).
using System;
using System.Threading.Tasks;
using ReadyPlayerMe.Core;

namespace ReadyPlayerMe.AvatarCreator
{
    public struct UserSession
    {
        public string Id;
        public string Token;
    }

    public struct AvatarProperties
    {
        public string Id;
        public string Partner;
        public OutfitGender Gender;
        public BodyType BodyType;
    }

    public static class AuthManager
    {
        public static UserSession UserSession { get; private set; }
        public static bool IsSignedIn { get; private set; }
        public static bool IsSignedInAnonymously { get; private set; }

        public static event Action OnSignedOut;
        public static event Action<UserSession> OnSessionRefreshed;

        public static Task LoginAsAnonymous()
        {
            UserSession = new UserSession { Id = NewId(), Token = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N") };
            IsSignedInAnonymously = true;
            return Task.CompletedTask;
        }

        public static void SetUser(UserSession session)
        {
            UserSession = session;
            IsSignedIn = true;
        }

        public static void Logout()
        {
            UserSession = default;
            IsSignedIn = IsSignedInAnonymously = false;
            OnSignedOut?.Invoke();
        }

        /// <summary>Ids have the service's form: 24 hex digits.</summary>
        internal static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 24);
    }

    public class AvatarAPIRequests
    {
        public Task<AvatarProperties> GetAvatarMetadata(string avatarId)
            => Task.FromResult(new AvatarProperties
            {
                Id = avatarId, Partner = CoreSettingsHandler.CoreSettings.Subdomain, Gender = OutfitGender.Neutral, BodyType = BodyType.FullBody
            });

        /// <summary>Saves the avatar and gives its id; an avatar without an id (no draft was made) is created.</summary>
        public Task<string> SaveAvatar(string avatarId)
            => Task.FromResult(string.IsNullOrEmpty(avatarId) ? AuthManager.NewId() : avatarId);

        public Task DeleteAvatar(string avatarId) => Task.CompletedTask;
    }
}
