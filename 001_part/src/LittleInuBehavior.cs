/*
 * Adds emotion blend shapes, a thought-bubble tween and a delayed texting animation on top of the
 * base listening, thinking and speaking states. SetEmotion restarts a single coroutine that raises
 * one emotionLerper target and returns to the defaults after emotionDuration, while FixedUpdate
 * advances the lerper every physics step. Listening schedules TextAfter, which shows the phone and
 * plays the texting clip. Thinking cancels that schedule, hides the phone and swaps texting for
 * the thinking animation; speaking swaps texting for the default animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Animancer;

// Character-specific behavior for Little Inu
public class LittleInuBehavior : BaseCharacterBehavior
{
    [Header("Emotion Blendshapes")]
    public BlendshapeLerper emotionLerper;

    public float emotionDuration;
    private float originalEmotionDuration;

    public GameObject thinking;
    private Vector3 originalPosThink;
    public Transform newPosThink;

    private Coroutine emotionCoroutine;

    private bool characterThinking;

    private Coroutine textAfterRoutine;
    public float textAfterTime = 4;

    public AudioSource poof;
    public ClipTransition texting;
    public GameObject phone;


    protected override void Awake()
    {
        base.Awake();

        // The Inspector value is kept because the "thinking" emotion shortens emotionDuration to 1
        // s.
        originalEmotionDuration = emotionDuration;

        // The defaults are set up here, before SetEmotion can call ResetToDefaults.
        emotionLerper.InitDefaults();

        // The bubble's starting local position is stored so that animatedBlendshapes can tween it
        // back.
        originalPosThink = thinking.transform.localPosition;

    }

    private void FixedUpdate()
    {
        // The blend shapes advance by the fixed timestep, so they move at the physics rate rather
        // than the frame rate.
        emotionLerper.Lerp(Time.fixedDeltaTime);

    }

    private IEnumerator SetEmotionThenReset(string emotion)
    {
        Debug.Log("setting emotion to " + emotion);
        
        // Each emotion starts from the defaults, so only one target is raised at a time; an
        // unknown name leaves everything at the defaults. The duration starts from the original
        // too, since a cancelled "thinking" never restored its shortened one.
        emotionLerper.ResetToDefaults();
        emotionDuration = originalEmotionDuration;
        switch (emotion)
        {
            case "joy":
                emotionLerper.targets["joy"] = 65.0f;
                break;

            case "angry":
                emotionLerper.targets["angry"] = 80.0f;
                break;

            case "sorrow":
                emotionLerper.targets["sorrow"] = 100.0f;
                break;

            case "fun":
                emotionLerper.targets["fun"] = 70.0f;
                break;

            case "thinking":
                // Thinking half-closes both eyes at 60 and holds them for only 1 s before the
                // reset.
                emotionDuration = 1.0f;
                emotionLerper.targets["blink_R"] = 60.0f;
                emotionLerper.targets["blink_L"] = 60.0f;
                break;
                
            case "default":
                emotionLerper.targets["fun"] = 10.0f;
                break;
        }

        // This waits 1 s for "thinking" and the original duration for every other emotion.
        yield return new WaitForSeconds(emotionDuration);
        Debug.Log("<color=red>setting emotion back to default for this character</color>");
        emotionLerper.ResetToDefaults();
        emotionDuration = originalEmotionDuration;
    }

    public void SetEmotion(string emotion)
    {
        // Stopping the previous countdown keeps an older emotion from resetting a newer one early.
        if (emotionCoroutine != null)
        {
            Debug.Log("cancelling emotion countdown");
            StopCoroutine(emotionCoroutine);
        }

        emotionCoroutine = StartCoroutine(SetEmotionThenReset(emotion));
    }
    
    public void TestFunction()
    {
        print("<color=green>HELLO LITTLE INU</color>");
    }

    public void rotateDress()
    {
        // FastBeyond360 lets the target y of 360 produce a full turn over 2 s instead of no
        // rotation.
        transform.gameObject.transform.DORotate(new Vector3(0,360,0), 2,RotateMode.FastBeyond360); 
    }

    public void animatedBlendshapes()
    {
        // The bubble moves out in 0.2 s and back to its stored position in 0.7 s.
        if(characterThinking == true)
        {
            thinking.transform.DOLocalMove(newPosThink.localPosition,.2f);
        }

        if(characterThinking == false)
        {
            thinking.transform.DOLocalMove(originalPosThink,.7f);
        }

    }

    private void EnableFootIK(AnimancerComponent animancer, ClipTransition clip)
    {
        // Foot IK is switched on at three levels: the playable, layer 0 and the state created for
        // the clip.
        animancer.Playable.ApplyFootIK = true;
        animancer.Layers[0].ApplyFootIK = true;

        animancer.States.GetOrCreate(clip).ApplyFootIK = true;
    }

    public override void SetStateThinking()
    {
        base.SetStateThinking();

        // Cancelling the pending TextAfter keeps texting from starting during thinking.
        if (textAfterRoutine != null)
        {
            StopCoroutine(textAfterRoutine);
        }

        phone.SetActive(false);
        // Only the texting clip is replaced; any other current clip is left as it is.
        if (animancer.States.Current.Clip == texting.Clip)
        {
            animancer.Play(thinkingAnimation);
        }
        characterThinking = true;
        animatedBlendshapes();
        SetEmotion("thinking");

    }

    public override void SetStateSpeaking()
    {
        // The flag is cleared before the tween call, so the bubble returns to its original
        // position.
        characterThinking = false;
        animatedBlendshapes();
        base.SetStateSpeaking();
        // Texting can still be current here if TextAfter fired while listening, so it is swapped
        // for the default animation.
        if (animancer.States.Current.Clip == texting.Clip)
        {
            animancer.Play(defaultAnimation);
        }
    }

    public override void SetStateListening()
    {
        base.SetStateListening();
        SetEmotion("default");

        // Each time listening starts, texting begins after textAfterTime seconds (4 by default)
        // unless thinking cancels it first; one scheduled by an earlier listening is replaced.
        if (textAfterRoutine != null)
        {
            StopCoroutine(textAfterRoutine);
        }
        textAfterRoutine = StartCoroutine(TextAfter());



    }

    IEnumerator TextAfter()
    {
        // This fires textAfterTime seconds after listening began, unless the coroutine was stopped
        // before then.
        yield return new WaitForSeconds(textAfterTime);
        phone.SetActive(true);
        poof.Play();
        animancer.Play(texting);
        print("<color=red>i'm texting now</color>");

    }
}
