/*
 * Lets a fully dead player watch others. Fire cycles the networked playerToFollow through the
 * spawner with a growing index. In LateUpdate the state authority picks the nearest player when
 * none is set, and the input authority places the main camera one unit above the chosen player
 * with that player's rotation.
 */
using Fusion;
using Fusion.Addons.SimpleKCC;
using Starter.Shooter;
using System.Collections.Generic;
using UnityEngine;

public class PlayerSpectate : NetworkBehaviour
{
    private PlayerMovement playerMovement;

    /// <summary>
    /// Networked, so the choice made during simulation reaches the client that moves the camera.
    /// </summary>
    [Networked]
    NetworkObject playerToFollow { get; set; }
    public PlayerInput Input;

    /// <summary>
    /// Increases by one each time Fire selects the next player.
    /// </summary>
    int currentlySelectedPlayer = 0;

    public override void Spawned ()
    {
        playerMovement = GetComponent<PlayerMovement>();
    }

    public override void FixedUpdateNetwork()
    {
        // Spectating input is read only once PlayerMovement reports the player fully dead.
        if(playerMovement.IsFullyDead() == false) return;
        GameplayInput input = GetInput<GameplayInput>().GetValueOrDefault();
        ProcessInput(input, Input.PreviousButtons);
    }

    void ProcessInput(GameplayInput input, NetworkButtons previousButtons) {
        if(input.Buttons.WasPressed(previousButtons,EInputButton.Fire))
        {
            playerToFollow = BasicSpawner.Instance.GetNextPlayer(currentlySelectedPlayer);
            currentlySelectedPlayer++;
        }
    }

    void LateUpdate() {
        if(playerMovement.IsFullyDead() == false) return;

        // A default target is assigned only when none has been chosen yet.
        if(HasStateAuthority && playerMovement.IsDead == true && playerToFollow == null) {
            playerToFollow = BasicSpawner.Instance.GetNearestPlayer(transform.position, true).GetComponent<NetworkObject>(); 
        }

        // Only the controlling client moves its camera, and only once a target exists.
        if(HasInputAuthority && playerToFollow != null) {
            Camera.main.transform.SetPositionAndRotation(playerToFollow.transform.position + Vector3.up, playerToFollow.transform.rotation);
        }
    }
}
