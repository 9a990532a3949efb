using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;

[System.Serializable] public class BoolWrapper { public bool val; }

[System.Serializable] public class StringWrapper { public string str; }

[System.Serializable]
public class WeightedRandomClip : Animancer.ClipTransition
{
    /// <summary>
    /// Relative chance of this clip when one is picked at random; zero leaves it out.
    /// </summary>
    [Min(0f)]
    public float randomnessWeight = 1f;
}

[System.Serializable]
public class ActionEvent
{
    public TriggerTiming triggersWhen;
    public List<WeightedRandomClip> animations;
    public UnityEvent<StringWrapper, StringWrapper> unityEvents; //optional event to trigger when event happens
    /// <summary>
    /// Runtime-only flag that is never saved, so it resets on reload.
    /// </summary>
    [System.NonSerialized] public bool wasTriggered;
}

[System.Serializable]
public class CharacterAction //the acion passed in from LLM/AI response - the action is what someone would write in parenthesis
{
    [TextArea(1, 16)]
    public string keywords;
    /// <summary>
    /// The enum is serialized by its index, so inserting or reordering entries changes which method
    /// existing assets use.
    /// </summary>
    public enum MatchMethod //Dangerous - dont change MatchMethod fields if action should already exists in app
    {
        Contains,
        MatchExactly,
        StartsWith,
        InBrackets,
        InAsterisks,
        InBracketsOrAsterisks,
        Custom
    }
    public MatchMethod matchMethod;
    /// <summary>
    /// Used with Custom: the listener gets the input and reports a match by setting the
    /// BoolWrapper.
    /// </summary>
    public UnityEvent<string, BoolWrapper> customMatcher;

    [Space, Tooltip("Optional. Provide a string to replace the user input with when this action is detected. Not used for the actions in response.")]
    [TextArea(1, 8)]
    public string replacementMessage; //optional replace text


    [Space]
    public List<ActionEvent> events;


    [Space]
    public bool active = true;
    public bool exclusive = true; //exclusive = true - AI can ONLY respond with this action in these cases. 
}
