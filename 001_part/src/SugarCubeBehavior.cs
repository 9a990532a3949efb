/*
 * A coroutine started in Awake scales the model with the loudness of the audio output, sampled
 * every talkSizeUpdateRate seconds, while the game is in the Speaking loop state. Thinking and
 * speaking also set the animator's isThinking flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class SugarCubeBehavior : BaseCharacterBehavior
{
    public Animator animator;
    public Transform modelTransform;

    public float talkSizeUpdateRate = 0.04f;
    public float talkSizeVolumeBound = 0.1f;
    public float talkSizeGrowth = 0.2f;

    protected override void Awake()
    {
        base.Awake();
        StartCoroutine(TalkSize());
    }

    IEnumerator TalkSize()
    {
        while (true)
        {
            // The loop never ends; it runs for as long as this component's coroutines are allowed
            // to run.
            yield return new WaitForSeconds(talkSizeUpdateRate);
            if (GameManager.loopState == LoopState.Speaking)
            {
                // root mean square of the current output samples
                float[] data = new float[512];
                // This takes the latest 512 output samples from channel 0.
                AudioListener.GetOutputData(data, 0);
                float a = 0;
                for (int i = 0; i < data.Length; i++)
                {
                    a += data[i] * data[i];
                }
                a /= data.Length;
                a = Mathf.Sqrt(a);

                // For example, an RMS of 0.05 with a bound of 0.1 and a growth of 0.2 gives a
                // scale of 1 + 0.5 × 0.2 = 1.1. An RMS equal to the bound gives 1 + growth, and
                // there is no cap above that.
                modelTransform.localScale = Vector3.one * (1 + a / talkSizeVolumeBound * talkSizeGrowth);
            }
            else
            {
                // Outside Speaking the model returns to unit scale.
                modelTransform.localScale = Vector3.one;
            }
        }
    }

    public override void SetStateListening()
    {
        base.SetStateListening();
    }

    public override void SetStateThinking()
    {
        base.SetStateThinking();
        animator.SetBool("isThinking", true);
    }

    public override void SetStateSpeaking()
    {
        base.SetStateSpeaking();
        animator.SetBool("isThinking", false);
    }
}
