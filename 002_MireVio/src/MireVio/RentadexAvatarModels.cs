/*
 * Newtonsoft.Json maps these classes to the JSON of a service's model records: bodies and
 * responses for create, read, update and delete, plus an upload request and its response. Each
 * property is bound to the key in its JsonProperty, so renaming a C# property leaves the wire
 * format unchanged. The model_type fields use StringEnumConverter, which writes and reads the
 * EnumMember strings rather than the numbers.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MireVio
{
    // Models: the avatars (VRM files or ReadyPlayerMe ids) with their lip-sync and animation settings.

    public enum RentadexModelsReadResponseModel_type
    {
        /// <summary>
        /// The converter matches this "VRM" text when it reads or writes; the number 0 is used only
        /// where the enum is serialized without the converter.
        /// </summary>
        [EnumMember(Value = @"VRM")]
        VRM = 0,
        [EnumMember(Value = @"RPM")]
        RPM = 1,
    }

    /// <summary>
    /// Mirrors the read response's enum member for member; a new model type has to be added to both
    /// enums.
    /// </summary>
    public enum RentadexModelsUploadBodyModel_type
    {
        [EnumMember(Value = @"VRM")]
        VRM = 0,
        [EnumMember(Value = @"RPM")]
        RPM = 1,
    }

    /// <summary>
    /// A model of the user's list.
    /// </summary>
    public class Anonymous2
    {
        /// <summary>
        /// JSON numbers bind to double here, so an id of 42 arrives as 42.0.
        /// </summary>
        [JsonProperty("id")] public double Id { get; set; }
    }

    /// <summary>
    /// An animation setting of a model.
    /// </summary>
    public class Anonymous5
    {
        [JsonProperty("name")] public string Name { get; set; }
        /// <summary>
        /// Intensity and frequency arrive as JSON numbers read into float.
        /// </summary>
        [JsonProperty("intensity")] public float Intensity { get; set; }
        [JsonProperty("frequency")] public float Frequency { get; set; }
    }

    public class RentadexModelsCreateBody
    {
        [JsonProperty("name")] public string Name { get; set; }
        /// <summary>The ReadyPlayerMe avatar id.</summary>
        [JsonProperty("url")] public string Url { get; set; }
        [JsonProperty("scale")] public float Scale { get; set; }
        [JsonProperty("armSpacing")] public float ArmSpacing { get; set; }
        [JsonProperty("legSpacing")] public float LegSpacing { get; set; }
        [JsonProperty("rootHeight")] public float RootHeight { get; set; }
        /// <summary>
        /// Each key holds a collection of animation settings; an absent key leaves that entry out
        /// of the dictionary.
        /// </summary>
        [JsonProperty("animations")] public IDictionary<string, ICollection<Anonymous5>> Animations { get; set; }
    }

    /// <summary>
    /// Create, update and delete each answer with only the record's id.
    /// </summary>
    public class RentadexModelsCreateResponse
    {
        [JsonProperty("id")] public double Id { get; set; }
    }

    public class RentadexModelsReadResponse
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("url")] public string Url { get; set; }
        /// <summary>
        /// The read response uses the snake-case key "upload_hash", while the update body sends
        /// "uploadHash".
        /// </summary>
        [JsonProperty("upload_hash")] public string Upload_hash { get; set; }
        /// <summary>
        /// Kept as text; nothing here parses it into a date.
        /// </summary>
        [JsonProperty("updated_at")] public string Updated_at { get; set; }
        [JsonProperty("file_size")] public double File_size { get; set; }
        [JsonProperty("model_type"), JsonConverter(typeof(StringEnumConverter))] public RentadexModelsReadResponseModel_type Model_type { get; set; }
        [JsonProperty("scale")] public float Scale { get; set; }
        [JsonProperty("armSpacing")] public float ArmSpacing { get; set; }
        [JsonProperty("legSpacing")] public float LegSpacing { get; set; }
        [JsonProperty("rootHeight")] public float RootHeight { get; set; }
        [JsonProperty("animations")] public IDictionary<string, ICollection<Anonymous5>> Animations { get; set; }
    }

    /// <summary>
    /// Only the fields that are present change; an absent url keeps the stored one.
    /// </summary>
    public class RentadexModelsUpdateBody
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("url")] public string Url { get; set; }
        /// <summary>
        /// The key differs from the read response's "upload_hash", so the two do not round-trip
        /// under one name.
        /// </summary>
        [JsonProperty("uploadHash")] public string UploadHash { get; set; }
        /// <summary>
        /// Nullable, unlike the read response's double, so it can be left unset.
        /// </summary>
        [JsonProperty("file_size")] public double? File_size { get; set; }
        /// <summary>
        /// Scale and the three spacing values are plain floats, so an update body always holds
        /// them, 0 when not assigned.
        /// </summary>
        [JsonProperty("scale")] public float Scale { get; set; }
        [JsonProperty("armSpacing")] public float ArmSpacing { get; set; }
        [JsonProperty("legSpacing")] public float LegSpacing { get; set; }
        [JsonProperty("rootHeight")] public float RootHeight { get; set; }
        [JsonProperty("animations")] public IDictionary<string, ICollection<Anonymous5>> Animations { get; set; }
    }

    public class RentadexModelsUpdateResponse
    {
        [JsonProperty("id")] public double Id { get; set; }
    }

    public class RentadexModelsDeleteResponse
    {
        [JsonProperty("id")] public double Id { get; set; }
    }

    /// <summary>
    /// Creates the model record (or, with avatar_id, reuses it) and returns where to post the file.
    /// </summary>
    public class RentadexModelsUploadBody
    {
        [JsonProperty("model_type"), JsonConverter(typeof(StringEnumConverter))] public RentadexModelsUploadBodyModel_type Model_type { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        /// <summary>
        /// Nullable: without a value no existing record is named.
        /// </summary>
        [JsonProperty("avatar_id")] public double? Avatar_id { get; set; }
    }

    /// <summary>
    /// The file goes to UploadUrl as a multipart form with the UploadForm fields beside it.
    /// </summary>
    public class RentadexModelsUploadResponse
    {
        /// <summary>
        /// A double, like the other ids, so convert it before using it as an integer.
        /// </summary>
        [JsonProperty("avatarId")] public double AvatarId { get; set; }
        [JsonProperty("uploadUrl")] public string UploadUrl { get; set; }
        /// <summary>
        /// Each entry is a form field name and its value.
        /// </summary>
        [JsonProperty("uploadForm")] public IDictionary<string, string> UploadForm { get; set; }
    }
}
