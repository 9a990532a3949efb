// Stand-in for the app's backend API (not its code): the paths that ApiClient.cs lists and ApiClientV2
// (fragment search), plus the chat stream that ChatHandler posts to. Every request needs a valid Bearer
// token; the usage-consuming calls answer 402 usage_exceeded once the account has no seconds left.
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace StandIn.Server
{
    internal record ChatMessage(string Role, string Content);
    internal record ChatBody(string Model, List<ChatMessage> Messages);
    internal record SecondsBody(double Seconds);
    internal record CharacterBody(string Name, string Description, string SceneId, string EnvironmentID, string Pronouns, Voice Voice,
        List<double> Documents, [property: JsonPropertyName("avatar_id")] double? AvatarId);
    internal record DocumentBody(string Body, List<double> FensadexIDs);
    internal record SearchBody(double DocumentId, string Content, int MatchCount);
    internal record ModelBody(string Name, string Url, string UploadHash, [property: JsonPropertyName("file_size")] double? FileSize,
        float? Scale, float? ArmSpacing, float? LegSpacing, float? RootHeight, Dictionary<string, List<Animation>> Animations);
    internal record UploadBody([property: JsonPropertyName("model_type")] string ModelType, string Name, [property: JsonPropertyName("avatar_id")] double? AvatarId);
    internal record RpmBody(string Id, string Token);
    internal record ImageBody(string Prompt, string Size, string Image, int? N);

    static class Api
    {
        static readonly string[] Pronouns = { "HE", "SHE", "THEY" };

        public static void Map(WebApplication app)
        {
            var s = app.Services.GetRequiredService<Store>();
            var api = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
            {
                var account = Auth.Caller(context.HttpContext, s);
                if (account == null) return Auth.Unauthorized();
                context.HttpContext.Items[typeof(UserAccount)] = account;
                return await next(context);
            });

            api.MapGet("rentadex/usage", (HttpContext h) =>
            {
                lock (s)
                {
                    var a = Me(h);
                    return Results.Ok(new
                    {
                        account = new
                        {
                            email = a.Email,
                            entitlements = a.Entitlements.Select(e => new { source = e.Source, type = e.Type }).ToList(),
                            rpmId = a.RpmId,
                            rpmToken = a.RpmToken,
                            rentadexCharacters = s.Characters.Values.Where(c => c.Owner == a).Select(c => View(s, c)).ToList(),
                        },
                        usage = s.Usage(a),
                    });
                }
            });

            api.MapGet("rentadex/speech_token", (HttpContext h) =>
                Me(h).SecondsRemaining <= 0 ? Exceeded() : Results.Ok(new { token = Store.Random(16), region = "local" }));

            api.MapPost("rentadex/chat_proxy_stream", async (HttpContext h, ChatBody body) =>
            {
                if (Me(h).SecondsRemaining <= 0) return Exceeded();
                if (body.Messages == null) return BadRequest("messages are required");
                // One sentence per flush as the model makes them (a few ms each), then the end marker and the end.
                h.Response.ContentType = "text/plain; charset=utf-8";
                var parts = Regex.Split(Media.Reply(body.Messages), @"(?<=[.?!] )").Where(p => p.Length > 0).Append("[DONE]");
                foreach (string part in parts)
                {
                    await Task.Delay(5, h.RequestAborted);
                    await h.Response.WriteAsync(part, h.RequestAborted);
                    await h.Response.Body.FlushAsync(h.RequestAborted);
                }
                return Results.Empty;
            });

            api.MapPost("rentadex/images", (HttpContext h, ImageBody body) =>
            {
                if (string.IsNullOrEmpty(body.Prompt)) return BadRequest("prompt is required");
                return Results.Ok(new { urls = new[] { Media.Image(s, h.Request, System.Text.Encoding.UTF8.GetBytes(body.Prompt), body.Size) } });
            });

            api.MapPost("rentadex/stt_usage", (HttpContext h, SecondsBody body) => Consume(s, Me(h), body.Seconds));
            api.MapPost("rentadex/tts_usage", (HttpContext h, SecondsBody body) => Consume(s, Me(h), body.Seconds));

            api.MapPost("rentadex/characters", (HttpContext h, CharacterBody body) =>
            {
                lock (s)
                {
                    var c = new Character { Id = s.NextId(), Owner = Me(h) };
                    string error = Apply(s, c, body);
                    if (error != null) return BadRequest(error);
                    s.Characters[c.Id] = c;
                    return Results.Ok(View(s, c));
                }
            });
            api.MapGet("rentadex/characters/{id:long}", (HttpContext h, long id) =>
            {
                lock (s)
                {
                    var c = s.Find(s.Characters, id, Me(h));
                    return c == null ? NotFound("character") : Results.Ok(View(s, c));
                }
            });
            api.MapPut("rentadex/characters/{id:long}", (HttpContext h, long id, CharacterBody body) =>
            {
                lock (s)
                {
                    var c = s.Find(s.Characters, id, Me(h));
                    if (c == null) return NotFound("character");
                    string error = Apply(s, c, body);
                    return error != null ? BadRequest(error) : Results.Ok(View(s, c));
                }
            });
            api.MapDelete("rentadex/characters/{id:long}", (HttpContext h, long id) =>
            {
                lock (s)
                {
                    if (s.Find(s.Characters, id, Me(h)) == null) return NotFound("character");
                    s.Characters.Remove(id);
                    return Results.Ok(id);
                }
            });

            api.MapPost("rentadex/documents", (HttpContext h, DocumentBody body) =>
            {
                lock (s)
                {
                    var d = new Document { Id = s.NextId(), Owner = Me(h), Body = body.Body ?? "", Fragments = Store.Fragment(body.Body) };
                    s.Documents[d.Id] = d;
                    // The characters named at creation get the document linked.
                    foreach (double cid in body.FensadexIDs ?? new())
                    {
                        var c = s.Find(s.Characters, (long)cid, d.Owner);
                        if (c != null && !c.Documents.Contains(d.Id)) c.Documents.Add(d.Id);
                    }
                    return Results.Ok(new { id = d.Id });
                }
            });
            api.MapGet("rentadex/documents/{id:long}", (HttpContext h, long id) =>
            {
                lock (s)
                {
                    var d = s.Find(s.Documents, id, Me(h));
                    return d == null ? NotFound("document") : Results.Ok(new { id = d.Id, body = d.Body });
                }
            });
            api.MapPut("rentadex/documents/{id:long}", (HttpContext h, long id, DocumentBody body) =>
            {
                lock (s)
                {
                    var d = s.Find(s.Documents, id, Me(h));
                    if (d == null) return NotFound("document");
                    d.Body = body.Body ?? "";
                    d.Fragments = Store.Fragment(d.Body);
                    return Results.Ok(new { id = d.Id });
                }
            });
            api.MapDelete("rentadex/documents/{id:long}", (HttpContext h, long id) =>
            {
                lock (s)
                {
                    if (s.Find(s.Documents, id, Me(h)) == null) return NotFound("document");
                    s.Documents.Remove(id);
                    foreach (var c in s.Characters.Values) c.Documents.Remove(id);
                    return Results.Ok(id);
                }
            });

            api.MapGet("fragments/{id:long}", (HttpContext h, long id) =>
            {
                lock (s)
                {
                    var d = s.Find(s.Documents, id, Me(h));
                    return d == null ? NotFound("document") : Results.Ok(d.Fragments.Select(f => new { content = f }).ToList());
                }
            });
            api.MapPost("fragments/search", (HttpContext h, SearchBody body) =>
            {
                lock (s)
                {
                    var d = s.Find(s.Documents, (long)body.DocumentId, Me(h));
                    if (d == null) return NotFound("document");
                    var asked = Words(body.Content);
                    var ranked = d.Fragments.Select(f => (f, score: Words(f).Count(asked.Contains)))
                        .Where(x => x.score > 0).OrderByDescending(x => x.score).Take(Math.Max(0, body.MatchCount));
                    return Results.Ok(ranked.Select(x => new { content = x.f }).ToList());
                }
            });

            api.MapPost("rentadex/models", (HttpContext h, ModelBody body) =>
            {
                lock (s)
                {
                    var m = new Model { Id = s.NextId(), Owner = Me(h), ModelType = "RPM" };
                    Apply(m, body);
                    s.Models[m.Id] = m;
                    return Results.Ok(new { id = m.Id });
                }
            });
            api.MapGet("rentadex/models/{id:long}", (HttpContext h, long id) =>
            {
                lock (s)
                {
                    var m = s.Find(s.Models, id, Me(h));
                    if (m == null) return NotFound("model");
                    return Results.Ok(new
                    {
                        name = m.Name, url = m.Url, upload_hash = m.UploadHash, updated_at = m.UpdatedAt, file_size = m.FileSize, model_type = m.ModelType,
                        scale = m.Scale, armSpacing = m.ArmSpacing, legSpacing = m.LegSpacing, rootHeight = m.RootHeight, animations = m.Animations,
                    });
                }
            });
            api.MapPut("rentadex/models/{id:long}", (HttpContext h, long id, ModelBody body) =>
            {
                lock (s)
                {
                    var m = s.Find(s.Models, id, Me(h));
                    if (m == null) return NotFound("model");
                    Apply(m, body);
                    return Results.Ok(new { id = m.Id });
                }
            });
            api.MapDelete("rentadex/models/{id:long}", (HttpContext h, long id) =>
            {
                lock (s)
                {
                    if (s.Find(s.Models, id, Me(h)) == null) return NotFound("model");
                    s.Models.Remove(id);
                    return Results.Ok(new { id });
                }
            });
            api.MapGet("rentadex/models/user/{userId:long}", (HttpContext h, long userId) =>
            {
                var a = Me(h);
                if (userId != a.Id) return Results.Json(new { error = "forbidden", message = "Models of another user." }, statusCode: 403);
                lock (s) return Results.Ok(s.Models.Values.Where(m => m.Owner == a).Select(m => new { id = m.Id }).ToList());
            });
            api.MapPost("rentadex/models/upload", (HttpContext h, UploadBody body) =>
            {
                lock (s)
                {
                    var a = Me(h);
                    var m = body.AvatarId.HasValue ? s.Find(s.Models, (long)body.AvatarId.Value, a) : new Model { Id = s.NextId(), Owner = a };
                    if (m == null) return NotFound("model");
                    m.ModelType = body.ModelType ?? m.ModelType ?? "VRM";
                    if (body.Name != null) m.Name = body.Name;
                    m.UpdatedAt = DateTime.UtcNow.ToString("o");
                    s.Models[m.Id] = m;
                    string key = "models/" + m.Id + "/" + Store.Random(8) + (m.ModelType == "VRM" ? ".vrm" : ".glb");
                    string token = Store.Random(16);
                    s.Uploads[key] = (m, token);
                    return Results.Ok(new
                    {
                        avatarId = m.Id,
                        uploadUrl = Auth.BaseUrl(h.Request) + "/files/" + key,
                        uploadForm = new Dictionary<string, string> { ["key"] = key, ["token"] = token, ["Content-Type"] = m.ModelType == "VRM" ? "model/vrm" : "model/gltf-binary" },
                    });
                }
            });

            api.MapPut("user/rpm_id", (HttpContext h, RpmBody body) =>
            {
                lock (s)
                {
                    var a = Me(h);
                    a.RpmId = body.Id;
                    a.RpmToken = body.Token;
                    return Results.Ok(new { id = a.RpmId });
                }
            });

            // The upload target named by rentadex/models/upload (as object storage takes a form post), and
            // the files kept here: uploaded models and generated images. No token needed to read them.
            app.MapPost("/files/{**key}", async (string key, HttpRequest request) =>
            {
                if (!request.HasFormContentType) return BadRequest("multipart/form-data expected");
                var form = await request.ReadFormAsync();
                var file = form.Files["file"];
                lock (s)
                {
                    if (!s.Uploads.TryGetValue(key, out var upload) || form["token"] != upload.Token || form["key"] != key)
                        return Results.Json(new { error = "forbidden", message = "Unknown upload or wrong form." }, statusCode: 403);
                    if (file == null) return BadRequest("the file part \"file\" is missing");
                    using var bytes = new MemoryStream();
                    file.CopyTo(bytes);
                    s.Files[key] = new StoredFile(bytes.ToArray(), (string)form["Content-Type"] ?? file.ContentType);
                    var m = upload.Model;
                    m.Url = Auth.BaseUrl(request) + "/files/" + key;
                    m.FileSize = bytes.Length;
                    m.UploadHash = Convert.ToHexString(MD5.HashData(bytes.ToArray())).ToLowerInvariant();
                    m.UpdatedAt = DateTime.UtcNow.ToString("o");
                    return Results.NoContent();
                }
            }).DisableAntiforgery();
            app.MapGet("/files/{**key}", (string key) =>
            {
                lock (s) return s.Files.TryGetValue(key, out var f) ? Results.File(f.Bytes, f.ContentType) : NotFound("file");
            });
        }

        static UserAccount Me(HttpContext h) => (UserAccount)h.Items[typeof(UserAccount)];

        static IResult Exceeded() => Results.Json(new { error = "usage_exceeded", message = "The account has no usage seconds left." }, statusCode: 402);
        static IResult BadRequest(string message) => Results.Json(new { error = "bad_request", message }, statusCode: 400);
        static IResult NotFound(string what) => Results.Json(new { error = "not_found", message = "No such " + what + "." }, statusCode: 404);

        static IResult Consume(Store s, UserAccount a, double seconds)
        {
            lock (s)
            {
                if (a.SecondsRemaining <= 0) return Exceeded();
                a.SecondsRemaining = Math.Max(0, a.SecondsRemaining - Math.Max(0, seconds));
                return Results.Ok(new { usage = s.Usage(a) });
            }
        }

        /// <summary>PUT replaces everything: no avatar_id means no avatar, no documents means none.</summary>
        static string Apply(Store s, Character c, CharacterBody b)
        {
            if (!Pronouns.Contains(b.Pronouns)) return "pronouns must be HE, SHE or THEY";
            var docs = (b.Documents ?? new()).Select(d => (long)d).Distinct().ToList();
            if (docs.Any(d => s.Find(s.Documents, d, c.Owner) == null)) return "unknown document";
            (c.Name, c.Description, c.SceneId, c.EnvironmentID, c.Pronouns, c.Voice) = (b.Name, b.Description, b.SceneId, b.EnvironmentID, b.Pronouns, b.Voice);
            c.Documents = docs;
            c.AvatarId = b.AvatarId.HasValue ? (long)b.AvatarId.Value : null;
            return null;
        }

        /// <summary>Absent fields keep the stored value.</summary>
        static void Apply(Model m, ModelBody b)
        {
            m.Name = b.Name ?? m.Name;
            m.Url = b.Url ?? m.Url;
            m.UploadHash = b.UploadHash ?? m.UploadHash;
            m.FileSize = b.FileSize ?? m.FileSize;
            m.Scale = b.Scale ?? m.Scale;
            m.ArmSpacing = b.ArmSpacing ?? m.ArmSpacing;
            m.LegSpacing = b.LegSpacing ?? m.LegSpacing;
            m.RootHeight = b.RootHeight ?? m.RootHeight;
            m.Animations = b.Animations ?? m.Animations;
            m.UpdatedAt = DateTime.UtcNow.ToString("o");
        }

        static object View(Store s, Character c) => new
        {
            id = c.Id, name = c.Name, description = c.Description, sceneId = c.SceneId, environmentID = c.EnvironmentID, pronouns = c.Pronouns, voice = c.Voice,
            documents = c.Documents.Where(s.Documents.ContainsKey)
                .Select(d => new { id = d, fragmentsCollection = s.Documents[d].Fragments.Select(f => new { content = f }).ToList() }).ToList(),
            avatar_id = c.AvatarId,
        };

        /// <summary>The distinct lower-case words of a text, punctuation left out.</summary>
        internal static HashSet<string> Words(string text)
            => Regex.Matches((text ?? "").ToLowerInvariant(), @"[\p{L}\p{N}]+(?:'[\p{L}]+)?").Select(m => m.Value).ToHashSet();
    }
}
