/*
 * Drives a character's Animator flags and its facial emotion blendshapes. GeneratePrompt turns
 * spoken text into a prefixed request string and starts or stops dancing on matching commands. The
 * Set methods raise one emotion's target weight to 100 and restart a timer. Update eases each
 * mapped blendshape toward its target every frame, and zeroes all targets once the timer passes
 * emotionResetDelay. Start must run before any Set method or Update, because it allocates the
 * target array.
 */
using UnityEngine;

public class BasicLightFormBrain : MonoBehaviour
{
    public string gptPrefix = "answer as concisely as possible, in the persona of a cartoon rabbit";

    public string speakingStyle = "unfriendly";
    public string voiceName = "en-US-DavisNeural";
    public string language = "en-US";

    public AudioClip promptAudioClip;
    private AudioSource src;

    public SkinnedMeshRenderer skin;
    public Animator animator;
    private Vector3 initPos;

    /// <summary>
    /// Slot i maps to a mesh blendshape index. SetJoy, SetAngry and SetSorrow write slots 0, 1 and
    /// 2, so this needs at least three entries.
    /// </summary>
    public int[] emotionBlendshapeIndices;
    private float[] lerpingBlendshapeValues;
    private float emotionTimer;
    public float emotionResetDelay = 15f;
    /// <summary>
    /// This is a fraction of the remaining gap applied once per frame, not scaled by time. At 0.3,
    /// a weight heading from 0 to 100 reads 30, then 51, then 65.7.
    /// </summary>
    public float blendshapeLerpSpeed = 0.3f;

    void Awake()
    {
        // The prompt sound plays on this object's own source.
        src = GetComponent<AudioSource>();
    }

    void Start()
    {
        initPos = transform.position;

        lerpingBlendshapeValues = new float[emotionBlendshapeIndices.Length];
    }

    public void Thinking()
    {
        animator.SetBool("think", true);
    }
    public void StopThinking()
    {
        animator.SetBool("think", false);
    }

    public void ListenToHuman()
    {
        if(promptAudioClip != null)
            src.PlayOneShot(promptAudioClip);
    }

    public void GeneratePrompt(string s)
    {
        // Lowercasing lets "Hello" match. The greeting needs the whole string to equal "hello",
        // while the dance commands match anywhere, so "please start dancing now" starts the dance.
        s = s.ToLower();
        if (s == "hello")
        {
            s = "generate a clever greeting for somebody, mentioning that you are a hologram";
        }
        else if (s.Contains("start dancing"))
        {
            StartDance();
            s = "sing a happy little song about dancing";
        }
        else if (s.Contains("stop dancing"))
        {
            StopDance();
            s = "begrudgingly tell me that you have to stop dancing and get back to work";
        }

        string gptMessage = gptPrefix + ": " + s;
    }

    public void StartDance()
    {
        animator.SetBool("dance", true);
    }

    public void StopDance()
    {
        animator.SetBool("dance", false);
        // Moves the animator's object back to the position this object had in Start.
        animator.transform.position = initPos;
    }

    public void WipeEmotions()
    {
        for(int i = 0; i < lerpingBlendshapeValues.Length; i ++)
        {
            lerpingBlendshapeValues[i] = 0f;
        }
    }

    public void SetJoy()
    {
        // Only this slot changes, so emotions already set keep their targets and blend together.
        // Resetting the timer restarts the countdown to the wipe.
        lerpingBlendshapeValues[0] = 100;
        emotionTimer = 0;
    }

    public void SetAngry()
    {
        lerpingBlendshapeValues[1] = 100;
        emotionTimer = 0;
    }

    public void SetSorrow()
    {
        lerpingBlendshapeValues[2] = 100;
        emotionTimer = 0;
    }

    public void Update()
    {
        emotionTimer += Time.deltaTime;

        // The timer is not reset here, so the wipe repeats every frame until a Set method resets
        // the timer.
        if (emotionTimer > emotionResetDelay)
        {
            WipeEmotions();
        }


        for (int i = 0; i < lerpingBlendshapeValues.Length;i++)
        {
            // Reads the mesh's current weight each frame, so an outside change to the weight is
            // also eased back toward the target.
            float lerpingValue = skin.GetBlendShapeWeight(emotionBlendshapeIndices[i]);
            skin.SetBlendShapeWeight(emotionBlendshapeIndices[i], Mathf.Lerp(lerpingValue, lerpingBlendshapeValues[i], blendshapeLerpSpeed));
        }
    }

    private void OnDestroy()
    {
    }
}
