using System;
using UnityEngine.UI;

/// <summary>
/// Concrete dictionaries so Unity can serialize them in the inspector.
/// </summary>
[Serializable]
public class StringStringDictionary : SerializableDictionary<string, string> { }

[Serializable]
public class StringSliderDictionary : SerializableDictionary<string, Slider> { }
