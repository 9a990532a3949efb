using Klak.Motion;
using RootMotion.FinalIK;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Maps spoken gift names to prefabs, spawns the gift into the left hand and steers the arm and
/// look IK toward it.
/// </summary>
public class GiftManager : MonoBehaviour
{
    public BipedIK bipedIK;
    public Transform lookTarget;
    private BrownianMotion targetBrownian;
    private UncleRabbitBehavior behavior;
    public Transform initLookParent;
    private Vector3 initLookPos;

    public bool canEat = true;

    public List<string> prefabNames;
    public List<GameObject> prefabs;
    public Dictionary<string, GameObject> prefabDictionary;

    public Transform rabbitSnoot;

    private AudioSource src;
    public AudioClip catchGiftClip;

    public RabbitEat rabbitEat;

    public Transform giftTarget;
    Collider m_Collider;
    Vector3 m_Center;
    Vector3 m_Size, m_Min, m_Max;
    GameObject currentGift;
    private bool eatSnackOnFinishSpeaking;
    // Start is called before the first frame update
    void Start()
    {
        behavior = FindObjectOfType<UncleRabbitBehavior>();
        rabbitEat = FindObjectOfType<RabbitEat>();
        targetBrownian = lookTarget.gameObject.GetComponent<BrownianMotion>();
        bipedIK = FindObjectOfType<BipedIK>();
        initLookParent = lookTarget.parent;
        initLookPos = lookTarget.localPosition;
        if(src == null)
        {
            src = gameObject.AddComponent<AudioSource>();
        }

        // Duplicate names keep their first prefab; prefabs must be at least as long as prefabNames
        // or the lookup throws.
        prefabDictionary = new Dictionary<string,GameObject>();
        for (int i =0; i<prefabNames.Count; i++)
        {
            if (!prefabDictionary.ContainsKey(prefabNames[i]))
            {
                prefabDictionary.Add(prefabNames[i], prefabs[i]);
            }
        }

    }

    private void Update()
    {
        // The gift is eaten only once the loop returns to Listening, so the munching line waits
        // until the current reply has finished speaking.
        if (GameManager.loopState == LoopState.Listening && eatSnackOnFinishSpeaking)
        {
            eatSnackOnFinishSpeaking = false;
            if(currentGift != null)
            {
                rabbitEat.Eat(currentGift.transform);
            }
        }
    }

    public void EatCarrot()
    {
        rabbitEat.EatCarrot();
    }
    /// <summary>
    /// Returns false when no prefab name occurs in giftName; the left-hand target is still switched
    /// to giftTarget either way.
    /// </summary>
    public bool GiveGift(string giftName)
    {
        bipedIK.solvers.leftHand.target = giftTarget;
        string prefabName;
        GameObject itemToGive = GetPrefab(giftName, out prefabName);
        if (itemToGive != null)
        {
            currentGift = SpawnObject(itemToGive).gameObject;
            eatSnackOnFinishSpeaking = true;
            bipedIK.solvers.lookAt.target = currentGift.transform;


            // The left arm rises to weight 0.6 over one second rather than snapping to full reach.
            DOTween.To(() => bipedIK.solvers.leftHand.IKPositionWeight, x => bipedIK.solvers.leftHand.IKPositionWeight = x, 0.6f, 1);


            return true;

        }
        return false;
    }
    public void LookAt(Transform newTarget, bool useArms){
        targetBrownian.enabled = false;
        lookTarget.parent = null;
        lookTarget.DOMove(newTarget.position, 0.8f).SetEase(Ease.InOutQuad);
        


    }
    /// <summary>
    /// Arms fade out over one second and the look weight over 0.6 s; the look target only takes
    /// over again once it has moved back, in EnableBrownian.
    /// </summary>
    public void ResetLook()
    {
        DOTween.To(() => bipedIK.solvers.rightHand.IKPositionWeight, x => bipedIK.solvers.rightHand.IKPositionWeight = x, 0f, 1);
        DOTween.To(() => bipedIK.solvers.leftHand.IKPositionWeight, x => bipedIK.solvers.leftHand.IKPositionWeight = x, 0f, 1);
        DOTween.To(() => bipedIK.solvers.lookAt.IKPositionWeight, x => bipedIK.solvers.lookAt.IKPositionWeight = x, 0f, 0.6f);
        // The target goes back under its first parent (LookAt unparents it) and to its first local
        // position there.
        lookTarget.parent = initLookParent;
        lookTarget.DOLocalMove(initLookPos, 2).OnComplete(EnableBrownian);
    }

    void EnableBrownian()
    {
        targetBrownian.enabled = true;
        bipedIK.solvers.lookAt.target = lookTarget;
        DOTween.To(() => bipedIK.solvers.lookAt.IKPositionWeight, x => bipedIK.solvers.lookAt.IKPositionWeight = x, 0.85f, 0.2f);
    }

    //spawns a gift and drops it into the cupshand
    public Transform SpawnObject(GameObject objectToSpawn)
    {
        //spawns the object
        GameObject objClone = Instantiate(objectToSpawn, transform.position, Random.rotation);

        //find the center of the mesh
        Vector3 centerGift = objClone.GetComponent<Renderer>().bounds.center;

        //creates a pivot at the center of the gift
        GameObject rotationPivot = new GameObject();
        rotationPivot.transform.position = centerGift;

        //parents the object under its center
        objClone.transform.parent = rotationPivot.transform;
        rotationPivot.name = objClone.name + "pivot";

        //adds a target follower that has the pivot follow the left hand position
        TargetFollower tf = rotationPivot.AddComponent<TargetFollower>();
        tf.spawner = this;
        tf.target = giftTarget;

        //guarantee the pivot is active
        if (rotationPivot.activeInHierarchy == false)
        {
            rotationPivot.SetActive(true);
        }
        return rotationPivot.transform;

    }
    public void GiftToBasket(GameObject gift)
    {
        ResetLook();
    }

    //called from the gift target, plays a grab sound effect
    public void RabbitCatch()
    {
        bipedIK.solvers.lookAt.target = giftTarget;
        src.PlayOneShot(catchGiftClip);

    }


    /// <summary>
    /// Matching is by substring and in list order, so "a big carrot please" selects the first
    /// listed name it contains.
    /// </summary>
    public GameObject GetPrefab(string name, out string prefabName)
    {
        print(name);
        prefabName = null;
        foreach (string givenName in prefabNames)
        {
            // The first name that matches ends the search, even if it has no dictionary entry.
            if (name.Contains(givenName))
            {
                GameObject giftGiven;
                if (prefabDictionary.TryGetValue(givenName, out giftGiven))
                {
                    prefabName = givenName;
                    return giftGiven;
                }
                else
                {
                    return null;
                }
            }
        }
        return null;
    }
}
