using UnityEngine;

public class FollowPosition : MonoBehaviour
{
    public Transform target;
    public Vector3 offset;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Follows world position plus a world-space offset every frame; rotation is not followed.
        transform.position = target.position + offset;
    }
}
