/*
 * Drives a held proximity sensor that beeps faster as the alien gets closer. The owner asks the
 * state authority by RPC to switch the sensor on or off. The state authority toggles the equipment
 * and runs a loop that reads the battery, measures the distance to the alien and pulses the
 * networked makeBeep flag. Every client turns that flag into a beep and a flash in Render.
 */
using Fusion;
using System.Collections;
using UnityEngine;
using UnityEngine.TextCore;

public class ProximitySensorHandler : EquipmentHandler //Equipment Handler
{
    [Networked] HeldEquipment heldEquipment { get; set; }
    
    [Networked] public bool makeBeep { get; set; }

    [Networked, SerializeField] bool pressButton { get; set; }

    [SerializeField] private float slowestBeepRange = 20f;
    /// <summary>
    /// Extra distance added to both beep ranges while fewer than 60 percent of props are collected.
    /// </summary>
    [SerializeField] private float inaccuaryModifier = 10f;
    [SerializeField] private float fastestBeepRange = 5f;
    [SerializeField] private float slowestBeepSpeed = 1.5f;
    [SerializeField] private float fastestBeepSpeed = 0.2f;
    [SerializeField] private AudioSource beepSound;
    [SerializeField] private AudioSource switchSound;
    [SerializeField] private Material materialToFlash;
    [SerializeField] private BatteryLevelRender batteryLevelRender;

    private Transform alienTransform;
    /// <summary>
    /// Non-null only while the beep loop runs; RPC_Activate uses it to decide whether a press turns
    /// the sensor on or off.
    /// </summary>
    private Coroutine beepingCoroutine;

    public void PressButtonSound()
    {
        switchSound.Play();
    }


    public override void Spawned()
    {
        alienTransform = AlienAI.GetTransform();
        makeBeep = false;
        pressButton = false;
        //clean properties
        _changeDetector = GetChangeDetector(ChangeDetector.Source.SimulationState);


    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public override void RPC_Activate(HeldEquipment heldEquipment)
    {
        pressButton = true;
        Debug.Log("press button is now" + pressButton.ToString());

        if (HasStateAuthority)
        {
            this.heldEquipment = heldEquipment;

            //force set the rendered battery level since we only toggle isActive
            if (batteryLevelRender.isActiveAndEnabled)
                batteryLevelRender.SetBatteryLevel(heldEquipment.BatteryLevel);

            if (heldEquipment.BatteryLevel > 0f)
            {
                if (beepingCoroutine == null)
                {
                    heldEquipment.TurnOn();
                    beepingCoroutine = StartCoroutine(BeepingLogic());
                }
                else
                {
                    StopCoroutine(beepingCoroutine);
                    pressButton = false;
                    Debug.Log("press button is now" + pressButton.ToString());
                    beepingCoroutine = null;
                    heldEquipment.TurnOff();
                }
            }
            else
            {
                // With an empty battery the equipment is only switched off here; a running loop
                // ends itself once it reads the empty battery.
                heldEquipment.TurnOff();
                Debug.Log("Cannot activate. Battery is depleted.");
            }
        }
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public override void RPC_Deactivate(HeldEquipment heldEquipment)
    {
        pressButton = false;
        Debug.Log("press button is now" + pressButton.ToString());

        if (HasStateAuthority)
        {
            this.heldEquipment = heldEquipment;
            heldEquipment.TurnOff();
            if (beepingCoroutine != null)
            {
                StopCoroutine(beepingCoroutine);
                beepingCoroutine = null;
            }
        }
    }

    [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
    public void RPC_Drop()
    {
        heldEquipment = null;
    }

    float GetBeepInterval(float distance)
    {
        //Proportion props collected
        var proportion = PropManager.GetProportionPropsCollected();

        //Inaccuracy function
        var inaccuracyThreshold = 0.6f; // player has to gather 60% of all props for inaccuracy to not be counted
        // Below 60 percent collected, the penalty grows linearly: 30 percent collected gives (0.6
        // - 0.3) / 0.6 = 0.5, so the default modifier of 10 yields an inaccuracy of 5; at 60
        // percent or more it clamps to 0.
        var finalInaccuracyProportion = Mathf.Clamp01((inaccuracyThreshold - proportion) / inaccuracyThreshold);
        var inaccuracy = inaccuaryModifier * finalInaccuracyProportion;

        // Both ends of the range move out by the inaccuracy. With the defaults and an inaccuracy
        // of 5, the range is 10 to 25, so a distance of 17.5 gives t = 0.5 and an interval of 0.2
        // + 0.5 × 1.3 = 0.85 seconds; outside the range the interval clamps to 0.2 or 1.5.
        float t = Mathf.InverseLerp(fastestBeepRange + inaccuracy, slowestBeepRange + inaccuracy, distance);
        return Mathf.Lerp(fastestBeepSpeed, slowestBeepSpeed, t);
    }

    IEnumerator Beep(float beepInterval)
    {
        // Holding the flag true for the whole interval makes each beep produce one change to true
        // and one change to false for Render to detect.
        makeBeep = true;
        yield return new WaitForSeconds(beepInterval);
        makeBeep = false;
    }


    IEnumerator BeepingLogic()
    {
        while (true)
        {
            //Only show it for the local player. Other players won't have Ui
            if(HasInputAuthority) 
                FirstPersonEquipment.SetBatteryLevel(heldEquipment.BatteryLevel);

            if (batteryLevelRender.isActiveAndEnabled)
                batteryLevelRender.SetBatteryLevel(heldEquipment.BatteryLevel);

            // Depletion stops the loop through RPC_Deactivate, which also clears beepingCoroutine
            // so a later activation can start a new loop.
            if (heldEquipment.BatteryLevel <= 0f)
            {
                Debug.Log("Battery depleted. Deactivating proximity sensor.");
                RPC_Deactivate(heldEquipment);
                yield break;
            }

            float distance = Vector3.Distance(transform.position, alienTransform.position);
            float beepInterval = GetBeepInterval(distance);

            Debug.Log($"Distance is {distance}, beeping at {beepInterval}");
            // Waiting on Beep keeps the flag high for one interval, then the loop stays silent for
            // another, so a full cycle lasts twice the interval.
            yield return StartCoroutine(Beep(beepInterval));
            yield return new WaitForSeconds(beepInterval);
        }
    }

    public void Charge()
    {
        if (HasStateAuthority && heldEquipment != null)
        {
            heldEquipment.Charge();
        }
    }


    ChangeDetector _changeDetector;
    public override void Render()
    {

        // Only the owning client updates the first-person display; the LED lights only while the
        // equipment is on and still has charge.
        if(HasInputAuthority && heldEquipment != null)
        {
            //Toggle only the local led
            FirstPersonEquipment.ToggleLed(heldEquipment.turnedOn && heldEquipment.BatteryLevel > 0);
            FirstPersonEquipment.SetBatteryLevel(heldEquipment.BatteryLevel);
        }


        // flash, beep on the change detector made beep
        foreach (var change in _changeDetector.DetectChanges(this))
        {
            Debug.Log("Change is " + change);
            if (change == nameof(makeBeep))
            {
                // A change to true plays the beep and raises the emission; the change back to
                // false resets it, so the flash lasts one interval.
                if (makeBeep)
                {
                    beepSound.Play();
                    
                    if (materialToFlash != null)
                    {
                        materialToFlash.SetFloat("_EmissionIntensity", 5f);
                    }
                }
                else if (materialToFlash != null)
                {
                    materialToFlash.SetFloat("_EmissionIntensity", 0f);
                }
            }
        }
    }
}
