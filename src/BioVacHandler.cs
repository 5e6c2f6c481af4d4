/*
 * Networked behaviour for the BioVac equipment. Activation RPCs from any peer set a synced suction
 * flag on the state authority. There, FixedUpdateNetwork runs a timeout, and if suction catches
 * nothing the alien may be sent after players. Render watches the synced fields with a change
 * detector and forwards progress and rolling changes to BioVacLights. It also toggles the
 * particles, the capture collider on the state authority, and the first-person suction effects on
 * the input authority.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Rendering;

public class BioVacHandler : EquipmentHandler
{
    [SerializeField] private ParticleSystem particleSystem;
    [SerializeField] private GameObject bioVacColliderCapsule;
    private BioVacTriggerHandler bioVacTrigger;

    /// <summary>
    /// Synced state; progress and IsRolling are written through SetSuccProgress and drive
    /// BioVacLights in Render.
    /// </summary>
    [Networked] private bool isSucking { get; set; }
    [Networked] [SerializeField] private float progress { get; set; }
    [Networked] [SerializeField] private bool IsRolling { get; set; }


    float time;

    /// <summary>
    /// The trigger component is looked up on every peer, but the timer fields are reset only on the
    /// state authority, the only place FixedUpdateNetwork uses them.
    /// </summary>
    public override void Spawned()
    {
        bioVacTrigger = bioVacColliderCapsule.GetComponent<BioVacTriggerHandler>();
        if (HasStateAuthority)
        {
            time = 0f;
            succFailureTime = 1f;
        }


            
        _changeDetector = GetChangeDetector(ChangeDetector.Source.SimulationState);
    }

    public void SetSuccProgress(float progress, bool isRolling = false)
    {
        this.progress = progress;
        this.IsRolling = isRolling;
    }
    
    /// <summary>
    /// Any peer may call this; it runs on the state authority, which owns isSucking.
    /// </summary>
    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public override void RPC_Activate(HeldEquipment held)
    {
        isSucking = true;
    }

    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    public override void RPC_Deactivate(HeldEquipment held)
    {
        isSucking = false;


    }


    float succFailureTime = 1;//arbitrarily set failure, will be updated on spawn.
    /// <summary>
    /// While sucking on the state authority, a capture ends suction at once. Otherwise time builds
    /// up only while nothing is being drawn in, and suction stops after succFailureTime (1 s). If
    /// that happens at z of -5 or more, there is a 0.5 × early-modifier chance that the alien
    /// chases and a message is sent; for example, a modifier of 0.5 gives 25%.
    /// </summary>
    public override void FixedUpdateNetwork()
    {
        if (HasStateAuthority && isSucking)
        {

            if (isSucking && bioVacTrigger.IsCaptured)
            {
                isSucking = false;
                return;
            }

            if (isSucking && !bioVacTrigger.IsCapturing)
            {
                time += Runner.DeltaTime;
                if (time >= succFailureTime)
                {
                    if (this.transform.position.z >= -5)
                    {
                        if (UnityEngine.Random.Range(0f, 1f) < 0.5f * PropManager.GetEarlyModifier())
                        {

                            AlienAI.RPC_ChasePlayer(Runner);
                            RPC_Message("BIOVAC NOISE ANGERED SPECIMEN");
                        }
                    }
                    isSucking = false;
                }
            }

        }
        else if (HasStateAuthority)
        {
            // Any tick without suction resets the timer, so each activation starts from zero.
            time = 0f;
        }
    }
    public override void Render()
    {
        base.Render();
        // Each changed field is handled once per detection. IsRolling plays the pending sound on
        // any change, whether to true or false.
        foreach (var change in _changeDetector.DetectChanges(this))
        {
            switch (change)
            {

                case nameof(progress):
                    BioVacLights.SetSuccProgress(progress);
                    break;

                case nameof(IsRolling):
                    BioVacLights.Roll();
                    break;
                case nameof(isSucking):

                    if (particleSystem != null)
                    {
                        particleSystem.gameObject.SetActive(isSucking);

                    }
                    // The capture collider is only enabled on the state authority, which is where
                    // the trigger's capture state is checked.
                    if (HasStateAuthority) bioVacColliderCapsule.gameObject.SetActive(isSucking); 
                    
                    if (HasInputAuthority)
                    {
                        if (isSucking)
                        {
                            FirstPersonEquipment.Succ();
                        }

                        else
                        {
                            // When suction stops, the local holder sees the lights flash red three
                            // times, 0.33 s on and 0.05 s off. The last argument is a fraction of
                            // the light count, so 1 means all of them.
                            BioVacLights.StartFlashing(Color.red, 3, 0.33f, 0.05f, 1);
                            FirstPersonEquipment.StopSucc();
                        }

                    }
                    break;
            }
        }
    }
}
