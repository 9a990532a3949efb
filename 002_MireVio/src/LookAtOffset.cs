using UnityEngine;

/// <summary>
/// Follows the target's position with a fixed vertical offset each frame; rotation is left alone.
/// </summary>
public class LookAtOffset : MonoBehaviour
{
    public Transform target;
    public float yOffset;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 pos = target.position;
        pos.y += yOffset;
        transform.position = pos;
    }
}
