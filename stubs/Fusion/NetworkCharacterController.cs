// Stand-in for Photon Fusion 2's NetworkCharacterController (Fusion): moves at maxSpeed along the
// normalised direction, and gravity pulls the character down to the floor at y = 0.
using UnityEngine;

namespace Fusion
{
    public class NetworkCharacterController : NetworkBehaviour
    {
        public float maxSpeed = 2f;
        public float gravity = -20f;
        public Vector3 Velocity { get; set; }
        public bool Grounded { get; private set; }

        public void Move(Vector3 direction)
        {
            float dt = Runner.DeltaTime;
            Vector3 move = direction.normalized * maxSpeed;
            float fall = Grounded ? 0f : Velocity.y + gravity * dt;
            Vector3 velocity = new Vector3(move.x, move.y != 0 ? move.y : fall, move.z);
            Vector3 position = transform.position + velocity * dt;
            // Ground here is just the plane y = 0. Fusion's version moves a Unity
            // CharacterController, which collides with scene colliders.
            Grounded = position.y <= 0f && gravity < 0f;
            if (position.y < 0f)
            {
                position.y = 0f;
                velocity.y = 0f;
            }
            Velocity = velocity;
            transform.position = position;
        }

        public void Teleport(Vector3? position = null, Quaternion? rotation = null)
        {
            if (position.HasValue) transform.position = position.Value;
            if (rotation.HasValue) transform.rotation = rotation.Value;
        }

        public void SetRotation(Quaternion rotation) => transform.rotation = rotation;
    }
}
