using Animancer;
using RootMotion.FinalIK;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Placeholder component with no members; it has no effect on the animation code below.
/// </summary>
public class AnimTestController : MonoBehaviour
{
    public AnimTestController()
    {
    }
}

/// <summary>
/// Serializable so lists of these can be edited in the Inspector and stored in presets.
/// </summary>
[Serializable]
public class CustomClipTransition
{
    public ClipTransition clip;
    [Range(0, 1)]
    public float intensity = 1;
    /// <summary>
    /// Relative weight in the random pick, so values need not add up to 100; zero means never
    /// picked.
    /// </summary>
    public float frequency = 1;
}


public class CustomAnimationController : MonoBehaviour
{
    [Header("ANIMATION CUSTOMIZATION PARAMETERS")]
    public Easing.Function animationEase = Easing.Function.SineInOut;
    public float fadeDuration = .25f;
    [Range(0, 1)]
    public float animationIntensity = 1;
    /// <summary>
    /// Layer 1 weight moves by this much per frame, so a full 0 to 1 change takes 100 frames and
    /// depends on frame rate.
    /// </summary>
    float weightIncre = .01f;
    public bool initIkOnStart = true;

    [Header("REFERENCES")]
    [SerializeField] LimbIK leftLegIK;
    [SerializeField] LimbIK rightLegIK;
    [Range(0,1)]
    public float armSpace;
    [Range(0, 1)]
    public float legSpace;
    public AnimancerComponent animancer;

    // target refs for foot IK. These are used to set the position in space of the IK, which its plane will rotate to face, based on the Hip Hint position.
    [HideInInspector]
    public Transform leftFootIK_target;
    [HideInInspector]
    public Transform rightFootIK_target;

    // virtual anchors for the IK targets. Essentially acts as the Avatar Foot IK Goal did.
    Transform leftFoot_innerTrans;
    Transform rightFoot_innerTrans;
    Transform leftFoot_outerTrans;
    Transform rightFoot_outerTrans;

    /// <summary>
    /// Overwrites any Inspector reference with the component on this GameObject.
    /// </summary>
    void Awake()
    {
        animancer = GetComponent<AnimancerComponent>();
    }

    void Start()
    {
        if (initIkOnStart)
        {
            InitIK();
        }
    }

    /// <summary>
    /// A method that does everything necessary to initialize the IK and properly setup the component.
    /// </summary>
    public void InitIK()
    {
        // Both leg solvers must be IKSolverTrigonometric, because the cast yields null otherwise;
        // bone3 is taken as the foot.
        Transform leftFeet = (leftLegIK.solver as IKSolverTrigonometric).bone3.transform;
        Transform rightFeet = (rightLegIK.solver as IKSolverTrigonometric).bone3.transform;

        leftFootIK_target = new GameObject("leftFootIK_target").transform;
        leftFootIK_target.position = leftFeet.position;
        leftFootIK_target.rotation = leftFeet.rotation;
        // Parenting after placing keeps the world pose, and the targets then follow the character.
        leftFootIK_target.parent = transform;

        rightFootIK_target = new GameObject("rightFootIK_target").transform;
        rightFootIK_target.position = rightFeet.position;
        rightFootIK_target.rotation = rightFeet.rotation;
        rightFootIK_target.parent = transform;

        leftFoot_innerTrans = new GameObject("leftFoot_innerTrans").transform;
        leftFoot_innerTrans.position = leftFeet.position;
        leftFoot_innerTrans.rotation = leftFeet.rotation;
        leftFoot_innerTrans.parent = transform;

        rightFoot_innerTrans = new GameObject("rightFoot_innerTrans").transform;
        rightFoot_innerTrans.position = rightFeet.position;
        rightFoot_innerTrans.rotation = rightFeet.rotation;
        rightFoot_innerTrans.parent = transform;

        // The outer anchors sit one stance width further out, so at legSpace 1 each foot moves its
        // own foot-to-foot distance sideways. With feet 0.3 apart, each foot goes 0.3 outward.
        float legsDist = Vector3.Distance(leftFeet.position, rightFeet.position);
        leftFoot_outerTrans = new GameObject("leftFoot_outerTrans").transform;
        // Vector3.left is a world axis, so outward is only correct while the character faces its
        // initial world direction when InitIK runs.
        leftFoot_outerTrans.position = leftFeet.position + Vector3.left * legsDist;
        leftFoot_outerTrans.rotation = leftFeet.rotation;
        leftFoot_outerTrans.parent = transform;

        rightFoot_outerTrans = new GameObject("rightFoot_outerTrans").transform;
        rightFoot_outerTrans.position = rightFeet.position + Vector3.right * legsDist;
        rightFoot_outerTrans.rotation = rightFeet.rotation;
        rightFoot_outerTrans.parent = transform;

        (leftLegIK.solver as IKSolverTrigonometric).target = leftFootIK_target;
        (rightLegIK.solver as IKSolverTrigonometric).target = rightFootIK_target;
    }

    /// <summary>
    /// Needs InitIK to have run, or the target transforms are null.
    /// </summary>
    private void Update()
    {
        UpdateArmspace();
        UpdateIKTargets();
        UpdateAnimationIntensity();
    }

    private void UpdateArmspace()
    {
        // Layer 2 must exist; its weight is the arm space.
        animancer.Layers[2].Weight = armSpace;
    }

    private void UpdateIKTargets()
    {
        leftFootIK_target.position = Vector3.Lerp(leftFoot_innerTrans.position, leftFoot_outerTrans.position, legSpace);
        rightFootIK_target.position = Vector3.Lerp(rightFoot_innerTrans.position, rightFoot_outerTrans.position, legSpace);
    }

    // >> Animation weight methods =============================
    public void SetAnimationIntensity(CustomClipTransition transition)
    {
        animationIntensity = transition.intensity;
    }

    /// <summary>
    /// Steps layer 1 toward the target intensity without overshooting. From 0.5 toward 0.52, it
    /// goes 0.51 and then stops at 0.52.
    /// </summary>
    private void UpdateAnimationIntensity()
    {
        // weight the animations
        if(animancer.Layers[1].Weight < animationIntensity)
            animancer.Layers[1].Weight = Mathf.Min(animationIntensity, animancer.Layers[1].Weight + weightIncre);
        else
            animancer.Layers[1].Weight = Mathf.Max(animationIntensity, animancer.Layers[1].Weight - weightIncre);
    }


    // >> Animation playing methods  =============================
    /// <summary>
    /// Play a specified animation randomly from a list.
    /// </summary>
    /// <param name="transitions">The list of possible transitions</param>
    /// <param name="layer">The animation layer</param>
    public void PlayRandomAnimationFromList(List<CustomClipTransition> transitions, int layer)
    {
        var randomTransition = GetRandomCustomClipTransition(transitions);

        if(randomTransition == null) return;

        PlayAnimation(randomTransition.clip, layer, randomTransition.intensity);
    }

    /// <summary>
    /// Takes the whole list of transitions with their frequencies and returns a random one based on the value of their frequency.
    /// If Animation A has a frequency of 70 and B has 10 then A is picked most of the time.
    /// </summary>
    /// <param name="transitions">The animation transitions list</param>
    /// <returns>A random transition from the list</returns>
    public CustomClipTransition GetRandomCustomClipTransition(List<CustomClipTransition> transitions)
    {
        float totalFreq = 0f;
        foreach (CustomClipTransition t in transitions)
        {
            totalFreq += t.frequency;
        }
        // An empty list or all-zero frequencies returns null, and the caller then plays nothing.
        if (totalFreq == 0) return null; // if freq 0, no animation
        
        // With frequencies 70 and 10, rnd below 70 picks A and rnd from 70 up to 80 picks B.
        float rnd = UnityEngine.Random.Range(0, totalFreq);
        float cumulativeFrequency = 0f;

        foreach (CustomClipTransition t in transitions)
        {
            cumulativeFrequency += t.frequency;
            if (rnd < cumulativeFrequency)
            {
                return t;
            }
        }
        // Negative frequencies can make no cumulative sum exceed rnd.
        Debug.LogError("Error: No transition found. Check frequency settings.");
        return null;
    }

    /// <summary>
    /// Play an animation at a certain layer
    /// </summary>
    /// <param name="anim">Animation transition</param>
    /// <param name="layer">Layer index (0: default, 1: intensity, 2: space)</param>
    public void PlayAnimation(ClipTransition anim, int layer, float intensity = 0, Action endEventCallBack = null)
    {
        if (anim == null) 
            return;
        // Intensity defaults to 0, so callers must pass an intensity above zero or nothing plays.
        if (intensity <= 0)
        {
            Debug.Log("not playing animation " + anim.Name + " bc intensity is 0");
            return;
        }

        // Sets the target that UpdateAnimationIntensity eases layer 1 toward, even when playing on
        // another layer.
        animationIntensity = intensity;

        AnimancerState state;
        // The eased fade only applies when switching from a different clip; replaying the same
        // clip or starting an empty layer uses the plain fade.
        if (animancer.Layers[layer].CurrentState == null || animancer.Layers[layer].CurrentState.Clip == anim.Clip)
        {
            state = animancer.Layers[layer].Play(anim, fadeDuration);
        }
        else
        {
            state = animancer.Layers[layer].Play(anim, fadeDuration);
            // A failed custom fade is only logged, and the clip still plays with the plain fade.
            try
            {
                CustomFade.Apply(animancer.Layers[layer].CurrentState, animationEase);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Custom fade has error -"+e);
            }
        }

        if (endEventCallBack != null)
        {
            // Replaces any end event already on the state; NaN is the end of the clip.
            state.Events.EndEvent = new AnimancerEvent(float.NaN, endEventCallBack);
        }
    }





    // >> Animation customization methods  =============================
    public void AdjustCustomClipTransitionFrequency(List<CustomClipTransition> transitions, CustomClipTransition selectedTransition, int frequency)
    {
        selectedTransition.frequency = frequency;
        RedistributeCustomClipTransitionFrequencies(transitions, selectedTransition);
    }

    /// <summary>
    /// Scales the other frequencies so that all frequencies add up to 100. With the selected one at
    /// 40 and others 30 and 10, the scale is 60/40=1.5, giving 45 and 15.
    /// </summary>
    public void RedistributeCustomClipTransitionFrequencies(List<CustomClipTransition> transitions, CustomClipTransition selectedTransition)
    {
        float totalOtherFrequencies = 0f;
        foreach (CustomClipTransition transition in transitions)
        {
            if (transition != selectedTransition)
            {
                totalOtherFrequencies += transition.frequency;
            }
        }

        // If the others add up to zero, they stay zero (never picked) and the selected one gets 100.
        float scaleFactor = totalOtherFrequencies == 0 ? 0 : (100 - selectedTransition.frequency) / totalOtherFrequencies;

        foreach (CustomClipTransition transition in transitions)
        {
            if (transition != selectedTransition)
            {
                // Rounding can break the sum of 100, and the next step gives the rounding error to
                // the selected transition.
                transition.frequency = Mathf.RoundToInt(transition.frequency * scaleFactor);
            }
        }

        // Ensure the total frequency is 100 by adjusting the selected transition
        float currentTotal = 100 - transitions.FindAll(t => t != selectedTransition).ConvertAll(t => t.frequency).Sum();
        selectedTransition.frequency = currentTotal;
    }

    public void SetActive()
    {
        gameObject.SetActive(true);
    }

    public void SetInactive()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The intensity argument is ignored.
    /// </summary>
    public void UpdateWeightsCustomizationParameters(float intensity, float armSpace, float legSpace)
    {
        this.armSpace = armSpace;
        this.legSpace = legSpace;
    }
}
