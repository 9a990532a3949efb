/*
 * Abstract base for an animated character that speaks. On Awake it overlays the persona's fields
 * from a streaming-assets JSON file named after the GameObject, then finds a SpeechSynthesis if
 * none is assigned. The persona's language settings feed the voice name, tag, style, pitch and
 * rate getters, which Speak and Respond pass to speech synthesis. Text is matched against
 * configured CharacterActions, and PerformActionEvent plays a weighted-random clip and lets
 * UnityEvents rewrite the user input and response. Pause or interrupt messages from RentadexDMAIPC
 * call Stop, which silences speech and fades back to the default animation.
 */
using Animancer;
using RootMotion;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

/// <summary>
/// Awake is protected virtual, so a subclass that overrides it must call base.Awake, or the persona
/// is never loaded from disk.
/// </summary>
public abstract class BaseCharacterBehavior : MonoBehaviour
{
    public SpeechSynthesis speechSynthesis;

    [FormerlySerializedAs("properties")]
    public Persona persona;


    #region CHAT_INSTRUCTIONS
    /// <summary>
    /// When true, chatPrefix returns customBoilerplate alone and drops the persona's own prefix
    /// text.
    /// </summary>
    public bool overrideChatPrefixBoilerplate;
    /// <summary>
    /// When true, the custom intro and ending replace the static defaults around the persona's
    /// instruction text. The persona text is still required for any instruction at all.
    /// </summary>
    public bool overrideSystemInstructionBoilerplate;

    public static string DefaultSystemInstructionIntroBoilerplate = "Don't talk about being an AI language model, and dont keep repeating the same kinds of responses unless i ask you to.";
    public static string DefaultSystemInstructionEndingBoilerplate = "If it seems appropriate, ask me a follow up question about myself, but not more than 30% of the time. Answer with snappy responses that are funny because they are brief, but give longer and wittier responses if appropriate or asked to give a longer response. If your response contains an action, include a single verb that describes it, in hard brackets at the end of your response.";
    public static string DefaultChatPrefixBoilerplate = "";

    /// <summary>
    /// These fields start as copies of the static defaults when the component is created. Later
    /// changes to the statics don't reach them.
    /// </summary>
    [ShowIf("overrideChatPrefixBoilerplate", true)]
    public string customBoilerplate = DefaultChatPrefixBoilerplate;

    [ShowIf("overrideSystemInstructionBoilerplate", true)]
    public string customIntroBoilerplate = DefaultSystemInstructionIntroBoilerplate;

    [ShowIf("overrideSystemInstructionBoilerplate", true)]
    public string customEndingBoilerplate = DefaultSystemInstructionEndingBoilerplate;

    public string chatPrefix
    {
        get
        {
            if(overrideChatPrefixBoilerplate)
            {
                return customBoilerplate;
            }
            // Without the override, the result is the static default prefix followed directly by
            // the persona's text, with no separator added.
            return DefaultChatPrefixBoilerplate + persona.chatPrefixCustomizable;
        }
    }

    public string systemInstruction
    {
        get
        {
            // An empty persona instruction yields an empty string even when custom boilerplate is
            // set. Otherwise the result is the intro, the persona text and the ending joined by
            // single spaces.
            if (persona.systemInstructionCustomizable != "")
            {
                return (overrideSystemInstructionBoilerplate ? customIntroBoilerplate : DefaultSystemInstructionIntroBoilerplate) + " " + persona.systemInstructionCustomizable + " " + (overrideSystemInstructionBoilerplate ? customEndingBoilerplate : DefaultSystemInstructionEndingBoilerplate);
            }
            return "";
        }
    }
    #endregion

    /// <summary>
    /// Not serialized, so it is empty again after a reload. Any non-empty value takes precedence
    /// over the language style in GetSpeakingStyle.
    /// </summary>
    [NonSerialized]
    public string overrideSpeakingStyle = "";

    [Header("Animation")]
    public AnimancerComponent animancer;
    public ClipTransition defaultAnimation;
    public ClipTransition thinkingAnimation;

    [FormerlySerializedAs("_actionsInUserInput")]
    public List<CharacterAction> actionsInUserInput;
    [FormerlySerializedAs("_actionsInResponse")]
    public List<CharacterAction> actionsInResponse;

    [Header("System Sounds")]
    public AudioSource listeningChime;
    public AudioSource thinkingChime;

    // processing queues
    public Queue<System.Collections.IEnumerator> immediateQueue = new Queue<System.Collections.IEnumerator>();
    public Queue<System.Collections.IEnumerator> onUserInputQueue = new Queue<System.Collections.IEnumerator>();
    public Queue<System.Collections.IEnumerator> onResponseQueue = new Queue<System.Collections.IEnumerator>();

    /// <summary>
    /// LoadFromJson runs first so persona values from disk are in place before OnEnable, Start or
    /// any getter reads them.
    /// </summary>
    protected virtual void Awake()
    {
        LoadFromJson();
        
        if (speechSynthesis == null)
        {
            speechSynthesis = FindObjectOfType<SpeechSynthesis>();
        }
    }

    /// <summary>
    /// Chimes left unassigned are looked up by GameObject name. GameObject.Find only sees active
    /// objects, so those objects must be active when Start runs.
    /// </summary>
    void Start()
    {
        if (listeningChime == null)
        {
            listeningChime = GameObject.Find("Listening Chime").GetComponent<AudioSource>();
        }

        if(thinkingChime == null)
        {
            thinkingChime = GameObject.Find("Thinking Chime").GetComponent<AudioSource>();
        }
    }

    public virtual void OnEnable()
    {
        // Requires RentadexDMAIPC.instance to exist when enabled; both events route to the same
        // handler.
        RentadexDMAIPC.instance.OnMessageEvent += MessageEvent;
        RentadexDMAIPC.instance.OnMessageReceived += MessageEvent;
    }

    public virtual void OnDisable()
    {
        RentadexDMAIPC.instance.OnMessageEvent -= MessageEvent;
        RentadexDMAIPC.instance.OnMessageReceived -= MessageEvent;
    }

    /// <summary>
    /// The data argument is ignored; only pause and interrupt messages act, and both abort through
    /// Stop.
    /// </summary>
    public void MessageEvent(IpcMessage message, string data = null)
    {
        if (message == IpcMessage.PauseConversation || message == IpcMessage.InterruptSpeaking)
        {
            // abort current task
            Stop();
        }
    }

    /// <summary>
    /// SetStateThinking only switches when the current clip is the default one, so the default must
    /// be playing for the thinking animation to start.
    /// </summary>
    public virtual void InitializeAnimancer()
    {
        PlayAnimation(defaultAnimation);
    }

    /// <summary>
    /// A fadeDuration of -1 means Play is called with no fade argument; any other value fades over
    /// that duration in FixedSpeed mode. The AnimationClip overload below follows the same rule.
    /// </summary>
    public virtual AnimancerState PlayAnimation(ClipTransition clipTransition, int layer = 0, float fadeDuration = -1)
    {
        if(fadeDuration != -1)
        {
            return animancer.Layers[layer].Play(clipTransition, fadeDuration, FadeMode.FixedSpeed);
        }
        return animancer.Layers[layer].Play(clipTransition);
    }

    public virtual AnimancerState PlayAnimation(AnimationClip clip, int layer = 0, float fadeDuration = -1)
    {
        if (fadeDuration != -1)
        {
            return animancer.Layers[layer].Play(clip, fadeDuration, FadeMode.FixedSpeed);
        }
        return animancer.Layers[layer].Play(clip);
    }

    protected virtual void Update()
    {

    }

    /// <summary>
    /// Lower-cased name of the persona's language enum value; for example, a member named English
    /// gives "english".
    /// </summary>
    public string GetLanguage()
    {
        return persona.language.ToString().ToLower();
    }

    /// <summary>
    /// Looks up the style for the current language. A language with no languageStyles entry falls
    /// back to en-US, and the getters below fall back to their own fixed values the same way.
    /// </summary>
    public string GetLanguageTag()
    {
        if(persona.languageStyles.TryGetValue(persona.language, out LanguageStyle languageStyle))
        {
           return languageStyle.languageTag;
        }
        return "en-US";
    }

    /// <summary>
    /// Example: voiceName "Jenny" with tag "en-US" becomes "JennyNeural" and then
    /// "en-US-JennyNeural". "en-GB-Ryan" already has a dash, so it only gains the suffix:
    /// "en-GB-RyanNeural".
    /// </summary>
    public string GetVoiceName()
    {
        if (persona.languageStyles.TryGetValue(persona.language, out LanguageStyle languageStyle))
        {
            string vn = languageStyle.voiceName;
            if(!vn.EndsWith("Neural"))
            {
                vn += "Neural";
            }
            if(!languageStyle.voiceName.Contains('-'))
            {
                return GetLanguageTag() + "-" + vn;
            }
            return vn;
        }
        return "en-US-DavisNeural";
    }

    /// <summary>
    /// Precedence is overrideSpeakingStyle, then the current language's style, then the fixed
    /// fallback.
    /// </summary>
    public string GetSpeakingStyle()
    {
        if(overrideSpeakingStyle != "")
        {
            return overrideSpeakingStyle; 
        }
        if (persona.languageStyles.TryGetValue(persona.language, out LanguageStyle languageStyle))
        {
            return languageStyle.speakingStyle;
        }
        return "unfriendly";
    }

    /// <summary>
    /// Empty when the language has no style entry; GetRate behaves the same way.
    /// </summary>
    public string GetPitch()
    {
        if (persona.languageStyles.TryGetValue(persona.language, out LanguageStyle languageStyle))
        {
            return languageStyle.pitch;
        }
        return "";
    }
   
    public string GetRate()
    {
        if (persona.languageStyles.TryGetValue(persona.language, out LanguageStyle languageStyle))
        {
            return languageStyle.rate;
        }
        return "";
    }

    /// <summary>
    /// Writes under this GameObject's name, which is the same file that LoadFromJson reads.
    /// </summary>
    void SaveToJson()
    {
        BaseCharacterBehavior.SavePersonaToJson(name, persona);
    }

    /// <summary>
    /// Saves a Persona object to a file in the streaming assets folder.
    /// </summary>
    /// <param name="filename">the file name to use when saving</param>
    /// <param name="characterPersona">the Persona object to save</param>
    public static void SavePersonaToJson(string filename, Persona characterPersona)
    {
        // Rejects names containing characters that are invalid in a file name, such as '/', so the
        // file is always written directly in the streaming assets folder.
        if (filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            Debug.LogError("can't save because invalid char in file name");
            return;
        }
        string filepath = Path.Combine(Application.streamingAssetsPath, filename + ".json");

        // Use Path.GetFullPath to get the full path and handle maximum path length limit
        try
        {
            // A path that is too long is only logged. The write below still runs with the combined
            // path, and if it fails, that failure is caught and logged there.
            filepath = Path.GetFullPath(filepath);
        }
        catch (PathTooLongException e)
        {
            Debug.Log($"Please keep the filepath under 240 chars so that you still are able to provide a name for the file.\n{e.Message}");
        }
        try
        {
            Debug.Log("saving " + filename + ".json to streaming assets");
            // Pretty-printed JSON. Every failure in this block is logged and not rethrown, so
            // callers can't tell whether the save succeeded.
            string json = JsonUtility.ToJson(characterPersona, true);

            // create directory if it does not exist
            if (!Directory.Exists(Application.streamingAssetsPath))
            {
                Directory.CreateDirectory(Application.streamingAssetsPath);
            }
            File.WriteAllText(filepath, json);
        }
        catch (Exception e)
        {
            Debug.LogError("could not save " + filename + ".json!");
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// FromJsonOverwrite writes into the existing persona, so fields absent from the file keep
    /// their inspector values. A missing or unreadable file is only logged.
    /// </summary>
    void LoadFromJson()
    {
        try
        {
            string filepath = Path.Combine(Application.streamingAssetsPath, name + ".json");
            if (File.Exists(filepath))
            {
                Debug.Log("found " + name + ".json, loading");
                JsonUtility.FromJsonOverwrite(File.ReadAllText(filepath), persona);
            }
            else
            {
                Debug.Log(name + ".json not found, using defaults");
            }
        }
        catch (Exception e)
        {
            Debug.LogError("could not load " + name + ".json!");
            Debug.LogError(e);
        }
    }

    /// <summary>
    /// Appends matching active actions from actionsToMatch to actionsList, in list order. Each
    /// keyword is one line of the action's keywords, lower-cased and trimmed, and a match on any
    /// keyword counts. An action whose customMatcher has persistent listeners skips keywords; the
    /// listener gets the raw, uncleaned source instead.
    /// </summary>
    public void GetActionsInString(string source, in List<CharacterAction> actionsToMatch, ref List<CharacterAction> actionsList)
    {
        string cleaned = TextUtil.CleanString(source);
        var _actionsInActions = new List<CharacterAction>();
        foreach (var action in actionsToMatch)
        {
            if (action.active)
            {
                bool match = false;
                // Example: "wave\nhello\n" splits into "wave" and "hello"; blank lines are
                // dropped.
                string[] keywordsSplit = action.keywords.Trim().Split('\n', StringSplitOptions.RemoveEmptyEntries);
                if(action.customMatcher == null || action.customMatcher.GetPersistentEventCount() == 0)
                {
                    foreach (var keyword in keywordsSplit)
                    {
                        string cleanKeyword = keyword.ToLower().Trim();
                        if (action.matchMethod == CharacterAction.MatchMethod.Contains)
                        {
                            match |= cleaned.Contains(cleanKeyword);
                        }
                        else if (action.matchMethod == CharacterAction.MatchMethod.MatchExactly)
                        {
                            match |= cleaned.Equals(cleanKeyword);
                        }
                        else if (action.matchMethod == CharacterAction.MatchMethod.StartsWith)
                        {
                            match |= cleaned.StartsWith(cleanKeyword);
                        }
                        else if (action.matchMethod == CharacterAction.MatchMethod.InBrackets)
                        {
                            var extractedFromSourceInBrackets = TextUtil.ExtractTextBetweenBrackets(cleaned);
                            // Only extracted entries from index 1 onward are searched, here and in
                            // the two asterisk variants below.
                            for(int cs = 1; cs < extractedFromSourceInBrackets.Count; cs++)
                            {
                                match |= extractedFromSourceInBrackets[cs].Contains(cleanKeyword);
                            }
                        }
                        else if (action.matchMethod == CharacterAction.MatchMethod.InAsterisks)
                        {
                            var extractedFromSourceInAsteriks = TextUtil.ExtractTextBetweenAsterisks(cleaned);
                            for (int cs = 1; cs < extractedFromSourceInAsteriks.Count; cs++)
                            {
                                match |= extractedFromSourceInAsteriks[cs].Contains(cleanKeyword);
                            }
                        }
                        else if (action.matchMethod == CharacterAction.MatchMethod.InBracketsOrAsterisks)
                        {
                            var extractedFromSourceInBracketsAndAsteriks = TextUtil.ExtractTextBetweenBracketsAndAsterisks(cleaned);
                            for (int cs = 1; cs < extractedFromSourceInBracketsAndAsteriks.Count; cs++)
                            {
                                match |= extractedFromSourceInBracketsAndAsteriks[cs].Contains(cleanKeyword);
                            }
                        }
                    }
                }
                else
                {
                    // The wrapper lets a listener return its verdict through the UnityEvent. It
                    // starts false, so a listener that never sets it means no match.
                    BoolWrapper boolWrapper = new BoolWrapper() { val = false };
                    action.customMatcher.Invoke(source, boolWrapper);
                    match = boolWrapper.val;
                }

                if (match)
                {
                    Debug.Log("adding action " + action.keywords);
                    // An exclusive match ends the loop over actions, so later actions are not
                    // checked. Earlier non-exclusive matches have already been added by then.
                    if (action.exclusive)
                    {
                        actionsList.Add(action);
                        break;
                    }
                    else
                    {
                        _actionsInActions.Add(action);
                    }
                }
                // Runs once per active action; the list is emptied after each add, so every
                // non-exclusive match is added once, in order.
                actionsList.AddRange(_actionsInActions);
                _actionsInActions.Clear();
            }
        }
    }

    public virtual void SetStateListening()
    {
        listeningChime.Play();
    }

    public virtual void SetStateThinking()
    {
        thinkingChime.Play();
        // Only switches from the default clip, so an action animation that is already playing
        // keeps running.
        if(animancer.States.Current.Clip == defaultAnimation.Clip)
        {
            PlayAnimation(thinkingAnimation);
        }
    }

    /// <summary>
    /// every coroutine started should be stopped if this is called - RemoteBehavior class override
    /// handles any coroutine that uses a webrequest
    /// </summary>
    public virtual void Stop()
    {
        Debug.Log(name + " interrupted");
        StopSpeak();
        // Fades using the default transition's own duration in FixedSpeed mode instead of cutting
        // straight to it.
        PlayAnimation(defaultAnimation, 0, defaultAnimation.FadeDuration);
    }

    public virtual void SetStateSpeaking()
    {
        // Any other clip, such as an action animation, is left playing.
        if(animancer.States.Current.Clip == thinkingAnimation.Clip)
        {
            PlayAnimation(defaultAnimation);
        } 
    }

    /// <summary>
    /// Returns the text unchanged; subclasses override this to transform it.
    /// </summary>
    public virtual string ProcessMessage(string message)
    {

        return message;
    }

    public virtual void PerformActionEvent(ActionEvent actionEvent, ref string userInput, ref string response)
    {
        // Picks one clip by weight and attaches an OnEnd callback to the returned state, so the
        // character fades back to the default clip when it finishes.
        if(actionEvent.animations != null && actionEvent.animations.Count > 0)
        {
            WeightedRandomClip weightedRandomClip = GetRandomWeightedClip(actionEvent.animations);
            PlayAnimation(weightedRandomClip, 0, -1).Events.OnEnd = () =>
            {
                PlayAnimation(defaultAnimation.Clip, 0, defaultAnimation.FadeDuration);
            };
        }
        if(actionEvent.unityEvents != null && actionEvent.unityEvents.GetPersistentEventCount() > 0)
        {
            // Listeners receive wrappers so they can rewrite either string. The edited values flow
            // back to the caller through the ref parameters. With no persistent listeners, both
            // strings are left as they were.
            StringWrapper modifiedUserInput = new StringWrapper() { str = userInput };
            StringWrapper modifiedResponse = new StringWrapper() { str = response };
            actionEvent.unityEvents.Invoke(modifiedUserInput, modifiedResponse); 
            userInput = modifiedUserInput.str;
            response = modifiedResponse.str;
        }
        // Set even when the event has neither animations nor listeners.
        actionEvent.wasTriggered = true;
    }

    /// <summary>
    /// Coroutine to speak a response using the persona's voice settings
    /// </summary>
    /// <param name="message"></param> response to speak
    /// <returns></returns>
    public virtual IEnumerator Respond(string message)
    {
        // Waits until synthesis and playback finish, using the current persona voice settings.
        // Speak below does the same but can't be overridden.
        yield return StartCoroutine(speechSynthesis.SynthesizeAndPlayVoice(message, GetLanguageTag(), GetVoiceName(), GetSpeakingStyle(), true, GetPitch(), GetRate()));
    }

    /// <summary>
    /// public facin method to start the coroutine
    /// </summary>
    public IEnumerator Speak(string message)
    {
        yield return StartCoroutine(speechSynthesis.SynthesizeAndPlayVoice(message, GetLanguageTag(), GetVoiceName(), GetSpeakingStyle(), true, GetPitch(), GetRate()));
    }

    public void StopSpeak()
    {
        speechSynthesis.StopNow();
    }

    /// <summary>
    /// Example: weights 1 and 3 give a total of 4. A random value of 0.5 gives point 2, which fails
    /// against 1 and drops to 1, then passes against 3, so the second clip is chosen.
    /// </summary>
    WeightedRandomClip GetRandomWeightedClip(List<WeightedRandomClip> clips)
    {
        float totalWeight = 0;
        foreach (var clip in clips)
        {
            totalWeight += clip.randomnessWeight;
        }
        float randomPoint = UnityEngine.Random.value * totalWeight;
        foreach (var clip in clips)
        {
            if(randomPoint < clip.randomnessWeight)
            {
                return clip;
            }else
            {
                randomPoint -= clip.randomnessWeight;
            }
        }

        // Reached when the point lands at or past the total, for example when Random.value returns
        // 1 or when every weight is zero.
        return clips[0];
    }

}
