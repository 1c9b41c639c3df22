using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A song of the music room: usable once unlocked, and turning it on plays the song.
/// </summary>
public class MusicToggle : MonoBehaviour
{
    public Toggle musicToggle;
    public string file;
    public float audioProfile;
    [HideInInspector] public TextMeshProUGUI songName;
    [HideInInspector] public AudioVisualizer visualizer;
    [HideInInspector] public MusicPlayer player;

    public void CheckUnlockedMusic()
    {
        musicToggle.interactable = SaveManager.save.unlocks.Contains(file + "Unlocked");
    }

    /// <summary>
    /// A song heard in a level (its file in unlocks) becomes unlocked.
    /// </summary>
    public void UnlockMusic()
    {
        if (SaveManager.save.unlocks.Contains(file) && !SaveManager.save.unlocks.Contains(file + "Unlocked"))
            SaveManager.save.unlocks.Add(file + "Unlocked");
    }

    /// <summary>
    /// Called when musicToggle changes.
    /// </summary>
    public void PlayMusic()
    {
        if (!musicToggle.isOn)
            return;

        SoundManager.instance.MusicControl(file);
        songName.text = SoundManager.songName[file];
        visualizer.audioProfile = audioProfile;
        visualizer.SetAudioProfile(audioProfile);
        player.pause = false;
        player.playToggle.isOn = true;
    }
}
