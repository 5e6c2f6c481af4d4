/*
 * Moves and turns this object each frame toward a target, keeping the offset it had at Start, and
 * adds a vertical bob while the registered player moves on the ground. SetPlayer reaches the
 * instance through a static field set in Awake, so it must run after that Awake.
 */
using UnityEngine;

public class CameraFollower : MonoBehaviour
{
    public Transform target;              // Player transform or empty object at eye level
    public float smoothSpeed = 0.125f;    // Smoothness of follow
    public float rotateSpeed = 20f;
    private Vector3 offset;

    public float bobSpeed = 12f;         // Speed of the head bob
    public float bobAmount = 0.01f;       // Height of the head bob
    private PlayerMovement player;

    private static CameraFollower current;

    private float timer;

    public static void SetPlayer(PlayerMovement player) 
    { 
        Debug.Log("PLAYER IS SET");
        current.player = player;
    }

    private void Awake()
    {
        current = this;
    }

    void Start()
    {
        if (target != null)
        {
            // The offset is captured only once, so a target assigned after Start leaves it at
            // zero.
            offset = transform.position - target.position;
        }
    }

    void Update()
    {
        if (target != null)
        {
            Vector3 destination = target.position + offset + new Vector3(0, GetBobAmount());
            // The factor is clamped to 1, so a long frame lands on the destination without
            // overshooting.
            Vector3 newPosition = Vector3.LerpUnclamped(transform.position, destination, Mathf.Clamp01(smoothSpeed * Time.deltaTime));
            transform.position = newPosition;

            Quaternion destinationRot = target.rotation;
            // Rotation uses the same clamp. At rotateSpeed 20 and 60 fps, the factor is about 0.33
            // per frame.
            Quaternion newRotation = Quaternion.LerpUnclamped(transform.rotation, destinationRot, Mathf.Clamp01(rotateSpeed * Time.deltaTime));
            transform.rotation = newRotation;
        }
    }

    private float GetBobAmount()
    {
        if (player == null) return 0;

        // The value is taken before the timer advances. Resetting the timer to zero when the
        // player stops makes the next bob start from sin(0) = 0, and sprinting doubles the rate.
        float amount = Mathf.Sin(timer) * bobAmount;

        if (player.networkCharacter.Velocity.magnitude > 0.1f && player.networkCharacter.Grounded)
        {
            timer += Time.deltaTime * bobSpeed * (player.isSprinting ? 2 : 1);
            return amount;
        }
        else
        {
            timer = 0;
        }

        return 0;
    }
}
