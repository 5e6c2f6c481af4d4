/*
 * Carries a networked object 0.9 units above another network object and hands it back to physics
 * when released. Pickup and drop requests set the target locally and send an RPC to the state
 * authority. There, the only Rigidbody is switched to kinematic and the position is written each
 * tick, while other peers copy the position in Render. Collision sounds go through a networked
 * flag: the state authority sets it, and Render plays the sound when change detection reports it.
 */
using UnityEngine;
using Fusion;

public class FollowPlayer : NetworkBehaviour
{
    private NetworkObject transformToFollow;
    private Rigidbody rigidbody;
    
    // Only have to worry about collision sounds
    [SerializeField]
    private AudioSource audioSource;
    [Networked]
    private bool playSound { get; set; }

    public override void Spawned()
    {
        if (HasStateAuthority)
        {
            // Only the state authority gets a Rigidbody, so physics and collisions run there
            // alone; on other peers MakeKinematic does nothing.
            rigidbody = gameObject.AddComponent<Rigidbody>();
            rigidbody.collisionDetectionMode = CollisionDetectionMode.Continuous;
        }
        _changeDetector = GetChangeDetector(ChangeDetector.Source.SimulationState);
    }
    
    public void RequestTransformToFollow(NetworkObject followObject)
    {
        // The target is set at once, so this peer starts following before the RPC reaches the
        // state authority.
        transformToFollow = followObject;
        RPC_NewPlayer(followObject);
    }
    
    public void RequestDrop()
    {
        transformToFollow = null;
        RPC_DropObject();
    }
    
    /// <summary>
    /// Runs on the state authority whichever peer sends it; going kinematic keeps gravity and
    /// collisions from fighting the per-tick position writes.
    /// </summary>
    [Rpc(RpcSources.StateAuthority | RpcSources.InputAuthority | RpcSources.All, RpcTargets.StateAuthority)]
    void RPC_NewPlayer(NetworkObject followObject)
    {
        transformToFollow = followObject;
        MakeKinematic(true);
    }
    
    [Rpc(RpcSources.StateAuthority | RpcSources.InputAuthority | RpcSources.All, RpcTargets.StateAuthority)]
    public void RPC_DropObject()
    {
        transformToFollow = null;
        MakeKinematic(false);
    }

    /// <summary>
    /// Same effect as RPC_DropObject but local with no RPC; PlayerCarry.Despawned calls it from the
    /// state authority.
    /// </summary>
    public void DROPOBJECTSPECIAL()
    {
        transformToFollow = null;
        MakeKinematic(false);
    }

    public override void FixedUpdateNetwork()
    {
        if (transformToFollow != null) {
            // Example: a target at (2, 0, 5) puts this object at (2, 0.9, 5), facing the same way
            // as the target.
            transform.position = transformToFollow.transform.position + Vector3.up * 0.9f;
            transform.forward = transformToFollow.transform.forward;
        } else {
            MakeKinematic(false);
        }
    }

    ChangeDetector _changeDetector;
    public override void Render()
    {
        foreach (string fieldName in _changeDetector.DetectChanges(this, true)) {
            if (fieldName == nameof(playSound)) {
                if (playSound)
                {
                    audioSource.Play();
                    // Clearing the flag lets a later collision set it true again, which counts as
                    // a new change.
                    playSound = false; 
                }
            }
        }

        // Special Handling for non-state auth clients
        if (!Object.HasStateAuthority)
        {
            if (transformToFollow != null)
            {
                // Sync pos only on clients not controlling thrown object
                transform.position = transformToFollow.transform.position + Vector3.up * 0.9f;
            }
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        int envLayer = LayerMask.NameToLayer("Environment");
        // Only play sound on state authority, but only if there is an audio source there (not every object gets one)
        if (HasStateAuthority && collision.gameObject.layer == envLayer && audioSource != null) {
            playSound = true;
        }
    }

    private void MakeKinematic(bool isKinematic)
    {
        if (rigidbody != null)
        {
            rigidbody.isKinematic = isKinematic;
        }
    }
}
