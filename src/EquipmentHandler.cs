/*
 * Network calls for equipment. Any client can ask the state authority to switch a held item on or
 * off, and the state authority sends a red on-screen message to the input authority.
 */
using Fusion;
using UnityEngine;

public class EquipmentHandler : NetworkBehaviour
{
    protected ChangeDetector _changeDetector;

    [Rpc(Fusion.RpcSources.All, Fusion.RpcTargets.StateAuthority)]
    public virtual void RPC_Activate(HeldEquipment heldEquipment)
    {
        heldEquipment.TurnOn();
    }

    [Rpc(Fusion.RpcSources.All, Fusion.RpcTargets.StateAuthority)]
    public virtual void RPC_Deactivate(HeldEquipment heldEquipment)
    {
        heldEquipment.TurnOff();
    }

    [Rpc(Fusion.RpcSources.StateAuthority, Fusion.RpcTargets.InputAuthority)]
    public void RPC_Message(string msg)
    {
        MessageHandler.EnqueueMessage(msg, 2, Color.red, true);
    }
}
