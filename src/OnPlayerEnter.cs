/*
 * When a living player enters, sends the alien to a new box, kills the player and makes that
 * player teleport-follow the alien.
 */
using UnityEngine;

public class OnPlayerEnter : MonoBehaviour
{
  [SerializeField] AlienAI alien;

  void OnTriggerEnter(Collider other)
  {
    if (other.tag == "Player")
    {
      PlayerMovement player = other.transform.parent.GetComponent<PlayerMovement>();
      if (player.IsDead)
      {
        return;
      }
      alien.HideInNewBox();
      player.Kill();
      other.transform.parent.GetComponent<MoveTowardTransform>().FollowObject(alien.GetComponent<Fusion.NetworkObject>(), true);
    }
  }
}
