/*
 * Runs a networked first-person player. FixedUpdateNetwork reads each tick's GameplayInput and
 * passes it to ProcessInput, which turns the body and hand, moves and sprints, toggles the torch,
 * and routes the interact button to PlayerCarry, doors, torch pickup or reviving another player.
 * LateUpdate handles per-frame presentation: footstep audio, torch light and flicker, battery
 * drain on the state authority, and animator blending. For the local player it also places the
 * camera, refreshes the prompt text and runs the sprint-driven alien anger timer. Kill sets IsDead
 * and RPC_Respawn sets marked, so a player can be revived once and a second death leaves them
 * fully dead. Render turns changes in IsDead into Die and Live animator triggers.
 */
using System.Collections.Generic;
using UnityEngine;
using Fusion;
using Fusion.Addons.SimpleKCC;
using Starter.Shooter;
using System.Linq;

public class PlayerMovement : NetworkBehaviour
{
    // Player movement variables
    public float speed = 5f;
    /// <summary>
    /// Walking max speed; StopSprinting restores the controller to this value, and LateUpdate
    /// compares against it to pick the footstep sound.
    /// </summary>
    public float walkSpeed = 5f; // Actual speed, will be transformed when sprinting
    public float sprintSpeed = 8f;

    // Camera movement variables
    [Range(0.1f, 9f)][SerializeField] float sensitivity = 2f;
    /// <summary>
    /// Not read by the code shown here.
    /// </summary>
    [Range(0f, 90f)][SerializeField] float yRotationLimit = 88f;

    [SerializeField] private GameObject player;
    private MoveTowardTransform moveTowardTransform;
    [SerializeField] public GameObject handObject;

    /// <summary>
    /// Seconds of sprinting that provoke the alien; rerolled from alienAngerRange whenever the
    /// player is not sprinting.
    /// </summary>
    private float alienAngerTime = 5;
    [SerializeField] private Vector2 alienAngerRange = new Vector2(3, 10);

    // Simulating a torch battery that drains while the light is on
    private float maxTorchTime = 100;
    /// <summary>
    /// Seconds of torch use so far, counting up from 0; the light cuts out once it reaches
    /// maxTorchTime.
    /// </summary>
    [Networked]
    float torchTimer { get; set; }
    private Light torchLight;
    private RandomFlicker torchFlicker;

    public Transform cameraTransform;

    [Networked]
    public bool flashLightOn { get; set; }
    public bool FlashIsOn => flashLightOn;
    public PlayerInput Input;

    private const string RUNNING_SPEED = "RunningSpeed";
    private Animator animator;
    /// <summary>
    /// Set only through Kill on the state authority and cleared by RPC_Respawn.
    /// </summary>
    [field: SerializeField][Networked]
    public bool IsDead { get; set; }

    [SerializeField] AudioSource runSource;
    [SerializeField] AudioSource sprintSource;

    public override void Spawned ()
    {
        moveTowardTransform = GetComponent<MoveTowardTransform>();
        torchLight = handObject.GetComponent<Light>();
        torchFlicker = handObject.GetComponent<RandomFlicker>();

        Debug.Log("Being called teehee");
        MainMenu.Instance.DisableSpectatePrompt();

        // Starts with a full battery and the light off; torchEquipped keeps its default of false
        // until a torch is picked up.
        torchTimer = 0f;
        flashLightOn = false;

        networkCharacter = GetComponent<NetworkCharacterController>();
        carry = GetComponent<PlayerCarry>();

        animator = GetComponentInChildren<Animator>();
        
        // A client that controls this player without holding state authority cannot restart the
        // game.
        if(!HasStateAuthority && HasInputAuthority)
        {
            MainMenu.Instance.DisableRestart();
        }

        if(HasInputAuthority)
        {
            // Hides the local player's own model from its camera
            player.SetActive(false);

            // Registers only the locally controlled player as the camera target.
            CameraFollower.SetPlayer(this);
        }
    }

    public override void FixedUpdateNetwork()
    {
        // When this tick has no input, the zeroed default is used, so no movement and no button
        // edges occur.
        GameplayInput input = GetInput<GameplayInput>().GetValueOrDefault();
        // PreviousButtons lets WasPressed and WasReleased fire only on the tick the button state
        // changes.
        ProcessInput(input, Input.PreviousButtons);
    }

    /// <summary>
    /// Seconds of sprinting counted toward alienAngerTime; it decays while the sprint conditions
    /// are not met.
    /// </summary>
    private float sprintTime = 0f;

    /// <summary>
    /// Set when a player is revived; a marked player cannot be revived again, and dying while
    /// marked makes IsFullyDead true.
    /// </summary>
    [Networked]
    public bool marked { get; set; }

    [field: SerializeField][Networked]
    public bool Hidden { get; set; }

    [SerializeField] GameObject respawnerBox;

    /// <summary>
    /// Ensures the local player sees the running warning only once per spawned instance.
    /// </summary>
    private bool hasPlayedRunningMsg = false;

    public bool isSprinting;
    public NetworkCharacterController networkCharacter;

    private void StartSprinting()
    {
        isSprinting = true;
        // Sprinting works by raising the controller's max speed, not by scaling the move vector.
        networkCharacter.maxSpeed = sprintSpeed;

        if(HasInputAuthority && !hasPlayedRunningMsg) 
        {
            hasPlayedRunningMsg = true;
            MessageHandler.EnqueueMessage("RUNNING IS DANGEROUS", 2, Color.red, true);
        }
    }

    public void Kill() {
        if(HasStateAuthority) {
            // Repeated calls do nothing, so the spawner's all-dead check runs once per death.
            if(IsDead) return;
            IsDead = true;

            // Only a player who was already revived loses their first-person equipment.
            if(marked && HasInputAuthority) FirstPersonEquipment.UnequipAll();

            BasicSpawner.Instance.CheckIfAllPlayersAreDead();
        }
    } 

    private void StopSprinting()
    {
        isSprinting = false;
        networkCharacter.maxSpeed = walkSpeed;
    }

    private PlayerCarry carry;

    public bool IsLookingAt(Transform otherTransform) {
        // Casts from 1.1 units above the feet along the hand's facing, up to 20 units, on
        // propLayer only. It returns true only when the first prop hit is the given transform, so
        // a nearer prop blocks the check.
        if(Physics.Raycast(new Ray(transform.position + Vector3.up * 1.1f, handObject.transform.forward), out RaycastHit hit, 20, propLayer)) {
            return otherTransform == hit.transform;
        }

        return false;
    }

    /// <summary>
    /// Becomes true when a torch is picked up; the flashlight, its drain and ChargeTorch all depend
    /// on it.
    /// </summary>
    [Networked]
    bool torchEquipped { get; set; }

    [SerializeField] private AudioSource torchClick;

    private void ToggleFlashlight() {
        // Without a torch, the toggle does nothing and no click plays.
        if(!torchEquipped) return;

        flashLightOn = !flashLightOn;
        if(HasInputAuthority) torchClick.Play();

        // Turning an empty torch on gives it one last second: with maxTorchTime 100 the timer goes
        // to 99, and LateUpdate's drain disables the light again after about one second.
        if(flashLightOn && torchTimer >= maxTorchTime) {
            torchTimer = maxTorchTime - 1;
        }
    }

    public bool HasObjectToFollow() {
        return moveTowardTransform.HasObjectToFollow();
    }

    bool hasItem = false;
    [SerializeField] private LayerMask propLayer, playerLayer;
    private void ProcessInput(GameplayInput input, NetworkButtons previousButtons) 
    {
        // A dead player stops sprinting, drops whatever is carried and stands still; look rotation
        // is skipped as well.
        if(IsDead == true) 
        {
            StopSprinting();
            carry.RequestDrop();
            networkCharacter.Move(Vector3.zero);
            return;
        }

        // Yaw turns the whole body while pitch turns only the hand object. The camera, ray casts
        // and torch all follow the hand object.
        networkCharacter.SetRotation(Quaternion.Euler(0, input.LookRotation.y, 0));
        handObject.transform.localRotation = Quaternion.Euler(input.LookRotation.x, 0, 0);

        // While MoveTowardTransform has a target, look still applies but movement, interaction and
        // the torch are disabled.
        if(moveTowardTransform.HasObjectToFollow()) {
            StopSprinting();
            flashLightOn = false;
            return;
        }

        Vector3 moveVector = input.MoveDirection;
        Vector3 forward = transform.forward;
        forward.y = 0;
        // The input is mapped onto the body's axes and normalized, so diagonal input such as (1,1)
        // moves no faster than a single axis.
        Vector3 moveDirection = ((forward * moveVector.y) + (transform.right * moveVector.x)).normalized;

        if(input.Buttons.WasPressed(previousButtons,EInputButton.Run))
        {
            StartSprinting();
        }
        if(input.Buttons.WasReleased(previousButtons,EInputButton.Run))
        {
            StopSprinting();
        }

        // The Jump button toggles the flashlight.
        if(input.Buttons.WasPressed(previousButtons, EInputButton.Jump)) ToggleFlashlight();
        
        // Handle character control
        networkCharacter.Move(moveDirection * Runner.DeltaTime);

        // Fire only works when the carried object is equipment.
        if(input.Buttons.WasPressed(previousButtons, EInputButton.Fire) && carry.IsHoldingEquipment()) 
        {
            carry.ActivateEquipment();
        }

        // Handle interacting with objects
        if(input.Buttons.WasPressed(previousButtons, EInputButton.Interact)) 
        {
            // Interact drops the current object if one is held; otherwise it tries to pick
            // something up. Equipment is deactivated before it is dropped.
            if(carry.IsCarrying()) 
            {
                if(carry.IsHoldingEquipment()) {
                    carry.DeactivateEquipment();
                }
                carry.RequestDrop();
            }
            else 
            {
                TryPickup();
            }
        }


        Debug.DrawLine(transform.position + Vector3.up, transform.position + Vector3.up + handObject.transform.forward * 2);
    }

    /// <summary>
    /// Resolves an interaction in order: a torch is taken and despawned, a door is toggled, any
    /// other networked prop is requested through PlayerCarry. If no prop is hit, a revive of a
    /// downed player is tried.
    /// </summary>
    private void TryPickup() {
        Ray ray = new Ray(transform.position + Vector3.up * 1.1f, handObject.transform.forward);
        NetworkObject worldObject;

        // Only 1.33 units of reach. SpawnZone hits are ignored and fall through to the
        // player-layer check.
        if(Physics.Raycast(ray, out RaycastHit hit, 1.33f, propLayer) && hit.transform.tag != "SpawnZone") {
            Debug.Log("Attempting interact object " + hit.collider.name);
            
            if(hit.transform.tag == "Torch") {
                // A second torch is not taken while one is already equipped.
                if(torchEquipped) return;
                if(HasInputAuthority) FirstPersonEquipment.EquipTorch();
                if(HasInputAuthority) MessageHandler.EnqueueMessage("Flashlight (F)", 2f, color: Color.white);
                torchEquipped = true;
                // The world torch is despawned because equipping it replaces it with the
                // first-person model.
                Runner.Despawn(hit.transform.GetComponent<NetworkObject>());
                return;
            }
            // Doors are toggled on the OpenCloseDoor of the hit object's parent, not the hit
            // object itself.
            if(hit.transform.tag == "Door") {
                OpenCloseDoor door = hit.transform.parent.GetComponent<OpenCloseDoor>();
                door.doorOpen = !door.doorOpen;
                return;
            }

            if((worldObject = hit.collider.GetComponent<NetworkObject>()) != null) {
                Debug.Log("Trying to pickup network obj " + worldObject.name);
                carry.RequestPickup(worldObject, GetComponent<NetworkObject>());
            }else {
                return;
            }
        }else if (Physics.Raycast(ray, out hit, 1.33f, playerLayer)) {
            // The Respawn-tagged box belongs to the downed player's hierarchy, so the
            // PlayerMovement is found on its parent.
            if(hit.transform.tag == "Respawn"){
                PlayerMovement playerMovement = hit.transform.parent.GetComponent<PlayerMovement>();
                // Players who were already revived once are not revived again.
                if(playerMovement.marked == false) playerMovement.RPC_Respawn();
            }
        }
    }

    /// <summary>
    /// Resets the drain counter to a full battery, but only when a torch is equipped;
    /// ChargeTorchNoMsg resets it without that check or the message.
    /// </summary>
    public void ChargeTorch() {
        if(!torchEquipped) return;

        torchTimer = 0f;
        if(HasInputAuthority) MessageHandler.EnqueueMessage("BATTERIES ARE CHARGED", 1.5f, color: Color.white);
    }

    public void ChargeTorchNoMsg() {
        torchTimer = 0f;
    }

    public bool TorchEquipped => torchEquipped;

    /// <summary>
    /// Mirrors TryPickup's choice of target so the prompt matches what Interact would do. It also
    /// hides the prompt while carrying, for Sucker-tagged props, and for equipment that is already
    /// held.
    /// </summary>
    private void ShowInteractablePopup() {
        Ray ray = new Ray(transform.position + Vector3.up * 1.1f, handObject.transform.forward);

        if(!carry.IsCarrying() && Physics.Raycast(ray, out RaycastHit hit, 1.33f, propLayer) && hit.transform.tag != "SpawnZone" && hit.transform.tag != "Sucker") 
        {
            if(hit.transform.tag == "Torch" && torchEquipped) {
                PromptHandler.SetText("");
                return;
            }else if(hit.transform.tag == "Door") {
                if(hit.transform.parent.GetComponent<OpenCloseDoor>().doorOpen) {
                    PromptHandler.SetText("Close (E)");
                }else{
                    PromptHandler.SetText("Open (E)");
                }
                return;
            }else if(hit.transform.GetComponent<HeldEquipment>() != null && hit.transform.GetComponent<HeldEquipment>().isHeld) {
                // Equipment that is already in someone's hand offers no pickup prompt.
                PromptHandler.SetText("");
                return;
            }
            
            PromptHandler.SetText("Pickup (E)");
        }else if(Physics.Raycast(ray, out hit, 1.33f, playerLayer) && hit.transform.tag == "Respawn") {
            // Shows whether the downed player can still be revived.
            PlayerMovement playerMovement = hit.transform.parent.GetComponent<PlayerMovement>();
            if(playerMovement.marked) {
                PromptHandler.SetText("Dead");
            }else {
                PromptHandler.SetText("Revive (E)");
            }
        }else {
            PromptHandler.SetText("");
        }
    }

    /// <summary>
    /// Any client may request the revive; it runs on the state authority, which owns marked and
    /// IsDead.
    /// </summary>
    [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
    void RPC_Respawn() {
        Debug.Log("Respawning...");
        marked = true;
        IsDead = false;
    }

    public bool IsFullyDead() {
        return marked == true && IsDead == true;
    }

    /// <summary>
    /// Runs every frame on every peer. Shared visuals come first, and the early return further down
    /// limits the camera, prompt and alien logic to the local player.
    /// </summary>
    void LateUpdate() {
        // Velocity is converted to local space, so x is strafing and z is forward for the
        // animator.
        Vector3 velocity = transform.InverseTransformDirection(networkCharacter.Velocity);
        if(velocity.magnitude > 0 && !IsDead && !moveTowardTransform.HasObjectToFollow()) 
        {
            // The footstep source is chosen by comparing maxSpeed exactly against sprintSpeed and
            // walkSpeed, as set by StartSprinting and StopSprinting.
            if(networkCharacter.maxSpeed == sprintSpeed && !sprintSource.isPlaying)
            {
                runSource.Stop();
                sprintSource.Play();
            }
            if(networkCharacter.maxSpeed == walkSpeed && runSource.isPlaying == false)
            {
                sprintSource.Stop();
                runSource.Play();
            }
        }else {
            runSource.Stop();
            sprintSource.Stop();
        }
    

        // The light shows only when the torch is switched on, has battery left and is equipped.
        torchLight.enabled = flashLightOn && torchTimer < maxTorchTime && torchEquipped;
        if(torchEquipped) {
            // With maxTorchTime 100, flicker runs while the timer is between 50 and 51, between 75
            // and 77, and above 87.5. The narrow windows keep the flicker sound from repeating.
            torchFlicker.enabled = (flashLightOn && 
                ((torchTimer > maxTorchTime / 2 && torchTimer < maxTorchTime / 2 + 1) || // Prevent sound spam
                    (torchTimer > maxTorchTime - (maxTorchTime / 8))) ||
                    (flashLightOn && 
                    (torchTimer > maxTorchTime / 2 + (maxTorchTime / 4) && torchTimer < maxTorchTime / 2 + (maxTorchTime / 4) + 2) // Prevent sound spam
                    )
                );
        }

        // Drain uses frame time on the state authority only; the networked timer carries the
        // result to the other peers.
        if(HasStateAuthority && flashLightOn && torchEquipped) {
            torchTimer += Time.deltaTime;
        }

        animator.SetFloat("Strafe", velocity.x);
        animator.SetFloat("Run", velocity.z);

        // Other players see the revive box of a dead player. The local player never sees their
        // own.
        if (!HasInputAuthority && IsDead)
        {
            respawnerBox.SetActive(true);
        } else {
            respawnerBox.SetActive(false);
        }

        if(!HasInputAuthority)
        {
            return;
        }

        // The prompt is cleared each frame so ShowInteractablePopup only has to set it when
        // something is targeted.
        PromptHandler.SetText(""); // Clear hover text every frame
        
        // Eye height is 1.1 units alive and 0.2 dead. While carrying a non-equipment object, it is
        // scaled by the bob factor: a factor of 1.05 gives 1.155.
        Camera.main.transform.SetPositionAndRotation(transform.position + Vector3.up * (carry.IsCarrying() && !carry.IsHoldingEquipment() ? GetBobAmount() : 1) * (IsDead ? 0.2f : 1.1f), handObject.transform.rotation);
        ShowInteractablePopup();
        // Dead players keep the camera and prompt but do not feed the alien anger timer.
        if(IsDead) return;

        // While the alien is hiding and the player sprints, run the anger timer
        // When the player has been sprinting for longer than alienAngerTime, the alien starts chasing
        if(isSprinting && AlienAI.IsHiding() && transform.position.z >= -5) 
        {
            // Accumulates only while sprinting, while the alien is hiding, and at z of -5 or more.
            sprintTime += Time.deltaTime;

            if(sprintTime > alienAngerTime) 
            {
                if(HasInputAuthority) {
                    MessageHandler.EnqueueMessage("RUN", 1f, Color.red, true);
                }

                // After the chase is triggered the counter resets, so continued sprinting can
                // trigger it again after the next threshold.
                AlienAI.RPC_ChasePlayer(Runner);

                sprintTime = 0;
            }
        }else
        {
            // The counter decays frame by frame until it drops below zero. Each such frame rerolls
            // the threshold, by default between 3 and 10 seconds.
            if(sprintTime >= 0) {
                sprintTime -= Time.deltaTime;
                alienAngerTime = UnityEngine.Random.Range(alienAngerRange.x, alienAngerRange.y);
            }
        }
    }

    public float bobSpeed = 5;
    public float bobAmount = 0.05f;
    private float timer;
    /// <summary>
    /// Returns a multiplier for camera height that oscillates between 1 - bobAmount and 1 +
    /// bobAmount, 0.95 to 1.05 by default. It is driven by a phase that advances only while
    /// grounded and moving faster than 0.1.
    /// </summary>
    private float GetBobAmount() 
    {
        // The value comes from the phase before this frame's advance.
        float amount = 1 + Mathf.Sin(timer) * bobAmount;

        if(networkCharacter.Velocity.magnitude > 0.1f && networkCharacter.Grounded) {
            // Sprinting doubles the bob frequency.
            timer += Time.deltaTime * bobSpeed * (isSprinting ? 2 : 1);
            return amount;
        }

        // Standing still or being airborne resets the phase, so the bob restarts from level
        // height.
        timer = 0;
        return 1f;
    }

    private bool wasDead = false;

    /// <summary>
    /// Compares IsDead with its value at the last render, so each death or revive fires its
    /// animator trigger once.
    /// </summary>
    public override void Render() {
        if(IsDead != wasDead && IsDead) {
            animator.SetTrigger("Die");
        }

        if(IsDead != wasDead && !IsDead) {
            animator.SetTrigger("Live");
        }

        // Spectate is offered only to the local player once they have been revived and then died
        // again.
        if(IsFullyDead() && HasInputAuthority) {
            MainMenu.Instance.ShowSpectatePrompt();
        }

        wasDead = IsDead;
    }
}
