/*
 * Decides when a possessed prop reacts to nearby players. Each tick it counts players within
 * range. On the state authority, while the parent PropState is possessed and not box-locked, it
 * builds up time while players are near and runs it down while none are. Staged random rolls call
 * Unpossess, each stage more likely to pass true. A networked isPlaying flag makes every peer play
 * the warning sound in Render.
 */
using UnityEngine;
using Fusion;
using Fusion.Addons.SimpleKCC;

public class PropProximityTrigger : NetworkBehaviour
{
    [SerializeField] float range = 7.5f;
    AudioSource audioSource;

    /// <summary>
    /// Not networked; only the state authority's value drives the reactions.
    /// </summary>
    private float timeNearby { get; set; }

    /// <summary>
    /// Recounted from scratch every tick by CalculatePlayersInProximity.
    /// </summary>
    private int inProximity { get; set; }
    [Networked] bool isPlaying {get; set;} 

    ChangeDetector _changeDetector;

    [SerializeField] Vector2 warningTimes; 
    /// <summary>
    /// Marks the first and second warning stages as used until the timer returns to zero.
    /// </summary>
    bool[] hasPlayed; 

    PropState propState; 
    
    public override void Spawned()
    {
        hasPlayed = new bool[2];
        isPlaying = false;
        timeNearby = 0;
        audioSource = GetComponent<AudioSource>();
        // The trigger expects a PropState on its parent object.
        propState = transform.parent.GetComponent<PropState>();
        _changeDetector = GetChangeDetector(ChangeDetector.Source.SimulationState);
    }

    public void ResetTimer() {
        timeNearby = 0f;
    }

    public bool PlayersInProximity() {
        return inProximity > 0;
    }

    void OnDrawGizmos() {
        Gizmos.DrawWireSphere(transform.position, range);
    }

    bool someoneIsLooking = false;
    /// <summary>
    /// Counts every player within range regardless of facing, and sets someoneIsLooking whenever at
    /// least one is in range.
    /// </summary>
    private void CalculatePlayersInProximity() {
        inProximity = 0;
        someoneIsLooking = false;

        foreach(PlayerMovement movement in BasicSpawner.Instance.GetPlayerMovers()) 
        {
            if(movement != null) 
            {
                // The distance is measured in 3D from this trigger's position.
                if((movement.transform.position - transform.position).magnitude < range) 
                {
                    Debug.Log("in proximity");
                    someoneIsLooking = true;
                    inProximity++;
                }
            }
        }
    }

    bool wasNearby;
    public override void FixedUpdateNetwork()
    {
        CalculatePlayersInProximity();

        if(HasStateAuthority && propState.IsPossessed() && !propState.boxLocked) {
            // Time with players near counts up, and time with none counts back down.
            if(inProximity > 0) {
                timeNearby += Runner.DeltaTime;
                wasNearby = true;
            }else {
                timeNearby -= Runner.DeltaTime;
            }

            // When players have left and the timer runs back to zero, the prop moves away without
            // attacking three times out of four.
            if(wasNearby && timeNearby <= 0) {
                float rng = Random.Range(0f, 1f);
                if(rng < 0.75f) {
                    Debug.Log("Player was nearby hiding in new box");
                    propState.Unpossess(false);
                }
                wasNearby = false;
            }

            // Clamped to between 0 and x + y + 0.1: with warningTimes (3, 6) the ceiling is 9.1,
            // which keeps the final stage above 9 reachable without unbounded growth.
            timeNearby = Mathf.Max(timeNearby, 0);
            timeNearby = Mathf.Min(timeNearby, warningTimes.y + warningTimes.x + 0.1f);
            
            // Returning to zero re-arms both warning stages.
            if(timeNearby == 0) {
                hasPlayed[0] = false;
                hasPlayed[1] = false;
            }

            // After x seconds the first stage rolls once: with a 50% chance the prop reacts,
            // passing true to Unpossess half the time.
            if(timeNearby > warningTimes.x && hasPlayed[0] == false) {
                hasPlayed[0] = true;

                float rng = Random.Range(0f, 1f);
                if(rng < 0.5f) {
                    isPlaying = true;
                    Debug.Log("Player was nearby flipping coin to run or attack");
                    propState.Unpossess(Random.Range(0f, 1f) < 0.5f);
                }
            
            }else if(timeNearby > warningTimes.y && hasPlayed[1] == false) {
                // The else-if chain allows only one stage per tick. The second stage has the same
                // 50% chance to react and passes true 70% of the time.
                hasPlayed[1] = true;

                float rng = Random.Range(0f, 1f);
                if(rng < 0.5f) {
                    isPlaying = true;
                    Debug.Log("Player was nearby 2 flipping coin to run or attack");
                    propState.Unpossess(Random.Range(0f, 1f) < 0.7f);
                }
            }else if (timeNearby > warningTimes.y + warningTimes.x) {
                // Past x + y seconds, Unpossess(true) is called on every tick that still finds the
                // prop possessed.
                isPlaying = true;
                Debug.Log("Player was nearby 3 attacking");
                propState.Unpossess(true);
            }
        }
    }

    /// <summary>
    /// Sound plays on a detected change to isPlaying, so every peer reacts to the networked flag.
    /// </summary>
    public override void Render() {
        foreach (var change in _changeDetector.DetectChanges(this))
        {
            switch (change) {
                case nameof(isPlaying):
                    if(isPlaying) 
                    {
                        if(!audioSource.isPlaying)
                            audioSource.Play();

                        // The state authority clears the flag right away, so the next warning is
                        // again a change from false to true.
                        if(HasStateAuthority)
                            isPlaying = false;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Clears the proximity count on the state authority, so a disabled trigger does not keep
    /// reporting players nearby.
    /// </summary>
    void OnDisable() 
    {
        if(HasStateAuthority) {
            inProximity = 0;
        }
    }
}
