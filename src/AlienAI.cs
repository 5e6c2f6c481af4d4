/*
 * Drives a networked alien enemy. Only the state authority runs its state machine each tick. That
 * machine sends the alien toward a random prop or hiding spot and disguises it within one unit.
 * After a chase request it screams, waits about a second, then hunts the nearest player until it
 * loses a path or time runs out. Networked flags carry the outcome to every peer, and Render turns
 * their changes into model, box, trigger and sound updates. Static members and RPCs act through
 * one shared static instance.
 */
using Fusion;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class AlienAI : NetworkBehaviour {
    [Networked] private bool isHidden { get; set; }
    [SerializeField] private PropState myCustomBox;

    [Networked] private bool hidingInBox { get; set; }

    [SerializeField] private List<GameObject> alien;
    [SerializeField] private PropManager propManager;

    /// <summary>
    /// Not networked; Spawned sets it only on the state authority, and Idle makes UpdateState
    /// return at once until another call sets Hide or Attack.
    /// </summary>
    private AlienState state;

    [SerializeField] private GameObject playerToucher;

    [Networked] private bool playScream { get; set; }
    public MoveTo alienMover;
    /// <summary>
    /// Overwritten by each Awake, so every static member and static RPC acts on the most recently
    /// awoken alien.
    /// </summary>
    private static AlienAI current;
    [SerializeField] private AudioSource alienScream;

    private bool IsLocked = false;

    /// <summary>
    /// Every 0.5 s of simulation time the alien must have moved at least 0.1 units, or it is
    /// treated as stuck.
    /// </summary>
    private float stuckCheckInterval = 0.5f;
    private float stuckThreshold = 0.1f;
    private Vector3 lastPosition;
    private float stuckCheckTimer;

    private PropState currentProp;

    [Networked] private bool isCaptured { get; set; }
    private float attackTimer;
    /// <summary>
    /// An attack ends after 15 s of attackTimer. Once attackTimer reaches nextFindPlayer (1 s), the
    /// goal is cleared and re-picked, and since nothing here advances nextFindPlayer, that happens
    /// every tick after the first second.
    /// </summary>
    private float maxAttackTime = 15f;
    private float nextFindPlayer = 1f;

    private void Awake() {
        current = this;
    }

    public override void Spawned() {
        hidingInBox = false;

        if (HasStateAuthority) {
            isHidden = false;
            state = AlienState.Hide;
            alienMover = GetComponent<MoveTo>();
            playerToucher.SetActive(true);
        }
        // The first alien model starts inactive on every peer; Render switches every model in the
        // list when isHidden changes.
        alien[0].SetActive(false);
        // Render reports only changes made after this detector is created.
        _changeDetector = GetChangeDetector(ChangeDetector.Source.SimulationState);
    }

    public override void FixedUpdateNetwork() {
        if (HasStateAuthority) {
            UpdateState();
            CheckForBoxToHideIn();

            // Check if the alien is stuck
            stuckCheckTimer += Runner.DeltaTime;
            // Time accumulates from Runner.DeltaTime, so a check runs about every half second of
            // simulation.
            if (stuckCheckTimer >= stuckCheckInterval) {
                CheckIfStuck();
                stuckCheckTimer = 0f; // Reset the timer
            }
        }
    }

    private void CheckIfStuck() {
        Debug.Log($"Calling stuck check? {alienMover.goal != null} {!alienMover.agent.pathPending}");
        // Skipped while idle, without a goal, or while the agent is still computing a path;
        // lastPosition updates only when the check runs, so the distance spans the time since the
        // last qualifying check.
        if (state != AlienState.Idle && alienMover.goal != null && !alienMover.agent.pathPending) {
            float distanceMoved = Vector3.Distance(transform.position, lastPosition);
            Debug.Log("Checking if stuck " + distanceMoved.ToString());
            // Example: moving 0.05 units in half a second is below 0.1 and triggers the box
            // shapeshift.
            if (distanceMoved < stuckThreshold) {
                Debug.Log("DUDE GIGA STUCK");
                HandleAlienStuck();
            }
            lastPosition = transform.position;
        }

    }

    private void HandleAlienStuck() {
        Debug.Log("Hiding here");
        RPC_ShapeshiftIntoBox();
    }

    /// <summary>
    /// Only in Hide with a goal. Within 1 unit of a goal that is a prop, the alien possesses that
    /// prop; within 1 unit of a goal that is a plain hiding spot, it shapeshifts into its own box.
    /// </summary>
    private void CheckForBoxToHideIn() {
        if (state == AlienState.Hide && alienMover.goal != null) {
            // The prop loop runs only when the manager reports an available prop; the hiding spot
            // loop runs regardless.
            if (propManager.HasAvailableProps()) {
                foreach (PropState prop in propManager.props) {
                    if (prop.transform == alienMover.goal) {
                        if ((transform.position - alienMover.goal.position).magnitude < 1f) {
                            prop.Possess(this);
                        }
                    }
                }
            }

            foreach (Transform t in propManager.hidingSpots) {
                if (t == alienMover.goal) {
                    if ((transform.position - alienMover.goal.position).magnitude < 1f) {
                        RPC_ShapeshiftIntoBox();
                    }
                }
            }
        }
    }

    private void UpdateState() {
        if (state == AlienState.Idle)
            return;
        if (state == AlienState.Hide && !isHidden) {
            // A new target is picked only when there is none or it is unreachable, then the mover
            // switches to hide mode for this tick.
            if ((alienMover.goal != null && !alienMover.HasPathToObject()) || alienMover.goal == null) {
                PropState randomProp = propManager.GetRandomAvailableProp();
                // Example: a roll of 0.8 fails the 0.75 test, so a hiding spot is chosen even if a
                // prop is free; with no free prop a spot is always chosen.
                if (randomProp != null && Random.Range(0f, 1f) < 0.75f)
                    alienMover.SetGoal(randomProp.transform);
                else {
                    Transform randomSpot = propManager.GetRandomHidingSpot();
                    alienMover.SetGoal(randomSpot);
                }
                alienMover.HideMode();
                return;
            }
        }

        if (state == AlienState.Attack) {
            attackTimer += Runner.DeltaTime;

            if(attackTimer >= nextFindPlayer) {
                // Clearing the goal makes the nearest-player lookup below run again on this same
                // tick.
                alienMover.goal = null;
            }

            // Losing the path, exceeding maxAttackTime or finding no valid player all end the
            // chase and return the alien to Hide.
            if(!alienMover.HasPathToObject()) {
                Debug.Log("Hiding in new box");
                HideInNewBox();
                return;
            } else {
                if(attackTimer > maxAttackTime) {
                    HideInNewBox();
                    return;
                }

                if (alienMover.goal == null) {
                    Transform nearestPlayer = BasicSpawner.Instance.GetNearestPlayer(transform.position, false);
                    if (nearestPlayer == null) {
                        Debug.Log("No valid nearest player.");
                        HideInNewBox();
                        return;
                    }
                    alienMover.ChaseMode();
                    alienMover.SetGoal(nearestPlayer);
                }
            }
        }
    }

    /// <summary>
    /// Both static accessors dereference the shared current instance, so an alien must have awoken
    /// first.
    /// </summary>
    public static Transform GetTransform() {
        return current.transform;
    }

    public static bool IsHiding() {
        return current.isHidden;
    }

    private void UnpossessCurrentProp() {
        // Releases the prop only if it still reports being possessed; otherwise currentProp is
        // left as is.
        if (currentProp != null && currentProp.IsPossesed) {
            hidingInBox = false;
            currentProp.IsPossesed = false;
            currentProp.alien = null;
            currentProp = null;
        }
    }

    /// <summary>
    /// The lock only affects HideInNewBox and ChasePlayer, which return early while it is set; only
    /// the state authority changes it.
    /// </summary>
    public void LockAlien() {
        if(HasStateAuthority)
            IsLocked = true;
    }

    public void UnlockAlien() {
        if(HasStateAuthority)
            IsLocked = false;
    }

    public static bool IsCaptured => current.isCaptured;
    public static void Capture() {
        current.isCaptured = true;
    }


    public void HideInBox(PropState propState) {
        Debug.Log($"Hiding in box {propState.name}");
        // Writes go through the static current reference; clearing playScream lets the next true
        // value trigger the scream again in Render.
        current.playScream = false;
        current.currentProp = propState;
        state = AlienState.Idle;
        alienMover.SetGoal(null);
        isHidden = true;
    }

    /// <summary>
    /// Returns the alien to Hide with no goal, so the next UpdateState tick chooses a new prop or
    /// hiding spot; captured or locked aliens ignore it.
    /// </summary>
    public void HideInNewBox() {
        if(isCaptured) {
            Debug.Log("Alien is captured not hiding in new box");
            return;
        }

        if(IsLocked) {
            Debug.Log("Alien is locked not hdiing in new box");
            return;
        }

        currentProp = null;
        Debug.Log("HIDE IN NEW BOX");

        state = AlienState.Hide;
        alienMover.SetGoal(null);
        hidingInBox = false;
        isHidden = false;
    }

    /// <summary>
    /// Any peer may call these static RPCs; they run on the state authority and release the current
    /// prop before acting.
    /// </summary>
    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public static void RPC_HideInNewBox(NetworkRunner runner) {
        current.UnpossessCurrentProp();
        current.HideInNewBox();
    }

    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public static void RPC_ChasePlayer(NetworkRunner runner) {
        Debug.Log("CHASING PLAYER");
        current.UnpossessCurrentProp();
        current.ChasePlayer();
    }

    public void ChasePlayer() {
        if(isCaptured) {
            Debug.Log("Alien is captured not chasing");
            return;
        }

        if(IsLocked) {
            Debug.Log("Alien is locked not chasing");
            return;
        }

        if(HasStateAuthority) {
            Debug.Log("Chasing player");
            // Idle holds UpdateState still during the scream until ChasePlayerDelayed switches to
            // Attack.
            state = AlienState.Idle;
            currentProp = null;
            hidingInBox = false;
            isHidden = false;
            playScream = true;

            // look at player, when there is one
            Transform nearestPlayer = BasicSpawner.Instance.GetNearestPlayer(transform.position);
            if (nearestPlayer != null) transform.rotation = Quaternion.LookRotation(nearestPlayer.position - transform.position);

            StartCoroutine(ChasePlayerDelayed());
        }
    }

    /// <summary>
    /// Waits about one second of frame time, not network ticks, then resets both attack timers and
    /// enters Attack.
    /// </summary>
    private IEnumerator ChasePlayerDelayed() {
        float time = 0f;
        while (time < 1f) {
            time += Time.deltaTime;
            yield return null;
        }

        attackTimer = 0f;
        nextFindPlayer = 1f;
        state = AlienState.Attack;
    }

    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public void RPC_ShapeshiftIntoBox() {
        if (isCaptured) {
            Debug.Log("Alien is captured not shapeshifting");
            return;
        }

        Debug.Log("hiding in box");

        // Both flags are set before Possess; if possession fails they are rolled back to false.
        isHidden = true;
        hidingInBox = true;
        myCustomBox.gameObject.SetActive(true);
        myCustomBox.ResetTimer();

        if(!myCustomBox.Possess(this, true)) {
            Debug.Log("Posses failed?");
            hidingInBox = false;
            isHidden = false;
            return;
        } else {
            Debug.Log("Posses succeded");
        }
         
    }

    private ChangeDetector _changeDetector;

    /// <summary>
    /// Runs on every peer, turning each changed networked flag into local visuals or sound.
    /// </summary>
    public override void Render() {
        foreach (var changedProps in _changeDetector.DetectChanges(this)) {
            switch (changedProps) {
                case nameof(isHidden):
                    // Hidden means every alien model is off; becoming visible also turns off the
                    // disguise box.
                    foreach (var gameObject in alien)
                        gameObject.SetActive(!isHidden);

                    if (!isHidden)
                        myCustomBox.gameObject.SetActive(false);

                    // The touch trigger is active only on the state authority and only while the
                    // alien is visible.
                    if (HasStateAuthority)
                        playerToucher.SetActive(!isHidden);
                    else
                        playerToucher.SetActive(false);
                    break;
                case nameof(playScream):
                    // Only a change to true plays the scream.
                    if (playScream) {
                        alienScream.Play();
                    }
                    break;
                case nameof(hidingInBox):
                    Debug.Log("Hiding box changed so wtf is going on dicklec?");
                    myCustomBox.gameObject.SetActive(hidingInBox);
                    break;
            }
        }
    }
}
