// Stand-in for Unity's physics components (not Unity's code): they hold their values; nothing is simulated.
namespace UnityEngine
{
    public class Collider : Component { }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public Vector3 position { get => transform.position; set => transform.position = value; }

        /// <summary>No simulation runs here, so a force moves nothing.</summary>
        public void AddForce(Vector3 force) { }
    }
}
