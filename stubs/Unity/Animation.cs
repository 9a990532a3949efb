// Stand-in for Unity's animation types (not Unity's code): they hold the values the scripts set and read.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        [SerializeField] float m_Length;
        public float length => m_Length;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        /// <summary>
        /// Any name is stored here. Unity sets only parameters its controller defines and warns on
        /// other names.
        /// </summary>
        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.GetValueOrDefault(name);
    }
}

namespace UnityEngine.Animations
{
    [System.Serializable]
    public struct ConstraintSource
    {
        [SerializeField] Transform m_SourceTransform;
        public Transform sourceTransform { get => m_SourceTransform; set => m_SourceTransform = value; }
    }

    public class LookAtConstraint : Behaviour
    {
        [SerializeField] List<ConstraintSource> m_Sources = new List<ConstraintSource>();

        public ConstraintSource GetSource(int index) => m_Sources[index];
        public void SetSource(int index, ConstraintSource source) => m_Sources[index] = source;
    }
}
