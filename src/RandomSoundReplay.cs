/*
 * Replays an AudioSource after a random delay of minDelay to maxDelay seconds. If none is
 * assigned, it falls back to this object's AudioSource.
 */
using UnityEngine;

public class RandomSoundReplay : MonoBehaviour
{
    public AudioSource soundSource;

    public float minDelay = 1f;
    public float maxDelay = 5f;

    private float nextPlayTime;
    private float time;

    void Start()
    {
        if (soundSource == null)
        {
            soundSource = GetComponent<AudioSource>();
        }
        ScheduleNextPlay();
    }

    void Update()
    {
        time += Time.deltaTime;

        // The delay counts from the previous start, and a clip longer than the delay just pushes
        // the next start to when it ends.
        if (!soundSource.isPlaying && time >= nextPlayTime)
        {
            soundSource.Play();
            ScheduleNextPlay();
        }
    }

    void ScheduleNextPlay()
    {
        time = 0;
        nextPlayTime = Random.Range(minDelay, maxDelay);
    }
}
