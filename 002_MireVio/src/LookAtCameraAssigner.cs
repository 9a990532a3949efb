/*
 * At Start, collects the LookAtConstraints under this object and points each one's first source at
 * the hologram camera. The object needs at least one child, because GetChild(0) runs outside the
 * try.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Animations;

public class LookAtCameraAssigner : MonoBehaviour
{
    [SerializeField]
    private List<LookAtConstraint> lookAtConstraints = new List<LookAtConstraint>();
    // Start is called before the first frame update
    void Start()
    {
        Transform child = transform.GetChild(0);
        lookAtConstraints.AddRange(GetComponentsInChildren<LookAtConstraint>(true));
        // Constraints under the child are already covered by the line above, so they are listed
        // twice and simply get the same source again.
        lookAtConstraints.AddRange(child.GetComponentsInChildren<LookAtConstraint>(true));
        foreach (LookAtConstraint constraint in lookAtConstraints)
        {
            // A constraint with no source at index 0, or a missing camera, throws here and is
            // passed over.
            try
            {
                ConstraintSource source = constraint.GetSource(0);
                source.sourceTransform = CameraSwitcher.instance.hologramCamera.transform;
                constraint.SetSource(0, source);
            }
            catch { }
        }
    }
}
