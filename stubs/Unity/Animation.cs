// Stand-in for Unity's animation types (not Unity's code): they hold the values the scripts set and read.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;
    }
    public class Animator : Behaviour { }
}
