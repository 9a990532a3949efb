/*
 * Makes this object follow another transform's world position, rotation and scale in every
 * LateUpdate.
 */
using UnityEngine;

public class CopyTransform : MonoBehaviour
{
    public bool keepOffset = true;
    public Transform copyTransform;

    void Start()
    {
        if (keepOffset)
        {
            // Shifts each child by this object's offset from the target, so the first snap onto
            // the target leaves the children at their original positions.
            foreach (Transform child in transform)
            {
                child.position += transform.position - copyTransform.position;
            }
        }

    }

    void LateUpdate()
    {
        transform.position = copyTransform.position;
        transform.rotation = copyTransform.rotation;

        //the copy does not currently handle variations in lossyscale
        Vector3 scale = copyTransform.lossyScale;
        if (transform.parent != null) scale = Vector3.Scale(scale, Inverse(transform.parent.lossyScale));
        transform.localScale = scale;
    }

    Vector3 Inverse(Vector3 v)
    {
        return new Vector3(1 / v.x, 1 / v.y, 1 / v.z);
    }
}
