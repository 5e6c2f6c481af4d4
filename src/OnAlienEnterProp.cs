/*
 * Caches the AlienAI component from its parent object when started.
 */
using UnityEngine;

public class OnAlienEnterProp : MonoBehaviour
{
  private AlienAI alienAI;

  void Start()
  {
    alienAI = transform.parent.GetComponent<AlienAI>();
  }
}
