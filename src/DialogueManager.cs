/*
 * Types each dialogue line into the content box with a per-character fade, then waits for the
 * player or auto mode before clearing the boxes and signalling LevelManager. StartNewDialogue
 * parses the command, records seen-line and save-slot data, and restarts the single typing
 * coroutine. InstantDone gathers the inputs that finish or advance text: the skip toggle or skip
 * key on seen lines, a click, a scroll down, or releasing Return or Space. Update cancels auto and
 * skip on any input and raises _cancelFrame, which LateUpdate clears, so that same input does not
 * also advance the text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;

/// <summary>
/// An object that displays texts, and speakers if any.
/// </summary>
public class DialogueManager : MonoBehaviour
{
    public TextMeshProUGUI nameBox;
    public TextMeshProUGUI contentBox;
    public Toggle autoToggle;
    public Toggle skipToggle;
    public ClickDetect clckDect;
    public NextPageIcon nxtPgIcon;
    /// <summary>
    /// Line number of the dialogue being shown, used by the seen-line check and by scroll skipping.
    /// </summary>
    [HideInInspector] public int currentLinNum;

    /// <summary>
    /// Set per platform at each StartNewDialogue and by ConfigManager.SetForwardKey; read by
    /// Skipping and InstantDone.
    /// </summary>
    [HideInInspector] public static KeyCode skipKey;
    [HideInInspector] public static KeyCode skipKeyAlt;
    /// <summary>
    /// A single shared snapshot, overwritten by UpdateNewSlot each time a dialogue starts.
    /// </summary>
    [HideInInspector] public static SaveSlot newSlot = new SaveSlot();
    /// <summary>
    /// True only for the rest of a frame in which input cancelled auto or skip; it blocks every
    /// advance input except the skip toggle.
    /// </summary>
    private bool _cancelFrame;
    /// <summary>
    /// Together with _scrollSkipRange, this start value keeps ScrollSkip false for any line
    /// numbered above 0.
    /// </summary>
    private int _lastScrollLinNum = -5;
    /// <summary>
    /// Line number of the async dialogue in progress, so it can be removed from LevelManager when
    /// that dialogue ends or is replaced; -1 before any.
    /// </summary>
    private int _asyncLin = -1;
    private int _scrollSkipRange = 5;  // after how many lines can skip

    /// <summary>
    /// The first click, key press (unless the left mouse button is held) or scroll while auto or
    /// skip is on only turns them off; the cancel flag keeps that same input from advancing text
    /// this frame.
    /// </summary>
    private void Update()
    {
        if (LeftClickContinue() || (Input.anyKeyDown && !Input.GetMouseButton(0) || 
           Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) >= 0.1f))
        {
            if (autoToggle.isOn || skipToggle.isOn)
            {
                _cancelFrame = true;
                autoToggle.isOn = false;
                skipToggle.isOn = false;
            }
        }
    }

    /// <summary>
    /// Coroutines resume after Update, so they still see the flag during the same frame; clearing
    /// it here limits it to one frame.
    /// </summary>
    private void LateUpdate()
    {
        if (_cancelFrame)
            _cancelFrame = false;
    }

    private struct Dialogue
    {
        public bool sync;
        public string name;
        public string content;

        /// <summary>
        /// command[1] is the sync flag, [2] the speaker name and [3] the content, so at least four
        /// entries are needed. A sync value that does not parse counts as true; only "false" (any
        /// case) makes the dialogue async.
        /// </summary>
        public Dialogue(string[] command)
        {
            if (!bool.TryParse(command[1], out sync))
                sync = true;  // default value
            name = command[2];
            content = command[3];
        }
    }

    /// <summary>
    /// Raises the save's maxLine as a high-water mark, so SkipSeenCheck treats only lines below the
    /// furthest one reached as seen.
    /// </summary>
    public void StartNewDialogue(string[] command, int linNum)
    {
        currentLinNum = linNum;
        if (currentLinNum > SaveManager.save.maxLine)
            SaveManager.save.maxLine = currentLinNum;
        Dialogue dialogue = new Dialogue(command);
        UpdateNewSlot(dialogue);

        // On other platforms the keys keep their previous values.
        if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            skipKey = SettingManager.GetForwardKey() == "shift" ? KeyCode.LeftShift : KeyCode.LeftControl;
            skipKeyAlt = SettingManager.GetForwardKey() == "shift" ? KeyCode.RightShift : KeyCode.RightControl;
        }
        else if (Application.platform == RuntimePlatform.OSXPlayer)
        {
            skipKey = SettingManager.GetForwardKey() == "shift" ? KeyCode.LeftShift : KeyCode.LeftCommand;
            skipKeyAlt = SettingManager.GetForwardKey() == "shift" ? KeyCode.RightShift : KeyCode.RightCommand;
        }

        // Stops a previous dialogue mid-typing, so its closing step (ready flag or async removal)
        // never runs; the removal below covers the async case.
        StopAllCoroutines();

        LevelManager.RemoveAsyncLin(_asyncLin);
        if (!dialogue.sync)
            _asyncLin = linNum;

        StartCoroutine(NewDialogueCoroutine(dialogue));
    }

    /// <summary>
    /// Inside content, '*' pauses for 0.5 s and '^' waits for an advance mid-line; neither marker
    /// is ever shown, in the text box or in the backlog.
    /// </summary>
    private IEnumerator NewDialogueCoroutine(Dialogue dialogue)
    {
        // add this dialogue to backlog
        LevelManager.instance.backlog.AddBacklogEntry(dialogue.name, 
            dialogue.content.Replace("^", string.Empty).Replace("*", string.Empty));

        if (nxtPgIcon.gameObject.activeInHierarchy)
            nxtPgIcon.gameObject.SetActive(false);
        contentBox.text = string.Empty;
        nameBox.text = string.Empty;
        
        // Returns to the Normal state first and gives that switch 0.5 s before typing starts.
        if (LevelManager.instance.currentState != State.Normal)
        {
            LevelManager.instance.SwitchToState("Normal");
            yield return new WaitForSeconds(.5f);
        }

        string pre = string.Empty;
        float value = 0f;
        int decivalue = 0;
        int percent = 0;
        string hex = string.Empty;
        // Uses the same timing as the settings preview: at text speed 0.5 each character takes
        // 0.05 s, 0.04 s of it fading in.
        float charDuration = Mathf.Lerp(0.1f, 0f, SettingManager.GetTextSpeed());
        float charSpeed = 1f / (charDuration * 0.8f);
        float autoDuration = Mathf.Lerp(0.2f, 1.5f, SettingManager.GetAutoPageSpeed());

        // Shows the whole text at once when the line is inside a scroll-skip window, when an
        // advance input is active, or when instant mode is on. Setting -10 closes the scroll-skip
        // window (-10 + 5 = -5).
        if (ScrollSkip(currentLinNum) || InstantDone() || SettingManager.GetInstantMode())
        {
            _lastScrollLinNum = -10;
            contentBox.text = dialogue.content.Replace("^", string.Empty).Replace("*", string.Empty);
            nameBox.text = dialogue.name;
        }
        else
        {
            nameBox.text = dialogue.name;

            for (int i = 0; i < dialogue.content.Length; i++)
            {
                value = 0;
                // The pause ends early on any advance input; the marker itself is not added to the
                // shown prefix.
                if (dialogue.content[i] == '*')
                {
                    // wait 0.5s or click/scroll to proceed
                    while ((value < .5f) && !InstantDone())
                    {
                        value += Time.deltaTime;
                        yield return null;
                    }
                }
                else if (dialogue.content[i] == '^')  // show indicator and wait for click
                {
                    // The icon appears unless the text is being skipped or auto mode is on. The
                    // first loop waits out autoDuration under auto, counting time only in the
                    // Normal state, and any key or scroll ends it. The second loop waits for an
                    // advance input when auto is off.
                    if (!InstantDone() && !autoToggle.isOn)
                        nxtPgIcon.Activate();
                    value = 0f;
                    while( ((autoToggle.isOn && !Input.anyKey && Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) < 0.1f
                        && value < autoDuration))
                        || (LevelManager.instance.currentState != State.Normal))
                    {
                        if (LevelManager.instance.currentState == State.Normal)
                            value += Time.deltaTime;
                        yield return null;
                    }
                    while (!InstantDone() && !autoToggle.isOn)
                    {
                        while (LevelManager.instance.currentState != State.Normal)
                            yield return null;
                        yield return null;
                    }
                    nxtPgIcon.gameObject.SetActive(false);
                    // After an advance that was not a scroll down, one frame passes before the
                    // next character, so the input that passed the marker is not read again by
                    // that character's check.
                    if (Input.GetAxis("Mouse ScrollWheel") > -0.1f)
                        yield return null;
                }
                else
                {
                    // The rest of the line stays laid out at alpha 00 so wrapping does not shift
                    // as characters appear.
                    contentBox.text = pre + "<alpha=#00><size=0%>" + dialogue.content[i]
                        + "<alpha=#00><size=100%>" + dialogue.content.Substring(i + 1, dialogue.content.Length - i - 1);

                    value = 0f;
                    while (value < 1f && !InstantDone())
                    {
                        value += charSpeed * Time.deltaTime;
                        percent = (int)Mathf.Lerp(0, 100, value);
                        decivalue = (int)Mathf.Lerp(0, 255, value);
                        hex = decivalue.ToString("X");
                        if (hex.Length < 2)
                            hex = "0" + hex;
                        contentBox.text = pre + "<alpha=#" + hex + "><size=" + percent + "%>" + dialogue.content[i]
                            + "<alpha=#00><size=100%>" + dialogue.content.Substring(i + 1, dialogue.content.Length - i - 1);
                        yield return null;
                    }
                    value = 0f;
                    while (value < charDuration * .2f && !InstantDone())
                    {
                        value += Time.deltaTime;
                        yield return null;
                    }
                    pre += dialogue.content[i];

                    // Typing halts while the game is in any other state, such as menus, and
                    // resumes when it returns to Normal.
                    while (LevelManager.instance.currentState != State.Normal)
                        yield return null;
                    // An advance input during typing fills in the whole line, without markers, and
                    // ends the loop.
                    if (InstantDone())
                    {
                        contentBox.text = dialogue.content.Replace("*", string.Empty).Replace("^", string.Empty);
                        nameBox.text = dialogue.name;
                        break;
                    }
                }
            }
        }
        yield return null;  // Here is a pause
        value = 0;
        // In auto mode, the page stays for autoDuration seconds of Normal-state time, or until a
        // key or scroll; outside Normal the loop waits indefinitely.
        while ((autoToggle.isOn && !Input.anyKey && Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) < 0.1f
            && value < autoDuration)
            || (LevelManager.instance.currentState != State.Normal))
        {
            if (LevelManager.instance.currentState == State.Normal)
                value += Time.deltaTime;
            yield return null;
        }
        value = 0f;
        // Waits one more charDuration so the last character finishes showing before the next-page
        // icon appears.
        while (!InstantDone() && value < charDuration) // wait another charDuration sec for page uncover
        {
            value += Time.deltaTime;
            yield return null;
        }
        if (!InstantDone() && !autoToggle.isOn)
            nxtPgIcon.Activate();

        // The loop after this waits for an advance input unless auto mode is on, pausing while the
        // game is out of the Normal state.
        while (LevelManager.instance.currentState != State.Normal)
            yield return null;

        // wait for click/scroll/key to show next dialogue
        while (!InstantDone() && !autoToggle.isOn)
        {
            while (LevelManager.instance.currentState != State.Normal)
                yield return null;
            yield return null;
        }
        if (Input.GetAxis("Mouse ScrollWheel") <= -0.1f)
            _lastScrollLinNum = currentLinNum;
        yield return null;  // Here is a pause

        // an dialogue can, or can't appear with a line, so at last clear dialogue
        contentBox.text = string.Empty;
        nameBox.text = string.Empty;
        nxtPgIcon.gameObject.SetActive(false);
        // A sync dialogue lets LevelManager go on by setting ready; an async one only removes its
        // own line.
        if (dialogue.sync)
            LevelManager.ready = true;
        else
            LevelManager.RemoveAsyncLin(_asyncLin);
    }    

    public void CancelFrame()
    {
        _cancelFrame = true;
    }

    /// <summary>
    /// Stores the snapshot with the markers stripped; the time uses the "g" format, short date and
    /// short time in the current culture.
    /// </summary>
    private void UpdateNewSlot(Dialogue dialogue)
    {
        newSlot.line = currentLinNum;
        newSlot.dialogueInfo[0] = dialogue.name;
        newSlot.dialogueInfo[1] = dialogue.content.Replace("^", string.Empty).Replace("*", string.Empty);
        newSlot.stageInfo = LevelManager.instance.stage.GetStageInfo();
        newSlot.audioInfo[0] = SoundManager.instance.GetMusicName();
        newSlot.audioInfo[1] = SoundManager.instance.GetSEName();
        newSlot.audioInfo[2] = SoundManager.instance.GetSELoopName();
        newSlot.saveTime = System.DateTime.Now.ToString("g");
    }

    public bool ScrollSkip(int lineNum)
    {
        return lineNum <= _lastScrollLinNum + _scrollSkipRange;
    }

    /// <summary>
    /// A line equal to maxLine is the furthest reached and does not count as seen, unless skip-all
    /// is on.
    /// </summary>
    private bool SkipSeenCheck()
    {
        return SettingManager.GetSkipAll() || currentLinNum < SaveManager.save.maxLine;
    }

    public bool Skipping()
    {
        return ((skipToggle.isOn || Input.GetKey(skipKey) || Input.GetKey(skipKeyAlt))
            && SkipSeenCheck());
    }

    /// <summary>
    /// The skip toggle works even in a cancel frame. All other inputs are ignored in that frame:
    /// the held skip key on seen lines, a scroll down, releasing Return or Space, or a left click.
    /// </summary>
    private bool InstantDone()
    {
        if (skipToggle.isOn && SkipSeenCheck())
            return true;
        if (!_cancelFrame && (Input.GetKey(skipKey) || Input.GetKey(skipKeyAlt)))
            if (SkipSeenCheck())
                return true;
        if (!_cancelFrame && 
            (Input.GetAxis("Mouse ScrollWheel") <= -0.1f ||
            Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.Space)))
            return true;
        if (LeftClickContinue() && !_cancelFrame)
            return true;
        return false;
    }

    private bool LeftClickContinue()
    {
        if (_cancelFrame)
            return false;
        return clckDect.leftClick;
    }

    public void CancelSkipAuto()
    {
        autoToggle.isOn = false;
        skipToggle.isOn = false;
    }
}
