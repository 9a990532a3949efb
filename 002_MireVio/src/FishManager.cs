/*
 * Animates a fish model from audio. Each frame it measures the loudness of either the looping song
 * or the speech synthesizer's source and smooths it over recent frames. It uses that value to
 * wiggle a base transform toward a target, push another transform backwards and, while singing,
 * open a mouth blend shape. PlaySong and StopSong switch which source is measured. Listening and
 * Speaking tween three bones between their starting pose and the poses of reference bones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class FishManager : MonoBehaviour
{
    public float turnTime = 0.3f;
    public float smoothTime = 0.3f;
    public Transform spine;
    public Transform neck;
    public Transform head;

    public Transform spine_;
    public Transform neck_;
    public Transform head_;

    Quaternion _spine;
    Quaternion _neck;
    Quaternion _head;

    private AudioSource fishAudioSource;
    private float[] audioData;
    private const int SampleSize = 1024;
    private Queue<float> smoothingQueue;
    private const int MaxQueueSize = 10;
    private float currentAmplitude;
    private float targetAmplitude;
    public float ampScale = 20;


    public Transform wiggleBase;
    public Transform rotatingTarget;
    public bool singing;
    public AudioClip takeMeToTheRiver;

    AudioSource music;

    public float Amplitude { get; private set; }

    public float minWiggle;

    public Transform zMover;
    public float zMoveScale;
    void Start()
    {
        music = gameObject.AddComponent<AudioSource>();
        // This lookup is replaced two lines down by the SpeechSynthesis object's source, which is
        // the one measured when not singing.
        fishAudioSource = GetComponent<AudioSource>();
        audioData = new float[SampleSize];
        smoothingQueue = new Queue<float>(MaxQueueSize);
        fishAudioSource = FindObjectOfType<SpeechSynthesis>().GetComponent<AudioSource>();

        // The rest rotations captured here are what Listening tweens back to.
        _spine = spine.localRotation;
        _neck = neck.localRotation;
        _head = head.localRotation;
    }

    public void PlaySong(){
        music.loop = true;
        singing = true;
        music.clip = takeMeToTheRiver;
        music.Play();

    }

    public void StopSong(){
        singing = false;
        music.Stop();

    }

    public SkinnedMeshRenderer fish;
    public float maxAmp;
    void Update()
    {
        AudioSource source;

        if(singing) source = music;
        else source = fishAudioSource;
        
        source.GetSpectrumData(audioData, 0, FFTWindow.BlackmanHarris);

        targetAmplitude = CalculateAmplitude();

        // Add a new value to the smoothing queue
        if (smoothingQueue.Count >= MaxQueueSize)
        {
            smoothingQueue.Dequeue(); // Remove the oldest value
        }
        smoothingQueue.Enqueue(targetAmplitude);

        // Calculate the average of the smoothing values
        currentAmplitude = 0f;
        foreach (float value in smoothingQueue)
        {
            currentAmplitude += value;
        }
        // Count is at least 1 after the Enqueue, so this never divides by zero. The average spans
        // up to 10 frames, so it lags the sound by about that many frames.
        currentAmplitude /= smoothingQueue.Count;

        // Update the final smoothed amplitude
        Amplitude = currentAmplitude;

        // The running peak never decays, so one loud spike lowers the later mouth blend; while it
        // is still 0 the mouth stays shut.
        if(Amplitude > maxAmp) maxAmp = Amplitude;

        // Slerp clamps t to 0..1. With minWiggle 0.01, Amplitude 0.02 and ampScale 20, t is 0.6,
        // and louder sound snaps the base fully to the target.
        wiggleBase.rotation = Quaternion.Slerp(wiggleBase.rotation, rotatingTarget.rotation, (minWiggle + Amplitude) * ampScale);
        // Translate without a space argument moves in local space; scaling by deltaTime makes the
        // drift a rate per second.
        zMover.Translate(Vector3.back * Amplitude * zMoveScale * Time.deltaTime);

        if(singing)
        fish.SetBlendShapeWeight(11, maxAmp > 0 ? 100 * (Amplitude/maxAmp) : 0);
        else
        fish.SetBlendShapeWeight(11, 0);
    }

    /// <summary>
    /// Root mean square of the spectrum bins: if every bin is 0.01, the sum is 1024 × 0.0001 and
    /// the result is 0.01.
    /// </summary>
    private float CalculateAmplitude()
    {
        float sum = 0f;
        for (int i = 0; i < SampleSize; i++)
        {
            sum += audioData[i] * audioData[i];
        }
        return Mathf.Sqrt(sum / SampleSize);
    }


    public void Thinking()
    {
    }
    public void Listening()
    {
        spine.DOLocalRotateQuaternion(_spine, turnTime);
        neck.DOLocalRotateQuaternion(_neck, turnTime);
        head.DOLocalRotateQuaternion(_head, turnTime);
    }
    public void Speaking()
    {
        // Tweens the bones to the poses the reference bones hold at the moment of the call.
        spine.DOLocalRotateQuaternion(spine_.localRotation, turnTime);
        neck.DOLocalRotateQuaternion(neck_.localRotation, turnTime);
        head.DOLocalRotateQuaternion(head_.localRotation, turnTime);
    }
}
