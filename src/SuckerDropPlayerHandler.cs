/*
 * Lets players free a held player by shining a flashlight at the sucker. Each tick while someone
 * is held, every player within range with the flash on who is looking at this object adds the tick
 * time to a networked timer. Past dropTime, the player is dropped and the state authority starts
 * the enter trigger's cooldown. With nobody looking, the timer drains toward zero. Render drives
 * the particles and burn sound from someoneIsLooking.
 */
using Fusion;
using UnityEngine;

public class SuckerDropPlayerHandler : NetworkBehaviour
{
    [SerializeField] private float dropTime = 5;
    [SerializeField] SuckerHandler suckerHandler;

    [SerializeField] float range;
    [SerializeField] OnPlayerEnterSucker onEnterSucker;

    [Networked] public bool someoneIsLooking { get; set; }
    [SerializeField] ParticleSystem someoneLookingParticles;
    [SerializeField] ParticleSystem dropPlayerParticles;
    [SerializeField] AudioSource burnSound;
    [Networked, SerializeField] public float time { get; set; }

    private ChangeDetector _changeDetector;

    public override void Spawned()
    {
        time = 0;
        someoneIsLooking = false;
        _changeDetector = GetChangeDetector(ChangeDetector.Source.SimulationState);
    }

    public override void FixedUpdateNetwork()
    {
        if (!suckerHandler.IsHoldingPlayer())
        {
            // Resetting here means each new hold starts from a zero timer.
            time = 0;
            someoneIsLooking = false;
            return;
        }

        someoneIsLooking = false;
        foreach(PlayerMovement p in BasicSpawner.Instance.GetPlayerMovers())
        {
            float dist = (p.transform.position - transform.position).magnitude;
            if(dist < range)
            {
                if(p.FlashIsOn && p.IsLookingAt(transform))
                {
                    someoneIsLooking = true;
                    // Each looking player adds a tick, so two players together reach a dropTime of
                    // 5 in 2.5 seconds.
                    time += Runner.DeltaTime;
                }
            }
        }

        if (time > dropTime)
        {
            suckerHandler.DropPlayer();
            someoneIsLooking = false;
            if(HasStateAuthority)
                onEnterSucker.Cooldown();
        }

        if (!someoneIsLooking)
        {
            // The timer drains at the same rate it fills, so 3 seconds of looking takes 3 seconds
            // of no looking to undo.
            time -= Runner.DeltaTime;
            time = Mathf.Max(0, time);
        }
    }

    public override void Render()
    {
        if(someoneIsLooking && !someoneLookingParticles.isPlaying)
            someoneLookingParticles.Play();
        else if(!someoneIsLooking && someoneLookingParticles.isPlaying)
            someoneLookingParticles.Stop();

        if (someoneIsLooking && !burnSound.isPlaying)
            burnSound.Play();
        else if (!someoneIsLooking && burnSound.isPlaying)
            burnSound.Stop();

        foreach (var changedProperty in _changeDetector.DetectChanges(this))
        {
            if(changedProperty == nameof(someoneIsLooking))
            {
                // This fires whenever looking goes from true to false, which includes right after
                // a drop and whenever everyone looks away.
                if (!someoneIsLooking)
                    dropPlayerParticles.Play();
            }
        }
    }
}
