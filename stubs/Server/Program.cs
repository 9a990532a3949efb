// Stand-in for the app's backend and its sign-in service (not their code): written from what the
// client calls (MireVioWebRequests, RentadexUser, ApiClient, ApiClientV2, ChatHandler, VRMBlocksAPI,
// MicDictation, DALLEImageGenerator). Device-code sign-in under /auth, the API under /api, uploaded and
// generated files under /files, OpenAI-style language model and images under /v1. All data in memory.
using System.Text.Json.Serialization;

namespace StandIn.Server
{
    /// <summary>Settings: TokenLifetimeSeconds from section "Server" of appsettings.json or env var Server__TokenLifetimeSeconds; the rest in-process only.</summary>
    public class ServerOptions
    {
        /// <summary>The account that approving a device code signs in as.</summary>
        public string SignInEmail { get; set; } = "user@example.com";
        /// <summary>Usage seconds a new account starts with (the client's RentadexUsage starts at 3600).</summary>
        public double StartingSeconds { get; set; } = 3600;
        public int TokenLifetimeSeconds { get; set; } = 3600;
    }

    public static class ServerApp
    {
        /// <summary>Starts the server on url (port 0 picks a free one: read app.Urls) and returns once it listens.</summary>
        public static WebApplication Start(string url, ServerOptions options = null)
        {
            var app = Build(Array.Empty<string>(), options, quiet: true);
            app.Urls.Clear();
            app.Urls.Add(url);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        public static void Main(string[] args) => Build(args, null, quiet: false).Run();

        static WebApplication Build(string[] args, ServerOptions options, bool quiet)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            // Only the token lifetime is a setting; the sign-in account and the starting seconds are set by tests alone.
            options ??= new ServerOptions { TokenLifetimeSeconds = builder.Configuration.GetValue("Server:TokenLifetimeSeconds", 3600) };
            if (quiet) builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Warning);
            builder.Services.AddSingleton(new Store(options));
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull);

            var app = builder.Build();
            Auth.Map(app);
            Api.Map(app);
            Media.Map(app);
            return app;
        }
    }
}
