/*
 * Makes this object's Light flicker. After each random wait, a per-frame flickerChance roll
 * toggles the light between its starting intensity and zero. The sound plays only when the light
 * goes dark. The material's Glow_Intensity value follows the same on/off state. OnDisable puts the
 * light back on.
 */
using UnityEngine;

public class RandomFlicker : MonoBehaviour
{
    private Light flickerLight;

    public float minFlickerTime = 0.05f;
    public float maxFlickerTime = 0.3f;
    public float flickerChance = 0.1f;

    [SerializeField] AudioSource flickerSound;

    public Renderer flickerMaterial;
    public float glowIntensity;

    private float nextFlickerTime;
    private float currentGlowIntensity;
    private float startingIntensity;

    private bool lightOn = true;

    void Start()
    {
        flickerLight = GetComponent<Light>();
        startingIntensity = flickerLight.intensity;
        if(flickerMaterial != null)
        {
            currentGlowIntensity = flickerMaterial.material.GetFloat("Glow_Intensity");
        }
        
    }

    void Update()
    {
        // The chance is rolled once per frame after the wait ends, so with 0.1 it takes about ten
        // frames on average, and the flicker rate depends on frame rate.
        if (Time.time >= nextFlickerTime && Random.value < flickerChance)
        {
            lightOn = !lightOn;
            flickerLight.intensity = lightOn ? startingIntensity : 0;
            if(flickerSound != null && !lightOn)
            {
                flickerSound.Play();
            }

            if(flickerMaterial != null)
            {
                // Turning back on uses the glowIntensity field, not the value read in Start.
                currentGlowIntensity = lightOn ? glowIntensity : 0;
                flickerMaterial.material.SetFloat("Glow_Intensity", currentGlowIntensity);
            }

            nextFlickerTime = Time.time + Random.Range(minFlickerTime, maxFlickerTime);
        }
    }

    void OnDisable()
    {
        flickerLight.intensity = startingIntensity;
        lightOn = true;
    }
}
