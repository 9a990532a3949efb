// Stand-in for the language model and image generator behind the backend, and for the OpenAI-style
// endpoints the client calls on api.openai.com (mapped to this machine): /v1/chat/completions,
// /v1/images/generations and /v1/images/variations (not their code). Replies are built from the last
// user message; images are solid-colour PNGs whose colour comes from a hash of the prompt or input image.
using System.Buffers.Binary;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace StandIn.Server
{
    static class Media
    {
        public static void Map(WebApplication app)
        {
            var s = app.Services.GetRequiredService<Store>();
            // A rejected call gets Auth's flat error and message JSON with 401, not the nested
            // error object that OpenAI's API returns.
            var v1 = app.MapGroup("/v1").AddEndpointFilter(async (context, next) => s.Unauthorized ? Auth.Unauthorized() : await next(context));

            v1.MapPost("chat/completions", (ChatBody body) =>
            {
                if (body.Messages == null) return OpenAiError("messages is required");
                string reply = Reply(body.Messages);
                // Usage counts words, not model tokens, so these numbers differ from what OpenAI's
                // tokenizer would report.
                int asked = body.Messages.Sum(m => Api.Words(m.Content).Count), answered = Api.Words(reply).Count;
                return Results.Ok(new
                {
                    id = "chatcmpl-" + Store.Random(12),
                    @object = "chat.completion",
                    created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    model = body.Model,
                    choices = new[] { Choice(reply) },
                    usage = new { prompt_tokens = asked, completion_tokens = answered, total_tokens = asked + answered },
                });
            });

            v1.MapPost("images/generations", (HttpRequest request, ImageBody body) =>
            {
                // When the prompt is empty, a base64 image field seeds the colour instead, while
                // OpenAI's generations endpoint requires a prompt.
                byte[] seed = !string.IsNullOrEmpty(body.Prompt) ? Encoding.UTF8.GetBytes(body.Prompt)
                    : !string.IsNullOrEmpty(body.Image) ? Convert.FromBase64String(body.Image) : null;
                return seed == null ? OpenAiError("prompt is required") : Images(s, request, seed, body.Size, body.N);
            });

            v1.MapPost("images/variations", async (HttpRequest request) =>
            {
                if (!request.HasFormContentType) return OpenAiError("multipart/form-data expected");
                var form = await request.ReadFormAsync();
                var image = form.Files["image"];
                if (image == null) return OpenAiError("image is required");
                using var bytes = new MemoryStream();
                await image.CopyToAsync(bytes);
                return Images(s, request, bytes.ToArray(), form["size"], int.TryParse(form["n"], out int n) ? n : null);
            }).DisableAntiforgery();
        }

        /// <summary>"You said: ..." and a question about the longest words of the last user message.</summary>
        internal static string Reply(IEnumerable<ChatMessage> messages)
        {
            var last = messages.LastOrDefault(m => string.Equals(m.Role, "user", StringComparison.OrdinalIgnoreCase)) ?? messages.LastOrDefault();
            string said = Regex.Replace(last?.Content ?? "", @"\s+", " ").Trim().TrimEnd('.', '!', '?', ' ');
            if (said.Length == 0) return "I did not hear anything. Could you say that again? ";
            var words = Api.Words(said).OrderByDescending(w => w.Length).Take(2).ToList();
            return "You said: " + said + ". " + (words.Count == 0 ? "Why \"" + said + "\"? " : "What else can you tell me about " + string.Join(" and ", words) + "? ");
        }

        internal static object Choice(string reply) => new { index = 0, message = new { role = "assistant", content = reply.Trim() }, finish_reason = "stop" };

        static IResult OpenAiError(string message) => Results.Json(new { error = new { message, type = "invalid_request_error" } }, statusCode: 400);

        static IResult Images(Store s, HttpRequest request, byte[] seed, string size, int? n)
            => Results.Ok(new
            {
                created = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                data = Enumerable.Range(0, Math.Clamp(n ?? 1, 1, 10)).Select(i => new { url = Image(s, request, seed, size, i) }).ToList(),
            });

        /// <summary>Keeps a PNG of the given size ("512x512"; 256 square otherwise) coloured by a hash of seed and index, and gives its URL.</summary>
        internal static string Image(Store s, HttpRequest request, byte[] seed, string size, int index = 0)
        {
            byte[] hash = SHA256.HashData(seed.Concat(BitConverter.GetBytes(index)).ToArray());
            var m = Regex.Match(size ?? "", @"^(\d+)x(\d+)$");
            // Any size up to 1024x1024 is accepted, and a missing or malformed size gives 256x256,
            // whereas OpenAI takes only its listed sizes and defaults to 1024x1024.
            int w = m.Success ? Math.Clamp(int.Parse(m.Groups[1].Value), 1, 1024) : 256, h = m.Success ? Math.Clamp(int.Parse(m.Groups[2].Value), 1, 1024) : 256;
            string key = "images/" + Convert.ToHexString(hash, 0, 8).ToLowerInvariant() + "-" + w + "x" + h + ".png";
            lock (s) s.Files[key] = new StoredFile(Png(w, h, hash[0], hash[1], hash[2]), "image/png");
            return Auth.BaseUrl(request) + "/files/" + key;
        }

        /// <summary>An 8-bit RGB PNG of one colour.</summary>
        static byte[] Png(int w, int h, byte r, byte g, byte b)
        {
            int stride = w * 3 + 1;
            var raw = new byte[stride * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    (raw[y * stride + 1 + x * 3], raw[y * stride + 2 + x * 3], raw[y * stride + 3 + x * 3]) = (r, g, b);
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) z.Write(raw);

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            void Chunk(string type, byte[] data)
            {
                var number = new byte[4];
                BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
                png.Write(number);
                byte[] typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                png.Write(typed);
                BinaryPrimitives.WriteUInt32BigEndian(number, Crc(typed));
                png.Write(number);
            }
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, w);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), h);
            header[8] = 8;
            header[9] = 2;
            Chunk("IHDR", header);
            Chunk("IDAT", pixels.ToArray());
            Chunk("IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static uint Crc(byte[] data)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte x in data)
            {
                c ^= x;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
            }
            return ~c;
        }
    }
}
