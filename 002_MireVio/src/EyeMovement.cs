/*
 * Drives eye gaze and blinking through a BlendshapeLerper. One coroutine moves the look target to
 * random nearby points, and another switches the blink blendshape target on and off. LateUpdate
 * turns the eyes toward the target and advances the lerper each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EyeMovement : MonoBehaviour
{
    public Transform[] eyes;
    public bool useVroid;

    public Transform lookTarget;
    public Vector2 randomPosFrequencyRange;

    public float maxEyeRotation;

    public BlendshapeLerper lerper;

    public bool blinkCycle = true;

    public string blinkName = "Blink";

    public float blinkDuration;

    public float blinkAmount = 100;

    public Vector2 blinkFrequencyRange;

    public float vroidAngleOffset = 21;

    void OnEnable()
    {
        // Defaults are initialised before the coroutines start writing targets. Disabling stops
        // both coroutines, and enabling starts them again.
        lerper.InitDefaults();
        StartCoroutine(MoveEyes());
        if (blinkCycle) StartCoroutine(BlinkCycle());
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator MoveEyes()
    {
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(randomPosFrequencyRange.x, randomPosFrequencyRange.y));
            lookTarget.localPosition = Random.insideUnitSphere;
        }
    }

    IEnumerator BlinkCycle()
    {
        while (true)
        {
            // Each cycle waits a random gap, holds the blink at blinkAmount for blinkDuration,
            // then waits blinkDuration again after the eye opens.
            yield return new WaitForSeconds(Random.Range(blinkFrequencyRange.x, blinkFrequencyRange.y));
            lerper.targets[blinkName] = blinkAmount;
            yield return new WaitForSeconds(blinkDuration);
            lerper.targets[blinkName] = 0;
            yield return new WaitForSeconds(blinkDuration);
        }
    }

    void LateUpdate()
    {
        //no eyes were specified - just lerp and return
        if (eyes.Length == 0) 
        {
           lerper.Lerp(Time.deltaTime);
            return;
        }

        if (!useVroid)
        {
            foreach (var eye in eyes)
            {
                eye.LookAt(lookTarget);

                float angle = Vector3.Angle(eye.parent.forward, eye.forward);
                // Clamps the gaze: e.g. with maxEyeRotation 20 and an eye 35° off its parent's
                // forward, the eye is turned 15° back toward the parent.
                if (angle > maxEyeRotation)
                {
                    eye.rotation = Quaternion.RotateTowards(eye.rotation, eye.parent.rotation, angle - maxEyeRotation);
                }
            }
        }
        lerper.Lerp(Time.deltaTime);
    }
}
