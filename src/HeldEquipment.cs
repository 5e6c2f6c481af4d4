/*
 * Holds the networked state of a piece of equipment: whether it is held, whether it is on, and a
 * battery that drains while it is on and is refilled by Charge. Pickup and drop requests run on
 * the state authority, and Render hides the world model while the item is held.
 */
using Fusion;
using UnityEngine;
using UnityEngine.UIElements;

public class HeldEquipment : NetworkBehaviour
{
    [Networked] [SerializeField] public bool isHeld { get; set; }
    [SerializeField] private GameObject model;
    [SerializeField] private float maxOnTime = 40;
    [SerializeField] private EquipmentType equipmentType;

    [Networked] private float timer { get; set; }
    [Networked] [SerializeField] public bool turnedOn { get; set; }
    [Networked][SerializeField] public float BatteryLevel { get; private set; }

    public override void Spawned()
    {
        BatteryLevel = 1;
    }

    public void Charge()
    {
        timer = 0;
        BatteryLevel = 1;
    }

    public override void FixedUpdateNetwork()
    {
        if (turnedOn)
        {
            timer += Runner.DeltaTime;
        }
        
        if (timer > maxOnTime) 
        { 
            timer = maxOnTime;
        }

        // The battery is the fraction of on-time left. With maxOnTime 40 and 10 seconds on, it is
        // (40 − 10) / 40 = 0.75. Because of the clamp, it stops at 0.
        BatteryLevel = (maxOnTime - timer) / maxOnTime;
    }

    public void TurnOn()
    {
        if (HasStateAuthority) turnedOn = true;
    }

    public void TurnOff()
    {
        if (HasStateAuthority) turnedOn = false;
    }

    public EquipmentType GetEquipmentType()
    {
        return equipmentType;
    }

    [Rpc(Fusion.RpcSources.All, Fusion.RpcTargets.StateAuthority)]
    public void RPC_Pickup()
    {
        if (HasStateAuthority)
        {
            isHeld = true;
        }
    }

    [Rpc(Fusion.RpcSources.All, Fusion.RpcTargets.StateAuthority)]
    public void RPC_Drop()
    {
        if (HasStateAuthority)
        {
            turnedOn = false;
            isHeld = false;
        }
    }

    public void DROPSPECIAL()
    {
        isHeld = false;
    }

    public override void Render()
    {
        base.Render();

        model.SetActive(!isHeld);
    }
}
