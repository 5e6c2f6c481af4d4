/*
 * Tracks which networked player the sucker holds. A player counts as held only while their
 * MoveTowardTransform still has something to follow, and IsHoldingPlayer clears the reference
 * otherwise. DropPlayer ends that follow. The state-authority collider is active only on the state
 * authority.
 */
using UnityEngine;
using Fusion;

public class SuckerHandler : NetworkBehaviour
{
    [Networked] public NetworkObject currentlyHeldPlayer { get; set; }
    [SerializeField] GameObject stateAuthorityCollider;

    bool started = false;
    public override void Spawned()
    {
        started = true;
        stateAuthorityCollider.SetActive(HasStateAuthority);
    }

    public bool IsHoldingPlayer()
    {
        // This guards against reading the networked property before Spawned has run.
        if (!started)
            return false;

        if (currentlyHeldPlayer == null)
            return false;

        if (currentlyHeldPlayer.GetComponent<MoveTowardTransform>().HasObjectToFollow())
            return true;

        // This query has a side effect: it writes the networked property when the follow has
        // ended.
        currentlyHeldPlayer = null;
        return false;
    }

    public Vector3 GetPlayerPosition()
    {
        if (currentlyHeldPlayer != null)
            return currentlyHeldPlayer.transform.position;

        // Returns Vector3.zero when nobody is held, so callers check IsHoldingPlayer first.
        return Vector3.zero;
    }

    public void DropPlayer()
    {
        if (currentlyHeldPlayer != null)
        {
            var mover = currentlyHeldPlayer.GetComponent<MoveTowardTransform>();
            if (mover.HasObjectToFollow())
                mover.StopFollowingObject();
        }
    }
    
    public void SetHeldPlayer(NetworkObject player)
    {
        currentlyHeldPlayer = player;
    }

}
