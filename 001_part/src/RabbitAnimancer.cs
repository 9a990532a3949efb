/*
 * Drives the rabbit's body animation through Animancer as the conversation loop changes state.
 * Update starts a listening pose on a random side once more than two speech chunks are recognized,
 * and SetThinking later plays the thinking clip on that same side. SetListening, SetThinking and
 * SetSpeaking also set an anger value on the character and squint or unsquint the blinker. While
 * the loop is Listening, a shuffled list of alternate idles plays in turn once idleDelay seconds
 * have passed.
 */
using System.Collections.Generic;
using Animancer;
using UnityEngine;
using System;

public class RabbitAnimancer : MonoBehaviour
{
    public AnimancerComponent animancer;
    public UncleRabbitBehavior character;
    public ClipTransition idleDefault;
    public List<ClipTransition> alternateIdles;
    public ClipTransition listenL;
    public ClipTransition listenR;
    public ClipTransition thinkL;
    public ClipTransition thinkR;
    public SpeechRecognition speechRecognition;
    /// <summary>
    /// Set when the listening pose starts and cleared by SetThinking, so the pose starts once per
    /// utterance rather than on every frame.
    /// </summary>
    private bool takingDication;
    private bool left;
    public BlinkerNonVRM blinker;

    public float idleDelay = 20;
    private bool idle;
    private float idleTimer;

    public int idleIndex;
    // Start is called before the first frame update
    void Start()
    {
        blinker = FindObjectOfType<BlinkerNonVRM>();
        if(speechRecognition == null)
        {
            speechRecognition = FindObjectOfType<SpeechRecognition>();

        }
        RandomizeListOrder();
    }

    /// <summary>
    /// Fisher–Yates shuffle in place. For 3 clips it swaps slot 2 with a random slot 0..2, then
    /// slot 1 with a random slot 0..1, which gives every order equal odds. Lists of 0 or 1 clips
    /// are left as they are.
    /// </summary>
    void RandomizeListOrder()
    {
        System.Random rng = new System.Random();
        int n = alternateIdles.Count;
        while (n > 1)
        {
            n--;
            int k = rng.Next(n + 1);
            ClipTransition value = alternateIdles[k];
            alternateIdles[k] = alternateIdles[n];
            alternateIdles[n] = value;
        }
    }
    public void PlayNextIdle()
    {

        // Once every clip in the list has played, the list is reshuffled and playback starts over
        // from the front.
        if(idleIndex >= alternateIdles.Count)
        {
            RandomizeListOrder();
            idleIndex = 0;
        }
        animancer.Play(alternateIdles[idleIndex]);
        idleIndex += 1;

    }

    public void ResumeIdle()
    {

    }
    public void IdleDefault()
    {
        if(GameManager.loopState == LoopState.Listening)
        {
            animancer.Play(idleDefault);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if(speechRecognition.chunksRecognized > 2 && !takingDication)
        {
            if(UnityEngine.Random.Range(0,2) == 0)
            {
                left = true;
            }
            else
            {
                left = false;
            }
            if (left)
            {
                animancer.Play(listenL);
            }
            else
            {
                animancer.Play(listenR);
            }
            character.SetAngery(50);
            takingDication = true;
        }

        if(GameManager.loopState == LoopState.Listening)
        {
            // The first alternate idle plays after idleDelay seconds, and after that every frame
            // while in Listening, because the timer stops once idle is set.
            if(idleTimer > idleDelay)
            {
                idleTimer = 0;
                idle = true;
                PlayNextIdle();
            }
            if (!idle)
            {
                idleTimer += Time.deltaTime;
                return;
            }
        }
        else
        {
            // Leaving Listening clears idle, so idleTimer can count again the next time the loop
            // is in Listening.
            idle = false;
        }
    }
    public void SetListening()
    {
        character.SetAngery(80);

    }

    public void SetThinking()
    {
        character.SetAngery(70);
        blinker.Squint();
        takingDication = false;
        if (left)
        {
            animancer.Play(thinkL);
        }
        else
        {
            animancer.Play(thinkR);
        }
    }
    public void SetSpeaking()
    {
        character.SetAngery(60);
        blinker.UnSquint();
        animancer.Play(idleDefault);
    }
}
