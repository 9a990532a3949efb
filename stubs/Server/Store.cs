// Stand-in for the backend's database (not its code): accounts, tokens, characters, documents with their
// fragments, models and files, in memory. Tests reach it with app.Services.GetRequiredService<Store>().
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace StandIn.Server
{
    public class Entitlement { public string Source, Type; }
    internal record Voice(string LanguageTag, string VoiceName, string SpeakingStyle, string Pitch, string Rate);
    internal record Animation(string Name, float Intensity, float Frequency);
    internal record StoredFile(byte[] Bytes, string ContentType);

    public class UserAccount
    {
        public int Id;
        public string Email, RpmId, RpmToken;
        public List<Entitlement> Entitlements = new();
        public double TotalSeconds, SecondsRemaining;
    }

    internal class Owned { public long Id; public UserAccount Owner; }
    internal class Character : Owned { public string Name, Description, SceneId, EnvironmentID, Pronouns; public Voice Voice; public List<long> Documents = new(); public long? AvatarId; }
    internal class Document : Owned { public string Body; public List<string> Fragments; }
    internal class Model : Owned
    {
        public string Name, Url, UploadHash, UpdatedAt, ModelType;
        public double FileSize;
        public float Scale = 1, ArmSpacing, LegSpacing, RootHeight;
        public Dictionary<string, List<Animation>> Animations;
    }

    class DeviceCode { public string Code, UserCode; public bool Offline; public DateTime Expires; public UserAccount Approved; }
    class Token { public UserAccount Account; public DateTime Expires; }

    /// <summary>Every member locks the store; endpoints lock it too while they read or change it.</summary>
    public class Store
    {
        public readonly ServerOptions Options;
        /// <summary>Test switch: while set, every /api, /auth/userinfo and /v1 request answers 401.</summary>
        public volatile bool Unauthorized;

        readonly Dictionary<string, UserAccount> accounts = new(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Token> accessTokens = new();
        readonly Dictionary<string, UserAccount> refreshTokens = new();
        internal readonly Dictionary<string, DeviceCode> DeviceCodes = new();
        internal readonly Dictionary<long, Character> Characters = new();
        internal readonly Dictionary<long, Document> Documents = new();
        internal readonly Dictionary<long, Model> Models = new();
        internal readonly Dictionary<string, StoredFile> Files = new();
        /// <summary>Upload key -> the model it is for and the form token that must come with the file.</summary>
        internal readonly Dictionary<string, (Model Model, string Token)> Uploads = new();
        /// <summary>Ids start above the small numbers that the remote config gives built-in models (1, 2, 3), as a shared
        /// database's ids would, so an uploaded model's id never names a built-in one.</summary>
        long lastId = 1000;

        public Store(ServerOptions options) { Options = options; }

        /// <summary>The account of email, made with the starting seconds and no entitlement on first use.</summary>
        public UserAccount AccountFor(string email)
        {
            lock (this)
            {
                if (!accounts.TryGetValue(email, out var a))
                    accounts[email] = a = new UserAccount { Id = accounts.Count + 1, Email = email, TotalSeconds = Options.StartingSeconds, SecondsRemaining = Options.StartingSeconds };
                return a;
            }
        }

        /// <summary>A paid entitlement, e.g. Grant(email, "CHARGEBEE", "RENTADEX_PLUS").</summary>
        public void Grant(string email, string source, string type)
        {
            lock (this) AccountFor(email).Entitlements.Add(new Entitlement { Source = source, Type = type });
        }

        public void SetRemainingSeconds(string email, double seconds)
        {
            lock (this) AccountFor(email).SecondsRemaining = seconds;
        }

        /// <summary>The account's access tokens expire now (answer 401); with refreshTokens, its refresh tokens stop working too.</summary>
        public void ExpireTokens(string email, bool refreshTokens = false)
        {
            lock (this)
            {
                var a = AccountFor(email);
                foreach (var t in accessTokens.Values.Where(t => t.Account == a)) t.Expires = DateTime.UtcNow.AddSeconds(-1);
                if (refreshTokens)
                    foreach (var key in this.refreshTokens.Where(p => p.Value == a).Select(p => p.Key).ToList()) this.refreshTokens.Remove(key);
            }
        }

        internal long NextId() => ++lastId;

        internal static string Random(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        internal string IssueAccessToken(UserAccount a)
        {
            string t = Random(24);
            accessTokens[t] = new Token { Account = a, Expires = DateTime.UtcNow.AddSeconds(Options.TokenLifetimeSeconds) };
            return t;
        }

        internal string IssueRefreshToken(UserAccount a)
        {
            string t = Random(32);
            refreshTokens[t] = a;
            return t;
        }

        /// <summary>Null for an unknown or expired token, or while the 401 switch is on.</summary>
        internal UserAccount AccountOfAccessToken(string token)
        {
            lock (this)
                return !Unauthorized && token != null && accessTokens.TryGetValue(token, out var t) && t.Expires > DateTime.UtcNow ? t.Account : null;
        }

        internal UserAccount AccountOfRefreshToken(string token) => token != null && refreshTokens.TryGetValue(token, out var a) ? a : null;

        internal T Find<T>(Dictionary<long, T> items, long id, UserAccount owner) where T : Owned
            => items.TryGetValue(id, out var x) && x.Owner == owner ? x : null;

        /// <summary>A document body as fragments: its paragraphs, long ones cut into sentences.</summary>
        internal static List<string> Fragment(string body)
        {
            var fragments = new List<string>();
            foreach (string paragraph in Regex.Split(body ?? "", @"\r?\n\s*\r?\n"))
            {
                string p = Regex.Replace(paragraph, @"\s+", " ").Trim();
                if (p.Length <= 200) fragments.Add(p);
                else fragments.AddRange(Regex.Split(p, @"(?<=[.!?])\s+"));
            }
            return fragments.Where(f => f.Length > 0).ToList();
        }

        internal object Usage(UserAccount a) => new { totalSecondsRemaining = a.SecondsRemaining, totalSeconds = a.TotalSeconds };
    }
}
