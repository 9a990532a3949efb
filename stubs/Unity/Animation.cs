// Stand-in for Unity's animation types (not Unity's code): they hold the values the scripts set and read.
namespace UnityEngine
{
    public class AnimationClip : Object { }
    public class Animator : Behaviour { }
}
