/*
 * Button handlers for debugging: restart the game, print LevelManager's commands, and add unlock
 * entries to the save.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugTool : MonoBehaviour
{
    public void RestartGame()
    {
        GameManager.instance.StartGame();
    }

    public void PrintCommand()
    {
        LevelManager.instance.PrintCommand();
    }

    public void UnlockAllMusic()
    {
        // i runs from 1 to 14, giving "M01Unlocked" to "M14Unlocked"; each entry is added only if
        // absent.
        for (int i = 1; i < 15; i++)
        {
            if (!SaveManager.save.unlocks.Contains("M" + (i < 10? "0" + i.ToString(): i.ToString()) + "Unlocked"))
                SaveManager.save.unlocks.Add("M" + (i < 10 ? "0" + i.ToString() : i.ToString()) + "Unlocked");
        }
        if (!SaveManager.save.unlocks.Contains("DemoLevel"))
            SaveManager.save.unlocks.Add("DemoLevel");
        SaveManager.save.unlocks.Remove("DemoLevelUnlocked");
    }
}
