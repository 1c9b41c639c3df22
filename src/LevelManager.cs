/*
 * Runs a level script in a coroutine started from Start. Each line is split into tab fields,
 * marked as sync, async or sound, and handed by RunCommand to the dialogue, stage, VFX or sound
 * component. A sync line sets the static ready to false, and the loop then polls once a frame
 * until other code sets it back. An async line's index goes into _asyncLins, which its command
 * clears through RemoveAsyncLin. At the end the level name is added to the unlocks, the save is
 * written, and GameManager loads the next scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a level script, Resources/Levels/levelName, one command a line with tab-separated
/// fields. A sync line waits until its command sets ready; an async line is recorded and the
/// script goes on while it runs.
/// </summary>
public class LevelManager : MonoBehaviour
{
    public static LevelManager instance;
    /// <summary>
    /// These flags are static so other components can set and read them without a reference.
    /// Statics outlive scene loads, which is why Awake resets ready, pause and the async list.
    /// </summary>
    public static bool ready = true;
    public static bool pause;

    public string levelName;
    public StageManager stage;
    public DialogueManager dialogue;
    public Backlog backlog;
    public UITransition configUI;

    public State currentState = State.Normal;

    private static List<int> _asyncLins = new List<int>();
    private string[] _lines = new string[0];
    private int _currentLin = -1;

    void Awake()
    {
        instance = this;
        ready = true;
        pause = false;
        _asyncLins.Clear();
    }

    void Start()
    {
        StartCoroutine(PlayLevelCoroutine());
    }

    public static void RemoveAsyncLin(int lin)
    {
        _asyncLins.Remove(lin);
    }

    IEnumerator PlayLevelCoroutine()
    {
        // Removing \r lets CRLF files split on \n alone. A trailing newline leaves an empty last
        // line, which the blank-command check below skips.
        _lines = Resources.Load<TextAsset>("Levels/" + levelName).text.Replace("\r", string.Empty).Split('\n');

        for (_currentLin = 0; _currentLin < _lines.Length; _currentLin++)
        {
            string[] command = _lines[_currentLin].Split('\t');
            if (command[0] == string.Empty)
                continue;

            // Sound lines never wait; the others read their sync flag from field 1, true unless
            // it parses as false.
            bool sound = command[0] != "Dialogue" && command[0] != "Stage" && command[0] != "Character" && command[0] != "VFX";
            // For example, a Character line whose second field is false runs async. A Dialogue
            // line whose second field is neither true nor false waits.
            bool sync = !sound && (!bool.TryParse(command[1], out bool parsed) || parsed);

            // ready is cleared and the async index is recorded before RunCommand runs. A command
            // that finishes at once, and sets ready or removes its line inside the call, is
            // therefore not undone afterwards.
            if (sync)
                ready = false;
            else if (!sound)
                _asyncLins.Add(_currentLin);

            RunCommand(command, _currentLin);

            while (!ready)
                yield return null;
        }

        // The level ends only after every async command has removed its line.
        while (_asyncLins.Count > 0)
            yield return null;

        if (!SaveManager.save.unlocks.Contains(levelName))
            SaveManager.save.unlocks.Add(levelName);
        SaveManager.Save();
        GameManager.instance.FinishLevel(levelName);
    }

    void RunCommand(string[] command, int index)
    {
        // Sound lines take an optional duration in field 2; -1 means the channel's default.
        float duration = (command.Length > 2 && float.TryParse(command[2], out float value)) ? value : -1f;

        // For example, an SE line with a third field of 0.5 gets 0.5, and a missing or unparsable
        // third field gets -1.
        switch (command[0])
        {
            case "Dialogue":
                dialogue.StartNewDialogue(command, index);
                break;
            case "Stage":
                stage.ChangeStage(command, index, NextStageName(command[2]));
                break;
            case "Character":
                stage.CharacterControl(command, index);
                break;
            case "VFX":
                VFX.instance.VFXControl(command, index);
                break;
            case "Music":
                SoundManager.instance.MusicControl(command[1], duration);
                break;
            case "MusicList":
                SoundManager.instance.MusicList(command[1], duration);
                break;
            case "SFX":
                SoundManager.instance.SFXControl(command[1], duration);
                break;
            case "CV":
                SoundManager.instance.CVControl(command[1], duration);
                break;
            case "SE":
                SoundManager.instance.SEControl(command[1], duration);
                break;
            case "SELoop":
                SoundManager.instance.SELoopControl(command[1], duration);
                break;
            default:
                if (Debug.isDebugBuild) Debug.Log("Unknown command at: " + index);
                break;
        }
    }

    /// <summary>
    /// The stage named by the next Stage line that names another stage, for preloading.
    /// </summary>
    string NextStageName(string current)
    {
        // For example, with current Room, later lines Stage Room then Stage Hall give Hall. When
        // no such line follows, the result is an empty string.
        for (int i = _currentLin + 1; i < _lines.Length; i++)
        {
            string[] command = _lines[i].Split('\t');
            if (command[0] == "Stage" && command.Length > 2 && command[2] != current)
                return command[2];
        }
        return string.Empty;
    }

    public bool SkippingVFX()
    {
        return !SettingManager.GetVFX() || (SettingManager.GetSkipVFX() && dialogue.Skipping());
    }

    public void SwitchToState(string stateName)
    {
        // Enum.Parse throws for a name that is not a State member. Of the parsed states only
        // Config and Normal are handled; any other leaves currentState unchanged.
        State nextState = (State)System.Enum.Parse(typeof(State), stateName);
        if (nextState == currentState)
            return;

        if (nextState == State.Config)
        {
            configUI.ShowUI();
            pause = true;
        }
        else if (nextState == State.Normal)
        {
            configUI.HideUI();
            pause = false;
        }
        else
        {
            if (Debug.isDebugBuild) Debug.Log("StateSwitchFail");
            return;
        }
        currentState = nextState;
    }

    public void PrintCommand()
    {
        // _currentLin is -1 before the script loads and equals the line count once the loop ends,
        // so both cases print an empty line.
        Debug.Log("Line " + _currentLin + ": " + (_currentLin >= 0 && _currentLin < _lines.Length ? _lines[_currentLin] : string.Empty));
        foreach (int lin in _asyncLins)
            Debug.Log("Async line " + lin + ": " + _lines[lin]);
    }
}
