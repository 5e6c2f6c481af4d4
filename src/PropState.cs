/*
 * Networked state of a prop: whether it has been sterilized and whether an AlienAI is hiding in
 * it. On the state authority, Possess attaches an alien only if the alien is heading here (or
 * force is set) and the child PropProximityTrigger reports no players near. Unpossess sends the
 * alien to chase or to another box, then drops the link. Sterilize marks the prop once, tells
 * PropManager and listeners, and may send the alien elsewhere. Render toggles alienGuts when the
 * flag changes.
 */
using UnityEngine;
using Fusion;

public class PropState : NetworkBehaviour
{
    [Networked, SerializeField] public bool IsSterilized { get; set; }
    public System.Action<PropState> OnSterilize = (PropState a) => { };
    [SerializeField] GameObject alienGuts;

    [Networked, SerializeField] public bool firstPickup { get; set; }
    private ChangeDetector _changeDetector;

    //AI
    public bool IsPossesed = false;
    public bool IsPossessed()
    {
        // The flag alone is not enough; an alien reference must also be set.
        return IsPossesed && alien != null;
    }

    public bool boxLocked { get; private set;  }
    public void LockAlien()
    {
        boxLocked = true;
        // LockAlien and UnlockAlien both need alien to be set first.
        alien.LockAlien();
    }
    public void UnlockAlien()
    {
        boxLocked = false;
        alien.UnlockAlien();
    }

    public AlienAI alien;

    public bool Possess(AlienAI alien, bool force = false)
    {
        if (HasStateAuthority) //Only state authority can make these calls
        {
            if (!force && alien.alienMover.goal != transform)//Only possess if he's going to the right place
            {
                Debug.Log("Not correct box not hiding");
                return false;
            }

            // If players are close, the alien's goal is cleared and the possession is refused.
            if (PlayersInProximity())
            {
                alien.alienMover.goal = null;
                Debug.Log("Setting alien goal to null, players in prox");
                return false;
            }

            IsPossesed = true;
            this.alien = alien;
            alien.HideInBox(this);
            return true;
        }
        else
        {
            return false;
        }
    }

    public void Unpossess(bool attackPlayer)
    {
        Debug.Log("UNPOSSESSING BOX");
        if (attackPlayer)
        {
            alien.ChasePlayer();
        }
        else
        {
            alien.HideInNewBox();
        }
        // The alien is given its new order before the reference is cleared, because the order goes
        // through this same field.
        alien = null;
        IsPossesed = false;
    }
    ////End AI




    PropProximityTrigger propProximityTrigger;

    public void ResetTimer()
    {
        propProximityTrigger.ResetTimer();
    }

    public override void Spawned()
    {
        firstPickup = true;
        if(HasStateAuthority)
        {
            IsSterilized = false;
            // The proximity trigger is looked up only on the state authority, so ResetTimer and
            // PlayersInProximity only work there.
            propProximityTrigger = GetComponentInChildren<PropProximityTrigger>();
        }

        _changeDetector = GetChangeDetector(ChangeDetector.Source.SimulationState);
    }

    public bool PlayersInProximity()
    {
        return propProximityTrigger.PlayersInProximity();
    }

    public void Sterilize()
    {
        if (HasStateAuthority && !IsSterilized)
        {
            IsSterilized = true;
            transform.parent.GetComponent<PropManager>().PropCollected();
            OnSterilize?.Invoke(this);

            // The chance is 0.25 times the early modifier: a modifier of 1 gives 25% and a
            // modifier of 2 gives 50%.
            if(Random.Range(0, 1f) < 0.25f * PropManager.GetEarlyModifier())
            {
                AlienAI.RPC_HideInNewBox(Runner);
            }
        }
    }

    public override void Render()
    {
        foreach (var changedProperty in _changeDetector.DetectChanges(this))
        {
            if(changedProperty == nameof(IsSterilized))
            {
                // The guts stay visible while the prop is unsterilized and hide once it is
                // sterilized.
                alienGuts.SetActive(!IsSterilized);
            }
        }
    }
}
