/*
 * Data contracts for the Rentadex service's usage, speech, chat, image and account calls, read and
 * written with Newtonsoft.Json; they hold no logic. The four usage-reporting responses and
 * RentadexUsageResponse share one Usage shape, and Account nests each character as a
 * RentadexCharacters. Newtonsoft writes null properties by default, so an unset reference or
 * nullable property goes out as an explicit null rather than being left out.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MireVio
{
    // Usage, speech token, chat proxy, images and the account. JSON keys are the property names with
    // the first letter lower-cased; enums travel as their EnumMember strings.

    public enum MessagesRole
    {
        [EnumMember(Value = @"system")]
        System = 0,
        [EnumMember(Value = @"user")]
        User = 1,
        [EnumMember(Value = @"assistant")]
        Assistant = 2,
    }

    public class Messages
    {
        [JsonProperty("name")] public string Name { get; set; }
        /// <summary>
        /// With StringEnumConverter, Assistant is written as "assistant"; reading also accepts a
        /// bare integer, so 1 becomes User.
        /// </summary>
        [JsonProperty("role"), JsonConverter(typeof(StringEnumConverter))] public MessagesRole Role { get; set; }
        [JsonProperty("content")] public string Content { get; set; }
    }

    public class Usage
    {
        /// <summary>
        /// Both totals are doubles, so fractional seconds survive; a missing key leaves 0.
        /// </summary>
        [JsonProperty("totalSecondsRemaining")] public double TotalSecondsRemaining { get; set; }
        [JsonProperty("totalSeconds")] public double TotalSeconds { get; set; }
    }

    public class Entitlements2
    {
        /// <summary>
        /// Source is nullable, so a JSON null reads as null, while a null type cannot be read into
        /// the non-nullable Type and fails the whole deserialization.
        /// </summary>
        [JsonProperty("source"), JsonConverter(typeof(StringEnumConverter))] public Entitlements2Source? Source { get; set; }
        [JsonProperty("type"), JsonConverter(typeof(StringEnumConverter))] public Entitlements2Type Type { get; set; }
    }

    public class Account
    {
        [JsonProperty("email")] public string Email { get; set; }
        /// <summary>
        /// The collections are null, not empty, when their key is absent from the JSON.
        /// </summary>
        [JsonProperty("entitlements")] public ICollection<Entitlements2> Entitlements { get; set; }
        [JsonProperty("rpmId")] public string RpmId { get; set; }
        [JsonProperty("rpmToken")] public string RpmToken { get; set; }
        [JsonProperty("rentadexCharacters")] public ICollection<RentadexCharacters> RentadexCharacters { get; set; }
    }

    public class RentadexUsageResponse
    {
        [JsonProperty("account")] public Account Account { get; set; }
        [JsonProperty("usage")] public Usage Usage { get; set; }
    }

    public class RentadexSpeechTokenResponse
    {
        [JsonProperty("token")] public string Token { get; set; }
        [JsonProperty("region")] public string Region { get; set; }
    }

    /// <summary>
    /// Same keys as the streamed request that ChatHandler posts to rentadex/chat_proxy_stream.
    /// </summary>
    public class RentadexChatProxyBody
    {
        [JsonProperty("model"), JsonConverter(typeof(StringEnumConverter))] public RentadexChatProxyBodyModel Model { get; set; }
        [JsonProperty("messages")] public ICollection<Messages> Messages { get; set; }
        /// <summary>
        /// These are value types, so a body that never sets them still sends max_tokens 0 and both
        /// penalties as 0.
        /// </summary>
        [JsonProperty("max_tokens")] public int Max_tokens { get; set; }
        [JsonProperty("presence_penalty")] public double Presence_penalty { get; set; }
        [JsonProperty("frequency_penalty")] public double Frequency_penalty { get; set; }
    }

    public class RentadexChatProxyResponse
    {
        [JsonProperty("usage")] public Usage Usage { get; set; }
    }

    public class RentadexAddSTTUsageBody
    {
        [JsonProperty("seconds")] public double Seconds { get; set; }
    }

    public class RentadexAddSTTUsageResponse
    {
        [JsonProperty("usage")] public Usage Usage { get; set; }
    }

    public class RentadexAddTTSUsageBody
    {
        [JsonProperty("seconds")] public double Seconds { get; set; }
        /// <summary>
        /// Characters is a double like Seconds, so a count such as 1200 goes out as 1200.0.
        /// </summary>
        [JsonProperty("characters")] public double Characters { get; set; }
    }

    public class RentadexAddTTSUsageResponse
    {
        [JsonProperty("usage")] public Usage Usage { get; set; }
    }

    public class RentadexImagesCreateBody
    {
        [JsonProperty("prompt")] public string Prompt { get; set; }
        [JsonProperty("size"), JsonConverter(typeof(StringEnumConverter))] public RentadexImagesCreateBodySize Size { get; set; }
    }

    public class RentadexImagesCreateResponse
    {
        /// <summary>
        /// Each created image comes back as a URL string; the collection is null if urls is
        /// missing.
        /// </summary>
        [JsonProperty("urls")] public ICollection<string> Urls { get; set; }
    }

    public class UserUpdateRpmIDBody
    {
        /// <summary>
        /// The keys here are plain id and token, unlike Account's rpmId and rpmToken.
        /// </summary>
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("token")] public string Token { get; set; }
    }

    public class UserUpdateRpmIDResponse
    {
        [JsonProperty("id")] public string Id { get; set; }
    }
}
