/*
 * Turns this object every frame to face the main camera on the horizontal plane only, so it stays
 * upright while turning about the vertical axis.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
    private Transform camTransform;

    void Start()
    {
        camTransform = Camera.main.transform;
    }

    void Update()
    {
        Vector3 direction = camTransform.position - transform.position;
        direction.y = 0f; // Ignore vertical difference for Y-axis-only rotation

        Quaternion lookRotation = Quaternion.LookRotation(direction);
        transform.rotation = lookRotation;
    }
}
