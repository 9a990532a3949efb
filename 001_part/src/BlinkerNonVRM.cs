/*
 * Animates the Blink preset on the VRMBlendShapeProxy of the same GameObject. OnEnable starts an
 * endless blink loop and OnDisable stops it. Squint and UnSquint each run their own coroutine,
 * which sets pauseBlink while it moves the lid and changes squintFloor, the value that each later
 * blink reopens to. Setting Request to true triggers an early blink, with at most one accepted
 * write per second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using VRM;

public class BlinkerNonVRM : MonoBehaviour
{
    [SerializeField, UnityEngine.Serialization.FormerlySerializedAs("m_interVal")]
    public float Interval = 5.0f;

    [SerializeField, UnityEngine.Serialization.FormerlySerializedAs("m_closingTime")]
    public float ClosingTime = 0.06f;

    [SerializeField, UnityEngine.Serialization.FormerlySerializedAs("m_openingSeconds")]
    public float OpeningSeconds = 0.03f;

    [SerializeField, UnityEngine.Serialization.FormerlySerializedAs("m_closeSeconds")]
    public float CloseSeconds = 0.1f;

    VRMBlendShapeProxy m_blendShapes;
    Coroutine m_coroutine;
    private float m_nextRequest;
    private bool m_request;

    public bool Request
    {
        get { return m_request; }
        set
        {
            // Any write within one second of the last accepted write is dropped, and this includes
            // writes of false.
            if (Time.time < m_nextRequest)
            {
                // prevent
                return;
            }
            m_request = value;
            m_nextRequest = Time.time + 1.0f;
        }
    }

    public float squintFloor = 0f;

    bool pauseBlink;
    IEnumerator BlinkRoutine()
    {
        while (true)
        {
            // Random.value lies in [0,1], so the gap before the next blink is anywhere from 0 to
            // Interval seconds, which is 0 to 5 s by default.
            var waitTime = Time.time + Random.value * Interval;

            while (waitTime > Time.time)
            {
                if (Request)
                {
                    // The flag is cleared through the field rather than the setter, so the
                    // one-second throttle is not restarted.
                    m_request = false;
                    break;
                }
                yield return null;
            }

            // A pending blink waits here while a squint routine holds pauseBlink. A blink that is
            // already closing or opening is not stopped.
            while (pauseBlink)
            {
                yield return null;
            }

            {
                // close
                float value = 0;
                // The value rises by deltaTime/CloseSeconds each frame. With 0.1 s at 60 fps, that
                // is about 0.17 per frame, so the lid closes in about six frames. The last step is
                // set to exactly 1 after the loop.
                var closeSpeed = 1.0f / CloseSeconds;
                while (true)
                {
                    value += Time.deltaTime * closeSpeed;
                    if (value >= 1.0f)
                    {
                        break;
                    }
                    m_blendShapes.ImmediatelySetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Blink), value);
                    yield return null;
                }
                m_blendShapes.ImmediatelySetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Blink), 1.0f);
            }

            // The eye stays fully closed for ClosingTime seconds before it starts to open.
            yield return new WaitForSeconds(ClosingTime);

            {
                // open
                float value = 1.0f;
                // Opening runs from 1 down to squintFloor rather than 0, so once Squint has run,
                // every blink reopens only to 0.15.
                var openSpeed = 1.0f / OpeningSeconds;
                while (true)
                {
                    value -= Time.deltaTime * openSpeed;
                    if (value < squintFloor)
                    {
                        break;
                    }
                    m_blendShapes.ImmediatelySetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Blink), value);
                    yield return null;
                }

                m_blendShapes.ImmediatelySetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Blink), squintFloor);
            }
        }
    }

    IEnumerator SquintRoutine()
    {
        pauseBlink = true;

        // Half a second passes before the lid starts to lower.
        var waitTime = Time.time + 0.5f;

        while (waitTime > Time.time)
        {
            yield return null;
        }

        // The floor is raised before the lowering starts, so a blink that begins afterwards
        // already reopens to the squint level.
        squintFloor = .15f;

        float value = 0;
        // At 1/3 per second, the value reaches 0.15 after about 0.45 s.
        var closeSpeed = 1f / 3f;
        while (true)
        {
            value += Time.deltaTime * closeSpeed;
            if (value >= .15f)
            {
                break;
            }
            m_blendShapes.ImmediatelySetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Blink), value);
            yield return null;
        }

        pauseBlink = false;

        m_blendShapes.ImmediatelySetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Blink), .15f);

    }

    IEnumerator UnsquintRoutine()
    {
        pauseBlink = true;

        float value = .15f;
        // At 2.5 per second, the value drops from 0.15 to 0 in about 0.06 s.
        var closeSpeed = 1f / .4f;
        while (true)
        {
            value -= Time.deltaTime * closeSpeed;
            if (value <= 0)
            {
                break;
            }
            m_blendShapes.ImmediatelySetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Blink), value);
            yield return null;
        }

        // Resetting the floor to 0 lets later blinks open fully again.
        squintFloor = 0f;

        pauseBlink = false;

        m_blendShapes.ImmediatelySetValue(BlendShapeKey.CreateFromPreset(BlendShapePreset.Blink), 0f);
    }

    public void Squint()
    {
        StartCoroutine(SquintRoutine());
    }

    public void UnSquint()
    {
        StartCoroutine(UnsquintRoutine());
    }

    private void OnEnable()
    {
        // The proxy is looked up on every enable and must sit on this same GameObject.
        m_blendShapes = GetComponent<VRMBlendShapeProxy>();
        m_coroutine = StartCoroutine(BlinkRoutine());
    }

    private void OnDisable()
    {
        Debug.Log("StopCoroutine");
        if (m_coroutine != null)
        {
            StopCoroutine(m_coroutine);
            m_coroutine = null;
        }
    }

}
