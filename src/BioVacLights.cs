/*
 * Drives a row of emissive light blocks and their sounds as a progress meter. A static current
 * instance, set in Awake, lets networked code push progress, play the pending sound or start a
 * flash without a reference. Update lights the first ceil(count × progress) blocks and raises the
 * pitch of a tick sound each time that count changes. A flash coroutine sets isFlashing, so Update
 * leaves the lights alone until the flash ends.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

public class BioVacLights : MonoBehaviour
{
    [SerializeField] Renderer[] lights;
    [SerializeField, Range(0f, 1f)] float progress;

    /// <summary>
    /// The most recently awakened instance; the static methods act only on it.
    /// </summary>
    static BioVacLights current;

    [SerializeField] AudioSource progressSource, allOtherSources;
    [SerializeField] AudioClip progressSound, pendingSound, failureSound, successSound;

    private void Awake()
    {
        current = this;
        progressSource.clip = progressSound;
    }

    public static void SetSuccProgress(float progress)
    {
        // Returns early, so calls that arrive before any meter exists are ignored.
        if (current == null) return;
        current.progress = progress;
    }

    public static void Roll()
    {
        current.allOtherSources.volume = 1;
        current.allOtherSources.clip = current.pendingSound;
        current.allOtherSources.Play();
    }

    

    /// <summary>
    /// Stopping the coroutines could leave isFlashing set, so it is cleared here along with
    /// blacking out every block.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].material.SetColor("_EmissiveColor", Color.black);
        }
        isFlashing = false;

    }

    /// <summary>
    /// Pitch of the next tick sound. It starts at 0.7 and grows by 0.05 per change in block count
    /// until progress returns to zero. prevBlock starts at -1, so the first nonzero progress always
    /// plays a tick.
    /// </summary>
    float pitch = 0.7f;
    int prevBlock = -1;
    void Update()
    {

        if (isFlashing) return;

        // At zero progress only the pitch is reset; block colours stay as they were.
        if (current.progress == 0)
        {
            pitch = 0.7f;
            return;

        }

        // Calculate the number of blocks to light up
        int numBlocksToLight = Mathf.Min(lights.Length, Mathf.CeilToInt(lights.Length * progress));

        // For example, 11 lights at progress 0.5 give ceil(5.5) = 6 blocks. Any change in that
        // count plays a tick, and reaching the full count also plays the success sound once.
        if (numBlocksToLight != prevBlock)
        {
            progressSource.pitch = pitch;
            progressSource.Play();
            pitch += 0.05f;
        }

        if (numBlocksToLight != prevBlock && numBlocksToLight == lights.Length)
        {
            allOtherSources.volume = 1;
            allOtherSources.clip = successSound;
            allOtherSources.Play();
        }

        prevBlock = numBlocksToLight;
        // Set the emission color for blocks up to numBlocksToLight
        for (int i = 0; i < numBlocksToLight; i++)
        {
            float intensity = 5f;
            // Each lit block is tinted by its index and made five times brighter.
            Color c = GetColor(i);
            lights[i].material.SetColor("_EmissiveColor", c * intensity);
        }

        // Turn off the emission color for the remaining blocks
        for (int i = numBlocksToLight; i < lights.Length; i++)
        {
            lights[i].material.SetColor("_EmissiveColor", Color.clear);
        }
    }


    bool isFlashing;

    /// <summary>
    /// Switches the first nlights blocks between colour × 5 and black, as many times as times says.
    /// nlights must not exceed the length of the lights array.
    /// </summary>
    public IEnumerator FlashColorXTimes(Color color, int times, float lightOnTime, float lightOffTime, int nlights = 11)
    {

        isFlashing = true;
        for (int i = 0; i < times; i++)
        {
            // Turn on the emission color for the flashing blocks
            for (int j = 0; j < nlights; j++)
            {
                lights[j].material.SetColor("_EmissiveColor", color * 5);
            }

            yield return new WaitForSeconds(lightOnTime);


            // Turn off the emission color for the flashing blocks
            for (int j = 0; j < nlights; j++)
            {
                lights[j].material.SetColor("_EmissiveColor", Color.black);
            }
            yield return new WaitForSeconds(lightOffTime);
        }
        isFlashing = false;

    }


    /// <summary>
    /// Ignored while a flash is running. Unless progress is exactly 1, a quiet failure sound plays
    /// first. nlights is a fraction of the blocks; for example, 1 with 11 blocks flashes all 11.
    /// </summary>
    public static void StartFlashing(Color color, int times, float lightOnTime, float lightOffTime, float nlights)
    {
        if (current == null) return;



        if (!current.isFlashing)
        {
            if (current.progress != 1)
            {
                current.allOtherSources.volume = 0.1f;
                current.allOtherSources.clip = current.failureSound;
                current.allOtherSources.Play();
            }
            current.StartCoroutine(current.FlashColorXTimes(color, times, lightOnTime, lightOffTime, Mathf.RoundToInt(nlights * current.lights.Length)));
        }


    }


    /// <summary>
    /// Indices 0 to 7 are blue and later ones green; both early ranges return the same colour.
    /// </summary>
    Color GetColor(int light)
    {
        if (light <= 3) return Color.blue;

        if (light <= 7) return Color.blue;

        return Color.green;
    }

}
