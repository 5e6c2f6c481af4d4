/*
 * Any peer can switch the shared music flag through RequestMusic, which sends an RPC to the state
 * authority. Every peer's Render then plays or stops its AudioSource when the flag changes.
 * Spawned must have run first so that the static instance is set.
 */
using UnityEngine;
using Fusion;
public class MusicManager : NetworkBehaviour
{
  [Networked]
  public bool isPlaying { get; set; }
  AudioSource audioSource;
  ChangeDetector _changeDetector;
  static MusicManager current;

  public override void Spawned()
  {
    current = this;
    isPlaying = false;
    audioSource = GetComponent<AudioSource>();
    _changeDetector = GetChangeDetector(ChangeDetector.Source.SimulationState);
  }

  public static void RequestMusic(bool state)
  {
    current.RPC_PlayMusic(state);
  }

  [Rpc(sources: RpcSources.All, targets: RpcTargets.StateAuthority)]
  void RPC_PlayMusic(bool state)
  {
    isPlaying = state;
  }

  public override void Render()
  {
    foreach (var change in _changeDetector.DetectChanges(this))
    {
      switch (change)
      {
        case nameof(isPlaying):
          if (isPlaying)
          {
            audioSource.Play();
          }
          else
          {
            audioSource.Stop();
          }
          break;
      }
    }
  }
}
