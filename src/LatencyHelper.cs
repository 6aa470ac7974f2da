/*
 * Offsets the game's start against music playback by a latency read from a Slider on the same
 * object. The StartGameAfterMusic coroutine starts whichever comes first, then waits for the
 * other. Update advances elapsedTime only while isStart is set, and the negative-latency wait
 * relies on that.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LatencyHelper : MonoBehaviour
{
    private bool isStart = false;
    private AudioSource musicAudioSource = null;
    private float elapsedTime = 0;
    private Slider latencySlider = null;

    //==========================================================================================
    private void Awake()
    {
        isStart = false;
        if (musicAudioSource == null)
        {
            musicAudioSource = GetComponent<AudioSource>();
        }

        if (latencySlider == null)
        {
            latencySlider = GetComponent<Slider>();
        }
    }

    //==========================================================================================
    private IEnumerator StartGameAfterMusic()
    {
        // Reset here; Update adds Time.deltaTime once the game has started, so elapsedTime stays 0
        // while the music leads in.
        elapsedTime = 0;
        isStart = false;

        float latency = latencySlider.value;
        // Negative latency starts the game first. With -0.2, Update counts elapsedTime up and the
        // music plays once it reaches 0.2 seconds.
        if (latency < 0)
        {
            isStart = true;
            StartGame();
            while (elapsedTime + latency < 0)
            { yield return null; }
            musicAudioSource.pitch = 1f;
            musicAudioSource.Play();
        }
        else
        {
            musicAudioSource.pitch = 1f;
            musicAudioSource.Play();
            // elapsedTime is still 0 here, so this waits until the clip has played latency
            // seconds, such as 0.15 when the slider reads 0.15.
            while (musicAudioSource.time < elapsedTime + latency)
            {
                // If the music stops during the wait, the coroutine exits without starting the
                // game.
                if (!musicAudioSource.isPlaying)
                {
                    isStart = false;
                    yield break;
                }
                yield return null;
            }
            if (musicAudioSource.isPlaying)
            {
                isStart = true;
                StartGame();
            }
        }
    }

    //==========================================================================================
    private void Update()
    {
        if (isStart)
        {
            elapsedTime += Time.deltaTime;
        }
    }

    //==========================================================================================
    private void StartGame()
    {
    }

    //==========================================================================================
}
