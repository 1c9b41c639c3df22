/*
 * Runs the title screen. UITransition fades a CanvasGroup in or out and switches blocksRaycasts,
 * so a hidden panel takes no clicks. ToggleAssistant swaps a Toggle's sprites between an on set
 * and an off set. TitleManager is a singleton that holds one State. SwitchToState accepts only
 * certain moves from that state, shows or hides the matching panels, and stops or restarts the
 * background particles. Right-click or Escape steps back one level. A quit request is first
 * cancelled and passed to GameManager.TryQuit, along with a callback that restores the state it
 * had before.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

#region TitleManager classes
[RequireComponent(typeof(CanvasGroup))]
public class UITransition : MonoBehaviour
{
    /// <summary>
    /// Used whenever ShowUI or HideUI receives a negative duration, which the default -1 gives. A
    /// duration of 0 switches at once with no coroutine.
    /// </summary>
    public float defaultDuration;
    public bool startHidden = true;
    public bool blockInTransit; // 动画过程中是否屏蔽操作
    /// <summary>
    /// The coroutines read its enabled flag every frame whatever blockInTransit is set to, so this
    /// reference needs a value.
    /// </summary>
    [SerializeField] Image _screenBlock;
    
    CanvasGroup _canvasGrp;

    /// <summary>
    /// Applies the starting look instantly (duration 0), so alpha and raycast blocking are correct
    /// before the first frame.
    /// </summary>
    void Awake()
    {
        _canvasGrp = GetComponent<CanvasGroup>();
        if (startHidden) HideUI(0);
        else ShowUI(0);
    }

    public void ShowUI(float duration = -1f)
    {
        // Stops any fade still running in the other direction, so the new fade starts from the
        // current alpha instead of two coroutines fighting. The block is cleared here and turned
        // on again by the coroutine.
        StopAllCoroutines();
        if (blockInTransit) _screenBlock.enabled = false;
        if (duration < 0) duration = defaultDuration;
        if (duration == 0)
        {
            _canvasGrp.alpha = 1;
            ActivateControl();
        }
        else
        {
            StartCoroutine(ShowUICoroutine(duration));
        }
    }

    /// <summary>
    /// k grows by deltaTime/duration each frame, and Lerp moves from the starting alpha toward 1.
    /// For example, from alpha 0.5 with duration 0.5, speed is 2, so at 60 fps k rises by about
    /// 0.033 per frame and alpha reaches 1 after about 30 frames. Lerp clamps k at 1, so the loop
    /// always ends.
    /// </summary>
    System.Collections.IEnumerator ShowUICoroutine(float duration)
    {
        if (blockInTransit) _screenBlock.enabled = true;
        float iAlpha = _canvasGrp.alpha;
        float speed = 1f / duration;
        float k = 0f;
        while (_canvasGrp.alpha < 1)
        {
            k += Time.deltaTime * speed;
            _canvasGrp.alpha = Mathf.Lerp(iAlpha, 1, k);
            if (!_screenBlock.enabled && blockInTransit) _screenBlock.enabled = true;
            yield return null;
        }
        // Clicks are enabled only once the panel is fully opaque.
        ActivateControl();
        if (blockInTransit) _screenBlock.enabled = false;
    }

    public void HideUI(float duration = -1f)
    {
        StopAllCoroutines();
        if (blockInTransit) _screenBlock.enabled = false;
        if (duration < 0) duration = defaultDuration;
        if (duration == 0)
        {
            _canvasGrp.alpha = 0;
            DeactivateControl();
        }
        else
        {
            StartCoroutine(HideUICoroutine(duration));
        }
    }

    System.Collections.IEnumerator HideUICoroutine(float duration)
    {
        if (blockInTransit) _screenBlock.enabled = true;
        // Unlike showing, raycasts are switched off at the start of a hide, so a fading panel
        // stops taking clicks at once.
        DeactivateControl();
        float iAlpha = _canvasGrp.alpha;
        float speed = 1f / duration;
        float k = 0f;
        while (_canvasGrp.alpha > 0)
        {
            k += Time.deltaTime * speed;
            _canvasGrp.alpha = Mathf.Lerp(iAlpha, 0, k);
            if (!_screenBlock.enabled && blockInTransit) _screenBlock.enabled = true;
            yield return null;
        }
        if (blockInTransit) _screenBlock.enabled = false;
    }

    public void ActivateControl()
    {
        _canvasGrp.blocksRaycasts = true;
    }

    public void DeactivateControl()
    {
        _canvasGrp.blocksRaycasts = false;
    }
}

/// <summary>
/// Awake stores the Toggle's current sprite and SpriteState as the off look and builds an on look
/// from the inspector sprites. SwitchToggle is registered on onValueChanged and also called once
/// straight away, so the look matches the starting isOn.
/// </summary>
[RequireComponent(typeof(Toggle))]
public class ToggleAssistant : MonoBehaviour
{
    public Sprite onNormalSprite;
    public Sprite onHighlightSprite;
    public Sprite onPressedSprite;
    
    Sprite _normalSprite;
    Toggle _toggle;
    SpriteState _onState, _offState;

    void Awake()
    {
        _toggle = GetComponent<Toggle>();
        _normalSprite = _toggle.image.sprite;
        _offState = _toggle.spriteState;
        // Only the highlighted and pressed sprites are set; the other SpriteState fields keep
        // their defaults.
        _onState = new SpriteState
        {
            highlightedSprite = onHighlightSprite,
            pressedSprite = onPressedSprite
        };
        _toggle.onValueChanged.AddListener(SwitchToggle);
        SwitchToggle(_toggle.isOn);
    }

    public void SwitchToggle(bool isOn)
    {
        if (isOn)
        {
            _toggle.image.sprite = onNormalSprite;
            _toggle.spriteState = _onState;
        }
        else
        {
            _toggle.image.sprite = _normalSprite;
            _toggle.spriteState = _offState;
        }
    }
}
#endregion

public enum State { Normal, SaveLoad, Config, Extra, CGView, Modal };

public class TitleManager : MonoBehaviour
{
    /// <summary>
    /// The first TitleManager to wake becomes instance; any later one destroys its own GameObject.
    /// </summary>
    public static TitleManager instance;
    public ParticleSystem particle;
    public UITransition loadUI, modalUI, configUI, extraUI, cgUI;
    public ConfigManager config;
    public ExtraManager extra;
    public MusicPlayer musicPlayer;

    public State currentState = State.Normal;
    bool _allowQuitting;
    /// <summary>
    /// Name of the state saved when a quit is intercepted. CancelQuit passes it back to
    /// SwitchToState.
    /// </summary>
    string _previousState;

    void Awake()
    {
        if (instance == null) instance = this;
        else
        {
            Destroy(gameObject);
            return;
        }
    }

    void Start()
    {
        SoundManager.instance.MusicList("Stop");
        SoundManager.instance.MusicControl("M04");
    }
	
	void Update ()
    {
        // Fires on release of the right mouse button (button 1) or the Escape key.
        if (Input.GetMouseButtonUp(1) || Input.GetKeyUp(KeyCode.Escape))
        {
            RightClickEscape();
        }
    }

    public void StopAnimator()
    {
        GetComponent<Animator>().Stop();
    }

    public void StartNewGame()
    {
        SoundManager.instance.MusicControl("Stop");
        GameManager.instance.StartGame();
    }

    public void SwitchToState(string stateName)
    {
        // Enum.Parse is case-sensitive and throws for a name that is not in State, so callers must
        // pass exact member names.
        State nextState = (State)System.Enum.Parse(typeof(State), stateName);
        // From Normal, any panel except CGView can open. SaveLoad and Config go back to Normal or
        // open Modal. Extra also opens CGView, and CGView returns only to Extra. Modal can close
        // to any state. Asking for the current state does nothing, and any other pair only logs in
        // debug builds.
        switch (currentState)
        {
            case State.Normal:
                if (nextState == State.SaveLoad)
                {
                    loadUI.ShowUI();
                    currentState = State.SaveLoad;
                    // StopEmitting lets particles already alive play out. Every path back to
                    // Normal restarts them with Play(true), which includes child systems.
                    particle.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
                else if (nextState == State.Modal)
                {
                    modalUI.ShowUI();
                    currentState = State.Modal;
                    particle.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
                else if (nextState == State.Config)
                {
                    configUI.ShowUI();
                    currentState = State.Config;
                    particle.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
                else if (nextState == State.Extra)
                {
                    extraUI.ShowUI();
                    extra.RefreshMusicToggles();
                    currentState = State.Extra;
                    particle.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
                else if (nextState != State.Normal && Debug.isDebugBuild) Debug.Log("StateSwitchFail");
                break;
            case State.SaveLoad:
                if (nextState == State.Normal)
                {
                    loadUI.HideUI();
                    currentState = State.Normal;
                    particle.Play(true);
                }
                else if (nextState == State.Modal)
                {
                    modalUI.ShowUI();
                    currentState = State.Modal;
                }
                else if (nextState != State.SaveLoad && Debug.isDebugBuild) Debug.Log("StateSwitchFail");
                break;
            case State.Config:
                if (nextState == State.Normal)
                {
                    configUI.HideUI();
                    currentState = State.Normal;
                    particle.Play(true);
                }
                else if (nextState == State.Modal)
                {
                    modalUI.ShowUI();
                    currentState = State.Modal;
                }
                else if (nextState != State.Config && Debug.isDebugBuild) Debug.Log("StateSwitchFail");
                break;
            case State.Extra:
                if (nextState == State.Normal)
                {
                    // Leaving Extra brings back "M04", the track Start plays, unless it is already
                    // the current music. If the Extra music player is paused with that clip
                    // loaded, switching its play toggle on resumes it; otherwise SoundManager
                    // starts it again.
                    if (SoundManager.instance.GetMusicName() != "M04")
                    {
                        if (musicPlayer.pause && SoundManager.instance.musicPlayer.clip != null && SoundManager.instance.musicPlayer.clip.name == "M04")
                        {
                            musicPlayer.playToggle.isOn = true;
                        }
                        else SoundManager.instance.MusicControl("M04");
                    }
                    extraUI.HideUI();
                    currentState = State.Normal;
                    particle.Play(true);
                }
                else if (nextState == State.Modal)
                {
                    modalUI.ShowUI();
                    currentState = State.Modal;
                }
                else if (nextState == State.CGView)
                {
                    cgUI.ShowUI();
                    currentState = State.CGView;
                }
                else if (nextState != State.Extra && Debug.isDebugBuild) Debug.Log("StateSwitchFail");
                break;
            case State.CGView:
                if (nextState == State.Extra)
                {
                    cgUI.HideUI();
                    currentState = State.Extra;
                }
                else if (nextState == State.Modal)
                {
                    modalUI.ShowUI();
                    currentState = State.Modal;
                }
                else if (nextState != State.CGView && Debug.isDebugBuild) Debug.Log("StateSwitchFail");
                break;
            case State.Modal:
                if (nextState == State.Normal)
                {
                    // Closing the modal hides only modalUI. The panel that was open before stays
                    // as it is, and currentState simply becomes the requested state.
                    modalUI.HideUI();
                    currentState = State.Normal;
                    particle.Play(true);
                }
                else if (nextState == State.SaveLoad)
                {
                    modalUI.HideUI();
                    currentState = State.SaveLoad;
                }
                else if (nextState == State.Config)
                {
                    modalUI.HideUI();
                    currentState = State.Config;
                }
                else if (nextState == State.Extra)
                {
                    modalUI.HideUI();
                    currentState = State.Extra;
                }
                else if (nextState == State.CGView)
                {
                    modalUI.HideUI();
                    currentState = State.CGView;
                }
                else if (nextState != State.Modal && Debug.isDebugBuild) Debug.Log("StateSwitchFail");
                break;
            default:
                if (Debug.isDebugBuild) Debug.Log("StateSwitchFail");
                break;
        }
    }

    /// <summary>
    /// Normal and Modal ignore this input. Config also calls config.BackToSystem after returning to
    /// Normal.
    /// </summary>
    public void RightClickEscape()
    {
        if (currentState == State.SaveLoad)
        {
            SwitchToState("Normal");
        }
        else if (currentState == State.Config)
        {
            SwitchToState("Normal");
            config.BackToSystem();
        }
        else if (currentState == State.Extra)
        {
            SwitchToState("Normal");
        }
        else if (currentState == State.CGView)
        {
            SwitchToState("Extra");
        }
    }

    public void ExitButton()
    {
        Application.Quit();
    }

    /// <summary>
    /// The first quit is cancelled and _allowQuitting is set, so a later Application.Quit goes
    /// through. Without a GameManager the flag is already set, so the immediate Quit succeeds.
    /// </summary>
    void OnApplicationQuit()
    {
        if (!_allowQuitting)
        {
            Application.CancelQuit();
            _allowQuitting = true;
            if (GameManager.instance != null)
            {
                // Stored as a name because CancelQuit replays it through SwitchToState, which
                // parses strings.
                _previousState = currentState.ToString();
                GameManager.instance.TryQuit(CancelQuit);
            }
            else
            {
                Application.Quit();
            }
        }
    }

    /// <summary>
    /// Resets the flag so the next quit is intercepted again. If currentState already equals the
    /// saved name, the transition table makes the switch do nothing.
    /// </summary>
    public void CancelQuit()
    {
        _allowQuitting = false;
        SwitchToState(_previousState);
    }

    public void OpenWebURL(string url)
    {
        Application.OpenURL(url);
    }
}
