/*
 * These tests check the rules the level's jobs depend on, using the same Run, Every, Shown, Saved
 * and Level helpers against DemoLevel and, for the music player, TitleLevel. Most compare two runs
 * that differ in one setting or input to show which one changes the outcome.
 */
using System.Linq;
using Xunit;
using static Host;

/// <summary>
/// The rules the jobs rest on: how the level waits on its lines, when effects and lines are
/// skipped, auto mode, the pause of an open menu, the BGM title's settings and the play toggle.
/// </summary>
public class RuleTests
{
    [Fact]
    public void AnAsyncLineLetsTheScriptGoOnAndASyncLineHoldsItUntilDone()
    {
        // Both arrays start with one show and then get their Every samples in pairs, so crys[i]
        // and name[i] describe the same moment.
        string output = Run("toggle AutoToggle on\nwait 6.55\nshow Crys\nshow NameBox\n" + Every(0.05, 2.5, "Crys", "NameBox"), "DemoLevel");
        string[] crys = Shown(output, "Crys"), name = Shown(output, "NameBox");
        // The async Move runs while the next line is already said.
        Assert.Contains("/Center/Crys: active=True pos=(-2.", crys[0]);
        Assert.Contains("text=\"Ratia\"", name[0]);
        // Nothing is said while the sync Jump runs; the next line waits for its end.
        int[] jumping = Enumerable.Range(0, crys.Length).Where(i => crys[i].Contains("/Left/Crys") && !crys[i].Contains(",0,0)")).ToArray();
        Assert.NotEmpty(jumping);
        Assert.All(jumping, i => Assert.Contains("text=\"\"", name[i]));
        Assert.Contains("text=\"Crys\"", name[^1]);
    }

    [Fact]
    public void EffectsAreSkippedWithTheVFXSettingOffOrWhileSkippingWithSkipVFXOn()
    {
        // After a restart, a stage still at BackPoint means its transition is running; one at
        // MiddlePoint means it was placed at once.
        const string restart = "click RestartGameButton\nshow Street(Clone)\n";
        // The {0} slot takes one or more toggle commands to run inside the config menu.
        const string setting = "click ConfigButton\nwait 0.5\ntoggle {0}\nclick ConfigBackButton\nwait 3\n";
        Assert.Contains("BackPoint/Street(Clone)", Run("wait 4\n" + restart, "DemoLevel"));
        Assert.Contains("MiddlePoint/Street(Clone)", Run(string.Format(setting, "VFXOffToggle on") + restart, "DemoLevel"));

        // Holding LeftControl skips, which by default skips the effect too.
        const string skipping = "hold LeftControl\n" + restart + "release LeftControl\n";
        Assert.Contains("MiddlePoint/Street(Clone)", Run("wait 4\n" + skipping, "DemoLevel"));
        // With SkipVFXOffToggle set, the transition runs again even while skipping.
        Assert.Contains("BackPoint/Street(Clone)", Run(string.Format(setting, "TextTab on\ntoggle SkipVFXOffToggle on") + skipping, "DemoLevel"));
    }

    [Fact]
    public void SkipPassesOnlyLinesSeenBeforeAsTheSaveRemembers()
    {
        // Skip stops at the first unseen line, which PrintCommandButton reports, and the line
        // there is still typing.
        string skip = "wait 0.1\ntoggle SkipToggle on\nwait 3\nclick PrintCommandButton\nshow ContentBox\n";
        string output = Run(skip, "DemoLevel");
        Assert.Contains("Line 3: Dialogue", output);
        Assert.Contains("<alpha=#", Shown(output, "ContentBox")[0]);

        output = Run(skip, "DemoLevel", Saved("21", "DemoLevel"));
        Assert.Contains("Line 21: Dialogue", output);
    }

    [Fact]
    public void AutoGoesOnWithoutClicksAndAClickStopsItWithoutGoingOn()
    {
        // The click comes while auto is on, mid-Ratia's line; it turns auto off, and three seconds
        // later the same line is still shown.
        string output = Run("toggle AutoToggle on\nwait 6.6\nshow NameBox\nclick DialogueBox\nshow AutoToggle\nshow NameBox\n"
            + "wait 3\nshow NameBox\n", "DemoLevel");
        string[] name = Shown(output, "NameBox");
        Assert.Contains("text=\"Ratia\"", name[0]);
        Assert.Contains("isOn=False", Shown(output, "AutoToggle")[0]);
        Assert.Contains("text=\"Ratia\"", name[1]);
        Assert.Contains("text=\"Ratia\"", name[2]);
    }

    [Fact]
    public void AnOpenMenuPausesTheLevelUntilItCloses()
    {
        string output = Run("wait 0.3\nclick ConfigButton\nshow Black/Background\nwait 1\nshow Black/Background\nshow LevelManager\n"
            + "click ConfigBackButton\nwait 1.5\nshow Street(Clone)\nshow LevelManager\n", "DemoLevel");
        string[] background = Shown(output, "Black/Background"), level = Shown(output, "LevelManager");
        // The same fade value one second apart proves the transition froze while the menu was
        // open.
        Assert.Contains("color=(1,1,1,0.25)", background[0]);
        Assert.Contains("color=(1,1,1,0.25)", background[1]);
        Assert.Contains("currentState=Config ready=False pause=True", level[0]);
        // After closing, the stage change completes and the level returns to Normal.
        Assert.Contains("MiddlePoint/Street(Clone)", output);
        Assert.Contains("currentState=Normal", level[1]);
    }

    [Fact]
    public void TheBGMTitleFollowsAChangedSettingAtOnce()
    {
        // The panel is checked once with the title showing, once after turning it off, and once
        // after turning it back on with always-show, eight seconds later.
        string output = Run("toggle AutoToggle on\nwait 12.5\ntoggle AutoToggle off\nshow BGMTitlePanel\nclick ConfigButton\nwait 0.5\n"
            + "toggle SoundTab on\ntoggle ShowBGMTitleOffToggle on\nwait 0.5\nshow BGMTitlePanel\ntoggle ShowBGMTitleOnToggle on\n"
            + "toggle ShowAlwaysTitleToggle on\nwait 8\nshow BGMTitlePanel\nshow BGMTitleText\n", "DemoLevel");
        string[] panel = Shown(output, "BGMTitlePanel");
        Assert.Contains("alpha=1", panel[0]);
        Assert.Contains("alpha=0", panel[1]);
        Assert.Contains("alpha=1", panel[2]);
        Assert.Contains("text=\"Wind\"", Shown(output, "BGMTitleText")[0]);
    }

    [Fact]
    public void LeavingExtrasResumesThePausedTitleMusicWhereItStopped()
    {
        // The save lists M01, and the title music M04 is paused from the Extras music tab before
        // leaving with a right click.
        string output = Run("wait 0.2\nclick ExtraButton\nwait 0.5\ntoggle MusicTab on\ntoggle PlayToggle off\nshow MusicSource\nwait 1\n"
            + "rightclick\nshow MusicSource\n", "TitleLevel", Saved("21", "DemoLevel", "M01"));
        string[] music = Shown(output, "MusicSource");
        Assert.Contains("clip=M04 playing=False time=0.733", music[0]);
        // 0.75, just past the paused 0.733, shows playback resumed from where it stopped instead
        // of from zero or after the second spent paused.
        Assert.Contains("clip=M04 playing=True time=0.75", music[1]);
    }
}
