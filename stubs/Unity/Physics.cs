// Stand-in for Unity's physics components (not Unity's code): they hold their values; nothing is simulated.
namespace UnityEngine
{
    public class Collider : Component { }
    public class Rigidbody : Component { }
}
