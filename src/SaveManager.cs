using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// What outlives a run besides the settings: the unlocks and the furthest line reached.
/// </summary>
public class SaveData
{
    public List<string> unlocks = new List<string>();
    public int maxLine;
}

/// <summary>
/// Keeps the save in a file under Application.persistentDataPath: maxLine on the first line, then
/// one unlock a line.
/// </summary>
public static class SaveManager
{
    public static SaveData save = Load();

    static string FilePath()
    {
        return Path.Combine(Application.persistentDataPath, "save.txt");
    }

    static SaveData Load()
    {
        SaveData data = new SaveData();
        if (!File.Exists(FilePath()))
            return data;
        string[] lines = File.ReadAllLines(FilePath());
        if (lines.Length > 0)
            int.TryParse(lines[0], out data.maxLine);
        for (int i = 1; i < lines.Length; i++)
            data.unlocks.Add(lines[i]);
        return data;
    }

    public static void Save()
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        List<string> lines = new List<string> { save.maxLine.ToString() };
        lines.AddRange(save.unlocks);
        File.WriteAllLines(FilePath(), lines);
    }
}

/// <summary>
/// A snapshot of the game at a dialogue line, as DialogueManager fills it.
/// </summary>
public class SaveSlot
{
    public int line;
    public string[] dialogueInfo = new string[2];
    public string[,] stageInfo;
    public string[] audioInfo = new string[3];
    public string saveTime;
}
