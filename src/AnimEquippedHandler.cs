/*
 * Sets two animation rig weights each frame from whether the player is carrying something and has
 * the torch equipped, and shows the torch model only while it is equipped.
 */
using Fusion;
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class AnimEquippedHandler : MonoBehaviour
{
    [SerializeField] private Rig heldItemsRig;
    [SerializeField] private Rig carryingRig;

    [SerializeField] private GameObject torch;

    private PlayerCarry playerCarry;
    private PlayerMovement playerMovement;



    void Start()
    {
        // Both components are looked up on the same object, so Update expects them to exist.
        playerCarry = GetComponent<PlayerCarry>();
        playerMovement = GetComponent<PlayerMovement>();
    }

    void Update()
    {
        // The first two branches both mean carrying without the torch; the torch alone gives held
        // items only, and both together give both rigs full weight.
        if(!playerCarry.IsHoldingEquipment() && playerCarry.IsCarrying()){
            heldItemsRig.weight = 0;
            carryingRig.weight = 1;
        } else if (!playerMovement.TorchEquipped && playerCarry.IsCarrying()){
            heldItemsRig.weight = 0;
            carryingRig.weight = 1;
        } else if (playerMovement.TorchEquipped && !playerCarry.IsCarrying()) {
            heldItemsRig.weight = 1;
            carryingRig.weight = 0;
        } else if (playerMovement.TorchEquipped && playerCarry.IsCarrying()) {
            heldItemsRig.weight = 1;
            carryingRig.weight = 1;
        }

        // Neither carrying nor torch matches no branch above, so this check zeroes both weights.
        if (!playerCarry.IsCarrying() && !playerMovement.TorchEquipped) {
            heldItemsRig.weight = 0;
            carryingRig.weight = 0;
        }


        torch.SetActive(playerMovement.TorchEquipped);
    }
}
