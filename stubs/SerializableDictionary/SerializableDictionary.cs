// Stand-in for the SerializableDictionary plug-in (not its code): a Dictionary that Unity can
// serialize, used as a base class for concrete dictionaries. Here "serialization" is what
// Instantiate does: the copy gets the entries, with object references remapped into the copied tree.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ICloneableField
{
    /// <summary>Replaces the entries with those of <paramref name="dict"/>.</summary>
    public void CopyFrom(IDictionary<TKey, TValue> dict)
    {
        Clear();
        foreach (var pair in dict) this[pair.Key] = pair.Value;
    }

    object ICloneableField.CloneWith(Func<object, object> cloneValue)
    {
        var copy = (SerializableDictionary<TKey, TValue>)Activator.CreateInstance(GetType(), true);
        foreach (var pair in this) copy.Add((TKey)cloneValue(pair.Key), (TValue)cloneValue(pair.Value));
        return copy;
    }
}
