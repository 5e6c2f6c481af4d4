/*
 * Shows the specimen-captured panel on every peer once the networked flag turns true. On the
 * state-authority peer it also unlocks and shows the cursor, and only that peer ever sees the
 * play-again button.
 */
using Fusion;

using UnityEngine;

public class MenuManager : NetworkBehaviour
{
  [SerializeField] GameObject specimenCaptured;

  [Networked]
  public bool ShowSpecimenCaptured { get; set; }

  public static MenuManager Instance;
  [SerializeField] GameObject playAgainButton;

  private ChangeDetector _changeDetector;

  public override void Spawned()
  {
    Instance = this;
    ShowSpecimenCaptured = false;
    playAgainButton.SetActive(HasStateAuthority);
    _changeDetector = GetChangeDetector(ChangeDetector.Source.SimulationState);
  }

  public override void Render()
  {
    foreach (var change in _changeDetector.DetectChanges(this))
    {
      switch (change)
      {
        case nameof(ShowSpecimenCaptured):
          // Only a change to true is acted on, so setting the flag back to false leaves the panel
          // showing.
          if (ShowSpecimenCaptured)
          {
            specimenCaptured.gameObject.SetActive(true);
            if (HasStateAuthority)
            {
              Cursor.visible = true;
              Cursor.lockState = CursorLockMode.None;
            }
          }
          break;
      }
    }
  }

}
