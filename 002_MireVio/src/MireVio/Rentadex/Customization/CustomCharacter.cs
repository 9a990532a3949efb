/*
 * Holds custom character records: a wrapper with one array, and each entry's model id, name,
 * description and voice.
 */
using System;
using UnityEngine;
namespace MireVio.Rentadex.Customization
{
    public class CustomCharacterList
    {
        public CustomCharacter[] customCharacters;
    }

    [Serializable]
    public class CustomCharacter
    {
        public string modelId;
        public string name;
        public string desc;
        public LanguageStyle voice;
    }
}
