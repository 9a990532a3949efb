/*
 * Animates the rabbit eating. Each frame, the carrot cursor's distance to the snout drives the arm
 * IK weight and the mouth blendshapes. NomNom plays the eating sequence for the carrot or a
 * spawned gift: it flies the food into the snout while shrinking it, waits for a random munching
 * line to be spoken, then opens the mouth along animationCurve. Afterwards it restores or destroys
 * the food, hides the cursor and resets the look. NomNom and Update share canEat and the
 * lerpingBlendshapeValues targets, which Update eases the mesh toward.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RabbitEat : MonoBehaviour
{
    public SkinnedMeshRenderer rabbitSkin;

    InteractiveCursor cursor;
    public GiftManager giftManager;
    public SpeechSynthesis speech;
    public BaseCharacterBehavior behavior;
    public float blendshapeLerpSpeed = 0.1f;
    public float resetToAngryDelay =10;
    float emotionTimer = 15;
    public float maxCarrotDistance = 1f;
    public Transform rabbitSnoot;
    public float blendSpeed = 1f;
    public float animationDuration = 1.5f;
    public AnimationCurve animationCurve;

    private bool canEat = true;
    public float mouseActiveTimeout = 2f;
    public float weightLerpSpeed = 0.2f;

    public Transform carrot;
    /// <summary>
    /// Each slot here pairs with the same slot of lerpingBlendshapeValues. Slots 0, 1 and 3 are
    /// written by index, so at least four entries are needed.
    /// </summary>
    public int[] emotionBlendshapeIndices;
    private float[] lerpingBlendshapeValues;
    public bool needsEmotionReset;
    private Vector2 lastMousePos;
    public bool mouseActive;
    private float mouseTimer;
    public float lerpingWeight;
    public float weight;
    public bool lookingAtGift;
    private bool canSpawnCarrot = true;
    public float carrotReappearTime = 2f;
    private float carrotReappearTimer;
    public float maxArmWeight = 0.6f;
    private Vector3 initCarrotScale;
    private Vector3 initCarrotPos;

    public bool doBlendshapes;
    // Start is called before the first frame update
    void Start()
    {
        giftManager = FindObjectOfType<GiftManager>();
        speech = FindObjectOfType<SpeechSynthesis>();
        behavior = FindObjectOfType<BaseCharacterBehavior>();
        cursor = FindObjectOfType<InteractiveCursor>();

        initCarrotScale = carrot.transform.localScale;
        initCarrotPos = carrot.transform.localPosition;
        lerpingBlendshapeValues = new float[emotionBlendshapeIndices.Length];
    }

    //force the rabbit to eat THIS item
    public void Eat(Transform food)
    {
        StartCoroutine(NomNom(food));
    }
    public void EatCarrot()
    {
        StartCoroutine(NomNom(carrot));

    }

   

    //move the food to his mouth and open his mouth wide
    IEnumerator NomNom(Transform giftToEat)
    {
        // While this is false, Update holds the mouth at a fixed pose (0 up, 40 down) instead of
        // following the carrot's distance.
        canEat = false;
        
        
        giftToEat.DOMove(rabbitSnoot.transform.position, animationDuration).SetEase(Ease.InOutCirc);
        giftToEat.DOScale(Vector3.zero, animationDuration).SetEase(Ease.InOutCirc);
        
        //get rand response
        List<string> audioResponses = new List<string>();
        audioResponses.Add("numnumnumnumnomm");
        audioResponses.Add("numnmumnmumnumnum");
        audioResponses.Add("numnumnumnummnum");
        audioResponses.Add("numnumnumnumnumnum");
        audioResponses.Add("numnumnumnumnum");
        audioResponses.Add("numnumnumnum");
        audioResponses.Add("oh boy numnummnom");
        audioResponses.Add("numnumnum oh yeah");
        audioResponses.Add("nomnumnomnumnom");
        audioResponses.Add("numnumnum delicious");
        audioResponses.Add("mmmm numnumnum");
        audioResponses.Add("numnumnum");
        audioResponses.Add("scrumptious numnumnum");
        audioResponses.Add("numnom numnom numnum");
        audioResponses.Add("numnum nomnom tasty");
        int rand = UnityEngine.Random.Range(0, audioResponses.Count);
        string response = audioResponses[rand];
        // The mouth animation below starts only once this coroutine has finished speaking the
        // chosen line.
        yield return StartCoroutine(speech.SynthesizeAndPlayVoice(response, behavior.GetLanguageTag(),
                behavior.GetVoiceName(),
                behavior.GetSpeakingStyle(),
                false,
                "", ""));

        cursor.canMove = false;
        float timer = 0;
        float origSpeed = blendshapeLerpSpeed;
        // With a lerp factor of 1, the mesh weights jump straight to the curve value each frame
        // instead of trailing behind it.
        blendshapeLerpSpeed = 1;
        while (timer < animationDuration)
        {
            // blendSpeed scales playback: with animationDuration 1.5 the loop lasts 1.5 s at
            // blendSpeed 1 and 0.75 s at blendSpeed 2. Curve values of 0..1 become weights of
            // 0..100.
            float t = animationCurve.Evaluate(timer / animationDuration);
            lerpingBlendshapeValues[3] = t*100;
            timer += Time.deltaTime * blendSpeed;
            yield return null;
        }
        //reset everything and destoy the gift model; the carrot is the cursor's, so it is put back for the next one
        lerpingBlendshapeValues[3] = 0;
        blendshapeLerpSpeed = origSpeed;

        canEat = true;
        lookingAtGift = false;
        lerpingWeight = 0;
        mouseActive = false;
        if (giftToEat == carrot)
        {
            carrot.localPosition = initCarrotPos;
            carrot.localScale = initCarrotScale;
        }
        else if (giftToEat != null)
        {
            Destroy(giftToEat.gameObject);
        }
        cursor.HideCursor();
        giftManager.ResetLook();

    }
    public float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    public void SetAllIKTargets(Transform target)
    {
        giftManager.bipedIK.DOKill();
        giftManager.bipedIK.solvers.leftHand.target = target;
        giftManager.bipedIK.solvers.rightHand.target = target;
        // GetComponentInChildren searches target and its children, so target must carry a
        // FollowPosition somewhere in that hierarchy or this line throws.
        giftManager.bipedIK.solvers.lookAt.target = target.GetComponentInChildren<FollowPosition>().transform;

    }
    // Update is called once per frame
    void Update()
    {
        carrotReappearTimer += Time.deltaTime;
        if (carrotReappearTimer > carrotReappearTime && !canSpawnCarrot)
        {
            carrotReappearTimer = 0;
            canSpawnCarrot = true;
        }
        // Any mouse movement restarts mouseTimer. After mouseActiveTimeout seconds without
        // movement, an active cursor session ends: the cursor is hidden, the arm weight and the
        // mouth-open shape are zeroed, and the look is reset.
        if(((Vector2)Input.mousePosition) != lastMousePos)
        {
            mouseTimer = 0;
        }
        mouseTimer += Time.deltaTime;
        if(mouseTimer > mouseActiveTimeout && mouseActive)
        {
            lerpingWeight = 0;
            lerpingBlendshapeValues[3] = 0;
            cursor.HideCursor();
            giftManager.ResetLook();
            mouseActive = false;
        }
        lastMousePos = Input.mousePosition;
        if (mouseActive)
        {
            
            float distance = Vector3.Distance(carrot.position, rabbitSnoot.position);
            // A closer carrot means more arm weight. With maxCarrotDistance 1 and maxArmWeight
            // 0.6, a distance of 0.25 gives (0.25 / 1) × -0.6 + 0.6 = 0.45, and a distance of 1
            // gives 0.
            lerpingWeight = Remap(distance, 0f, maxCarrotDistance, maxArmWeight, 0f);
            //max Arm weight so the rabbit doesnt curl his hands or pose funny when he is eating...
            if (canEat)
            {
                // Clamped so the mouth shapes stay within 0..100. At distance 0.25 of 1, mouth up
                // is 75 and mouth down is 25; any distance past 1 gives 0 and 100.
                distance = Mathf.Clamp(distance, 0f, maxCarrotDistance);
                lerpingBlendshapeValues[0] = Remap(distance, 0f, maxCarrotDistance, 100f, 0f);//mouth up 
                lerpingBlendshapeValues[1] = Remap(distance, 0f, maxCarrotDistance, 0f, 100f);//mouth down
            }
            else
            {
                lerpingBlendshapeValues[0] = 0;
                lerpingBlendshapeValues[1] = 40;
            }
            //use figure out weight values depending on how far the cursor is from the rabbit...
            
                giftManager.bipedIK.solvers.rightHand.SetIKPositionWeight(weight);
                giftManager.bipedIK.solvers.leftHand.SetIKPositionWeight(weight);
            
        }
        else
        {
            needsEmotionReset = true;
            lerpingWeight = 0;
        }
        // Each frame, weight closes weightLerpSpeed of the remaining gap. For example, with 0.2
        // and starting from 0 toward 0.45, it reaches 0.09 and then 0.162. The rate therefore
        // depends on frame rate.
        weight = Mathf.Lerp(weight, lerpingWeight, weightLerpSpeed);

        if(emotionTimer < resetToAngryDelay && needsEmotionReset)
        {
            emotionTimer += Time.deltaTime;
        }

        if (doBlendshapes)
        {
            for (int i = 0; i < lerpingBlendshapeValues.Length; i++)
            {
                float currentBlendshapeValue = rabbitSkin.GetBlendShapeWeight(emotionBlendshapeIndices[i]);

                rabbitSkin.SetBlendShapeWeight(emotionBlendshapeIndices[i], Mathf.Lerp(currentBlendshapeValue, lerpingBlendshapeValues[i], blendshapeLerpSpeed));
            }
        }
    }
}
