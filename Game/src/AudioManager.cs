using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays the game's sounds by source. There is no sound device here: it keeps what each source
/// plays and whether the music is paused.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public enum SourceType
    {
        PLAYER_STATE,
        USERINTERFACE,
        USERINTERFACEINGAME
    }

    public static AudioManager Instance { get; private set; }

    public float VolumeMusic { get; set; }
    public float VolumeSFX { get; set; }

    public bool MusicPaused { get; private set; }

    private Dictionary<SourceType, string> _playing = new Dictionary<SourceType, string>();

    void Awake()
    {
        Instance = this;

        // The mute flags are the ones PanelSettings saves; with no saved key the sound is on.
        VolumeMusic = PlayerPrefs.GetInt("musicMuted", 0) == 1 ? 0f : 0.5f;
        VolumeSFX = PlayerPrefs.GetInt("SFXMuted", 0) == 1 ? 0f : 0.5f;
    }

    public void PlayAudio(SourceType source, string clip, bool loop, float volume)
    {
        _playing[source] = clip;
    }

    public void StopAudio(SourceType source)
    {
        _playing.Remove(source);
    }

    public void PauseMusicAudio(bool pause)
    {
        MusicPaused = pause;
    }

    /// <summary>
    /// The clip the source last started and has not stopped, or null.
    /// </summary>
    public string Playing(SourceType source)
    {
        string clip;
        return _playing.TryGetValue(source, out clip) ? clip : null;
    }
}
