/*
 * Destroys this GameObject when its network object is despawned.
 */
using UnityEngine;
using Fusion;

public class TorchPickup : NetworkBehaviour
{
    public override void Despawned(NetworkRunner runner, bool hasState)
    {
        Destroy(gameObject);
    }

}
