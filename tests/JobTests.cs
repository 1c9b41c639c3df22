/*
 * Checks each menu and debug job of the player end to end. Every Run starts the player as its own
 * process in a scene and feeds it commands, and the assertions read back the `show` lines that
 * Shown picks out. Indices into a Shown array follow the order of the `show` commands in the
 * script. Where two runs share one folder from NewData, the second run checks what the first one
 * saved.
 */
using System.IO;
using System.Linq;
using Xunit;
using static Host;

/// <summary>
/// One test a job, each through the host's scenes and the input the player gives.
/// </summary>
public class JobTests
{
    [Fact]
    public void SplashFadesTheLogoInAndOutThenMovesToTheTitle()
    {
        // No scene argument is given, so the player starts on its splash: the Logo is half faded
        // in at 0.5 s, fully shown at 2 s and gone by 4 s, when the title is in its Normal state.
        string output = Run("wait 0.5\nshow Logo\nwait 1.5\nshow Logo\nwait 2\nshow Logo\nshow TitleManager\n");
        string[] logo = Shown(output, "Logo");
        Assert.Contains("color=(1,1,1,0.5", logo[0]);
        Assert.Contains("color=(1,1,1,1)", logo[1]);
        // Once the splash is gone, `show Logo` prints a not-found line; Trim drops any whitespace
        // around it.
        Assert.Equal("Logo: not found", logo[2].Trim());
        Assert.Contains("currentState=Normal", Shown(output, "TitleManager")[0]);
    }

    [Fact]
    public void TitlePanelsOpenAndCloseThroughTheirStatesAndRightClickBacksOut()
    {
        // ConfigPanel and then LoadPanel are each opened and closed with rightclick, and WebButton
        // is pressed. Two fades are then cut short, a rightclick just after opening config and a
        // ConfigButton just after a rightclick, and each is checked 0.4 s later.
        string output = Run("wait 0.5\nshow MusicSource\nclick ConfigButton\nwait 0.5\nshow TitleManager\nshow ConfigPanel\n"
            + "show TitleParticle\nrightclick\nwait 0.5\nshow TitleManager\nshow ConfigPanel\nshow TitleParticle\n"
            + "click LoadButton\nwait 0.5\nshow LoadPanel\nrightclick\nwait 0.5\nshow LoadPanel\nclick WebButton\n"
            + "click ConfigButton\nrightclick\nwait 0.4\nshow ConfigPanel\nclick ConfigButton\nwait 0.5\nrightclick\nclick ConfigButton\n"
            + "wait 0.4\nshow ConfigPanel\n", "TitleLevel");
        Assert.Contains("clip=M04 playing=True", Shown(output, "MusicSource")[0]);
        string[] title = Shown(output, "TitleManager"), config = Shown(output, "ConfigPanel");
        string[] particle = Shown(output, "TitleParticle"), load = Shown(output, "LoadPanel");
        Assert.Contains("currentState=Config", title[0]);
        Assert.Contains("alpha=1 blocksRaycasts=True", config[0]);
        // The title particles stop while a panel is open and start again once it closes.
        Assert.Contains("particles=False", particle[0]);
        Assert.Contains("currentState=Normal", title[1]);
        Assert.Contains("alpha=0 blocksRaycasts=False", config[1]);
        Assert.Contains("particles=True", particle[1]);
        Assert.Contains("alpha=1", load[0]);
        Assert.Contains("alpha=0", load[1]);
        // The trailing newline makes the whole URL match, not only a prefix of a longer one.
        Assert.Contains("OpenURL: https://example.com\n", output);
        // A fade takes its duration from any alpha: a hide just after a show began, a show during a hide.
        Assert.Contains("alpha=0 blocksRaycasts=False", config[2]);
        Assert.Contains("alpha=1 blocksRaycasts=True", config[3]);
    }

    [Fact]
    public void NewGameStopsTheTitleMusicAndStartsTheDemoLevel()
    {
        // No wait follows the click, yet TitleManager is already gone and LevelManager names
        // DemoLevel; after 1 s the level's M01 is playing instead of the title's M04.
        string output = Run("wait 0.5\nclick NewGameButton\nshow TitleManager\nshow LevelManager\nwait 1\nshow MusicSource\n", "TitleLevel");
        Assert.Equal("TitleManager: not found", Shown(output, "TitleManager")[0].Trim());
        Assert.Contains("levelName=DemoLevel", Shown(output, "LevelManager")[0]);
        Assert.Contains("clip=M01 playing=True", Shown(output, "MusicSource")[0]);
    }

    [Fact]
    public void QuitAsksFirstWithConfirmationOnAndCancellingReturnsToTheStateBefore()
    {
        // Quit from the Config state opens the modal, and NoButton brings back Config, not Normal.
        // ExitButton asks the same way, and YesButton ends the output with Quit.
        string output = Run("wait 0.5\nclick ConfigButton\nwait 0.5\nquit\nwait 0.5\nshow TitleManager\nshow ModalPanel\n"
            + "click NoButton\nwait 0.5\nshow TitleManager\nshow ModalPanel\nclick ExitButton\nwait 0.5\nclick YesButton\n", "TitleLevel");
        string[] title = Shown(output, "TitleManager"), modal = Shown(output, "ModalPanel");
        Assert.Contains("currentState=Modal", title[0]);
        Assert.Contains("alpha=1", modal[0]);
        Assert.Contains("currentState=Config", title[1]);
        Assert.Contains("alpha=0", modal[1]);
        Assert.EndsWith("Quit\n", output);

        // With ConfirmOffToggle on, ExitButton quits with no modal, so the `show TitleManager`
        // after it prints nothing and the output still ends with Quit.
        output = Run("wait 0.5\nclick ConfigButton\nwait 0.5\ntoggle ConfirmOffToggle on\nrightclick\nwait 0.5\nclick ExitButton\nshow TitleManager\n", "TitleLevel");
        Assert.EndsWith("Quit\n", output);
    }

    [Fact]
    public void SystemSettingsSetTheWindowResolutionEffectsAndConfirmationAndReset()
    {
        string data = NewData();
        // The screen starts at 1920x1080 full screen. Windowed mode drops to 1280x720 with
        // 720Toggle on, and 1080Toggle keeps the window. VFX and confirmation are turned off for
        // the second run to find.
        string output = Run("wait 0.2\nshow Screen\nclick ConfigButton\nwait 0.5\ntoggle WindowedToggle on\nshow Screen\nshow 720Toggle\n"
            + "toggle 1080Toggle on\nshow Screen\nshow 1080Toggle\ntoggle VFXOffToggle on\ntoggle ConfirmOffToggle on\nshow Screen\n", "TitleLevel", data);
        string[] screen = Shown(output, "Screen");
        Assert.Equal("Screen: 1920x1080 fullScreen=True", screen[0].Trim());
        Assert.Equal("Screen: 1280x720 fullScreen=False", screen[1].Trim());
        Assert.Contains("isOn=True interactable=True", Shown(output, "720Toggle")[0]);
        Assert.Equal("Screen: 1920x1080 fullScreen=False", screen[2].Trim());
        Assert.Contains("isOn=True interactable=True", Shown(output, "1080Toggle")[0]);

        // With the same data folder, the windowed 1080 and both off toggles come back.
        // ResetSystemButton returns to full screen with VFX and confirmation on, and 1080Toggle is
        // on but no longer pressable, unlike 720Toggle in windowed mode.
        output = Run("wait 0.2\nshow Screen\nshow VFXOffToggle\nshow ConfirmOffToggle\nclick ConfigButton\nwait 0.5\n"
            + "click ResetSystemButton\nshow Screen\nshow VFXOnToggle\nshow ConfirmOnToggle\nshow 1080Toggle\n", "TitleLevel", data);
        screen = Shown(output, "Screen");
        Assert.Equal("Screen: 1920x1080 fullScreen=False", screen[0].Trim());
        Assert.Contains("isOn=True", Shown(output, "VFXOffToggle")[0]);
        Assert.Contains("isOn=True", Shown(output, "ConfirmOffToggle")[0]);
        Assert.Equal("Screen: 1920x1080 fullScreen=True", screen[1].Trim());
        Assert.Contains("isOn=True", Shown(output, "VFXOnToggle")[0]);
        Assert.Contains("isOn=True", Shown(output, "ConfirmOnToggle")[0]);
        Assert.Contains("isOn=True interactable=False", Shown(output, "1080Toggle")[0]);
    }

    [Fact]
    public void TextSettingsPreviewTheSpeedsAndSetInstantModeForwardKeySkipAndReset()
    {
        string data = NewData();
        // The first run sets text speed 0, auto page 1, instant mode, Shift, skip all and skip VFX
        // off. The second run finds them, and ResetTextButton restores 0.67, 0.5, instant mode
        // off, Ctrl, skip seen and skip VFX on.
        string output = Run("wait 0.2\nclick ConfigButton\nwait 0.5\ntoggle TextTab on\nshow TextPanel\nshow SystemPanel\nshow CtrlText\n"
            + "show TextTab\nwait 0.2\nshow TextSpeedDemo\nslide TextSpeedSlider 0\nslide AutoPageSlider 1\ntoggle InstantModeToggle on\n"
            + "wait 0.7\nshow AutoPageDemo\ntoggle ShiftToggle on\ntoggle SkipAllToggle on\ntoggle SkipVFXOffToggle on\n", "TitleLevel", data);
        Assert.Contains("active=True", Shown(output, "TextPanel")[0]);
        Assert.Contains("active=False", Shown(output, "SystemPanel")[0]);
        Assert.Contains("text=\"Ctrl\"", Shown(output, "CtrlText")[0]);
        Assert.Contains("sprite=TabOn", Shown(output, "TextTab")[0]);
        // 0.2 s after the tab opens, the demo text holds an <alpha=#00> rich-text tag, which
        // TextMesh Pro draws as transparent.
        Assert.Contains("<alpha=#00>", Shown(output, "TextSpeedDemo")[0]);
        Assert.Contains("text=\"Pages turn on their own.\"", Shown(output, "AutoPageDemo")[0]);

        output = Run("wait 0.2\nclick ConfigButton\nwait 0.5\ntoggle TextTab on\nshow TextSpeedSlider\nshow AutoPageSlider\n"
            + "show InstantModeToggle\nshow ShiftToggle\nshow SkipAllToggle\nshow SkipVFXOffToggle\nclick ResetTextButton\n"
            + "show TextSpeedSlider\nshow AutoPageSlider\nshow InstantModeToggle\nshow CtrlToggle\nshow SkipSeenToggle\nshow SkipVFXOnToggle\n", "TitleLevel", data);
        Assert.Contains("value=0", Shown(output, "TextSpeedSlider")[0]);
        Assert.Contains("value=1", Shown(output, "AutoPageSlider")[0]);
        foreach (string toggle in new[] { "InstantModeToggle", "ShiftToggle", "SkipAllToggle", "SkipVFXOffToggle" })
            Assert.Contains("isOn=True", Shown(output, toggle)[0]);
        Assert.Contains("value=0.67", Shown(output, "TextSpeedSlider")[1]);
        Assert.Contains("value=0.5", Shown(output, "AutoPageSlider")[1]);
        Assert.Contains("isOn=False", Shown(output, "InstantModeToggle")[1]);
        foreach (string toggle in new[] { "CtrlToggle", "SkipSeenToggle", "SkipVFXOnToggle" })
            Assert.Contains("isOn=True", Shown(output, toggle)[0]);
    }

    [Fact]
    public void SoundSettingsSetTheMixerInDecibelsTheBGMTitleAndTestTheSoundAndReset()
    {
        // Each mixer group starts at -3.876 dB. MusicSlider at 0.5 gives -12.041, and SESlider at
        // 0 gives -80 and also moves SFXSlider to 0 and SFXVol to -80, leaving CVVol alone.
        // ResetSoundButton restores the starting mix exactly, along with the 5 s and BGM title
        // toggles.
        string output = Run("wait 0.2\nshow Mixer\nclick ConfigButton\nwait 0.5\ntoggle SoundTab on\nslide MusicSlider 0.5\nslide SESlider 0\n"
            + "show Mixer\nshow SFXSlider\ntoggle ShowBGMTitleOffToggle on\ntoggle Show10sTitleToggle on\nclick SoundTestButton\n"
            + "wait 0.1\nshow SESource\nclick ResetSoundButton\nshow Mixer\nshow Show5sTitleToggle\nshow ShowBGMTitleOnToggle\n", "TitleLevel");
        string[] mixer = Shown(output, "Mixer");
        Assert.Equal("Mixer: MusicVol=-3.876 SEVol=-3.876 SFXVol=-3.876 CVVol=-3.876", mixer[0].Trim());
        Assert.Equal("Mixer: MusicVol=-12.041 SEVol=-80 SFXVol=-80 CVVol=-3.876", mixer[1].Trim());
        Assert.Contains("value=0", Shown(output, "SFXSlider")[0]);
        Assert.Contains("clip=S02 playing=True", Shown(output, "SESource")[0]);
        Assert.Equal(mixer[0], mixer[2]);
        Assert.Contains("isOn=True", Shown(output, "Show5sTitleToggle")[0]);
        Assert.Contains("isOn=True", Shown(output, "ShowBGMTitleOnToggle")[0]);
    }

    [Fact]
    public void DebugToolPrintsTheCommandUnlocksAllMusicAndRestartsTheGame()
    {
        string data = NewData();
        string output = Run("toggle AutoToggle on\nwait 4\nclick PrintCommandButton\nclick UnlockAllMusicButton\nclick RestartGameButton\n"
            + "wait 0.5\nshow Black\nshow AutoToggle\nquit\n", "DemoLevel", data);
        Assert.Contains("Line 3: Dialogue\tTrue\tCrys\tWelcome to the demo.* This line pauses,^ then waits for a click.\n", output);
        // The full path is matched in the raw output, since Shown also takes any line where the
        // name follows a slash.
        Assert.Contains("MiddlePoint/Black: active=True", output);
        Assert.Contains("isOn=False", Shown(output, "AutoToggle")[0]);
        string[] save = File.ReadAllLines(Path.Combine(data, "save.txt"));
        // UnlockAllMusicButton leaves exactly 14 lines that start with M and end with Unlocked,
        // and M14Unlocked is among them.
        Assert.Equal(14, save.Count(l => l.StartsWith("M") && l.EndsWith("Unlocked")));
        Assert.Contains("M14Unlocked", save);
        Assert.Contains("DemoLevel", save);
    }

    [Fact]
    public void Benchmark03SpawnsItsTextObjects()
    {
        // Shown matches the default name of an object made with new GameObject(). The scene must
        // spawn 12 of them, each a yellow '@' at font size 96.
        string[] spawned = Shown(Run("wait 0.1\nshow New Game Object\n", "Benchmark03"), "New Game Object");
        Assert.Equal(12, spawned.Length);
        Assert.All(spawned, l => Assert.Contains("text=\"@\" fontSize=96 color=(1,1,0,1)", l));
    }

    [Fact]
    public void SettingsAndUnlocksAreKeptAcrossARestart()
    {
        string data = NewData();
        // The first run, in DemoLevel, unlocks all music, turns VFX off and halves the music
        // slider, then quits. The title run on the same folder must show the extras enabled, VFX
        // still off, MusicVol at the -12.041 of a half slider, and M04 open.
        Run("click UnlockAllMusicButton\nclick ConfigButton\nwait 0.5\ntoggle VFXOffToggle on\ntoggle SoundTab on\nslide MusicSlider 0.5\nquit\n", "DemoLevel", data);
        string output = Run("wait 0.2\nshow ExtraButton\nshow VFXOffToggle\nshow Mixer\nclick ExtraButton\nwait 0.5\ntoggle MusicTab on\nshow M04Toggle\n", "TitleLevel", data);
        Assert.Contains("interactable=True", Shown(output, "ExtraButton")[0]);
        Assert.Contains("isOn=True", Shown(output, "VFXOffToggle")[0]);
        Assert.Contains("MusicVol=-12.041", Shown(output, "Mixer")[0]);
        Assert.Contains("interactable=True", Shown(output, "M04Toggle")[0]);
    }
}
