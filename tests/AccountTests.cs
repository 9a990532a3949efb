/*
 * Signs in, refreshes sessions and reads account usage, with each test driving the app against the
 * test server that ServerTest provides. A test calls Start, works the UI with "click" and "show"
 * commands through Run, reads the visible text through Screen, and waits with Engine.RunUntil
 * inside Assert.True. Server state is set up beforehand through Store: grants, remaining seconds,
 * expired tokens and unauthorized replies. Results are checked both in the screen text and in the
 * static MireVioUser and RentadexUser state.
 */
using MireVio.Blocks;
using StandIn;
using StandIn.Server;
using Xunit;

namespace Tests
{
    public class AccountTests : ServerTest
    {
        const string Settings_ = "DMA Canvas/Select Page/Side Buttons/Settings";

        [Fact]
        public void LogInThroughTheWebViewShowsTheCodeThenTheAccount()
        {
            Start();
            Assert.Contains("Log in to your account", Screen());
            Run("click DMA Canvas/Login Page/Content/Button 1");
            // The Open In Browser element shows nothing until the device code has arrived, so the
            // code is read only after this wait; it must be two groups of four capitals.
            Assert.True(Engine.RunUntil(() => Run("show DMA Canvas/Login Page/Open In Browser").Length > 0));
            Assert.Matches("Code \"[A-Z]{4}-[A-Z]{4}\"", Run("show DMA Canvas/Login Page/Content/Code Container"));
            Run("click DMA Canvas/Login Page/Open In Browser");
            // Engine.OpenedUrls holds every URL the app asked to open; the activation page must
            // carry the user code.
            Assert.Contains(Engine.OpenedUrls, url => url.Contains("/auth/activate?user_code="));

            // Login is done once the login page is gone from the screen; the second argument
            // raises the wait's limit.
            Assert.True(Engine.RunUntil(() => !Screen().Contains("Login Page"), 15));
            Run("click " + Settings_);
            // One frame lets the popup open before its text is read.
            Engine.Frame();
            string settings = Run("show DMA Canvas/Settings Popup");
            Assert.Contains(Email, settings);
            Assert.Contains("Rentadex Basic", settings);
        }

        [Fact]
        public void PermanentLoginRefreshesAnExpiredSessionOnTheNextStart()
        {
            StopServer();
            StartServer(new ServerOptions { TokenLifetimeSeconds = 1 });
            Start();
            LogIn();
            Run("click " + Settings_);
            Engine.Frame();
            Run("click DMA Canvas/Settings Popup/Container/Permanent Login/Toggle");
            Assert.True(Engine.RunUntil(() => MireVioUser.IsRefreshable && !Screen().Contains("Login Page"), 15));
            string token = MireVioUser.AccessToken;
            Engine.RunFor(1.2);

            // A different token after this start proves the stored refresh token was used.
            Start();
            Assert.True(Engine.RunUntil(() => !Screen().Contains("Login Page"), 10));
            Assert.NotEqual(token, MireVioUser.AccessToken);

            // The finally block restores the flag, so a failed assert here cannot leave later
            // starts offline.
            Settings.InternetReachable = false;
            try { Start(); Assert.Contains("No internet connection", Screen()); }
            finally { Settings.InternetReachable = true; }

            // With the refresh token expired too, the next start cannot refresh and must end
            // logged out.
            Store.ExpireTokens(Email, refreshTokens: true);
            Engine.RunFor(1.2);
            Start();
            Assert.True(Engine.RunUntil(() => Screen().Contains("Something went wrong")));
            Assert.False(MireVioUser.IsLoggedIn);
        }

        [Fact]
        public void LogOutAndUnauthorizedAccessReturnToTheLoginPage()
        {
            Start();
            LogIn();
            Run("click DMA Canvas/Select Page/Side Buttons/Log Out");
            Run("click DMA Canvas/PopUps/LogOut/Yes");
            Assert.True(Engine.RunUntil(() => Screen().Contains("Log in to your account")));
            Assert.False(MireVioUser.IsLoggedIn);

            LogIn();
            string token = MireVioUser.AccessToken;
            var logs = new System.Collections.Generic.List<string>();
            // Only messages logged during Start are captured, and none may contain the old token.
            UnityEngine.Application.LogCallback log = (message, _, _) => logs.Add(message);
            UnityEngine.Application.logMessageReceived += log;
            Store.Unauthorized = true;
            Start();
            UnityEngine.Application.logMessageReceived -= log;
            Assert.DoesNotContain(logs, l => l.Contains(token));
            Assert.True(Engine.RunUntil(() => Screen().Contains("No access")));
            Assert.False(MireVioUser.IsLoggedIn);
        }

        [Fact]
        public void UsageSetsTheTimeLeftTheOutOfTimePopupAndTheTier()
        {
            // Two grants of the same plan from two sources still give tier 1; 600 seconds shows as
            // "10 min".
            Store.Grant(Email, "SHOPIFY", "RENTADEX_BASIC");
            Store.Grant(Email, "CHARGEBEE", "RENTADEX_BASIC");
            Store.SetRemainingSeconds(Email, 600);
            Start();
            LogIn();
            Engine.Frame();
            Run("click DMA Canvas/PopUps/Analytics/Yes");
            Assert.Contains("Blue Time \"10 min\"", Screen());
            Assert.Equal(1, RentadexUser.UserTier);
            Assert.Equal(5, RemoteConfigManager.instance.CurrentUserTierAccess.CustomCharacterMax);

            // Zero seconds left makes the next start show the out-of-time popup.
            Store.SetRemainingSeconds(Email, 0);
            Start();
            Assert.True(Engine.RunUntil(() => Screen().Contains("You're out of time")), Screen());
        }
    }
}
