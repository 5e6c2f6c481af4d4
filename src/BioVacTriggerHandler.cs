/*
 * Runs a timed, three-roll capture of a possessed prop while it stays inside the bio-vac trigger.
 * OnTriggerEnter locks the possessed prop and starts the sequence. Update fills the progress bar
 * over six seconds and, at each third, starts a coroutine that flashes the lights for two seconds
 * and then rolls a chance. Three successful rolls capture the alien through AlienAI, while one
 * failure unlocks and unpossesses it; leaving the trigger or disabling the component abandons the
 * attempt. Flags set during contact decide which message OnDisable sends through the
 * BioVacHandler.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UIElements;

public class BioVacTriggerHandler : MonoBehaviour
{
    private PropState alienProp;
    private BioVacHandler bioVacHandler;
    /// <summary>
    /// Seconds of filling in the current sequence. It does not advance while a roll is in progress,
    /// so each two-second flash adds to the total time.
    /// </summary>
    private float time = 0;
    private int captureAttempts = 3;
    private bool isCapturing = false;
    private int currentAttempt = 0;
    /// <summary>
    /// True from the start of a roll until that roll succeeds; while it is set, Update neither
    /// fills the bar nor starts another roll.
    /// </summary>
    private bool rolling = false;
    private bool didEscape = false;
    /// <summary>
    /// Set by contact with any PropState, possessed or not, and read by OnDisable to choose its
    /// message.
    /// </summary>
    private bool didTouchProp = false;


    public bool IsCapturing { get { return isCapturing; } }
    public bool IsCaptured { get { return AlienAI.IsCaptured; } }

    private void Start()
    {
        // get bio vac handler
        bioVacHandler = transform.parent.parent.GetComponent<BioVacHandler>();
    }

    private void OnTriggerEnter(Collider other)
    {
        if (IsCaptured) return;

        PropState prop = other.GetComponent<PropState>();

        if (prop != null)
        {
            didTouchProp = true;
        }

        // The isCapturing check stops a second possessed contact from restarting a sequence
        // already under way.
        if (prop != null && prop.IsPossessed() && !isCapturing)
        {
            Debug.Log("Touching alien");
            alienProp = prop;
            alienProp.LockAlien();

            StartCaptureSequence();
        }
    }

    private void OnEnable()
    {
        if (IsCaptured)
        {
            // When the alien is already captured, re-enabling shows a full bar instead of partial
            // progress.
            bioVacHandler.SetSuccProgress(1, false);
        }
    }

    private void Update()
    {
        if (IsCaptured) return;

        if (isCapturing && !rolling && currentAttempt < captureAttempts)
        {
            time += Time.deltaTime;
            // Six seconds fills the bar. For example, after 2 s the fill is about 0.333, just past
            // the first threshold of 0.33.
            float fill = time / 6;
            bioVacHandler.SetSuccProgress(fill, false);

            // Check if we've reached the next threshold for a roll
            if (fill >= GetProgressThresholdForAttempt())
            {
                bioVacHandler.SetSuccProgress(fill, true);
                // The coroutine sets rolling before its first yield, so Update does not start a
                // second roll on the next frame.
                StartCoroutine(RollForCaptureAtAttempt());
            }
        }
    }

    private void StartCaptureSequence()
    {
        // A roll still waiting on its flash from an earlier contact is dropped.
        StopAllCoroutines();
        isCapturing = true;
        time = 0;
        currentAttempt = 0;
        rolling = false;
    }

    private IEnumerator RollForCaptureAtAttempt()
    {
        rolling = true;

        yield return FlashLightForCurrentAttempt();

        // Contact may have ended during the two-second flash. The roll is then dropped, and
        // rolling stays set until StartCaptureSequence clears it.
        if (!isCapturing || alienProp == null)
        {
            yield break;
        }

        // Success chances are 0.7, 0.5 and then 0.9, so all three succeed with probability 0.7 ×
        // 0.5 × 0.9 = 0.315.
        if (RollForCapture(currentAttempt))
        {
            Debug.Log($"Capture attempt {currentAttempt + 1} successful, progressing...");
            currentAttempt++;
            rolling = false;

            // If this was the final attempt, capture the alien
            if (currentAttempt >= captureAttempts)
            {
                CaptureAlien();
            }
        }
        else
        {
            Debug.Log("Capture failed, alien goes free!");
            AlienEscapes();
            yield break;
        }
    }

    private float GetProgressThresholdForAttempt()
    {
        // Each capture attempt happens when the bio-vac is 1/3 full
        switch (currentAttempt)
        {
            case 0: return 0.33f;
            case 1: return 0.66f;
            case 2: return 1.0f;
            // Update only rolls while currentAttempt is below captureAttempts (3), so it reaches
            // only the cases 0 to 2.
            default: return 1.0f;
        }
    }

    private bool RollForCapture(int attempt)
    {
        float baseChance = 0f;

        // Different capture probabilities for different attempts
        switch (attempt)
        {
            case 0: baseChance = 0.7f; break;
            case 1: baseChance = 0.5f; break;
            case 2: baseChance = 0.9f; break;
        }

        float rollResult = Random.value;
        Debug.Log($"ROLLING {rollResult} less than {baseChance}?");
        return rollResult < baseChance;
    }

    private IEnumerator FlashLightForCurrentAttempt()
    {
        Color flashColor = Color.white;

        // Different colors for different attempts
        switch (currentAttempt)
        {
            case 0: flashColor = Color.blue; break;
            case 1: flashColor = Color.blue; break;
            case 2: flashColor = Color.green; break;
        }

        BioVacLights.StartFlashing(flashColor, 3, 0.33f, 0.05f, 0.33f + currentAttempt * 0.33f);
        yield return new WaitForSeconds(2);
    }

    private void CaptureAlien()
    {
        MenuManager.Instance.ShowSpecimenCaptured = true;
        AlienAI.Capture();
        alienProp = null;
        isCapturing = false;
        time = 0;

        // The bar stays full, and from now on Update and the trigger handlers return early because
        // IsCaptured is true.
        bioVacHandler.SetSuccProgress(1f, false);
    }

    private void AlienEscapes()
    {
        bioVacHandler.RPC_Message("SPECIMEN ESCAPED");

        // Marks the escape so that OnDisable adds neither of its own messages to the escape
        // message.
        didEscape = true;
        BioVacLights.StartFlashing(Color.red, 3, 0.33f, 0.05f, 1f);
        // The prop is unlocked before being unpossessed, which releases the lock taken in
        // OnTriggerEnter.
        alienProp.UnlockAlien();
        alienProp.Unpossess(false);
        alienProp = null;
        isCapturing = false;
        time = 0;

        bioVacHandler.SetSuccProgress(0, false);
    }

    private void OnTriggerExit(Collider other)
    {
        if (IsCaptured) return;

        PropState prop = other.GetComponent<PropState>();

        // Only the prop being captured, while still possessed, ends the sequence. The bar value is
        // left as it is, and a pending roll is dropped by its check after the flash.
        if (prop != null && prop == alienProp && alienProp.IsPossessed())
        {
            Debug.Log("Stop touching alien");
            alienProp.UnlockAlien();
            alienProp = null;
            isCapturing = false;
            time = 0;
        }
    }

    private void OnDisable()
    {
        if (IsCaptured) return;

        // If no prop was touched since the last disable, one message is sent; if a prop was
        // touched but none is held, the other is sent. An escape suppresses both.
        if (alienProp == null && !didEscape && !didTouchProp)
        {
            bioVacHandler.RPC_Message("NO CASE DETECTED");
        }

        if (alienProp == null && !didEscape && didTouchProp)
        {
            bioVacHandler.RPC_Message("NO SPECIMEN IN CASE");
        }

        // Cleared on every disable so that each use reports its messages afresh.
        didEscape = false;
        didTouchProp = false;

        if (alienProp != null)
        {
            if (!IsCaptured) alienProp.UnlockAlien();
            isCapturing = false;
            alienProp = null;
            time = 0;
        }
    }
}
