/*
 * Drives a character's animations through a custom controller, picking clips by category (idle,
 * thinking, talking) from lists filled in the inspector. Awake wraps each list into
 * CustomClipTransition entries keyed by category, so it must run before InitializeAnimancer, the
 * state methods or previews use that dictionary. SetClipSettings then copies frequency and
 * intensity onto those entries by position, as held by an AnimationsData asset. The state methods
 * each pick a random clip from one category on layer 1. Layer 0 holds the idle pose, and layers 2
 * and 3 add the arm and leg spacing on top.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Animancer;
using UnityEngine.Events;

public static class ListExtensions
{
    public static T GetRandom<T>(this IList<T> list)
    {
        // The int overload of Random.Range leaves out the upper bound, so a count of 3 gives index
        // 0, 1 or 2. A count of 0 leaves no valid index to read.
        int randomIndex = Random.Range(0, list.Count);
        return list[randomIndex];
    }
}

[System.Serializable]
public class AnimationListWrapper
{
    public string animationName;
    public List<AnimationSetting> clipSettings;
}

[CreateAssetMenu(fileName = "AnimationsData", menuName = "ScriptableObjects/AnimationsData", order = 1)]
public class AnimationsData : ScriptableObject
{
    public float armSpace;
    public float legSpace;
    public float rootHeight;
    public List<AnimationListWrapper> animationsList;
    /// <summary>
    /// Each get builds a new dictionary from the serialized list, and when names repeat the later
    /// wrapper wins. The setter clears and refills that list, so the pairs are kept in a form the
    /// asset can store.
    /// </summary>
    public Dictionary<string, List<AnimationSetting>> AnimationsDictionary
    {
        get
        {
            Dictionary<string, List<AnimationSetting>> tempDic = new Dictionary<string, List<AnimationSetting>>();
            foreach(AnimationListWrapper wrapper in animationsList)
            {
                tempDic[wrapper.animationName] = wrapper.clipSettings;
            }
            return tempDic;
        }
        set
        {

            if (animationsList != null)
            {
                animationsList.Clear();
            }
            else
            {
                animationsList = new List<AnimationListWrapper>();
            }

            foreach (string key in value.Keys)
            {
                // The wrapper holds the same list object as the dictionary value. Assigning it
                // does not copy the list.
                animationsList.Add(new AnimationListWrapper { animationName = key, clipSettings = value[key] });
            }
        }
    }
    public float scale = 1;
}

public class CustomHumanFensadexBehavior : BaseCharacterBehavior
{
    public CustomAnimationController customAnim;
    public ClipTransition idlePoseAnimation;
    public ClipTransition armSpaceAnimation;
    public ClipTransition legSpaceAnimation;

    //these lists are from the assets bundle.
    public List<ClipTransition> idleAnimations = new List<ClipTransition>();
    public List<ClipTransition> thinkAnimations = new List<ClipTransition>();
    public List<ClipTransition> talkAnimations = new List<ClipTransition>();

    private Dictionary<string, List<CustomClipTransition>> animationsDic = new Dictionary<string, List<CustomClipTransition>>();

    private const string IDLE = "idle";
    private const string TALK = "talking";
    private const string THINK = "thinking";

    //when playing an animation, always use the custom animatino controller.
    public override AnimancerState PlayAnimation(ClipTransition clipTransition, int layer = 0, float intensity = 1)
    {
        customAnim.PlayAnimation(clipTransition, layer, intensity);
        return animancer.Layers[layer].CurrentState;
    }

    public override AnimancerState PlayAnimation(AnimationClip clip, int layer = 0, float intensity = 1)
    {
        
        // A bare clip is wrapped in a new ClipTransition, so both overloads go through the same
        // controller call.
        customAnim.PlayAnimation(new ClipTransition { Clip = clip }, layer, intensity);
        return animancer.Layers[layer].CurrentState;
    }

    public void SetClipSettings(Dictionary<string, List<AnimationSetting>> Animations)
    {
        // A null or empty map returns early and leaves all current frequencies and intensities in
        // place.
        if (Animations == null || Animations.Count < 1)
        {
            return;
        }

        foreach (string key in Animations.Keys)
        {
            if (animationsDic.ContainsKey(key))
            {
                int counter = 0;
                foreach (CustomClipTransition clip in animationsDic[key])
                {
                    // Settings are matched to clips by position. With 3 clips and 2 settings, the
                    // third clip gets frequency 0 and keeps its old intensity.
                    if (counter >= Animations[key].Count)
                    {
                        clip.frequency = 0;
                        Debug.Log("no settings for " + clip.clip.Name + " set frequency to 0");
                    }
                    else
                    {
                        clip.frequency = Animations[key][counter].Frequency;
                        clip.intensity = Animations[key][counter].Intensity;
                    }
                    counter++;
                }
            }
            else
            {
                // Keys for a category that Awake did not register are only logged and change
                // nothing.
                Debug.LogWarning("cant find " + key + " in the local animation list");
            }
        }
    }

    private void AddToDic(string animationName, List<ClipTransition> animations) {
        List<CustomClipTransition> temp = new List<CustomClipTransition>();
        foreach(ClipTransition animation in animations)
        {
            // Only the clip is set here, so frequency and intensity keep their defaults until
            // SetClipSettings runs.
            CustomClipTransition newAnim = new CustomClipTransition {
                clip = animation
            };
            temp.Add(newAnim);
        }
        // Dictionary.Add throws on a name that is already present, so each category can be
        // registered once.
        animationsDic.Add(animationName, temp);
    }

    protected override void Awake()
    {
        base.Awake();

        AddToDic(IDLE, idleAnimations);
        AddToDic(THINK, thinkAnimations);
        AddToDic(TALK, talkAnimations);
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Subscribing here and unsubscribing in OnDisable keeps previews reaching only enabled
        // characters.
        AnimationPreviewButtonController.PreviewPressed += PreviewAnimation;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        AnimationPreviewButtonController.PreviewPressed -= PreviewAnimation;
    }

   //for preview animation only
    private void PreviewAnimation(string animationName, int index, bool previewOn, float intensity)
    {
        Debug.Log($"play animation {animationName} {index} {previewOn}");
        if (previewOn)
        {
            // animationName must be one of the three registered categories, and index must fall
            // inside that category's list.
            PlayAnimation(animationsDic[animationName][index].clip, 1, intensity);
        }
        else
        {
            // Turning a preview off puts the idle pose back on layer 1 at the given intensity.
            PlayAnimation(idlePoseAnimation, 1, intensity);
        }
    }

    public override void InitializeAnimancer()
    {

        // Layers 1 to 3 must exist. Layer 1 replaces the pose on layer 0, while layers 2 and 3 add
        // arm and leg spacing over whatever plays beneath them.
        animancer.Layers[1].IsAdditive = false;
        animancer.Layers[2].IsAdditive = true;
        animancer.Layers[3].IsAdditive = true;
        PlayAnimation(idlePoseAnimation);

        if (animationsDic.ContainsKey(IDLE))
        {
           customAnim.PlayRandomAnimationFromList(animationsDic[IDLE], 1);
        }
        else
        {
            PlayAnimation(idleAnimations.GetRandom(), 1);
        }
        PlayAnimation(armSpaceAnimation, 2);
        PlayAnimation(legSpaceAnimation, 3);

    }

    public override void SetStateListening()
    {
        // A chime that is not assigned is simply skipped.
        if (listeningChime)
        {
            listeningChime.Play();
        }

        customAnim.PlayRandomAnimationFromList(animationsDic[IDLE], 1);

    }

    public override void SetStateThinking()
    {
        if (thinkingChime)
        {
            thinkingChime.Play();
        }

        customAnim.PlayRandomAnimationFromList(animationsDic[THINK], 1);
    }


    //Called when the text to speech is completely loaded, the human itself would handle the animation
    public override void SetStateSpeaking()
    {
        customAnim.PlayRandomAnimationFromList(animationsDic[TALK], 1);
    }

    // The base Stop passes the default clip's fade duration where PlayAnimation here takes an
    // intensity; an interruption returns to one of this behaviour's idle clips instead.
    public override void Stop()
    {
        Debug.Log(name + " interrupted");
        StopSpeak();
        customAnim.PlayRandomAnimationFromList(animationsDic[IDLE], 1);
    }

}
