using UnityEngine;
using Fusion;

/// <summary>
/// Plays a random warning clip on every peer by syncing a value that gives the chosen index.
/// </summary>
public class WarningNoises : NetworkBehaviour
{
    [SerializeField] AudioClip[] audioClips;
    [Networked] public int audioClip { get; set; }
    AudioSource audioSource;
    ChangeDetector _changeDetector;

    /// <summary>
    /// Holds the latest spawned instance; PlayWarningNoise needs one to exist.
    /// </summary>
    static WarningNoises current;

    public override void Spawned()
    {
        current = this;
        audioClip = 0;
        audioSource = GetComponent<AudioSource>();
        _changeDetector = GetChangeDetector(ChangeDetector.Source.SimulationState);
    }

    public static void PlayWarningNoise()
    {
        // The value always grows, so picking the same clip as before is still a change that every
        // peer detects; Render takes it modulo the clip count.
        if(current.HasStateAuthority)
            current.audioClip = (current.audioClip / current.audioClips.Length + 1) * current.audioClips.Length + Random.Range(0, current.audioClips.Length);
    }

    public override void Render()
    {
        foreach (var changedProperty in _changeDetector.DetectChanges(this))
        {
            if (changedProperty == nameof(audioClip))
            {
                Debug.Log("detecting changes is hidden" + audioClip.ToString());
                audioSource.clip = audioClips[audioClip % audioClips.Length];
                audioSource.Play();
            }
        }
    }
}
