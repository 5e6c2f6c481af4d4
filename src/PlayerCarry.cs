/*
 * Lets the local player pick up and drop carried objects: containers with a PropState, or
 * equipment with a HeldEquipment. The input authority asks through RPCs, and the state authority
 * sets the networked held object, equipment and equipped type. FollowPlayer then attaches the
 * object to the player. Render shows the equipment model matching the networked type. Container
 * pickups may trigger a warning noise or an alien chase on first pickup, and sterilize events are
 * reported to the holder.
 */
using System.Collections.Generic;
using UnityEngine;
using Fusion;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// Change what the Player Carries
/// </summary>
public class PlayerCarry : NetworkBehaviour
{
    [SerializeField]
    public Transform playerHandTransform;
    [SerializeField]
    [Networked]
    private NetworkObject heldObject { get; set; }

    [SerializeField]
    [Networked]
    private EquipmentType equippedType { get; set; }
    [SerializeField]
    private GameObject bioVacEquip;
    [SerializeField]
    private GameObject proximitySensorEquip;

    [Networked]
    private HeldEquipment heldEquipment { get; set; }

    private Dictionary<EquipmentType, GameObject> equipmentToRender = new Dictionary<EquipmentType, GameObject>();
    private Dictionary<EquipmentType, EquipmentHandler> equipmentHandlers = new Dictionary<EquipmentType, EquipmentHandler>();
    
    private void Start()
    {
        // These maps drive Render and the activate calls; None has no entry, so lookups for it
        // fall through to nothing.
        equippedType = EquipmentType.None;
        equipmentToRender[EquipmentType.BioVac]= bioVacEquip;
        equipmentToRender[EquipmentType.ProximitySensor]= proximitySensorEquip;
        equipmentHandlers[EquipmentType.BioVac] = GetComponent<BioVacHandler>();
        equipmentHandlers[EquipmentType.ProximitySensor] = GetComponent<ProximitySensorHandler>();
    }
    public NetworkObject GetHeldObject()
    {
        return heldObject;
    }
    public void RequestPickup(NetworkObject myObject, NetworkObject player)
    {
        if (Object.HasInputAuthority)
        {
            // The first-person model and the hint are shown locally before the state authority has
            // checked the pickup, and only for equipment nobody holds.
            HeldEquipment heldEquipment = myObject.GetComponent<HeldEquipment>();
            if (heldEquipment != null && !heldEquipment.isHeld) {
                FirstPersonEquipment.Equip(heldEquipment.GetEquipmentType());
                if (heldEquipment.GetEquipmentType() == EquipmentType.BioVac) {
                    MessageHandler.EnqueueMessage("BioVac only captures hiding SPECIMEN.", 2.0f, Color.green);
                }
            }
            
            RPC_PickUpObject(GetComponent<NetworkObject>(), myObject);
            
            // If holding a container
            if (myObject.GetComponent<PropState>() != null) {
                // The handler removes itself when it fires, so each pickup reports one
                // sterilization at most.
                myObject.GetComponent<PropState>().OnSterilize += CaseSterilized;
                myObject.GetComponentInChildren<OutlineHandler>()?.HoldObject();
            }
        }
    }
    public void RequestDrop()
    {
        if (HasInputAuthority)
        {
            
            if (heldObject == null) {
                return;
            }
            
            heldObject.GetComponent<FollowPlayer>().RequestDrop();
            // A non-null heldEquipment means equipment is carried; the handler is turned off
            // before the drop is announced.
            if (heldEquipment != null) {
                DeactivateEquipment();
                heldEquipment.RPC_Drop();
                
                if (equippedType == EquipmentType.ProximitySensor) { // This code could be stored within the Equipment Handler, but time is a factor.
                    ((ProximitySensorHandler)equipmentHandlers[EquipmentType.ProximitySensor]).RPC_Drop();
                }
                
                FirstPersonEquipment.Unequip();
                equippedType = EquipmentType.None;

            } else { // Otherwise assume we are holding a container
                heldObject.GetComponent<PropState>().OnSterilize -= CaseSterilized;
                heldObject.GetComponentInChildren<OutlineHandler>()?.DropObject();
            }

            // Clear held object
            RPC_DropObject(Runner.LocalPlayer);
        }
    }

    public void ActivateEquipment()
    {
        // With nothing equipped the type is None, which has no handler, so the call does nothing.
        if (equipmentHandlers.ContainsKey(equippedType)) {
            equipmentHandlers[equippedType].RPC_Activate(heldEquipment);
        }
        
    }
    public void DeactivateEquipment()
    {
        if (equipmentHandlers.ContainsKey(equippedType)) {
            equipmentHandlers[equippedType].RPC_Deactivate(heldEquipment);        
        }
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    void RPC_PickUpObject(NetworkObject requestingPlayer, NetworkObject myObject)
    {
        // One object at a time: a second pickup while holding is ignored.
        if (heldObject != null)
        {
            return;
        }

        if (myObject != null)
        {
            // Something to do with equipment
            heldEquipment = myObject.GetComponent<HeldEquipment>();

            // Special handling for pickup containers
            if (!HandleCasePickup(myObject))
                return;
            
            // Special handling for pickup equipment
            if (!HandleGunPickup(myObject))
                return;

            // After both checks pass, the equipped type is recorded and the handler starts
            // deactivated.
            if (heldEquipment != null) {
                equippedType = heldEquipment.GetEquipmentType();
                DeactivateEquipment();
            }
            

            heldObject = myObject;
            if (heldObject != null) {
                // The object follows the requesting player's NetworkObject, and FollowPlayer makes
                // it kinematic on the state authority.
                myObject.GetComponent<FollowPlayer>().RequestTransformToFollow(requestingPlayer);
            }
        }
    }
    
    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    void RPC_DropObject(PlayerRef requestingPlayer)
    {
        if (heldObject == null)
        {
            return;
        }

        // The equipped type is reset only for equipment; containers never set it.
        if (heldEquipment != null) {
            equippedType = EquipmentType.None;
        }

        heldObject = null;
    }

    private bool HandleGunPickup(NetworkObject myObject) {
        // Returns true for non-equipment, so containers pass this check.
        if (heldEquipment != null) {
            if (heldEquipment.isHeld) { // We dont want to change who is holding the object
                return false;
            }
            
            // Finally, held object deemed to be equipment, mark as held
            heldEquipment.RPC_Pickup();
        }
        return true;
    }

    public override void Despawned(NetworkRunner runner, bool hasState) {
        // The player object is leaving, so the state authority releases its load directly instead
        // of sending RPCs from a despawning object.
        if (HasStateAuthority && heldObject != null) {
            heldObject.GetComponent<FollowPlayer>()?.DROPOBJECTSPECIAL();
            if (heldEquipment != null) {
                heldEquipment.DROPSPECIAL();
            }
        }
    }

    void CaseSterilized(PropState propState) {
        // Removing itself first makes this a one-shot subscription.
        propState.OnSterilize -= CaseSterilized;
        if (HasInputAuthority) {
            MessageHandler.EnqueueMessage("CASE STERILIZED", 2.0f, Color.green);
        }
    }

    bool HandleCasePickup(NetworkObject myObject) {
        PropState holdingProp = myObject.GetComponent<PropState>();
        
        // Unpossess possessed containers
        if (holdingProp != null && holdingProp.IsPossessed())
        {
            holdingProp.Unpossess(true);
            return false;
        }
        else if (holdingProp != null && holdingProp.firstPickup)
        {
            // The two rolls are independent. With an early modifier of 0.8, a first pickup has a
            // 33% chance of the warning noise, and otherwise a 0.25 * 0.8 = 20% chance of a chase,
            // about 13.4% overall.
            if (Random.Range(0f, 1f) < 0.33f) { // 33%
                WarningNoises.PlayWarningNoise();
            } else if (Random.Range(0f, 1f) < 0.25f * PropManager.GetEarlyModifier()) { // 25% * early modifier (0.75 - 1)
                AlienAI.RPC_ChasePlayer(Runner);
            }
            // Cleared whatever was rolled, so only the first pickup of a container can trigger
            // these events.
            holdingProp.firstPickup = false;
        }
        return true;
    }

    public override void Render() {
        base.Render();

        foreach (EquipmentType type in equipmentToRender.Keys) {
            // Every model is hidden except the equipped one; with None equipped, all of them stay
            // hidden.
            if (equippedType != type) {
                equipmentToRender[type].SetActive(false);
            }
        }

        if (equipmentToRender.ContainsKey(equippedType)) {
            equipmentToRender[equippedType].SetActive(true);
        }
    }

    public bool IsCarrying()
    {
        return heldObject != null;
    }

    public bool IsHoldingEquipment() =>
        equippedType != EquipmentType.None;

    public EquipmentType GetEquipType() {
        return equippedType;
    }
}
