/*
 * Opens a networked doorway while at least one door plate is pressed: the state authority
 * recomputes the flag each tick, and every client plays a sound whenever the flag changes and
 * hides the doorway object while it is open.
 */
using Fusion;
using TMPro;
using UnityEngine;
using Random = System.Random;
public class DoorwayOpener : NetworkBehaviour
{
    [SerializeField] private DoorPlate[] doorPlates;
    [Networked] public bool doorwayOpen { get; set; }

    [SerializeField] private GameObject doorway;

    [SerializeField] AudioSource audioSource;
    
    ChangeDetector _changeDetector;
    public override void Spawned()
    {
        _changeDetector = GetChangeDetector(ChangeDetector.Source.SimulationState);
    }

    public override void FixedUpdateNetwork()
    {

        if (HasStateAuthority)
        {
            // Cleared first so the doorway closes on the first tick that no plate is pressed.
            doorwayOpen = false;

            for (int i = 0; i < doorPlates.Length; i++)
            {
                if (doorPlates[i].IsPressed)
                {
                    doorwayOpen = true;
                }
            }
        }        
    }

    public override void Render()
    {
        foreach (var change in _changeDetector.DetectChanges(this))
        {
            if (change == nameof(doorwayOpen))
            {
                audioSource.Play();
            }
        }

        doorway.SetActive(!doorwayOpen);
    }
}
