/*
 * Moves a gift pivot toward its target until it arrives, then pins it there. Before the catch it
 * covers 5% of the remaining distance and 10% of the rotation gap each frame. Once within 0.01, it
 * calls Catch, which notifies the spawner; after that it snaps its position to the target every
 * frame while the rotation keeps easing.
 */
using UnityEngine;
using RootMotion.FinalIK;
public class TargetFollower : MonoBehaviour
{
    [SerializeField]
    public Transform target;
    [SerializeField]
    public float pullForce = 1f;
    [SerializeField]
    public float stoppingDistance = 0.051f;
    float timer;
    public float timeToDespawn = 13f;
    public Rigidbody rb;
    public GiftManager spawner;
    bool caught;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
    }

    void Catch()
    {
        if (spawner != null) spawner.RabbitCatch();
        caught = true;
    }
    // Update is called once per frame
    void Update()
    {

        timer += Time.deltaTime;
        if (!caught)
        {
            // target must be set before the first Update. Assigning it right after AddComponent is
            // in time, because Update runs only on a later frame.
            transform.position = Vector3.Lerp(transform.position, target.position, 0.05f);
            transform.rotation = Quaternion.Slerp(transform.rotation, target.rotation, 0.1f);
            if(Vector3.Distance(transform.position, target.position) < 0.01f)
            {
                // A follower added without a spawner (as GiftForRabbit adds it) is caught without the
                // spawner's catch.
                Catch();
            }
        }
        if (caught)
        {
            transform.position = target.position;
            transform.rotation = Quaternion.Slerp(transform.rotation, target.rotation, 0.1f);

        }


    }
}
