/*
 * Drives a settings screen with three panels (system, text, sound). Each Set method writes a
 * control's value into SettingManager and, where needed, applies it at once to the screen, an
 * AudioMixer, DialogueManager's static skip keys or BGMTitleShow. ReflectSettingOnUI works the
 * other way, loading the stored settings into the controls. The three Reset methods call it after
 * SettingManager restores defaults. The text panel runs two preview coroutines that type sample
 * strings with the same fade-in timing as dialogue, reading _charDuration and _autoWaitDuration
 * every frame so a slider change shows up on the next character.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static UnityEngine.RuntimePlatform;
using TMPro;
using UnityEngine.Audio;

public class ConfigManager : MonoBehaviour
{
    // panels
    [Header("Panels")]
    [SerializeField] GameObject _systemPanel;
    [SerializeField] GameObject _textPanel;
    [SerializeField] GameObject _soundPanel;
    [SerializeField] Toggle _systemToggle;
    [SerializeField] Toggle _textToggle;
    [SerializeField] Toggle _soundToggle;

    // system panel
    [Header("System Panel")]
    [SerializeField] Toggle _windowedMode;
    [SerializeField] Toggle _fullscreenMode;
    [SerializeField] Toggle _720;
    [SerializeField] Toggle _1080;
    [SerializeField] Toggle _vFXOn;
    [SerializeField] Toggle _vFXOff;
    [SerializeField] Toggle _confirmOn;
    [SerializeField] Toggle _confirmOff;

    // texting panel
    [Header("Text Panel")]
    [SerializeField] Slider _textSpeed;
    [SerializeField] Slider _autoPageSpeed;
    [SerializeField] Toggle _instantMode;
    [SerializeField] Toggle _shift;
    [SerializeField] Toggle _ctrl;
    [SerializeField] TextMeshProUGUI _ctrlText;
    [SerializeField] Toggle _skipAll;
    [SerializeField] Toggle _skipSeen;
    [SerializeField] Toggle _skipVFXOn;
    [SerializeField] Toggle _skipVFXOff;
    // for testing text and page changes
    [SerializeField] TextMeshProUGUI _textSpeedDemo;
    [SerializeField] string _testSpeedText;
    [SerializeField] TextMeshProUGUI _autoPageDemo;
    [SerializeField] string _testAutoText;
    /// <summary>
    /// Seconds per character, derived in CalculateTextDuration and read by both preview coroutines.
    /// </summary>
    private float _charDuration;
    /// <summary>
    /// Seconds of pause after each full pass of sample text; its value 0.2 to 1.5 comes from the
    /// auto-page slider.
    /// </summary>
    private float _autoWaitDuration;
    
    // sound panel
    [Header("Sound Panel")]
    [SerializeField] AudioMixer _mixer;
    [SerializeField] Slider _musicSlider;
    [SerializeField] Slider _SESlider;
    /// <summary>
    /// ReflectSettingOnUI never reads a stored value for this slider; both it and SetSEVol copy the
    /// SE slider's value into it.
    /// </summary>
    [SerializeField] Slider _SFXSlider;
    [SerializeField] Slider _CVSlider;
    [SerializeField] Toggle _showBGMTitleOnToggle;
    [SerializeField] Toggle _showBGMTitleOffToggle;
    [SerializeField] Toggle _show5sTitleToggle;
    [SerializeField] Toggle _show10sTitleToggle;
    [SerializeField] Toggle _showAlwaysTitleToggle;

    private void Start()
    {
        ReflectSettingOnUI();
    }

    /// <summary>
    /// Takes "system", "text" or "sound"; any other string does nothing. Each case returns early
    /// unless its tab toggle is on, so a call made while that tab is off leaves the panels as they
    /// are.
    /// </summary>
    public void SwitchPanel(string panel)
    {
        switch(panel)
        {
            case "system":
                if (!_systemToggle.isOn)
                    return;
                _systemPanel.SetActive(true);
                _textPanel.SetActive(false);
                _soundPanel.SetActive(false);
                break;
            case "text":
                if (!_textToggle.isOn)
                    return;
                _systemPanel.SetActive(false);
                _textPanel.SetActive(true);
                _soundPanel.SetActive(false); 

                // Windows shows Ctrl and the macOS player shows Command, matching the keys
                // DialogueManager binds there; on other platforms the label keeps its current
                // text.
                if (Application.platform == WindowsPlayer || Application.platform == WindowsEditor)
                    _ctrlText.text = "Ctrl";
                else if (Application.platform == OSXPlayer)
                    _ctrlText.text = "Command";
                // Opening the text panel restarts both preview loops; they end on their own once
                // the demo text is hidden or neither manager is in the Config state.
                TestTextSpeed();
                break;
            case "sound":
                if (!_soundToggle.isOn)
                    return;
                _systemPanel.SetActive(false);
                _textPanel.SetActive(false);
                _soundPanel.SetActive(true);
                break;
        }
    }

    public void BackToSystem() {
        _systemToggle.isOn = true;
    }

    /// <summary>
    /// Pushes stored values into every control. It also calls the four volume setters so the mixer
    /// matches the stored levels, which writes those same levels back to SettingManager.
    /// </summary>
    public void ReflectSettingOnUI()
    {
        _fullscreenMode.isOn = SettingManager.GetFullscreen();
        _windowedMode.isOn = !SettingManager.GetFullscreen();
        // ValidateResolutionSetting just below recomputes both size toggles from the same source,
        // so these assignments are overwritten.
        if (!SettingManager.GetFullscreen())
        {
            _720.isOn = (SettingManager.GetScreenWidth() == 1280 && SettingManager.GetScreenHeight() == 720);
            _1080.isOn = (SettingManager.GetScreenWidth() == 1920 && SettingManager.GetScreenHeight() == 1080);
        }
        ValidateResolutionSetting();
        _vFXOn.isOn = SettingManager.GetVFX();
        _vFXOff.isOn = !SettingManager.GetVFX();
        _confirmOn.isOn = SettingManager.GetConfirmation();
        _confirmOff.isOn = !SettingManager.GetConfirmation();
        _textSpeed.value = SettingManager.GetTextSpeed();
        _autoPageSpeed.value = SettingManager.GetAutoPageSpeed();
        _instantMode.isOn = SettingManager.GetInstantMode();
        // Any stored key other than "shift" shows as the Ctrl option.
        _ctrl.isOn = SettingManager.GetForwardKey() != "shift";
        _shift.isOn = SettingManager.GetForwardKey() == "shift";
        _skipSeen.isOn = !SettingManager.GetSkipAll();
        _skipAll.isOn = SettingManager.GetSkipAll();
        _skipVFXOn.isOn = SettingManager.GetSkipVFX();
        _skipVFXOff.isOn = !SettingManager.GetSkipVFX();
        _musicSlider.value = SettingManager.GetBGMVolume();
        SetBGMVol();
        _SESlider.value = SettingManager.GetSEVolume();
        SetSEVol();
        // SFX takes the SE level here rather than a stored value of its own.
        _SFXSlider.value = _SESlider.value;
        SetSFXVol();
        _CVSlider.value = SettingManager.GetCVVolume();
        SetCVVol();
        _showBGMTitleOnToggle.isOn = SettingManager.GetShowBGMTitle();
        _showBGMTitleOffToggle.isOn = !SettingManager.GetShowBGMTitle();
        // Stored durations are the strings "5", "10" and "Always"; any other value leaves all
        // three toggles off.
        _show5sTitleToggle.isOn = SettingManager.GetShowBGMTitleDuration() == "5";
        _show10sTitleToggle.isOn = SettingManager.GetShowBGMTitleDuration() == "10";
        _showAlwaysTitleToggle.isOn = SettingManager.GetShowBGMTitleDuration() == "Always";
    }

    /// <summary>
    /// The UI is refreshed first because SetWindowMode and SetResolution read the toggles to decide
    /// what to apply to the screen.
    /// </summary>
    public void ResetSystem()
    {
        SettingManager.ResetSystemSetting();
        ReflectSettingOnUI();
        SetWindowMode();
        SetResolution();
    }

    public void ValidateResolutionSetting()
    {
        // Size choices can only be edited in windowed mode; SetResolution uses _720.interactable
        // as its windowed check.
        _720.interactable = _windowedMode.isOn;
        _1080.interactable = _windowedMode.isOn;
        // The toggles follow the size the screen is set to, which Screen reports only from the next
        // frame: the stored size in windowed mode, the monitor's in fullscreen. At any other size
        // neither toggle is on.
        int width = _windowedMode.isOn ? SettingManager.GetScreenWidth() : Screen.currentResolution.width;
        int height = _windowedMode.isOn ? SettingManager.GetScreenHeight() : Screen.currentResolution.height;
        _720.isOn = width == 1280 && height == 720;
        _1080.isOn = width == 1920 && height == 1080;
    }

    /// <summary>
    /// Stores the mode, then changes the screen only when Screen.fullScreen differs. Going
    /// fullscreen uses the monitor's current resolution; going windowed returns to the stored width
    /// and height.
    /// </summary>
    public void SetWindowMode()
    {
        SettingManager.SetFullscreen(_fullscreenMode.isOn);
        if (_fullscreenMode.isOn)
        {
            if (!Screen.fullScreen)
                Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
        }
        else
        {
            if (Screen.fullScreen)
                Screen.SetResolution(SettingManager.GetScreenWidth(), SettingManager.GetScreenHeight(), false);
        }
        ValidateResolutionSetting();
    }

    /// <summary>
    /// Does nothing in fullscreen. If a size toggle is on and the screen is not already that size,
    /// the stored size is updated; choosing 1080 at 1280x720, for example, stores 1920x1080. The
    /// window is then resized to the stored size if it differs. With neither toggle on, only that
    /// second step runs.
    /// </summary>
    public void SetResolution()
    {
        if (!_720.interactable)
            return;
        if (_720.isOn && (Screen.width != 1280 || Screen.height != 720))
        {
            SettingManager.SetScreenWidth(1280);
            SettingManager.SetScreenHeight(720);
        }
        else if (_1080.isOn && (Screen.width != 1920 || Screen.height != 1080))
        {
            SettingManager.SetScreenWidth(1920);
            SettingManager.SetScreenHeight(1080);
        }
        if (Screen.width != SettingManager.GetScreenWidth() || Screen.height != SettingManager.GetScreenHeight())
            Screen.SetResolution(SettingManager.GetScreenWidth(), SettingManager.GetScreenHeight(), false);
        ValidateResolutionSetting();
    }

    public void SetVFX()
    {
        SettingManager.SetVFX(_vFXOn.isOn);
    }

    public void SefConfirmation()
    {
        SettingManager.SetConfirmation(_confirmOn.isOn);
    }

    /// <summary>
    /// The value is stored first because CalculateTextDuration reads the speed back from
    /// SettingManager, not from the slider.
    /// </summary>
    public void SetTextSpeed()
    {
        SettingManager.SetTextSpeed(_textSpeed.value);
        CalculateTextDuration();
    }

    /// <summary>
    /// Mathf.Lerp clamps its fraction to 0..1. Text speed 0 gives 0.1 s per character, 1 gives 0
    /// and 0.5 gives 0.05 s. Auto-page speed 0 waits 0.2 s, 1 waits 1.5 s and 0.5 waits 0.85 s.
    /// </summary>
    private void CalculateTextDuration()
    {
        _charDuration = Mathf.Lerp(0.1f, 0f, SettingManager.GetTextSpeed());
        _autoWaitDuration = Mathf.Lerp(0.2f, 1.5f, SettingManager.GetAutoPageSpeed());
    }

    private void TestTextSpeed()
    {
        CalculateTextDuration();
        // Stops any running pair first so that two loops never write to the same demo text.
        StopAllCoroutines();
        StartCoroutine(TestTextSpeedCoroutine());
        StartCoroutine(TestAutoWaitCoroutine());
    }

    private IEnumerator TestTextSpeedCoroutine()
    {
        string pre = string.Empty;
        float value = 0f;
        int decivalue = 0;
        int percent = 0;
        string hex = string.Empty;

        // The exit check runs once per full pass, so the loop only ends after it finishes the
        // current text and its closing wait.
        while (_textSpeedDemo.gameObject.activeInHierarchy && 
            ((LevelManager.instance != null && LevelManager.instance.currentState == State.Config)
            || (TitleManager.instance != null && TitleManager.instance.currentState == State.Config)))
        {
            _textSpeedDemo.text = string.Empty;
            pre = string.Empty;
            for (int i = 0; i < _testSpeedText.Length; i++)
            {
                // The current character starts invisible at zero size. The rest of the string
                // follows at alpha 00 and full size, so it is laid out but hidden and line
                // wrapping does not move as characters appear.
                _textSpeedDemo.text = pre + "<alpha=#00><size=0%>" + _testSpeedText[i]
                + "<alpha=#00><size=100%>" + _testSpeedText.Substring(i + 1, _testSpeedText.Length - i - 1);
                value = 0f;
                while (value < 1f)
                {
                    // The fade takes 80% of _charDuration and the hold below takes the other 20%.
                    // At 0.05 s per character that is 0.04 s of fade, then 0.01 s of hold.
                    value += (1f / (_charDuration * 0.8f)) * Time.deltaTime;
                    percent = (int)Mathf.Lerp(0, 100, value);
                    decivalue = (int)Mathf.Lerp(0, 255, value);
                    // Alpha runs 0..255 and is written as two hex digits, because the alpha tag
                    // needs both; 10, for example, becomes "A" and is padded to "0A".
                    hex = decivalue.ToString("X");
                    if (hex.Length < 2)
                        hex = "0" + hex;
                    _textSpeedDemo.text = pre + "<alpha=#" + hex + "><size=" + percent + "%>" + _testSpeedText[i] 
                        + "<alpha=#00><size=100%>" + _testSpeedText.Substring(i + 1, _testSpeedText.Length - i - 1);
                    yield return null;
                }
                value = 0;
                while (value < _charDuration * 0.2f)
                {
                    value += Time.deltaTime;
                    yield return null;
                }
                // A character joins the fully visible prefix only after its fade and hold are
                // done.
                pre += _testSpeedText[i];
            }
            value = 0f;
            // The pause before the sample restarts is the same wait that auto mode uses between
            // pages.
            while (value < _autoWaitDuration)
            {
                value += Time.deltaTime;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Runs the same typing loop as TestTextSpeedCoroutine on its own demo text, so the auto-page
    /// pause can be seen at the end of each pass.
    /// </summary>
    private IEnumerator TestAutoWaitCoroutine()
    {
        string pre = string.Empty;
        float value = 0f;
        int decivalue = 0;
        int percent = 0;
        string hex = string.Empty;

        while (_autoPageDemo.gameObject.activeInHierarchy &&
            ((LevelManager.instance != null && LevelManager.instance.currentState == State.Config)
            || (TitleManager.instance != null && TitleManager.instance.currentState == State.Config)))
        {
            _autoPageDemo.text = string.Empty;
            pre = string.Empty;
            for (int i = 0; i < _testAutoText.Length; i++)
            {
                // With instant mode on, each pass blanks the text for 0.5 s, shows it whole, then
                // jumps to the end-of-pass wait.
                if (SettingManager.GetInstantMode())
                {
                    _autoPageDemo.text = string.Empty;
                    yield return new WaitForSeconds(.5f);
                    _autoPageDemo.text = _testAutoText;
                    break;
                }

                _autoPageDemo.text = pre + "<alpha=#00><size=0%>" + _testAutoText[i]
                + "<alpha=#00><size=100%>" + _testAutoText.Substring(i + 1, _testAutoText.Length - i - 1);
                value = 0f;
                while (value < 1f)
                {
                    value += (1f / (_charDuration * 0.8f)) * Time.deltaTime;
                    percent = (int)Mathf.Lerp(0, 100, value);
                    decivalue = (int)Mathf.Lerp(0, 255, value);
                    hex = decivalue.ToString("X");
                    if (hex.Length < 2)
                        hex = "0" + hex;
                    _autoPageDemo.text = pre + "<alpha=#" + hex + "><size=" + percent + "%>" + _testAutoText[i]
                        + "<alpha=#00><size=100%>" + _testAutoText.Substring(i + 1, _testAutoText.Length - i - 1);
                    yield return null;
                }
                value = 0;
                while (value < _charDuration * 0.2f)
                {
                    value += Time.deltaTime;
                    yield return null;
                }
                pre += _testAutoText[i];
            }
            value = 0f;
            while (value < _autoWaitDuration)
            {
                value += Time.deltaTime;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Recomputes the durations; the running previews read _autoWaitDuration every frame, so even a
    /// wait already in progress uses the new length.
    /// </summary>
    public void SetAutoPageSpeed()
    {
        SettingManager.SetAutoPageSpeed(_autoPageSpeed.value);
        CalculateTextDuration();
    }

    public void SetInstantMode()
    {
        SettingManager.SetInstantMode(_instantMode.isOn);
    }

    /// <summary>
    /// Writes the Control keys on every platform. DialogueManager.StartNewDialogue sets the
    /// platform's keys again, Command on the macOS player, when the next line starts.
    /// </summary>
    public void SetForwardKey()
    {
        SettingManager.SetForwardKey(_shift.isOn ? "shift" : "ctrl");
        DialogueManager.skipKey = SettingManager.GetForwardKey() == "shift" ? KeyCode.LeftShift : KeyCode.LeftControl;
        DialogueManager.skipKeyAlt = SettingManager.GetForwardKey() == "shift" ? KeyCode.RightShift : KeyCode.RightControl;
    }

    public void SetSkipAll()
    {
        SettingManager.SetSkipAll(_skipAll.isOn);
    }

    public void SetSkipVFX()
    {
        SettingManager.SetSkipVFX(_skipVFXOn.isOn);
    }

    /// <summary>
    /// Also recomputes the durations, since ReflectSettingOnUI only moves the sliders.
    /// </summary>
    public void ResetText()
    {
        SettingManager.ResetTextSetting();
        ReflectSettingOnUI();
        CalculateTextDuration();
    }

    /// <summary>
    /// Converts the slider to decibels as 20·log10(v²), i.e. 40·log10(v): 1 gives 0 dB, 0.5 about
    /// -12 dB and 0.1 gives -40 dB. Zero maps to -80 dB, since log10(0) has no finite value.
    /// </summary>
    public void SetBGMVol()
    {
        SettingManager.SetBGMVolume(_musicSlider.value);
        float dB = _musicSlider.value;
        dB = dB == 0 ? -80f : 20 * Mathf.Log10(dB * dB);

        _mixer.SetFloat("MusicVol", dB);
    }

    public void SetSEVol()
    {
        SettingManager.SetSEVolume(_SESlider.value);
        float dB = _SESlider.value;
        dB = dB == 0 ? -80f : 20 * Mathf.Log10(dB * dB);

        _mixer.SetFloat("SEVol", dB);
        // Keeps the SFX slider in step with the SE level.
        _SFXSlider.value = _SESlider.value;
    }

    public void SetCVVol()
    {
        SettingManager.SetCVVolume(_CVSlider.value);
        float dB = _CVSlider.value;
        dB = dB == 0 ? -80f : 20 * Mathf.Log10(dB * dB);

        _mixer.SetFloat("CVVol", dB);
    }

    /// <summary>
    /// Uses the same decibel mapping as SetBGMVol, for the mixer's SFXVol parameter.
    /// </summary>
    public void SetSFXVol()
    {
        SettingManager.SetSFXVolume(_SFXSlider.value);
        float dB = _SFXSlider.value;
        dB = dB == 0 ? -80f : 20 * Mathf.Log10(dB * dB);

        _mixer.SetFloat("SFXVol", dB);
    }

    public void SetShowBGMTitle()
    {
        SettingManager.SetShowBGMTitle(_showBGMTitleOnToggle.isOn);
        // The refresh runs only if a BGMTitleShow instance exists.
        if (BGMTitleShow.instance != null)
            BGMTitleShow.instance.RefreshBGMTitleDuration();
    }

    public void SetShowBGMTitleDuration()
    {
        // If none of the three toggles is on, the stored duration stays as it was, but the refresh
        // below still runs.
        if (_show5sTitleToggle.isOn)
            SettingManager.SetShowBGMTitleDuration("5");
        else if (_show10sTitleToggle.isOn)
            SettingManager.SetShowBGMTitleDuration("10");
        else if (_showAlwaysTitleToggle.isOn)
            SettingManager.SetShowBGMTitleDuration("Always");

        if (BGMTitleShow.instance != null)
            BGMTitleShow.instance.RefreshBGMTitleDuration();
    }

    /// <summary>
    /// ReflectSettingOnUI also calls the volume setters, so the reset levels reach the mixer
    /// without further calls.
    /// </summary>
    public void ResetSound()
    {
        SettingManager.ResetSoundSetting();
        ReflectSettingOnUI();
    }

    /// <summary>
    /// Plays SE "S02" through SoundManager so the current SE level can be heard.
    /// </summary>
    public void SoundTest()
    {
        SoundManager.instance.SEControl("S02", -1f);
    }
}
