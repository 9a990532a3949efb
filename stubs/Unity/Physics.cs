// Stand-in for Unity's physics components (not Unity's code): no simulation loop runs; a force moves
// its body by one fixed step at the call (the scripts push each body once per FixedUpdate).
namespace UnityEngine
{
    public class Collider : Component { }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        [SerializeField] float m_Drag;
        Vector3 velocity;

        public Vector3 position { get => transform.position; set => transform.position = value; }

        /// <summary>One fixed step of a unit mass: the force and the drag change the velocity, which moves the body.</summary>
        public void AddForce(Vector3 force)
        {
            if (isKinematic) return;
            float dt = Time.fixedDeltaTime;
            velocity = (velocity + force * dt) * Mathf.Clamp01(1f - m_Drag * dt);
            position += velocity * dt;
        }
    }
}
