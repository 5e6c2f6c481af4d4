/*
 * Every frame, moves this object to one transform's position plus a serialized offset and copies a
 * second transform's rotation; nothing moves until a position target is set.
 */
using UnityEngine;
using Fusion;

public class FollowTransform : MonoBehaviour
{
    private Transform transformToFollow;
    private Transform rotationToFollow;
    
    // A vector3 for the offset
    [SerializeField]
    private Vector3 offset;

    public void SetTransformToFollow(Transform transformToFollow)
    {
        this.transformToFollow = transformToFollow;
    }

    public void SetRotationToFollow(Transform rotationToFollow)
    {
        this.rotationToFollow = rotationToFollow;
    }

    void Update()
    {
        if (transformToFollow == null)
        {
            return;
        }

        transform.position = transformToFollow.position + offset;
        // Only the position target is null-checked, so the rotation target must be set no later
        // than the position target.
        transform.rotation = rotationToFollow.rotation;
    }
}
