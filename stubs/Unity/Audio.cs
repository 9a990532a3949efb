// Stand-in for Unity's audio types (not Unity's code).
namespace UnityEngine
{
    public class AudioClip : Object { }
    public class AudioSource : Behaviour { }
}
