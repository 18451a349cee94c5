using UnityEngine;

/// <summary>
/// Race music and the pausing of sounds.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Access;

    public AudioSource Music;
    public AudioClip[] RaceTracks;

    void Awake()
    {
        // A copy brought by a scene loaded again does not replace the one in use.
        if (Access == null)
        {
            Access = this;
        }
    }

    public void PlayRaceTrack()
    {
        Music.clip = RaceTracks[Random.Range(0, RaceTracks.Length)];
        Music.loop = true;
        Music.Play();
    }

    public void TogglePauseSounds(bool pause)
    {
        AudioListener.pause = pause;
        if (pause)
        {
            Music.Pause();
        }
        else
        {
            Music.UnPause();
        }
    }
}
