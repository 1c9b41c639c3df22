/*
 * Runs background transitions for Stage prefabs from script commands. ChangeStage parses a string
 * array into a StageCommand, stops or fast-forwards any transition in progress, then starts one of
 * two coroutines. A variant coroutine runs when the named stage is already shown. A stage
 * coroutine runs otherwise: it instantiates the new prefab under BackPoint and moves it to
 * MiddlePoint at the end. Both animate effects on the outgoing stage, optionally through a black
 * or white interstitial, then set LevelManager.ready or release their async line. The
 * _changingStage and _changingVariant flags and standbyStage are shared with character commands
 * and GetStageInfo, which read them mid-transition.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Holds one active Stage at a time in currentStage and drives every transition through that
/// reference, so it must be assigned before the first command arrives; ChangeStage reads
/// currentStage.name before doing anything else.
/// </summary>
public class StageManager : MonoBehaviour
{
    /// <summary>
    /// The stage whose background and effects every transition animates. ChangeStage compares its
    /// name with the command to choose between a variant change and a full stage swap, and
    /// ChangeStageCoroutine replaces it with standbyStage once the transition ends.
    /// </summary>
    public Stage currentStage;

    #region Positions
    /// <summary>
    /// In the code shown, BackPoint parents each newly instantiated stage while the transition
    /// runs, and MiddlePoint parents the stage once it becomes current.
    /// </summary>
    public Transform FrontPoint, MiddlePoint, BackPoint; //Gameobjects: Stage on the fron, middle, or back
    #endregion

    /// <summary>
    /// Instance created under BackPoint by ChangeStageCoroutine. It is only meaningful while
    /// _changingStage is true, and ChangeStage promotes it to currentStage if a new command
    /// interrupts the swap.
    /// </summary>
    private Stage standbyStage;
    /// <summary>
    /// Each flag is set for the whole of a running transition and cleared at its end, or by
    /// ChangeStage when it interrupts one. ChangeStage clears both before starting a coroutine and
    /// each coroutine sets only its own, so at most one of them is true at a time.
    /// </summary>
    private bool _changingStage, _changingVariant;
    /// <summary>
    /// Handles of the running coroutines, kept so ChangeStage can stop them with StopCoroutine.
    /// Each start overwrites its field, so only the latest coroutine of each kind can be stopped
    /// this way.
    /// </summary>
    IEnumerator _stageCoroutine, _variantCoroutine, _characterCoroutine;
    /// <summary>
    /// Line number of the most recent character command. ChangeStage releases it when it stops that
    /// command's coroutine; it is -1 before any character command.
    /// </summary>
    int _characterLin = -1;
    /// <summary>
    /// Parsed form of a stage command. Expected layout: [1] sync flag, [2] stage name, [3] variant
    /// index, [4] duration in seconds, then an optional [5] mode and [6] medium. Element 0 is not
    /// read.
    /// </summary>
    struct StageCommand
    {
        public bool sync;
        public string name;
        public int variant;
        public float duration;
        public string mode;
        public string medium;

        /// <summary>
        /// Elements 1 to 4 are required, so an array shorter than five throws
        /// IndexOutOfRangeException. Unparsable values fall back to defaults instead of failing.
        /// Example: {"x","false","Park","2","1.5","Swipe","Black"} gives sync false, name Park,
        /// variant 2, duration 1.5, mode Swipe, medium Black.
        /// </summary>
        public StageCommand(string[] command)
        {
            // bool.TryParse accepts only true or false, ignoring case and surrounding whitespace.
            // Anything else, including an empty string, makes the command synchronous.
            if (!bool.TryParse(command[1], out sync))
                sync = true;
            name = command[2];
            // A non-numeric variant falls back to 0. The value is not range-checked here, so an
            // index past the stage's variants array only fails later, when a coroutine indexes
            // variants.
            if (!int.TryParse(command[3], out variant))
                variant = 0;
            // Parsed with the current culture's number format. An unparsable duration becomes 0,
            // which makes both coroutines apply the change at once without any effect.
            if (!float.TryParse(command[4], out duration))
                duration = 0;
            // A missing or empty mode defaults to Fade. A mode other than Fade, Swipe, Melt,
            // CircleOut or CircleIn matches no branch in the coroutines, so the change lands
            // immediately through their common ending.
            if (command.Length < 6 || command[5] == string.Empty)
                mode = "Fade";
            else
                mode = command[5];
            // A missing medium stays empty, which means a direct transition. Black or White
            // inserts an interstitial sprite. Any other text matches no inner branch, so the
            // chosen mode runs with no animation at all.
            if (command.Length < 7)
                medium = string.Empty;
            else
                medium = command[6];
        }

    }
    /// <summary>
    /// Fractions of the command duration spent fading into the black or white interstitial, holding
    /// it, and leaving it. The defaults sum to 1, so with duration 2 a Fade through Black takes 0.8
    /// s in, 0.4 s of hold and 0.8 s out. A fraction of 0 makes that phase's speed infinite, so the
    /// phase ends after one frame.
    /// </summary>
    public float mediumIn = 0.4f, mediumStay = 0.2f, mediumOut = 0.4f;
    /// <summary>
    /// Lerp target for fades. A background that starts opaque white changes only in alpha on the
    /// way to it, so it fades to fully transparent without any tint.
    /// </summary>
    private Color _clrWht = new Color(1f, 1f, 1f, 0);
    /// <summary>
    /// Line number of the latest asynchronous stage command. It is released when its coroutine
    /// finishes or when the next ChangeStage supersedes it, and it is -1 until the first
    /// asynchronous command.
    /// </summary>
    private int _asyncLin = -1;


    #region Assets
    /// <summary>
    /// Interstitial sprites for the Black and White media. Each is placed on backgroundMiddle
    /// during the in-phase, then on background for the hold.
    /// </summary>
    public Sprite blackSprite, whiteSprite;
    #endregion

    //Preload Stage
    ResourceRequest _preloadStage;
    /// <summary>
    /// ResourceRequest from the last preload and the coroutine awaiting it. ChangeStageCoroutine
    /// consumes the request and clears both fields before starting another preload.
    /// </summary>
    IEnumerator _preloadCoroutine;
    #region Stage Commands

    //ChangeStage command
    public void ChangeStage(string[] command, int linNum, string nextStage = "")
    {
        // Entry point for a stage command at script line linNum. When nextStage is not empty, it
        // names the stage to preload for the following command. Parsing happens before anything is
        // stopped, so a malformed array throws and leaves the running transition untouched.
        StageCommand stageCommand = new StageCommand(command);

        // Stopping here halts the animation mid-frame. The blocks below then snap the stopped
        // transition's end state into place, because the coroutine's own cleanup will never run.
        if (_stageCoroutine != null)
            StopCoroutine(_stageCoroutine);

        if (_variantCoroutine != null)
            StopCoroutine(_variantCoroutine);

        // The previous asynchronous line is released now because its coroutine, if still running,
        // has just been stopped and will not reach its own release call.
        LevelManager.RemoveAsyncLin(_asyncLin);

        // Only an asynchronous command records its line. A synchronous one leaves _asyncLin
        // unchanged and reports completion through LevelManager.ready instead.
        if (!stageCommand.sync)
            _asyncLin = linNum;

        //If stage was still changing, replace the current one with the standby one
        if (_changingStage)
        {
            // Character commands wait on _changingStage; stopping the waiting coroutine here keeps
            // it from running against the stage being swapped out. Its line is released, as it
            // will not run.
            if (_characterCoroutine != null)
                StopCoroutine(_characterCoroutine);
            LevelManager.RemoveAsyncLin(_characterLin);

            // Completes the interrupted swap at once: the outgoing stage is destroyed, and
            // standbyStage, which already carries its new background sprite, becomes current.
            Destroy(currentStage.gameObject);
            currentStage = standbyStage;
            // Passing false keeps the local transform. The stage was instantiated at BackPoint's
            // position and rotation, so it lands at MiddlePoint's origin instead of keeping
            // BackPoint's world position.
            currentStage.gameObject.transform.SetParent(MiddlePoint, false);

            _changingStage = false;
        }

        //If Stage was changing variant, finish it
        if (_changingVariant)
        {
            // Fast-forwards the interrupted variant change. backgroundBack already holds the
            // target variant, so copying it and restoring opaque white gives the same result as
            // the coroutine's final lines. ResetEffects just below clears the effect components.
            currentStage.background.sprite = currentStage.backgroundBack.sprite;
            currentStage.backgroundBack.enabled = false;
            currentStage.backgroundMiddle.enabled = false;
            currentStage.background.color = Color.white;

            _changingVariant = false;

        }

        // Unlock keys join name and variant with no separator, so Park with variant 2 is stored as
        // Park2. The Contains check keeps the list free of duplicates. The key is recorded before
        // the transition runs, so it is saved even if a later command interrupts this one.
        if (!SaveManager.save.unlocks.Contains(stageCommand.name + stageCommand.variant))
            SaveManager.save.unlocks.Add(stageCommand.name + stageCommand.variant);

        // Clears effect state on the current stage, which after the blocks above may be the
        // promoted standby stage, so the new transition starts from neutral values.
        ResetEffects();

        // Component.name is the GameObject's name, and Instantiate appends (Clone), so a stage
        // loaded by an earlier command still matches its script name. A match means only the
        // background sprite changes; otherwise a new prefab is loaded.
        if (currentStage.name == stageCommand.name || currentStage.name == stageCommand.name + "(Clone)")
        {
            _variantCoroutine = ChangeVariantCoroutine(stageCommand);
            StartCoroutine(_variantCoroutine);
        }
        else
        {
            // nextStage reaches only the full stage change. A variant change neither starts a
            // preload nor consumes a pending one.
            _stageCoroutine = ChangeStageCoroutine(stageCommand, nextStage);
            StartCoroutine(_stageCoroutine);
        }
    }

    #region Preload

    /// <summary>
    /// Starts an asynchronous load of Stages/stageName from a Resources folder and stores the
    /// request at once, so ChangeStageCoroutine can test isDone. Yielding the request only keeps
    /// the coroutine alive until loading completes.
    /// </summary>
    IEnumerator PreloadStageCoroutine(string stageName)
    {
        _preloadStage = Resources.LoadAsync("Stages/" + stageName, typeof(GameObject));

        yield return _preloadStage;
    }
    #endregion

    /// <summary>
    /// Changes currentStage's background to variant command.variant in place. backgroundBack
    /// receives the target sprite before any effect runs, and every branch ends by writing that
    /// sprite into background, so the result is the same for any mode or medium; only the animation
    /// differs.
    /// </summary>
    IEnumerator ChangeVariantCoroutine(StageCommand command)
    {
        // A duration of zero or less, or skipped VFX, swaps the sprite immediately and skips every
        // effect and flag.
        if (command.duration <= 0f || LevelManager.instance.SkippingVFX())
            currentStage.background.sprite = currentStage.variants[command.variant];
        else
        {
            // Arms the effect component for the mode on the current stage. Fade and unrecognised
            // modes arm nothing.
            EnableEffects(command.mode);

            // Raised before the first yield, so GetStageInfo and an interrupting ChangeStage see
            // the change as in progress from the first frame.
            _changingVariant = true;
            // The target sits on backgroundBack from the start. ChangeStage and GetStageInfo rely
            // on this to recover the destination variant mid-transition.
            currentStage.backgroundBack.sprite = currentStage.variants[command.variant];
            currentStage.backgroundBack.enabled = true;

            // Each branch below drives a progress value from 0 to 1 at speed per second of scaled
            // Time.deltaTime, so a phase lasts about 1/speed seconds. Because Time.deltaTime is
            // scaled, a Time.timeScale of 0 holds every phase.
            if (command.mode == "Fade")
            {
                float value = 0;

                float speed = 1f;

                if (command.medium == string.Empty)
                {
                    // Direct fade over the whole duration. Duration 0.5 gives speed 2, so value
                    // reaches 1 after about 0.5 s, or 30 frames at 60 fps.
                    speed = 1f / command.duration;

                    // Starts from the background's current colour rather than from white, so a
                    // background that is already tinted or partly transparent continues from where
                    // it is.
                    Color iColor = currentStage.background.color;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        // value can pass 1 on the last frame, for example 0.98 plus 0.05.
                        // Color.Lerp clamps it, so the final colour is exactly _clrWht.
                        currentStage.background.color = Color.Lerp(iColor, _clrWht, value);
                        // The yield comes before the pause check, so a frame passes after each
                        // step. The loop then waits out LevelManager.pause without advancing
                        // value, so pausing does not shorten the fade.
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "Black")
                {
                    // Black medium with duration 2 and mediumIn 0.4 gives speed 1/(2*0.4) = 1.25,
                    // so this fade-out takes 0.8 s while backgroundMiddle shows blackSprite.
                    speed = 1f / (command.duration * mediumIn);
                    Color iColor = currentStage.background.color;

                    currentStage.backgroundMiddle.sprite = blackSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.background.color = Color.Lerp(iColor, _clrWht, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    // The black sprite moves onto background at full opacity, so backgroundMiddle
                    // can be hidden without a visible change.
                    currentStage.background.sprite = blackSprite;
                    currentStage.background.color = Color.white;

                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    //stay
                    speed = 1f / (command.duration * mediumStay);
                    // Hold phase: value only serves as a timer and nothing is redrawn. With
                    // duration 2 and mediumStay 0.2 it lasts 0.4 s.
                    value = 0f;
                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    // Fades background, now showing the black sprite, from opaque white to
                    // transparent. backgroundBack is still enabled with the target variant.
                    speed = 1f / (command.duration * mediumOut);
                    value = 0;
                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        // The out-phase starts from Color.white rather than from the colour saved
                        // before the in-phase, because background was set to opaque white at the
                        // hold.
                        currentStage.background.color = Color.Lerp(Color.white, _clrWht, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "White")
                {
                    // The White medium mirrors the Black one step for step, with whiteSprite in
                    // place of blackSprite.
                    value = 0f;

                    speed = 1f / (command.duration * mediumIn);
                    Color iColor = currentStage.background.color;

                    currentStage.backgroundMiddle.sprite = whiteSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.background.color = Color.Lerp(iColor, _clrWht, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.background.sprite = whiteSprite;
                    currentStage.background.color = Color.white;

                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    //stay
                    speed = 1f / (command.duration * mediumStay);
                    value = 0f;
                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    speed = 1f / (command.duration * mediumOut);
                    value = 0;
                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.background.color = Color.Lerp(Color.white, _clrWht, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
            }
            else if (command.mode == "Swipe")
            {
                float value = 0;

                float speed = 1f;

                if (command.medium == string.Empty)
                {
                    // The ghost effect's sweep is split by _swipeOffset. With the default 0.2 and
                    // duration 1, _ClipRight goes from 0 to 1 in 0.8 s, then _offset shrinks from
                    // 0.2 to 0 in the remaining 0.2 s.
                    speed = 1f / (command.duration * (1f - _swipeOffset));

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        // _ClipRight follows value directly from 0 to 1; Mathf.Lerp(0, 1, value)
                        // only clamps it.
                        currentStage.ghostEffect._ClipRight = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    // Second part of the swipe. A _swipeOffset of 0 would make this speed infinite
                    // and the phase a single frame.
                    speed = 1f / (command.duration * _swipeOffset);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        // _offset shrinks from _swipeOffset to 0 as value rises, so the sweep ends
                        // with no offset.
                        currentStage.ghostEffect._offset = Mathf.Lerp(_swipeOffset, 0, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "Black")
                {
                    // Through a medium, the same two-part sweep fits inside the in-phase. Duration
                    // 2 gives 2*0.4*0.8 = 0.64 s of clipping and 2*0.4*0.2 = 0.16 s of offset.
                    speed = 1f / (command.duration * mediumIn * (1f - _swipeOffset));

                    currentStage.backgroundMiddle.sprite = blackSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._ClipRight = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumIn * _swipeOffset);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._offset = Mathf.Lerp(_swipeOffset, 0, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    // At the hold the interstitial becomes the background, and the ghost effect is
                    // rewound to its armed values (_offset at _swipeOffset, _ClipRight at 0),
                    // ready for the second sweep.
                    currentStage.background.sprite = blackSprite;
                    currentStage.ghostEffect._offset = _swipeOffset;
                    currentStage.ghostEffect._ClipRight = 0;

                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    // The interstitial layer is switched off before the second sweep, which then
                    // runs over the background now holding blackSprite.
                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    value = 0f;
                    // Second sweep's clip phase. With the default fields and duration 2 it takes
                    // 2*0.4*0.8 = 0.64 s.
                    speed = 1f / (command.duration * mediumOut * (1f - _swipeOffset));

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._ClipRight = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumIn * _swipeOffset);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._offset = Mathf.Lerp(_swipeOffset, 0, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "White")
                {
                    // The White medium is identical to the Black swipe above, with whiteSprite.
                    speed = 1f / (command.duration * mediumIn * (1f - _swipeOffset));

                    currentStage.backgroundMiddle.sprite = whiteSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._ClipRight = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumIn * _swipeOffset);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._offset = Mathf.Lerp(_swipeOffset, 0, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.background.sprite = whiteSprite;
                    currentStage.ghostEffect._offset = _swipeOffset;
                    currentStage.ghostEffect._ClipRight = 0;

                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    value = 0f;
                    speed = 1f / (command.duration * mediumOut * (1f - _swipeOffset));

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._ClipRight = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumIn * _swipeOffset);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._offset = Mathf.Lerp(_swipeOffset, 0, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
            }
            else if (command.mode == "Melt")
            {
                float value = 0;

                float speed = 1f;

                if (command.medium == string.Empty)
                {
                    // TurnToLiquid rises from 0 to 1 over the full duration on the liquify effect
                    // armed by EnableEffects.
                    speed = 1f / command.duration;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.liquifyEffect.TurnToLiquid = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "Black")
                {
                    speed = 1f / (command.duration * mediumIn);

                    currentStage.backgroundMiddle.sprite = blackSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.liquifyEffect.TurnToLiquid = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);
                    // Disabling the effect and zeroing TurnToLiquid shows the black background
                    // unmelted during the hold. The effect is enabled again for the out-phase,
                    // which melts from 0 once more.
                    currentStage.liquifyEffect.enabled = false;
                    currentStage.liquifyEffect.TurnToLiquid = 0;

                    currentStage.background.sprite = blackSprite;
                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumOut);
                    currentStage.liquifyEffect.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.liquifyEffect.TurnToLiquid = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "White")
                {
                    // The White medium follows the Black melt, with whiteSprite.
                    speed = 1f / (command.duration * mediumIn);

                    currentStage.backgroundMiddle.sprite = whiteSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.liquifyEffect.TurnToLiquid = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);
                    currentStage.liquifyEffect.enabled = false;
                    currentStage.liquifyEffect.TurnToLiquid = 0;

                    currentStage.background.sprite = whiteSprite;
                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumOut);
                    currentStage.liquifyEffect.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.liquifyEffect.TurnToLiquid = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
            }
            else if (command.mode == "CircleOut")
            {
                // CircleOut starts with _InOut 1 and _Offset -0.2, the same values ResetEffects
                // and EnableEffects leave, and grows _Offset to 1.
                currentStage.circleEffect._InOut = 1;
                currentStage.circleEffect._Offset = -0.2f;

                float value = 0;

                float speed = 1f;

                if (command.medium == string.Empty)
                {
                    speed = 1f / command.duration;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        // _Offset travels 1.2 units from -0.2 to 1 over the duration, so duration
                        // 2 moves it 0.6 units per second.
                        currentStage.circleEffect._Offset = Mathf.Lerp(-0.2f, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "Black")
                {
                    speed = 1f / (command.duration * mediumIn);

                    currentStage.backgroundMiddle.sprite = blackSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(-0.2f, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);

                    currentStage.background.sprite = blackSprite;

                    // For the hold the circle is flipped to _InOut 0 at _Offset 1, the starting
                    // values of CircleIn, so the out-phase below runs the reverse sweep from 1
                    // back to -0.2.
                    currentStage.circleEffect._InOut = 0;
                    currentStage.circleEffect._Offset = 1f;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    value = 0f;
                    speed = 1f / (command.duration * mediumOut);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        // Reverse sweep over the out-phase with the circle at _InOut 0, ending at
                        // -0.2.
                        currentStage.circleEffect._Offset = Mathf.Lerp(1f, -0.2f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "White")
                {
                    speed = 1f / (command.duration * mediumIn);

                    currentStage.backgroundMiddle.sprite = whiteSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(-0.2f, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);

                    currentStage.background.sprite = whiteSprite;

                    currentStage.circleEffect._InOut = 0;
                    currentStage.circleEffect._Offset = 1f;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    value = 0f;
                    speed = 1f / (command.duration * mediumOut);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(1f, -0.2f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
            }
            else if (command.mode == "CircleIn")
            {
                // CircleIn uses the reverse settings: _InOut 0, with _Offset driven from 1 down to
                // -0.2. These values overwrite the 0.99 that EnableEffects wrote just before.
                currentStage.circleEffect._InOut = 0;
                currentStage.circleEffect._Offset = 1f;

                float value = 0;

                float speed = 1f;

                if (command.medium == string.Empty)
                {
                    speed = 1f / command.duration;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        // Sweep from 1 down to -0.2 over the whole duration.
                        currentStage.circleEffect._Offset = Mathf.Lerp(1f, -0.2f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "Black")
                {
                    speed = 1f / (command.duration * mediumIn);

                    currentStage.backgroundMiddle.sprite = blackSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(1f, -0.2f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);

                    currentStage.background.sprite = blackSprite;

                    // Flipped back to the CircleOut starting values for the hold, so the out-phase
                    // grows _Offset from -0.2 to 1.
                    currentStage.circleEffect._InOut = 1;
                    currentStage.circleEffect._Offset = -0.2f;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    value = 0f;
                    speed = 1f / (command.duration * mediumOut);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(-0.2f, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "White")
                {
                    speed = 1f / (command.duration * mediumIn);

                    currentStage.backgroundMiddle.sprite = whiteSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(1f, -0.2f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);

                    currentStage.background.sprite = whiteSprite;

                    currentStage.circleEffect._InOut = 1;
                    currentStage.circleEffect._Offset = -0.2f;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    value = 0f;
                    speed = 1f / (command.duration * mediumOut);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(-0.2f, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
            }

            // Common ending for every mode and medium, including unrecognised ones that skipped
            // all animation. The target variant goes onto background at full opacity, and the
            // helper layers are turned off.
            currentStage.background.sprite = currentStage.variants[command.variant];
            currentStage.background.color = Color.white;

            ResetEffects();

            currentStage.backgroundBack.enabled = false;
            currentStage.backgroundMiddle.enabled = false;

            // Cleared only here. If ChangeStage stops the coroutine first, ChangeStage clears the
            // flag itself after fast-forwarding.
            _changingVariant = false;
        }
        // When duration is 0 or VFX are skipped, the coroutine never yields. This then runs inside
        // StartCoroutine, so a synchronous command is marked ready before ChangeStage returns.
        if (command.sync)
            LevelManager.ready = true;
        else
            LevelManager.RemoveAsyncLin(_asyncLin);
    }
    /// <summary>
    /// Replaces currentStage with a new prefab. The new instance is built under BackPoint as
    /// standbyStage, and the transition animates the outgoing currentStage. Only at the end is the
    /// old stage destroyed and the new one moved to MiddlePoint. _changingStage covers the whole
    /// span, so character commands and GetStageInfo see the swap as in progress.
    /// </summary>
    IEnumerator ChangeStageCoroutine(StageCommand command, string nextStage)
    {
        // Set before any work, so a CharacterControl started in the same frame already waits.
        _changingStage = true;

        // Destroy is deferred to the end of the frame, so destroying children while iterating
        // BackPoint does not disturb the loop. Any existing children are cleared before the new
        // instance joins.
        if (BackPoint.childCount > 0)
        {
            foreach (Transform child in BackPoint)
            {
                Destroy(child.gameObject);
            }
        }

        // If no prefab exists at Stages/<name>, Resources.Load returns null and Instantiate
        // throws. The exception ends the coroutine with _changingStage still set.
        GameObject newStage;

        // The preloaded asset is used whenever a finished request exists, whatever stage it was
        // loaded for, so nextStage must match the following command's stage. A request serves that
        // one change only.
        if (_preloadStage != null && _preloadStage.isDone)
            newStage = Instantiate(_preloadStage.asset, BackPoint.position, BackPoint.rotation, BackPoint) as GameObject;
        else
            newStage = Instantiate(Resources.Load("Stages/" + command.name, typeof(GameObject)), BackPoint.position, BackPoint.rotation, BackPoint) as GameObject;
        // The request is dropped whether or not it was used. An unfinished preload is therefore
        // abandoned, and its stage was loaded synchronously above instead.
        _preloadStage = null;

        // Any preload still running is stopped before a new one starts, so at most one request is
        // pending.
        if (_preloadCoroutine != null)
        {
            StopCoroutine(_preloadCoroutine);
            _preloadCoroutine = null;
        }

        // Preloads the stage the caller named for the following command. An empty nextStage leaves
        // nothing preloaded, and the next change loads synchronously.
        if (nextStage != string.Empty)
        {
            _preloadCoroutine = PreloadStageCoroutine(nextStage);
            StartCoroutine(_preloadCoroutine);
        }

        // GetComponent returns null if the prefab's root has no Stage component, in which case the
        // next line throws.
        standbyStage = newStage.GetComponent<Stage>();

        // The new stage gets its target variant before the transition. It is therefore already
        // correct when it becomes current and when GetStageInfo reports it.
        standbyStage.background.sprite = standbyStage.variants[command.variant];

        // Effects are armed on the outgoing currentStage; the incoming standbyStage is never
        // animated.
        if (command.duration > 0 && !LevelManager.instance.SkippingVFX())
        {
            EnableEffects(command.mode);

            // The mode and medium branches below repeat those of ChangeVariantCoroutine step for
            // step. Here they run on the outgoing stage, which is destroyed afterwards.
            if (command.mode == "Fade")
            {
                float value = 0;

                float speed = 1f;

                if (command.medium == string.Empty)
                {
                    speed = 1f / command.duration;

                    // As in the variant fade, the starting colour is read from the outgoing
                    // background. Duration 1.5 gives speed 0.667 and a fade of about 1.5 s.
                    Color iColor = currentStage.background.color;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.background.color = Color.Lerp(iColor, _clrWht, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "Black")
                {
                    speed = 1f / (command.duration * mediumIn);
                    Color iColor = currentStage.background.color;

                    currentStage.backgroundMiddle.sprite = blackSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.background.color = Color.Lerp(iColor, _clrWht, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    // The outgoing stage shows the interstitial sprite at full opacity during the
                    // hold. Its later fade-out leaves the stage fully transparent just before it
                    // is destroyed.
                    currentStage.background.sprite = blackSprite;
                    currentStage.background.color = Color.white;

                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    //stay
                    speed = 1f / (command.duration * mediumStay);
                    value = 0f;
                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    speed = 1f / (command.duration * mediumOut);
                    value = 0;
                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.background.color = Color.Lerp(Color.white, _clrWht, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "White")
                {
                    value = 0f;

                    speed = 1f / (command.duration * mediumIn);
                    Color iColor = currentStage.background.color;

                    currentStage.backgroundMiddle.sprite = whiteSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.background.color = Color.Lerp(iColor, _clrWht, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.background.sprite = whiteSprite;
                    currentStage.background.color = Color.white;

                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    //stay
                    speed = 1f / (command.duration * mediumStay);
                    value = 0f;
                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    speed = 1f / (command.duration * mediumOut);
                    value = 0;
                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        // After this loop the outgoing background is fully transparent, and it
                        // stays so until the stage is destroyed at the end of the coroutine.
                        currentStage.background.color = Color.Lerp(Color.white, _clrWht, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
            }
            else if (command.mode == "Swipe")
            {
                float value = 0;

                float speed = 1f;

                if (command.medium == string.Empty)
                {
                    // Same split as in the variant swipe. Duration 3 gives 2.4 s of clipping, then
                    // 0.6 s of offset at the default _swipeOffset.
                    speed = 1f / (command.duration * (1f - _swipeOffset));

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._ClipRight = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * _swipeOffset);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._offset = Mathf.Lerp(_swipeOffset, 0, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "Black")
                {
                    speed = 1f / (command.duration * mediumIn * (1f - _swipeOffset));

                    currentStage.backgroundMiddle.sprite = blackSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._ClipRight = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumIn * _swipeOffset);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._offset = Mathf.Lerp(_swipeOffset, 0, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.background.sprite = blackSprite;
                    currentStage.ghostEffect._offset = _swipeOffset;
                    currentStage.ghostEffect._ClipRight = 0;

                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    value = 0f;
                    speed = 1f / (command.duration * mediumOut * (1f - _swipeOffset));

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._ClipRight = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumIn * _swipeOffset);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._offset = Mathf.Lerp(_swipeOffset, 0, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "White")
                {
                    speed = 1f / (command.duration * mediumIn * (1f - _swipeOffset));

                    currentStage.backgroundMiddle.sprite = whiteSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._ClipRight = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumIn * _swipeOffset);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._offset = Mathf.Lerp(_swipeOffset, 0, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.background.sprite = whiteSprite;
                    currentStage.ghostEffect._offset = _swipeOffset;
                    currentStage.ghostEffect._ClipRight = 0;

                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    value = 0f;
                    speed = 1f / (command.duration * mediumOut * (1f - _swipeOffset));

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._ClipRight = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumIn * _swipeOffset);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.ghostEffect._offset = Mathf.Lerp(_swipeOffset, 0, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
            }
            else if (command.mode == "Melt")
            {
                float value = 0;

                float speed = 1f;

                if (command.medium == string.Empty)
                {
                    // The outgoing stage melts over the whole duration. Apart from ResetEffects at
                    // the end, nothing undoes the melt before the stage is destroyed.
                    speed = 1f / command.duration;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.liquifyEffect.TurnToLiquid = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "Black")
                {
                    speed = 1f / (command.duration * mediumIn);

                    currentStage.backgroundMiddle.sprite = blackSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.liquifyEffect.TurnToLiquid = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    // Same hold as in the variant melt: the effect is switched off and zeroed, so
                    // the outgoing stage shows the interstitial unmelted.
                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);
                    currentStage.liquifyEffect.enabled = false;
                    currentStage.liquifyEffect.TurnToLiquid = 0;

                    currentStage.background.sprite = blackSprite;
                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumOut);
                    currentStage.liquifyEffect.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.liquifyEffect.TurnToLiquid = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "White")
                {
                    speed = 1f / (command.duration * mediumIn);

                    currentStage.backgroundMiddle.sprite = whiteSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.liquifyEffect.TurnToLiquid = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);
                    currentStage.liquifyEffect.enabled = false;
                    currentStage.liquifyEffect.TurnToLiquid = 0;

                    currentStage.background.sprite = whiteSprite;
                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumOut);
                    currentStage.liquifyEffect.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.liquifyEffect.TurnToLiquid = Mathf.Lerp(0, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
            }
            else if (command.mode == "CircleOut")
            {
                // Circle modes start from the same explicit values as in the variant coroutine.
                currentStage.circleEffect._InOut = 1;
                currentStage.circleEffect._Offset = -0.2f;

                float value = 0;

                float speed = 1f;

                if (command.medium == string.Empty)
                {
                    speed = 1f / command.duration;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(-0.2f, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "Black")
                {
                    speed = 1f / (command.duration * mediumIn);

                    currentStage.backgroundMiddle.sprite = blackSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(-0.2f, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);

                    // As in the variant coroutine, the outgoing stage holds the interstitial with
                    // the circle flipped for the reverse sweep.
                    currentStage.background.sprite = blackSprite;

                    currentStage.circleEffect._InOut = 0;
                    currentStage.circleEffect._Offset = 1f;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    value = 0f;
                    speed = 1f / (command.duration * mediumOut);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(1f, -0.2f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "White")
                {
                    speed = 1f / (command.duration * mediumIn);

                    currentStage.backgroundMiddle.sprite = whiteSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(-0.2f, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);

                    currentStage.background.sprite = whiteSprite;

                    currentStage.circleEffect._InOut = 0;
                    currentStage.circleEffect._Offset = 1f;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    value = 0f;
                    speed = 1f / (command.duration * mediumOut);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(1f, -0.2f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
            }
            else if (command.mode == "CircleIn")
            {
                // These starting values replace the 0.99 set by EnableEffects before any frame
                // passes.
                currentStage.circleEffect._InOut = 0;
                currentStage.circleEffect._Offset = 1f;

                float value = 0;

                float speed = 1f;

                if (command.medium == string.Empty)
                {
                    speed = 1f / command.duration;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(1f, -0.2f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "Black")
                {
                    speed = 1f / (command.duration * mediumIn);

                    currentStage.backgroundMiddle.sprite = blackSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(1f, -0.2f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);

                    // Flipped to the CircleOut starting values for the hold and the out-phase.
                    currentStage.background.sprite = blackSprite;

                    currentStage.circleEffect._InOut = 1;
                    currentStage.circleEffect._Offset = -0.2f;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    value = 0f;
                    speed = 1f / (command.duration * mediumOut);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(-0.2f, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
                else if (command.medium == "White")
                {
                    speed = 1f / (command.duration * mediumIn);

                    currentStage.backgroundMiddle.sprite = whiteSprite;
                    currentStage.backgroundMiddle.enabled = true;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(1f, -0.2f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    value = 0f;
                    speed = 1f / (command.duration * mediumStay);

                    currentStage.background.sprite = whiteSprite;

                    currentStage.circleEffect._InOut = 1;
                    currentStage.circleEffect._Offset = -0.2f;

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;

                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }

                    currentStage.backgroundMiddle.enabled = false;
                    currentStage.backgroundMiddle.sprite = null;

                    value = 0f;
                    speed = 1f / (command.duration * mediumOut);

                    while (value < 1f)
                    {
                        value += speed * Time.deltaTime;
                        currentStage.circleEffect._Offset = Mathf.Lerp(-0.2f, 1f, value);
                        yield return null;

                        while (LevelManager.pause)
                            yield return null;
                    }
                }
            }
        }

        // ResetEffects runs while currentStage is still the outgoing stage. It returns that
        // stage's effects to neutral just before the stage is destroyed; the incoming stage's
        // effects are not touched here.
        ResetEffects();

        // Destroy takes effect at the end of the frame, but currentStage is repointed immediately,
        // so everything after this line addresses the new stage.
        Destroy(currentStage.gameObject);
        currentStage = standbyStage;
        // false keeps the local transform, so the new stage, created at BackPoint's position and
        // rotation, takes MiddlePoint's origin.
        newStage.transform.SetParent(MiddlePoint, false);

        // Completion is reported and _changingStage is cleared without a yield between them.
        if (command.sync)
            LevelManager.ready = true;
        else
            LevelManager.RemoveAsyncLin(_asyncLin);

        // Cleared last, so CharacterControlCoroutine, which polls this flag, only proceeds once
        // currentStage already points at the new stage.
        _changingStage = false;
    }

    /// <summary>
    /// Calls RemoveAllAsyncLins on each character of currentStage only; characters on a standby
    /// stage are not included.
    /// </summary>
    void RemoveCharAsyncLines()
    {
        for (int i = 0; i < currentStage.characters.Length; i++)
        {
            currentStage.characters[i].RemoveAllAsyncLins();
        }
    }

    #endregion

    #region CharacterControl

    /// <summary>
    /// Queues a character command for script line index. The coroutine and line are stored so
    /// ChangeStage can cancel and release them if it interrupts a stage swap. A second call
    /// overwrites both fields, so only the latest pending command can be cancelled that way.
    /// </summary>
    public void CharacterControl(string[] command, int index)
    {
        _characterCoroutine = CharacterControlCoroutine(command, index);
        _characterLin = index;
        StartCoroutine(_characterCoroutine);
    }

    /// <summary>
    /// Waits a frame at a time while a stage swap runs, then forwards the command to currentStage,
    /// which by then is the new stage. When no swap is running, the loop never yields and the
    /// command executes inside StartCoroutine.
    /// </summary>
    IEnumerator CharacterControlCoroutine(string[] command, int index)
    {
        while (_changingStage)
            yield return null;

        currentStage.CharacterControl(command, index);
    }
    #endregion

    #region SaveSystem
    //This is for the save system
    //Return a two dimentional array containing the current state of the stage, with each character
    //[i,0]: character pose index; [i,1]: index of the parent position; [i,2]: targetDegree
    public string[,] GetStageInfo()
    {
        // One row per character plus row 0 for the background, with three columns each. During a
        // swap the incoming stage decides the size, so three characters there give a 4 by 3 array.
        // Cells for which no match is found below stay null.
        string[,] stageInfo = new string[((_changingStage) ? (standbyStage.characters.Length + 1) : (currentStage.characters.Length + 1)), 3];

        // During a variant change the destination variant is read from backgroundBack, because
        // background still shows the old sprite until the coroutine ends.
        if (_changingVariant)
        {
            //First, the background info
            //[0,0]: background.name; [0,1]:background.index; [0,2]: background.sprite.name
            stageInfo[0, 0] = currentStage.gameObject.name;
            // Linear search by sprite reference. The first matching index wins, so two variant
            // slots holding the same sprite report the lower index.
            for (int i = 0; i < currentStage.variants.Length; i++)
            {
                if (currentStage.backgroundBack.sprite == currentStage.variants[i])
                {
                    stageInfo[0, 1] = i.ToString();
                    stageInfo[0, 2] = currentStage.variants[i].name;
                    break;
                }
            }

            //Second, the character info
            for (int i = 0; i < currentStage.characters.Length; i++)
            {
                // A character in the middle of a pose change is reported by its back sprite,
                // otherwise by its front sprite. ChangingPose is called again on each iteration.
                for (int j = 0; j < currentStage.characters[i].poses.Length; j++)
                {
                    if (currentStage.characters[i].ChangingPose() && currentStage.characters[i].back.sprite == currentStage.characters[i].poses[j])
                    {
                        stageInfo[i + 1, 0] = j.ToString();
                        break;
                    }
                    else if (!currentStage.characters[i].ChangingPose() && currentStage.characters[i].front.sprite == currentStage.characters[i].poses[j])
                    {
                        stageInfo[i + 1, 0] = j.ToString();
                        break;
                    }
                }
                //Check which position (parent object) the character should be in
                for (int j = 0; j < currentStage.positions.Length; j++)
                {
                    // The position index is the first entry of positions that is the character's
                    // direct parent. A character parented anywhere else leaves this column null.
                    if (currentStage.characters[i].transform.parent == currentStage.positions[j])
                    {
                        stageInfo[i + 1, 1] = j.ToString();
                        break;
                    }
                }

                stageInfo[i + 1, 2] = currentStage.characters[i].targetDegree.ToString();
            }
        }
        else if (_changingStage)
        {
            //First, the background info
            //[0,0]: background.name; [0,1]:background.index; [0,2]: background.sprite.name
            stageInfo[0, 0] = standbyStage.gameObject.name;
            // During a swap the save describes the incoming stage. Its name is the instance name,
            // which carries the (Clone) suffix that ChangeStage's name check also accepts. Its
            // variant is found in background because ChangeStageCoroutine set it before animating.
            for (int i = 0; i < standbyStage.variants.Length; i++)
            {
                if (standbyStage.background.sprite == standbyStage.variants[i])
                {
                    stageInfo[0, 1] = i.ToString();
                    stageInfo[0, 2] = standbyStage.variants[i].name;
                    break;
                }
            }

            //Second, the character info
            for (int i = 0; i < standbyStage.characters.Length; i++)
            {
                // Characters on the incoming stage are saved as pose 0, position 0 and degree 0
                // instead of being read from their components.
                stageInfo[i + 1, 0] = "0";
                stageInfo[i + 1, 1] = "0";

                stageInfo[i + 1, 2] = "0";

            }
        }
        else
        {
            //First, the background info
            //[0,0]: background.name; [0,1]:background.index; [0,2]: background.sprite.name
            stageInfo[0, 0] = currentStage.gameObject.name;
            for (int i = 0; i < currentStage.variants.Length; i++)
            {
                // Outside transitions the visible background sprite identifies the variant.
                if (currentStage.background.sprite == currentStage.variants[i])
                {
                    stageInfo[0, 1] = i.ToString();
                    stageInfo[0, 2] = currentStage.variants[i].name;
                    break;
                }
            }

            //Second, the character info
            for (int i = 0; i < currentStage.characters.Length; i++)
            {
                for (int j = 0; j < currentStage.characters[i].poses.Length; j++)
                {
                    if (currentStage.characters[i].ChangingPose() && currentStage.characters[i].back.sprite == currentStage.characters[i].poses[j])
                    {
                        stageInfo[i + 1, 0] = j.ToString();
                        break;
                    }
                    else if (!currentStage.characters[i].ChangingPose() && currentStage.characters[i].front.sprite == currentStage.characters[i].poses[j])
                    {
                        stageInfo[i + 1, 0] = j.ToString();
                        break;
                    }
                }
                //Check which position (parent object) the character should be in
                for (int j = 0; j < currentStage.positions.Length; j++)
                {
                    if (currentStage.characters[i].transform.parent == currentStage.positions[j])
                    {
                        stageInfo[i + 1, 1] = j.ToString();
                        break;
                    }
                }

                stageInfo[i + 1, 2] = currentStage.characters[i].targetDegree.ToString();
            }
        }


        // Every cell is a string or null; converting them back is up to the caller.
        return stageInfo;

    }
    #endregion

    #region Effects
    //Reset all Transition effects
    private void ResetEffects()
    {
        //Ghostly
        currentStage.ghostEffect._offset = 0;
        currentStage.ghostEffect._ClipRight = 0;
        currentStage.ghostEffect.enabled = false;
        //Liquify
        currentStage.liquifyEffect.TurnToLiquid = 0;
        currentStage.liquifyEffect.enabled = false;
        //Oval
        currentStage.circleEffect._InOut = 1;
        // The circle is left in the CircleOut starting state, _InOut 1 at _Offset -0.2, the same
        // values EnableEffects writes for CircleOut.
        currentStage.circleEffect._Offset = -0.2f;
        currentStage.circleEffect.enabled = false;
    }
    /// <summary>
    /// The clip phase of a swipe takes the remaining 1 - _swipeOffset of its time, so the default
    /// 0.2 splits it 80/20. A value of 0 or 1 makes one phase's speed infinite.
    /// </summary>
    private float _swipeOffset = 0.2f; //Offset value in the Ghostly effect, set to default setting
    //Enable the transition vfx specified in 'mode'
    //'Swipe' --> the ghostly effect; 'Melt'-->the liquefy effect; 'Fade'-->do nothing;
    private void EnableEffects(string mode)
    {
        // Modes not listed, including Fade, arm nothing. Only the chosen effect is enabled; the
        // others stay as ResetEffects left them.
        if (mode == "Swipe")
        {
            // Arms the ghost effect at full offset with nothing clipped, the values the swipe
            // branches lerp from.
            currentStage.ghostEffect._offset = _swipeOffset;
            currentStage.ghostEffect._ClipRight = 0;
            currentStage.ghostEffect.enabled = true;
        }
        else if (mode == "Melt")
        {
            currentStage.liquifyEffect.TurnToLiquid = 0;
            currentStage.liquifyEffect.enabled = true;
        }
        else if (mode == "CircleIn")
        {
            currentStage.circleEffect._InOut = 0;
            // Starts CircleIn at 0.99; both coroutines then set _Offset to 1 before any frame
            // passes.
            currentStage.circleEffect._Offset = 0.99f;
            currentStage.circleEffect.enabled = true;
        }
        else if (mode == "CircleOut")
        {
            currentStage.circleEffect._InOut = 1;
            currentStage.circleEffect._Offset = -0.2f;
            currentStage.circleEffect.enabled = true;
        }
    }
    #endregion
}
