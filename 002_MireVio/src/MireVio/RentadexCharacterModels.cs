/*
 * Data contracts for Rentadex characters and their documents, serialized with Newtonsoft.Json and
 * holding no logic. Reads return documents as Documents objects with their fragments, while the
 * create and update bodies name documents only by their double ids, so sending back a character
 * that was read means taking each Documents.Id into the body's list. Each body and response has
 * its own pronouns enum type even where the keys match, and the update response carries no
 * documents at all.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MireVio
{
    // Characters, their voice, documents and fragments. Ids are JSON numbers (written as doubles).

    public class Voice
    {
        /// <summary>
        /// Every voice setting, pitch and rate included, is a string and is passed through here
        /// without parsing.
        /// </summary>
        [JsonProperty("languageTag")] public string LanguageTag { get; set; }
        [JsonProperty("voiceName")] public string VoiceName { get; set; }
        [JsonProperty("speakingStyle")] public string SpeakingStyle { get; set; }
        [JsonProperty("pitch")] public string Pitch { get; set; }
        [JsonProperty("rate")] public string Rate { get; set; }
    }

    /// <summary>
    /// A fragment of a document's text.
    /// </summary>
    public class Anonymous3
    {
        [JsonProperty("content")] public string Content { get; set; }
    }

    public class Documents
    {
        /// <summary>
        /// A double holds whole ids exactly only up to 2^53 (9007199254740992); larger ids would
        /// round.
        /// </summary>
        [JsonProperty("id")] public double Id { get; set; }
        [JsonProperty("fragmentsCollection")] public ICollection<Anonymous3> FragmentsCollection { get; set; }
    }

    public class RentadexCharacters
    {
        [JsonProperty("id")] public double Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("sceneId")] public string SceneId { get; set; }
        [JsonProperty("environmentID")] public string EnvironmentID { get; set; }
        [JsonProperty("pronouns"), JsonConverter(typeof(StringEnumConverter))] public RentadexCharactersPronouns Pronouns { get; set; }
        [JsonProperty("voice")] public Voice Voice { get; set; }
        [JsonProperty("documents")] public ICollection<Documents> Documents { get; set; }
        /// <summary>
        /// avatar_id is the one snake_case key and is nullable: a character with no avatar reads
        /// and writes it as null.
        /// </summary>
        [JsonProperty("avatar_id")] public double? Avatar_id { get; set; }
    }

    /// <summary>
    /// Adds nothing, so a get-character reply deserializes exactly like an entry of
    /// Account.RentadexCharacters.
    /// </summary>
    public class RentadexCharactersGetCharacterResponse : RentadexCharacters
    {
    }

    public class RentadexCharactersCreateCharacterBody
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("sceneId")] public string SceneId { get; set; }
        [JsonProperty("environmentID")] public string EnvironmentID { get; set; }
        /// <summary>
        /// Pronouns is non-nullable, so a body that never sets it still sends the enum's zero
        /// value.
        /// </summary>
        [JsonProperty("pronouns"), JsonConverter(typeof(StringEnumConverter))] public RentadexCharactersCreateCharacterBodyPronouns Pronouns { get; set; }
        [JsonProperty("voice")] public Voice Voice { get; set; }
        /// <summary>Ids of the documents to link.</summary>
        [JsonProperty("documents")] public ICollection<double> Documents { get; set; }
        /// <summary>
        /// Null here sends avatar_id as null rather than omitting the key.
        /// </summary>
        [JsonProperty("avatar_id")] public double? Avatar_id { get; set; }
    }

    public class RentadexCharactersCreateCharacterResponse
    {
        [JsonProperty("id")] public double Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("sceneId")] public string SceneId { get; set; }
        [JsonProperty("pronouns"), JsonConverter(typeof(StringEnumConverter))] public RentadexCharactersCreateCharacterResponsePronouns Pronouns { get; set; }
        [JsonProperty("voice")] public Voice Voice { get; set; }
        /// <summary>
        /// The create reply returns full Documents objects, like a read, not the id list that was
        /// sent.
        /// </summary>
        [JsonProperty("documents")] public ICollection<Documents> Documents { get; set; }
        [JsonProperty("environmentID")] public string EnvironmentID { get; set; }
        [JsonProperty("avatar_id")] public double? Avatar_id { get; set; }
    }

    public class RentadexCharactersUpdateCharacterBody
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("sceneId")] public string SceneId { get; set; }
        [JsonProperty("environmentID")] public string EnvironmentID { get; set; }
        [JsonProperty("pronouns"), JsonConverter(typeof(StringEnumConverter))] public RentadexCharactersUpdateCharacterBodyPronouns Pronouns { get; set; }
        [JsonProperty("voice")] public Voice Voice { get; set; }
        [JsonProperty("documents")] public ICollection<double> Documents { get; set; }
        [JsonProperty("avatar_id")] public double? Avatar_id { get; set; }
    }

    public class RentadexCharactersUpdateCharacterResponse
    {
        [JsonProperty("id")] public double Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("sceneId")] public string SceneId { get; set; }
        [JsonProperty("environmentID")] public string EnvironmentID { get; set; }
        [JsonProperty("pronouns"), JsonConverter(typeof(StringEnumConverter))] public RentadexCharactersUpdateCharacterResponsePronouns Pronouns { get; set; }
        [JsonProperty("voice")] public Voice Voice { get; set; }
        /// <summary>
        /// No documents key is read from an update reply, so the linked documents are not returned
        /// here.
        /// </summary>
        [JsonProperty("avatar_id")] public double? Avatar_id { get; set; }
    }

    public class RentadexDocumentsCreateDocumentBody
    {
        [JsonProperty("body")] public string Body { get; set; }
        /// <summary>
        /// Ids travel as doubles like every id here; a null list is sent as null.
        /// </summary>
        [JsonProperty("fensadexIDs")] public ICollection<double> FensadexIDs { get; set; }
    }

    public class RentadexDocumentsCreateDocumentResponse
    {
        /// <summary>
        /// Only the new id comes back; the stored body is read through the get-document response.
        /// </summary>
        [JsonProperty("id")] public double Id { get; set; }
    }

    public class RentadexDocumentsGetDocumentResponse
    {
        [JsonProperty("id")] public double Id { get; set; }
        [JsonProperty("body")] public string Body { get; set; }
    }

    public class RentadexDocumentsUpdateDocumentBody
    {
        /// <summary>
        /// An update sends only the body; fensadexIDs is not part of this shape.
        /// </summary>
        [JsonProperty("body")] public string Body { get; set; }
    }

    public class RentadexDocumentsUpdateDocumentResponse
    {
        [JsonProperty("id")] public double Id { get; set; }
    }
}
