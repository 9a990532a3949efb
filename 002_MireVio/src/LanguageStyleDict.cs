/*
 * Holds a character's voice settings in a form Unity can serialize and edit. LanguageStyle
 * converts to and from MireVio.Voice and can compare itself with one. Persona pairs a Language
 * with prompt text and a LanguageStyleDict that holds one style per Language.
 */
using System;
using System.Collections.Generic;
using MireVio;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Contains a Language style for a character.
/// </summary>
[Serializable]
public class LanguageStyle
{
    public string displayName = "";
    public string languageTag = "en-US";
    public string voiceName = "en-US-DavisNeural";
    public string speakingStyle = "chat";
    public string pitch = "";
    public string rate = "";

    public LanguageStyle()
    {
    }

    public LanguageStyle(MireVio.Voice voice)
    {
        // displayName takes the voice name, but ToVoice never writes it back. A round trip
        // therefore keeps only the five voice fields.
        displayName = voice.VoiceName;
        languageTag = voice.LanguageTag;
        voiceName = voice.VoiceName;
        speakingStyle = voice.SpeakingStyle;
        pitch = voice.Pitch;
        rate = voice.Rate;
    }

    public MireVio.Voice ToVoice()
    {
        MireVio.Voice voice = new MireVio.Voice
        {
            LanguageTag = this.languageTag,
            VoiceName = this.voiceName,
            SpeakingStyle = this.speakingStyle,
            Pitch = this.pitch,
            Rate = this.rate
        };

        return voice;
    }

    public bool Equals(MireVio.Voice voice)
    {
        // This overloads rather than overrides object.Equals. It compares the five voice fields
        // with ordinal, case-sensitive string equality and ignores displayName, so a null field on
        // this instance throws.
        return this.languageTag.Equals(voice.LanguageTag) && this.voiceName.Equals(voice.VoiceName) && this.speakingStyle.Equals(voice.SpeakingStyle) && this.pitch.Equals(voice.Pitch) && this.rate.Equals(voice.Rate);
    }
}

/// <summary>
/// Contains a Character, along with all its initializing data.
/// </summary>
[Serializable]
public class Persona
{
    /// <summary>
    /// Data saved under the name languageValue still loads into this field.
    /// </summary>
    [FormerlySerializedAs("languageValue")]
    public Language language;
    [TextArea(3, 12)] public string chatPrefixCustomizable = "";
    [TextArea(3, 12)] public string systemInstructionCustomizable = "";
    public LanguageStyleDict languageStyles = new LanguageStyleDict();
}

/// <summary>
/// Serializable Dictionary of language styles per language
/// </summary>
[Serializable]
public class LanguageStyleDict : SerializableDictionary<Language, LanguageStyle>
{

}
