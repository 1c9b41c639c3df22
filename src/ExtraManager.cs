/*
 * Runs an extras screen with a CG gallery and a music player, opened only when the save's unlocks
 * contain the availableOnLevel key. On start it records an "Unlocked" marker for each newly
 * finished level and, only if one was added, unlocks gallery sprites and music. It then links each
 * gallery button to the viewer and each music toggle to the player. The switch methods keep the
 * two toggles and panels in step.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ExtraManager : MonoBehaviour
{
    public Button extraButton;
    public Toggle cgToggle;
    public Toggle musicToggle;
    public GameObject cgPanel;
    public GameObject musicPanel;
    public CGPreviewButton[] cgButtons;
    public MusicToggle[] musicToggles;
    public string[] levelNames;
    public string availableOnLevel;
    public CGView cgView;
    public MusicPlayer musicPlayer;
    public AudioVisualizer visualizer;
    public TextMeshProUGUI songNameText;

    // Start is called before the first frame update
    void Start()
    {
        // When the key is missing, the button stays disabled and none of the preview buttons or
        // music toggles are set up.
        if (SaveManager.save.unlocks.Contains(availableOnLevel))
        {
            extraButton.interactable = true;
            UpdatePreviewButtons();
        }
        else
        {
            extraButton.interactable = false;
        }
    }

    public void SwitchToCG()
    {
        if (!cgToggle.isOn)
        {
            cgToggle.isOn = true;
        }
        if (!cgPanel.activeInHierarchy)
        {
            cgPanel.SetActive(true);
        }
        if (musicPanel.activeInHierarchy)
        {
            musicPanel.SetActive(false);
        }
    }

    public void RefreshMusicToggles()
    {
        // The list is rebuilt on every call so repeated refreshes add no duplicates.
        // CheckUnlockedMusic runs before the interactable check, so only unlocked songs are added.
        musicPlayer.playableSongs = new();
        for (int i = 0; i < musicToggles.Length; i++)
        {
            musicToggles[i].visualizer = visualizer;
            musicToggles[i].songName = songNameText;
            musicToggles[i].CheckUnlockedMusic();
            musicToggles[i].player = musicPlayer;
            if (musicToggles[i].musicToggle.interactable)
            {
                musicPlayer.playableSongs.Add(musicToggles[i]);
            }
        }
        musicPlayer.RefreshPlayToggle();
    }

    private void UpdatePreviewButtons()
    {
        bool addedUnlocks = false;
        for (int i = 0; i < levelNames.Length; i++)
        {
            // The suffixed key marks a level as handled. With "Level1" saved but not
            // "Level1Unlocked", the marker is added and the unlock calls run; on the next start
            // they are skipped.
            if (SaveManager.save.unlocks.Contains(levelNames[i]) && !SaveManager.save.unlocks.Contains(levelNames[i] + "Unlocked"))
            {
                SaveManager.save.unlocks.Add(levelNames[i] + "Unlocked");
                if (!addedUnlocks)
                {
                    addedUnlocks = true;
                }
            }
        }
        if (addedUnlocks)
        {
            for (int i = 0; i < cgButtons.Length; i++)
            {
                cgButtons[i].UnlockSprites();
            }
            for (int i = 0; i < musicToggles.Length; i++)
            {
                musicToggles[i].UnlockMusic();
            }
        }
        // This setup runs on every start, even when nothing new was unlocked.
        for (int i = 0; i < cgButtons.Length; i++)
        {
            cgButtons[i].cg = cgView;
            cgButtons[i].CheckUnlockedVariants();
        }
        RefreshMusicToggles();
    }

    public void SwitchToMusic()
    {
        if (!musicToggle.isOn)
        {
            musicToggle.isOn = true;
        }
        if (cgPanel.activeInHierarchy)
        {
            cgPanel.SetActive(false);
        }
        if (!musicPanel.activeInHierarchy)
        {
            musicPanel.SetActive(true);
        }
    }

    /// <summary>
    /// An off cgToggle means music was chosen.
    /// </summary>
    public void CGMusicToggle()
    {
        if (cgToggle.isOn)
        {
            SwitchToCG();
        }
        else
        {
            SwitchToMusic();
        }
    }
}
