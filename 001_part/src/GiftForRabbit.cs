using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns gifts that drift toward giftTarget and tracks them in currentObjects until GiftToBasket
/// removes them.
/// </summary>
public class GiftForRabbit : MonoBehaviour
{
    public RabbitEat eat;
    public List<GameObject> currentObjects;
    public AudioClip catchSound;
    AudioSource src;

    public Transform giftTarget;
    Collider m_Collider;
    Vector3 m_Center;
    Vector3 m_Size, m_Min, m_Max;

    void Awake()
    {
        eat = FindObjectOfType<RabbitEat>();
        if(src == null)
        {
            src = gameObject.AddComponent<AudioSource>();
        }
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
        rotationPivot.AddComponent<TargetFollower>().target = giftTarget;
     
        //Add the object to a list
        currentObjects.Add(rotationPivot);
     
        //guarantee the pivot is active
        if (rotationPivot.activeInHierarchy == false)
        {
            rotationPivot.SetActive(true);
        }

        return rotationPivot.transform;

    }

    /// <summary>
    /// The follower is destroyed before the pivot so it stops moving the gift; removing a pivot
    /// that is not in the list leaves the list unchanged.
    /// </summary>
    public void GiftToBasket(GameObject gift)
    {
        Destroy(gift.GetComponent<TargetFollower>());
        currentObjects.Remove(gift);
        Destroy(gift);
    }

    //called from the gift target, plays a grab sound effect
    public void RabbitCatch()
    {
        src.PlayOneShot(catchSound);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
