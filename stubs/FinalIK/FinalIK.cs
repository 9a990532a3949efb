// Stand-in for Final IK (not its code): the IK components and solvers hold the targets and weights
// that the scripts set and read; nothing is solved.
using System;
using UnityEngine;

namespace RootMotion
{
    /// <summary>Editor-only: shows the field when the named property has the given value.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ShowIfAttribute : PropertyAttribute
    {
        public ShowIfAttribute(string propName, object propValue) { }
    }
}

namespace RootMotion.FinalIK
{
    [Serializable]
    public class IKSolver
    {
        public float IKPositionWeight = 1f;

        public void SetIKPositionWeight(float weight) => IKPositionWeight = Mathf.Clamp(weight, 0f, 1f);
    }

    [Serializable]
    public class IKSolverTrigonometric : IKSolver
    {
        [Serializable]
        public class TrigonometricBone
        {
            public Transform transform;
        }

        public Transform target;
        public TrigonometricBone bone3 = new TrigonometricBone();
    }

    [Serializable] public class IKSolverLimb : IKSolverTrigonometric { }

    [Serializable]
    public class IKSolverLookAt : IKSolver
    {
        public Transform target;

        public void SetLookAtWeight(float weight) => IKPositionWeight = Mathf.Clamp(weight, 0f, 1f);
    }

    [Serializable]
    public class BipedIKSolvers
    {
        public IKSolverLimb leftHand = new IKSolverLimb();
        public IKSolverLimb rightHand = new IKSolverLimb();
        public IKSolverLookAt lookAt = new IKSolverLookAt();
    }

    public class BipedIK : MonoBehaviour { public BipedIKSolvers solvers = new BipedIKSolvers(); }
    public class LimbIK : MonoBehaviour { public IKSolverLimb solver = new IKSolverLimb(); }
    public class LookAtIK : MonoBehaviour { public IKSolverLookAt solver = new IKSolverLookAt(); }
    public class ArmIK : MonoBehaviour { }
    public class LookAtController : MonoBehaviour { public float weight = 1f; }
}
