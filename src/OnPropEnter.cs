/*
 * Trigger zone that charges a player's torch and proximity sensor on entry and keeps charging the
 * torch through ChargeTorchNoMsg while they stay. Props that enter are sterilized if they have a
 * PropState.
 */
using Fusion;
using UnityEngine;
using UnityEngine.SceneManagement;
public class OnPropEnter : MonoBehaviour
{
  void OnTriggerEnter(Collider other)
  {
    Debug.Log("THIS HAS ENTERED " + other.tag + other.name);
    if (other.tag == "Player")
    {
      other.transform.parent.GetComponent<PlayerMovement>().ChargeTorch();
      other.transform.parent.GetComponent<ProximitySensorHandler>().Charge();
    }
    else if (other.tag == "Prop")
    {
      other.GetComponent<PropState>()?.Sterilize();
    }
  }

  void OnTriggerStay(Collider other)
  {
    if (other.tag == "Player")
    {
      other.transform.parent.GetComponent<PlayerMovement>().ChargeTorchNoMsg();
    }

  }
}
