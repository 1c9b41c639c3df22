/*
 * Drives the title scene's extras screen in a player process and checks the printed `show` lines
 * and the save file. Each test seeds a data folder with Saved, whose first line is maxLine and
 * whose other lines are unlocks. It then runs commands through Host.Run and picks lines out with
 * Shown. OpenExtras and SaveAfter wrap the commands that most scripts need before and after.
 */
using System.IO;
using System.Linq;
using Xunit;
using static Host;

/// <summary>
/// The extras screen: what a finished level unlocks, the CG gallery and the music room.
/// </summary>
public class ExtraTests
{
    /// <summary>
    /// Waits for the title, opens the extras screen and gives it 0.5 s before the commands that
    /// follow.
    /// </summary>
    const string OpenExtras = "wait 0.2\nclick ExtraButton\nwait 0.5\n";

    /// <summary>
    /// Ends the run with a quit confirmed by YesButton, so the player exits normally, then returns
    /// the save lines it left in data.
    /// </summary>
    static string[] SaveAfter(string input, string data)
    {
        Run(input + "quit\nwait 0.5\nclick YesButton\n", "TitleLevel", data);
        return File.ReadAllLines(Path.Combine(data, "save.txt"));
    }

    [Fact]
    public void ExtrasOpenOnceTheLevelIsFinishedAndGrantWhatWasHeardOrSeenOnlyOnce()
    {
        // Heard and seen, but the level not finished: nothing opens or unlocks.
        string data = Saved("3", "M01", "Street0");
        // A bare SaveAfter follows, so no Unlocked line in the save shows that loading the title
        // granted nothing.
        Assert.Contains("interactable=False", Shown(Run("wait 0.2\nshow ExtraButton\n", "TitleLevel", data), "ExtraButton")[0]);
        Assert.DoesNotContain(SaveAfter("", data), l => l.EndsWith("Unlocked"));

        // With DemoLevel saved as finished, the M01 and Street0 already heard or seen get Unlocked
        // lines, while the unheard M02 stays disabled; Subset checks only that these three lines
        // are among the saved ones.
        data = Saved("21", "M01", "Street0", "DemoLevel");
        string output = Run(OpenExtras + "toggle MusicTab on\nshow M01Toggle\nshow M02Toggle\n", "TitleLevel", data);
        Assert.Contains("interactable=True", Shown(output, "M01Toggle")[0]);
        Assert.Contains("interactable=False", Shown(output, "M02Toggle")[0]);
        Assert.Subset(SaveAfter("", data).ToHashSet(), new[] { "DemoLevelUnlocked", "M01Unlocked", "Street0Unlocked" }.ToHashSet());

        // The level's rewards were granted already, so what was heard since stays locked.
        data = Saved("21", "DemoLevel", "DemoLevelUnlocked", "M02", "Room0");
        output = Run(OpenExtras + "show RoomCG\ntoggle MusicTab on\nshow M02Toggle\n", "TitleLevel", data);
        Assert.Contains("active=False", Shown(output, "RoomCG")[0]);
        Assert.Contains("interactable=False", Shown(output, "M02Toggle")[0]);
    }

    [Fact]
    public void CGGalleryPagesWithTheSliderAndTheViewStepsThroughTheUnlockedVariants()
    {
        string data = Saved("21", "DemoLevel", "Street0", "Street1");
        // PreviousPageButton starts disabled. Next puts the scroll at 0.5 and PageNum at 2, a
        // second Next disables Next, and Previous brings the scroll back to 0.5. In the view, a
        // CGViewButton press steps from Street0 to Street1, and the press after the last variant
        // returns to the Extra state.
        string output = Run(OpenExtras + "show StreetCG\nshow RoomCG\nshow PreviousPageButton\nclick NextPageButton\nshow CGScroll\n"
            + "show PageNum\nclick NextPageButton\nshow NextPageButton\nclick PreviousPageButton\nshow CGScroll\nclick StreetCG\nwait 0.5\n"
            + "show TitleManager\nshow CGImage\nclick CGViewButton\nshow CGImage\nclick CGViewButton\nwait 0.5\nshow TitleManager\n", "TitleLevel", data);
        Assert.Contains("active=True", Shown(output, "StreetCG")[0]);
        Assert.Contains("active=False", Shown(output, "RoomCG")[0]);
        Assert.Contains("interactable=False", Shown(output, "PreviousPageButton")[0]);
        Assert.Contains("scroll=0.5", Shown(output, "CGScroll")[0]);
        Assert.Contains("text=\"2\"", Shown(output, "PageNum")[0]);
        Assert.Contains("interactable=False", Shown(output, "NextPageButton")[0]);
        Assert.Contains("scroll=0.5", Shown(output, "CGScroll")[1]);
        string[] title = Shown(output, "TitleManager"), image = Shown(output, "CGImage");
        Assert.Contains("currentState=CGView", title[0]);
        Assert.Contains("sprite=Street0", image[0]);
        Assert.Contains("sprite=Street1", image[1]);
        Assert.Contains("currentState=Extra", title[1]);
    }

    [Fact]
    public void MusicRoomPlaysASongPausesAndResumesAndTheVisualizerFollowsTheMusic()
    {
        string data = Saved("21", "DemoLevel", "M01");
        // With only M01 heard, M04Toggle stays disabled. While PlayToggle is off, the time holds
        // at 1.567 and the strip drops to (100,2); once it is back on, the time moves to 2.083.
        // Rightclick then leaves the music room, and the title's M04 plays.
        string output = Run(OpenExtras + "toggle MusicTab on\nshow M04Toggle\ntoggle M01Toggle on\nwait 2\nshow MusicSource\nshow SongName\n"
            + "show Strip10\nshow MassParticle\ntoggle PlayToggle off\nwait 1\nshow MusicSource\nshow Strip10\ntoggle PlayToggle on\n"
            + "wait 0.5\nshow MusicSource\nrightclick\nwait 2\nshow MusicSource\n", "TitleLevel", data);
        string[] music = Shown(output, "MusicSource"), strip = Shown(output, "Strip10");
        Assert.Contains("interactable=False", Shown(output, "M04Toggle")[0]);
        Assert.Contains("clip=M01 playing=True time=1.567", music[0]);
        Assert.Contains("text=\"When everything hasn't yet begun.\"", Shown(output, "SongName")[0]);
        Assert.Contains("size=(100,40", strip[0]);
        Assert.Contains("particles=True", Shown(output, "MassParticle")[0]);
        Assert.Contains("clip=M01 playing=False time=1.567", music[1]);
        Assert.Contains("size=(100,2)", strip[1]);
        Assert.Contains("clip=M01 playing=True time=2.083", music[2]);
        Assert.Contains("clip=M04 playing=True", music[3]);
    }
}
