/*
 * Pulls a player character along with a networked object while gravity is off. In teleport mode it
 * places the character one unit above the object every tick; otherwise it moves it vertically
 * toward the object once the gap exceeds 0.5 units. FollowObject drops anything carried, zeroes
 * velocity and starts a 10-second timer that ends teleport following. Gravity returns to -20 once
 * nothing is followed.
 */
using Fusion;
using System.Runtime.CompilerServices;
using UnityEngine;

public class MoveTowardTransform : NetworkBehaviour
{
  private PlayerCarry carry;
  [Networked]
  public NetworkObject objectToFollow { get; set; }
  Vector3 prevGoal;
  [Networked]
  public bool teleportMode { get; set; }
  NetworkCharacterController networkCharacter;
  [SerializeField] float followSpeed;

  [Networked]
  public TickTimer timer { get; set; }

  public override void Spawned()
  {
    carry = GetComponent<PlayerCarry>();
    networkCharacter = GetComponent<NetworkCharacterController>();
  }
  public override void FixedUpdateNetwork()
  {
    if (objectToFollow != null)
    {
      networkCharacter.gravity = 0f;
      if (teleportMode)
      {
        networkCharacter.Teleport(objectToFollow.transform.position + Vector3.up);
      }
      else if ((objectToFollow.transform.position - transform.position).magnitude > 0.5f)
      {

        Vector3 direction = objectToFollow.transform.position - transform.position;
        // Only the vertical gap is kept, because FollowObject already teleported the character
        // onto the object's x and z at height zero.
        direction.x = 0;
        direction.z = 0;
        networkCharacter.Move(direction);
      }

      if (teleportMode)
      {
        if (timer.Expired(Runner))
        {
          objectToFollow = null;
        }
      }
    }
    else
    {
      networkCharacter.gravity = -20f;
    }
  }
  public void FollowObject(NetworkObject networkObject, bool teleportMode)
  {
    networkCharacter.Velocity = Vector3.zero;
    timer = TickTimer.CreateFromSeconds(Runner, 10f);

    this.teleportMode = teleportMode;
    objectToFollow = networkObject;
    carry.RequestDrop();
    if (!teleportMode)
    {
      networkCharacter.Teleport(new Vector3(networkObject.transform.position.x, 0, networkObject.transform.position.z));
    }
  }
  public void StopFollowingObject()
  {
    objectToFollow = null;
  }

  public bool HasObjectToFollow()
  {
    return objectToFollow != null;
  }
}
