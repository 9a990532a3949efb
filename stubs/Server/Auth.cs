// Stand-in for the sign-in service (not its code): the OAuth device-code flow as MireVioWebRequests and
// RentadexUser call it. Opening verification_uri_complete (a GET, as the web view does) approves the code
// for the account ServerOptions.SignInEmail.
using System.Net;

namespace StandIn.Server
{
    static class Auth
    {
        const int DeviceCodeSeconds = 600, PollInterval = 5;

        public static void Map(WebApplication app)
        {
            var store = app.Services.GetRequiredService<Store>();

            app.MapPost("/auth/oauth/device/code", (HttpRequest request, IFormCollection form) =>
            {
                if (string.IsNullOrEmpty(form["client_id"])) return Error("invalid_client");
                var code = new DeviceCode
                {
                    Code = Store.Random(20),
                    UserCode = UserCode(),
                    Offline = ((string)form["scope"] ?? "").Split(' ').Contains("offline_access"),
                    Expires = DateTime.UtcNow.AddSeconds(DeviceCodeSeconds),
                };
                lock (store) store.DeviceCodes[code.Code] = code;
                string page = BaseUrl(request) + "/auth/activate";
                return Results.Ok(new
                {
                    device_code = code.Code,
                    user_code = code.UserCode,
                    verification_uri = page,
                    verification_uri_complete = page + "?user_code=" + code.UserCode,
                    expires_in = DeviceCodeSeconds,
                    interval = PollInterval,
                });
            }).DisableAntiforgery();

            // No password or consent step comes before approval, unlike a real authorization
            // server, which has the user sign in before it approves a code.
            app.MapGet("/auth/activate", (string user_code) =>
            {
                if (string.IsNullOrEmpty(user_code))
                    return Page(200, "Activate a device", "<form><label>Code <input name=\"user_code\"></label> <button>Continue</button></form>");
                lock (store)
                {
                    var code = store.DeviceCodes.Values.FirstOrDefault(c => string.Equals(c.UserCode, user_code.Trim(), StringComparison.OrdinalIgnoreCase));
                    if (code == null || code.Expires < DateTime.UtcNow)
                        return Page(400, "Invalid code", "<p>The code " + WebUtility.HtmlEncode(user_code) + " is unknown or has expired.</p>");
                    code.Approved = store.AccountFor(store.Options.SignInEmail);
                    return Page(200, "Device approved", "<p>Signed in as " + WebUtility.HtmlEncode(code.Approved.Email) + ". You can close this window and return to the app.</p>");
                }
            });

            app.MapPost("/auth/oauth/token", (IFormCollection form) =>
            {
                lock (store)
                {
                    switch ((string)form["grant_type"])
                    {
                        case "urn:ietf:params:oauth:grant-type:device_code":
                            // An unknown device code also gets expired_token here, while an OAuth
                            // token endpoint answers a grant it does not know with invalid_grant.
                            if (!store.DeviceCodes.TryGetValue((string)form["device_code"] ?? "", out var code) || code.Expires < DateTime.UtcNow)
                                return Error("expired_token");
                            // Polling faster than the interval never gets slow_down from this
                            // stub, and client_id is not checked on this endpoint.
                            if (code.Approved == null) return Error("authorization_pending");
                            store.DeviceCodes.Remove(code.Code);
                            return Results.Ok(new
                            {
                                access_token = store.IssueAccessToken(code.Approved),
                                refresh_token = code.Offline ? store.IssueRefreshToken(code.Approved) : null,
                                expires_in = store.Options.TokenLifetimeSeconds,
                                token_type = "Bearer",
                            });
                        case "refresh_token":
                            var account = store.AccountOfRefreshToken(form["refresh_token"]);
                            if (account == null) return Error("invalid_grant");
                            return Results.Ok(new { access_token = store.IssueAccessToken(account), expires_in = store.Options.TokenLifetimeSeconds, token_type = "Bearer" });
                        default:
                            return Error("unsupported_grant_type");
                    }
                }
            }).DisableAntiforgery();

            app.MapGet("/auth/userinfo", (HttpContext http) =>
            {
                var a = Caller(http, store);
                if (a == null) return Unauthorized();
                return Results.Ok(new { id = a.Id, username = a.Email, displayName = a.Email.Split('@')[0] });
            });
        }

        /// <summary>The account of the request's Bearer token, or null.</summary>
        public static UserAccount Caller(HttpContext http, Store store)
        {
            string header = http.Request.Headers.Authorization;
            return header != null && header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                ? store.AccountOfAccessToken(header.Substring(7).Trim()) : null;
        }

        public static IResult Unauthorized() => Results.Json(new { error = "unauthorized", message = "Missing, unknown or expired access token." }, statusCode: 401);

        public static string BaseUrl(HttpRequest request) => request.Scheme + "://" + request.Host;

        static IResult Error(string error) => Results.Json(new { error }, statusCode: 400);

        static IResult Page(int status, string title, string body)
            => Results.Content("<!DOCTYPE html><html><head><title>" + title + "</title></head><body><h1>" + title + "</h1>" + body + "</body></html>", "text/html; charset=utf-8", null, status);

        static string UserCode()
        {
            const string letters = "BCDFGHJKLMNPQRSTVWXZ";
            var c = Enumerable.Range(0, 8).Select(_ => letters[System.Security.Cryptography.RandomNumberGenerator.GetInt32(letters.Length)]).ToArray();
            return new string(c, 0, 4) + "-" + new string(c, 4, 4);
        }
    }
}
