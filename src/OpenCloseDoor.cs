using Fusion;
using UnityEngine;

public class OpenCloseDoor : NetworkBehaviour
{
    [SerializeField] private GameObject door;
    [Networked, SerializeField] public bool doorOpen { get; set; }

    ChangeDetector _changeDetector;

    [SerializeField]
    AudioSource openCloseSound;

    [SerializeField]
    private float insideRange = 0.5f;
    [SerializeField]
    private float nearby = 2f;

    public override void Spawned()
    {
        _changeDetector = GetChangeDetector(ChangeDetector.Source.SimulationState);
    }

    public override void FixedUpdateNetwork()
    {
        // go through each player in the current session, if they nearby the door on Y is nearby enough, and the door is open, make it so they are visible on the monster's screen
        foreach (var player in BasicSpawner.Instance.GetPlayerMovers())
        {
            if (player == null)
                continue;

            // Both heights are dropped, so only the distance across the floor counts.
            var distanceOnXZ = (new Vector3(player.transform.position.x, 0, player.transform.position.z) - new Vector3(transform.position.x, 0, transform.position.z)).magnitude;

            // An open door reveals anyone within nearby; a closed door hides only those within
            // insideRange, and players in between keep their previous Hidden value.
            if(distanceOnXZ < nearby && doorOpen)
            {
                player.Hidden = false;
            }
            else if(distanceOnXZ < insideRange && !doorOpen)
            {
                player.Hidden = true;
            }

        }
       
    }


    public override void Render()
    {
        foreach (var change in _changeDetector.DetectChanges(this))
        {
            if (change == nameof(doorOpen))
            {
                openCloseSound.Play();
            }
        }

        // The door object is shown while closed and hidden while open.
        door.SetActive(!doorOpen);
    }

    
}
