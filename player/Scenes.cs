// The host's scenes: each builds its GameObjects with the field values that the inspector would
// hold, with blank sprites, and wires the menu controls to the methods their names say.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Each scene builder runs when SceneManager loads its name and builds the scene anew. The sprites
/// and the mixer below are created once per run, so every build and every stage share the same
/// Sprite objects, and every settings screen drives one mixer.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Program checks its first argument against this list, so it has to match the names registered
    /// below; a name missing here would be read as the script file path instead.
    /// </summary>
    public static readonly string[] names = { "SplashScreen", "TitleLevel", "DemoLevel", "Benchmark03" };
    public static AudioMixer mixer = new AudioMixer();

    /// <summary>
    /// Sprites carry only a name, which is what show prints for them, e.g. "sprite=Street1".
    /// </summary>
    static Sprite black = new Sprite("Black"), white = new Sprite("White");
    static Sprite tabSprite = new Sprite("Tab"), tabOnSprite = new Sprite("TabOn");
    /// <summary>
    /// Order matters here: BuildStage shows the first variant on the background, and the CG buttons
    /// hand these same arrays to their previews.
    /// </summary>
    static Sprite[] streetVariants = { new Sprite("Street0"), new Sprite("Street1") };
    static Sprite[] roomVariants = { new Sprite("Room0") };
    static Sprite[] crysPoses = { new Sprite("CrysPose0"), new Sprite("CrysPose1") };

    /// <summary>
    /// Program calls this once before the first scene loads. The stage prefabs are factories, so
    /// each load of "Stages/Street" builds a new Stage with a character, and each load of
    /// "Stages/Room" builds one without.
    /// </summary>
    public static void Register()
    {
        SceneManager.Register("SplashScreen", SplashScreenScene);
        SceneManager.Register("TitleLevel", TitleLevel);
        SceneManager.Register("DemoLevel", DemoLevel);
        SceneManager.Register("Benchmark03", Benchmark03Scene);
        Resources.Register("Stages/Street", () => BuildStage("Street", streetVariants, true).gameObject);
        Resources.Register("Stages/Room", () => BuildStage("Room", roomVariants, false).gameObject);
    }

    //  ======================================================================= helpers

    static GameObject Go(string name, Transform parent, float x = 0, float y = 0)
    {
        // Every object gets a RectTransform, world objects such as stages and characters included,
        // so show prints a size for all of them.
        GameObject go = new GameObject(name, typeof(RectTransform));
        // A null parent makes a root object. SetParent with worldPositionStays false keeps the
        // local values, so x and y below are relative to the parent and z starts at 0.
        if (parent != null)
            go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static T Add<T>(string name, Transform parent) where T : Component
    {
        return Go(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// Sets a [SerializeField] field, as the inspector does.
    /// </summary>
    static void Set(object target, string field, object value)
    {
        // The field is looked up on the runtime type, public or not, and written by reflection. A
        // misspelt name gives a null FieldInfo, so the call throws and the scene fails while
        // building.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        TextMeshProUGUI tmp = Add<TextMeshProUGUI>(name, parent);
        tmp.text = text;
        return tmp;
    }

    static Button Btn(string name, Transform parent, UnityAction onClick)
    {
        Image image = Add<Image>(name, parent);
        Button button = image.gameObject.AddComponent<Button>();
        // Assigning image makes the Button's transitions drive that same Image.
        button.image = image;
        if (onClick != null)
            button.onClick.AddListener(onClick);
        return button;
    }

    static Toggle Tgl(string name, Transform parent, bool isOn, ToggleGroup group, UnityAction onChange)
    {
        Image image = Add<Image>(name, parent);
        Toggle toggle = image.gameObject.AddComponent<Toggle>();
        toggle.image = image;
        toggle.isOn = isOn;
        toggle.group = group;
        // The bool is dropped, so onChange runs on every change, whether on or off. isOn is set
        // before the listener is added, so the starting value never calls it.
        if (onChange != null)
            toggle.onValueChanged.AddListener(_ => onChange());
        return toggle;
    }

    /// <summary>
    /// A tab: a toggle whose ToggleAssistant swaps in the "on" sprites while it is on.
    /// </summary>
    static Toggle Tab(string name, Transform parent, bool isOn, ToggleGroup group, UnityAction onChange)
    {
        Toggle tab = Tgl(name, parent, isOn, group, onChange);
        tab.image.sprite = tabSprite;
        ToggleAssistant look = tab.gameObject.AddComponent<ToggleAssistant>();
        look.onNormalSprite = tabOnSprite;
        look.onHighlightSprite = tabOnSprite;
        look.onPressedSprite = tabOnSprite;
        return tab;
    }

    static ToggleGroup Group(string name, Transform parent, bool allowSwitchOff = false)
    {
        ToggleGroup group = Add<ToggleGroup>(name, parent);
        // With allowSwitchOff false, one toggle in the group must stay on. The resolution and
        // songs groups pass true, so they may end with none on.
        group.allowSwitchOff = allowSwitchOff;
        return group;
    }

    /// <summary>
    /// A slider over 0 to 1, the range every settings slider has.
    /// </summary>
    static Slider Sld(string name, Transform parent, float value, UnityAction onChange)
    {
        Slider slider = Add<Slider>(name, parent);
        // As in Tgl, the starting value is set before the listener exists, so building calls no
        // setter.
        slider.value = value;
        if (onChange != null)
            slider.onValueChanged.AddListener(_ => onChange());
        return slider;
    }

    static UITransition Panel(string name, Transform parent, Image screenBlock)
    {
        UITransition panel = Add<UITransition>(name, parent);
        // Every panel of a scene receives the same ScreenBlock image through the private
        // _screenBlock field, with 0.3 s transitions and blockInTransit on.
        panel.defaultDuration = 0.3f;
        panel.blockInTransit = true;
        Set(panel, "_screenBlock", screenBlock);
        return panel;
    }

    static Image ScreenBlock(Transform canvas)
    {
        Image block = Add<Image>("ScreenBlock", canvas);
        block.enabled = false;
        return block;
    }

    /// <summary>
    /// The sound manager, with its five named sources, and the game manager are made as root
    /// objects, so a script can address them as "SoundManager/MusicSource" and so on. Only the
    /// title and the demo level call this.
    /// </summary>
    static void Singletons()
    {
        SoundManager sound = new GameObject("SoundManager").AddComponent<SoundManager>();
        sound.musicPlayer = Add<AudioSource>("MusicSource", sound.transform);
        sound.sfxPlayer = Add<AudioSource>("SFXSource", sound.transform);
        sound.cvPlayer = Add<AudioSource>("CVSource", sound.transform);
        sound.sePlayer = Add<AudioSource>("SESource", sound.transform);
        sound.seLoopPlayer = Add<AudioSource>("SELoopSource", sound.transform);
        // Of the five sources, only music and the looping SE source loop.
        sound.musicPlayer.loop = sound.seLoopPlayer.loop = true;
        new GameObject("GameManager").AddComponent<GameManager>();
    }

    //  ======================================================================= scenes

    static void SplashScreenScene()
    {
        SplashScreen splash = new GameObject("SplashScreen").AddComponent<SplashScreen>();
        // The canvas is a root object built inline, with the logo under it.
        splash.logoImage = Add<Image>("Logo", Go("Canvas", null).transform);
        splash.logoImage.sprite = new Sprite("Logo");
        // Fade in, stay and fade out are set to one second each.
        splash.fadeInDuration = 1f;
        splash.stayDuration = 1f;
        splash.fadeOutDuration = 1f;
    }

    static void Benchmark03Scene()
    {
        TMPro.Examples.Benchmark03 benchmark = new GameObject("Benchmark03").AddComponent<TMPro.Examples.Benchmark03>();
        benchmark.TheFont = new Font();
    }

    static void TitleLevel()
    {
        // Singletons runs first, so the sound and game managers exist before any of the scene's
        // own components are added.
        Singletons();
        Transform canvas = Go("Canvas", null).transform;
        Image block = ScreenBlock(canvas);

        TitleManager title = Add<TitleManager>("TitleManager", canvas);
        title.gameObject.AddComponent<Animator>();
        title.particle = Add<ParticleSystem>("TitleParticle", canvas);
        title.particle.Play();

        // Each title button calls one TitleManager member, and the panels are chosen by the state
        // names "SaveLoad", "Config" and "Extra".
        Btn("NewGameButton", canvas, title.StartNewGame);
        Btn("LoadButton", canvas, () => title.SwitchToState("SaveLoad"));
        Btn("ConfigButton", canvas, () => title.SwitchToState("Config"));
        Button extraButton = Btn("ExtraButton", canvas, () => title.SwitchToState("Extra"));
        Btn("ExitButton", canvas, title.ExitButton);
        Btn("WebButton", canvas, () => title.OpenWebURL("https://example.com"));

        // All the title's panels share the one screen block made above.
        title.loadUI = Panel("LoadPanel", canvas, block);
        title.modalUI = Panel("ModalPanel", canvas, block);
        Btn("YesButton", title.modalUI.transform, title.ExitButton);
        // GameManager.instance is read when the button is clicked, not while the scene builds.
        Btn("NoButton", title.modalUI.transform, () => GameManager.instance.CancelQuit());

        title.configUI = Panel("ConfigPanel", canvas, block);
        // The settings back button runs the title's RightClickEscape.
        title.config = BuildConfig(title.configUI.transform, title.RightClickEscape);

        title.extraUI = Panel("ExtraPanel", canvas, block);
        title.cgUI = Panel("CGViewPanel", canvas, block);
        // The title's Extra button is handed over, so the ExtraManager holds the button that opens
        // it.
        title.extra = BuildExtra(title.extraUI.transform, title.cgUI.transform, extraButton);
        // The title and the music room share one MusicPlayer.
        title.musicPlayer = title.extra.musicPlayer;
    }

    static ExtraManager BuildExtra(Transform panel, Transform cgPanel, Button extraButton)
    {
        ExtraManager extra = panel.gameObject.AddComponent<ExtraManager>();
        extra.extraButton = extraButton;
        extra.levelNames = new[] { "DemoLevel" };
        extra.availableOnLevel = "DemoLevel";

        ToggleGroup tabs = Group("ExtraTabs", panel);
        // Both tabs share one listener and a group without switch-off. Picking the other tab
        // therefore changes both toggles, and CGMusicToggle runs twice.
        extra.cgToggle = Tab("CGTab", panel, true, tabs, extra.CGMusicToggle);
        extra.musicToggle = Tab("MusicTab", panel, false, tabs, extra.CGMusicToggle);

        // CG gallery: a page a stage, moved by the page slider.
        extra.cgPanel = Go("CGPanel", panel);
        ScrollRectNoDrag scroll = Add<ScrollRectNoDrag>("CGScroll", extra.cgPanel.transform);
        scroll.horizontal = false;
        // Scrolling is vertical only, over a content area of 800 by 1200.
        scroll.content = Go("CGContent", scroll.transform).GetComponent<RectTransform>();
        scroll.content.sizeDelta = new Vector2(800, 1200);
        extra.cgButtons = new[]
        {
            CGButton("StreetCG", scroll.content, "Street", streetVariants),
            CGButton("RoomCG", scroll.content, "Room", roomVariants),
        };
        ScrollRectSlider pages = Add<ScrollRectSlider>("CGPageSlider", extra.cgPanel.transform);
        pages.scroll = scroll;
        pages.slider = pages.GetComponent<Slider>();
        // The page slider moves in whole steps from page 1 to page 3 and starts on page 1.
        pages.slider.minValue = 1;
        pages.slider.maxValue = 3;
        pages.slider.wholeNumbers = true;
        pages.slider.value = 1;
        pages.pageNum = Text("PageNum", extra.cgPanel.transform);
        // The next and previous buttons get no listener here; they are handed to the
        // ScrollRectSlider together with a step length of 400.
        pages.nextButton = Btn("NextPageButton", extra.cgPanel.transform, null);
        pages.previousButton = Btn("PreviousPageButton", extra.cgPanel.transform, null);
        pages.nextPreviousLength = 400;

        extra.cgView = cgPanel.gameObject.AddComponent<CGView>();
        extra.cgView.cgImage = Add<Image>("CGImage", cgPanel);
        // The CG view panel carries the CGView, and its CGViewButton calls Next.
        Btn("CGViewButton", cgPanel, extra.cgView.Next);

        // Music room.
        extra.musicPanel = Go("MusicPanel", panel);
        Transform music = extra.musicPanel.transform;
        extra.musicPlayer = music.gameObject.AddComponent<MusicPlayer>();
        // The play toggle sits in no group, so it turns on and off by itself and calls PlayPause
        // each time.
        extra.musicPlayer.playToggle = Tgl("PlayToggle", music, false, null, extra.musicPlayer.PlayPause);
        extra.songNameText = Text("SongName", music);

        AudioVisualizer visualizer = Add<AudioVisualizer>("Visualizer", music);
        visualizer.audioProfile = 1f;
        visualizer.minHeight = 2f;
        visualizer.maxHeight = 100f;
        visualizer.startColor = Color.white;
        visualizer.endColor = new Color(1f, 0.5f, 0.5f);
        visualizer.burstInterval = 0.5f;
        visualizer.mainParticle = Add<ParticleSystem>("BurstParticle", visualizer.transform);
        visualizer.massParticle = Add<ParticleSystem>("MassParticle", visualizer.transform);
        // Sixteen strips, Strip0 to Strip15, are passed as GameObjects rather than as Images.
        visualizer.strips = Enumerable.Range(0, 16).Select(i => Add<Image>("Strip" + i, visualizer.transform).gameObject).ToArray();
        extra.visualizer = visualizer;

        ToggleGroup songs = Group("Songs", music, true);
        // There is one MusicToggle per file name, all in the group that allows switch-off. Each
        // lambda captures its own song, and PlayMusic runs on any change, including when a song is
        // turned off because another is picked.
        extra.musicToggles = new[] { "M01", "M02", "M04" }.Select(file =>
        {
            MusicToggle song = Go(file + "Toggle", music).AddComponent<MusicToggle>();
            song.file = file;
            song.audioProfile = 1f;
            song.musicToggle = song.gameObject.AddComponent<Toggle>();
            song.musicToggle.group = songs;
            song.musicToggle.onValueChanged.AddListener(_ => song.PlayMusic());
            return song;
        }).ToArray();
        // The music panel starts hidden, matching the CG tab, which starts on.
        extra.musicPanel.SetActive(false);
        return extra;
    }

    static CGPreviewButton CGButton(string name, Transform parent, string stage, Sprite[] variants)
    {
        // Btn gets no listener, so Preview, added after the component, is the button's only
        // listener.
        Button button = Btn(name, parent, null);
        CGPreviewButton preview = button.gameObject.AddComponent<CGPreviewButton>();
        preview.stageName = stage;
        preview.variants = variants;
        button.onClick.AddListener(preview.Preview);
        return preview;
    }

    /// <summary>
    /// The settings screen, as the title and the level both hold it.
    /// </summary>
    static ConfigManager BuildConfig(Transform panel, UnityAction back)
    {
        // The ConfigManager lives on the panel it fills, and its private fields are filled through
        // Set, as the inspector would fill them.
        ConfigManager config = panel.gameObject.AddComponent<ConfigManager>();
        Btn("ConfigBackButton", panel, back);

        ToggleGroup tabs = Group("ConfigTabs", panel);
        // Each tab switches to its panel by one of the keys "system", "text" and "sound".
        Set(config, "_systemToggle", Tab("SystemTab", panel, true, tabs, () => config.SwitchPanel("system")));
        Set(config, "_textToggle", Tab("TextTab", panel, false, tabs, () => config.SwitchPanel("text")));
        Set(config, "_soundToggle", Tab("SoundTab", panel, false, tabs, () => config.SwitchPanel("sound")));

        Transform system = Go("SystemPanel", panel).transform;
        Transform text = Go("TextPanel", panel).transform;
        Transform sound = Go("SoundPanel", panel).transform;
        Set(config, "_systemPanel", system.gameObject);
        Set(config, "_textPanel", text.gameObject);
        Set(config, "_soundPanel", sound.gameObject);

        ToggleGroup windowMode = Group("WindowModeGroup", system);
        // In each two-toggle group, only one toggle gets the setter. Because the group turns the
        // other toggle off when one is picked, that toggle changes either way: picking
        // FullscreenToggle turns it on, picking WindowedToggle turns it off, and SetWindowMode
        // runs once in both cases.
        Set(config, "_windowedMode", Tgl("WindowedToggle", system, true, windowMode, null));
        Set(config, "_fullscreenMode", Tgl("FullscreenToggle", system, false, windowMode, config.SetWindowMode));
        ToggleGroup resolution = Group("ResolutionGroup", system, true);
        // Here both toggles carry SetResolution and the group allows switch-off. A switch between
        // them therefore runs the setter twice, and a toggle can be turned off, leaving neither
        // on.
        Set(config, "_720", Tgl("720Toggle", system, true, resolution, config.SetResolution));
        Set(config, "_1080", Tgl("1080Toggle", system, false, resolution, config.SetResolution));
        ToggleGroup vfx = Group("VFXGroup", system);
        Set(config, "_vFXOn", Tgl("VFXOnToggle", system, true, vfx, config.SetVFX));
        Set(config, "_vFXOff", Tgl("VFXOffToggle", system, false, vfx, null));
        ToggleGroup confirm = Group("ConfirmGroup", system);
        Set(config, "_confirmOn", Tgl("ConfirmOnToggle", system, true, confirm, config.SefConfirmation));
        Set(config, "_confirmOff", Tgl("ConfirmOffToggle", system, false, confirm, null));
        Btn("ResetSystemButton", system, config.ResetSystem);

        // Text speed starts at 0.67 and auto page speed at 0.5, on the 0 to 1 range.
        Set(config, "_textSpeed", Sld("TextSpeedSlider", text, 0.67f, config.SetTextSpeed));
        Set(config, "_autoPageSpeed", Sld("AutoPageSlider", text, 0.5f, config.SetAutoPageSpeed));
        Set(config, "_instantMode", Tgl("InstantModeToggle", text, false, null, config.SetInstantMode));
        ToggleGroup forward = Group("ForwardKeyGroup", text);
        Set(config, "_shift", Tgl("ShiftToggle", text, false, forward, config.SetForwardKey));
        // Ctrl starts on as the forward key, so the shift toggle's setter also runs when Ctrl is
        // picked.
        Set(config, "_ctrl", Tgl("CtrlToggle", text, true, forward, null));
        Set(config, "_ctrlText", Text("CtrlText", text, "Ctrl"));
        ToggleGroup skip = Group("SkipGroup", text);
        Set(config, "_skipAll", Tgl("SkipAllToggle", text, false, skip, config.SetSkipAll));
        Set(config, "_skipSeen", Tgl("SkipSeenToggle", text, true, skip, null));
        ToggleGroup skipVFX = Group("SkipVFXGroup", text);
        Set(config, "_skipVFXOn", Tgl("SkipVFXOnToggle", text, true, skipVFX, config.SetSkipVFX));
        Set(config, "_skipVFXOff", Tgl("SkipVFXOffToggle", text, false, skipVFX, null));
        Set(config, "_textSpeedDemo", Text("TextSpeedDemo", text));
        // Set also writes plain values, so the demo sentences go into string fields.
        Set(config, "_testSpeedText", "Text appears at this speed.");
        Set(config, "_autoPageDemo", Text("AutoPageDemo", text));
        Set(config, "_testAutoText", "Pages turn on their own.");
        Btn("ResetTextButton", text, config.ResetText);

        Set(config, "_mixer", mixer);
        // All four volume sliders start at 0.8 and share the one mixer set just above.
        Set(config, "_musicSlider", Sld("MusicSlider", sound, 0.8f, config.SetBGMVol));
        Set(config, "_SESlider", Sld("SESlider", sound, 0.8f, config.SetSEVol));
        Set(config, "_SFXSlider", Sld("SFXSlider", sound, 0.8f, config.SetSFXVol));
        Set(config, "_CVSlider", Sld("CVSlider", sound, 0.8f, config.SetCVVol));
        ToggleGroup showTitle = Group("ShowBGMTitleGroup", sound);
        Set(config, "_showBGMTitleOnToggle", Tgl("ShowBGMTitleOnToggle", sound, true, showTitle, config.SetShowBGMTitle));
        Set(config, "_showBGMTitleOffToggle", Tgl("ShowBGMTitleOffToggle", sound, false, showTitle, null));
        ToggleGroup titleDuration = Group("BGMTitleDurationGroup", sound);
        // All three duration toggles carry the same setter, and 5 s starts on.
        Set(config, "_show5sTitleToggle", Tgl("Show5sTitleToggle", sound, true, titleDuration, config.SetShowBGMTitleDuration));
        Set(config, "_show10sTitleToggle", Tgl("Show10sTitleToggle", sound, false, titleDuration, config.SetShowBGMTitleDuration));
        Set(config, "_showAlwaysTitleToggle", Tgl("ShowAlwaysTitleToggle", sound, false, titleDuration, config.SetShowBGMTitleDuration));
        Btn("ResetSoundButton", sound, config.ResetSound);
        Btn("SoundTestButton", sound, config.SoundTest);

        // Only the system panel stays active, matching its tab, which starts on.
        text.gameObject.SetActive(false);
        sound.gameObject.SetActive(false);
        return config;
    }

    static void DemoLevel()
    {
        Singletons();
        Transform canvas = Go("Canvas", null).transform;
        Image block = ScreenBlock(canvas);

        LevelManager level = new GameObject("LevelManager").AddComponent<LevelManager>();
        level.levelName = "DemoLevel";

        // The camera sits at z -10, with a shake strength of 0.3 and a period of 0.2.
        VFX camera = new GameObject("Camera").AddComponent<VFX>();
        camera.transform.localPosition = new Vector3(0, 0, -10);
        camera.strength = 0.3f;
        camera.shakePeriod = 0.2f;

        StageManager stage = new GameObject("StageManager").AddComponent<StageManager>();
        stage.FrontPoint = Go("FrontPoint", stage.transform).transform;
        stage.MiddlePoint = Go("MiddlePoint", stage.transform).transform;
        stage.BackPoint = Go("BackPoint", stage.transform).transform;
        // The front point sits at z -1 and the back point at z 1, with the middle point at 0.
        stage.FrontPoint.localPosition = new Vector3(0, 0, -1);
        stage.BackPoint.localPosition = new Vector3(0, 0, 1);
        stage.blackSprite = black;
        stage.whiteSprite = white;
        // The level starts on a one-variant Black stage with no character, placed under the middle
        // point.
        stage.currentStage = BuildStage("Black", new[] { black }, false);
        stage.currentStage.transform.SetParent(stage.MiddlePoint, false);
        level.stage = stage;

        DialogueManager dialogue = Add<DialogueManager>("DialogueManager", canvas);
        dialogue.nameBox = Text("NameBox", canvas);
        dialogue.contentBox = Text("ContentBox", canvas);
        dialogue.autoToggle = Tgl("AutoToggle", canvas, false, null, null);
        dialogue.skipToggle = Tgl("SkipToggle", canvas, false, null, null);
        // The dialogue box is a button with no listener, carrying a ClickDetect component.
        dialogue.clckDect = Btn("DialogueBox", canvas, null).gameObject.AddComponent<ClickDetect>();
        dialogue.nxtPgIcon = Add<NextPageIcon>("NextPageIcon", canvas);
        dialogue.nxtPgIcon.gameObject.SetActive(false);
        level.dialogue = dialogue;

        level.backlog = Add<Backlog>("Backlog", canvas);
        level.backlog.backlogText = Text("BacklogText", level.backlog.transform);

        BGMTitleShow bgmTitle = Add<BGMTitleShow>("BGMTitle", canvas);
        bgmTitle.titleText = Text("BGMTitleText", bgmTitle.transform);
        bgmTitle.titleUI = Panel("BGMTitlePanel", bgmTitle.transform, block);

        Btn("ConfigButton", canvas, () => level.SwitchToState("Config"));
        level.configUI = Panel("ConfigPanel", canvas, block);
        // The level builds the same settings screen as the title, but its back button returns to
        // the "Normal" state, and the ConfigManager is not stored on the level.
        BuildConfig(level.configUI.transform, () => level.SwitchToState("Normal"));

        DebugTool debug = Add<DebugTool>("DebugTool", canvas);
        Btn("RestartGameButton", debug.transform, debug.RestartGame);
        Btn("PrintCommandButton", debug.transform, debug.PrintCommand);
        Btn("UnlockAllMusicButton", debug.transform, debug.UnlockAllMusic);
    }

    /// <summary>
    /// A stage: three background layers carrying the transition effects, positions left, centre
    /// and right, and with a character, Crys standing on the left.
    /// </summary>
    static Stage BuildStage(string name, Sprite[] variants, bool withCharacter)
    {
        Stage stage = new GameObject(name).AddComponent<Stage>();
        stage.variants = variants;
        // Only Background is enabled, and it shows the first variant; the middle and back layers
        // start disabled.
        stage.background = Add<SpriteRenderer>("Background", stage.transform);
        stage.background.sprite = variants[0];
        stage.backgroundMiddle = Add<SpriteRenderer>("BackgroundMiddle", stage.transform);
        stage.backgroundMiddle.enabled = false;
        stage.backgroundBack = Add<SpriteRenderer>("BackgroundBack", stage.transform);
        stage.backgroundBack.enabled = false;
        // The three effects all sit on the Background object and start disabled.
        stage.ghostEffect = stage.background.gameObject.AddComponent<_2dxFX_Ghost>();
        stage.liquifyEffect = stage.background.gameObject.AddComponent<_2dxFX_Liquify>();
        stage.circleEffect = stage.background.gameObject.AddComponent<_2dxFX_CircleFade>();
        stage.ghostEffect.enabled = stage.liquifyEffect.enabled = stage.circleEffect.enabled = false;

        // Left and right stand 3 units on either side of the centre along x.
        stage.positions = new[] { Go("Left", stage.transform, -3).transform, Go("Center", stage.transform).transform,
            Go("Right", stage.transform, 3).transform };
        // A stage without a character still gets an empty array, never null.
        stage.characters = new Character[0];
        if (withCharacter)
        {
            // The character stands under the Left position, so it moves with that position.
            Character crys = Go("Crys", stage.positions[0]).AddComponent<Character>();
            crys.poses = crysPoses;
            crys.front = Add<SpriteRenderer>("Front", crys.transform);
            crys.front.sprite = crysPoses[0];
            crys.back = Add<SpriteRenderer>("Back", crys.transform);
            // The back renderer starts fully transparent, while the front shows the first pose.
            crys.back.color = new Color(1, 1, 1, 0);
            stage.characters = new[] { crys };
        }
        return stage;
    }
}
