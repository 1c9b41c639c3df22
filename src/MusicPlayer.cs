using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The music room's play toggle: on plays, off pauses the music that SoundManager plays.
/// </summary>
public class MusicPlayer : MonoBehaviour
{
    public Toggle playToggle;
    [HideInInspector] public bool pause;
    [HideInInspector] public List<MusicToggle> playableSongs = new List<MusicToggle>();

    /// <summary>
    /// The toggle is usable only with a song to play, and shows whether the music plays.
    /// </summary>
    public void RefreshPlayToggle()
    {
        playToggle.interactable = playableSongs.Count > 0;
        pause = !SoundManager.instance.musicPlayer.isPlaying;
        playToggle.isOn = !pause;
    }

    /// <summary>
    /// Called when playToggle changes.
    /// </summary>
    public void PlayPause()
    {
        if (playToggle.isOn != pause)
            return;

        pause = !playToggle.isOn;
        if (pause)
            SoundManager.instance.musicPlayer.Pause();
        else
            SoundManager.instance.musicPlayer.UnPause();
    }
}
