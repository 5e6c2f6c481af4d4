/*
 * Shows the outline on any entering collider that has an OutlineHandler, and hides it on exit.
 */
using UnityEngine;

public class OutlineSetter : MonoBehaviour
{
  void OnTriggerEnter(Collider other)
  {
    other.GetComponent<OutlineHandler>()?.SetOutline();
  }

  void OnTriggerExit(Collider other)
  {
    other.GetComponent<OutlineHandler>()?.UnsetOutline();
  }
}
