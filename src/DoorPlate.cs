using UnityEngine;

/// <summary>
/// Trigger plate that counts as pressed while a player or a case stands on it.
/// </summary>
public class DoorPlate : MonoBehaviour
{
    private int onPlate;

    public bool IsPressed => onPlate > 0;

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player" || other.tag == "Prop") onPlate++;
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player" || other.tag == "Prop") onPlate--;
    }
}
