/*
 * Each test drives the DemoLevel scene through Host's Run with a script of timed input and show
 * commands, then checks the printed state of named objects that Shown picks out of the output.
 * Some runs pass a data directory from NewData or Saved so the save file can be written or fed in,
 * and some pass a level built by Level from command lines to test one case on its own. Entries
 * from Shown are indexed in the order the script printed them, so changing a script's waits or
 * shows shifts every index the asserts use.
 */
using System.IO;
using System.Linq;
using Xunit;
using static Host;

/// <summary>
/// The level's jobs: DemoLevel played through the host's scene.
/// </summary>
public class LevelTests
{
    [Fact]
    public void DialogueIsTypedOutPausesAtStarWaitsAtCaretAndGoesOnWithAClick()
    {
        // Every samples while the line types. The first click lands mid-line and the second
        // completes it, since content[35] is still typing and content[36] is whole. The third
        // click goes on to the next line, which the backlog then shows.
        string output = Run("wait 1.5\nshow DialogueManager\nshow NameBox\n" + Every(0.1, 3.5, "ContentBox", "NextPageIcon")
            + "click DialogueBox\nwait 0.3\nshow ContentBox\nclick DialogueBox\nwait 0.1\nshow ContentBox\nclick DialogueBox\nwait 0.1\nshow BacklogText\n", "DemoLevel");
        Assert.Contains("newSlot={ line=3 dialogueInfo=[Crys|Welcome to the demo. This line pauses, then waits for a click.] "
            + "stageInfo=[Street(Clone)|0|Street0|0|0|0] audioInfo=[M01||]", Shown(output, "DialogueManager")[0]);
        Assert.Contains("text=\"Crys\"", Shown(output, "NameBox")[0]);
        string[] content = Shown(output, "ContentBox"), icon = Shown(output, "NextPageIcon");
        // The '*' holds the text after "demo." for half a second; the '^' holds it after "pauses,"
        // with the icon shown until the click.
        Assert.InRange(content.Count(l => l.Contains("demo<alpha=#FF><size=100%>.<alpha=#00><size=100%>*")), 4, 6);
        // content[35] and content[36] come from the two shows after the clicks, so content[34] is
        // the last Every sample, taken while the caret holds the text and the icon is up.
        Assert.Contains("pauses<alpha=#FF><size=100%>,<alpha=#00><size=100%>^", content[34]);
        Assert.Contains("active=True", icon[34]);
        Assert.Contains("active=False", icon[0]);
        Assert.Contains("pauses, then <alpha=#", content[35]);
        Assert.Contains("text=\"Welcome to the demo. This line pauses, then waits for a click.\"", content[36]);
        // The backlog holds both lines with speaker prefixes, which proves the third click moved
        // on to Ratia's line.
        Assert.Contains("text=\"Crys: Welcome to the demo. This line pauses, then waits for a click.\nRatia: I walk while I talk.\"", output);
    }

    [Fact]
    public void StageChangesWithATransitionThroughAMediumChangesVariantAndRecordsTheUnlocks()
    {
        // A fresh data directory, so save.txt afterwards holds only what this run recorded.
        string data = NewData();
        string output = Run("toggle AutoToggle on\n" + Every(0.1, 15.5, "Background", "BackgroundBack") + "quit\n", "DemoLevel", data);
        string[] background = Shown(output, "Background"), back = Shown(output, "BackgroundBack");
        // Fade through black: the old stage fades out, the colour takes its place, then fades out
        // onto the new stage waiting at BackPoint.
        Assert.Contains(background, l => l.Contains("MiddlePoint/Black/Background") && l.Contains("color=(1,1,1,0.5)"));
        Assert.Contains(background, l => l.Contains("MiddlePoint/Black/Background") && l.Contains("sprite=Black color=(1,1,1,1)"));
        Assert.Contains(background, l => l.Contains("BackPoint/Street(Clone)/Background") && l.Contains("sprite=Street0"));
        // The variant swipes in from the back layer.
        Assert.Contains(back, l => l.Contains("Street(Clone)/BackgroundBack") && l.Contains("sprite=Street1") && l.Contains("enabled=True"));
        // Ghost effect values caught mid-swipe, while the variant is part way across.
        Assert.Contains(background, l => l.Contains("_2dxFX_Ghost _offset=0.2 _ClipRight=0.4"));
        Assert.Contains(background, l => l.Contains("MiddlePoint/Street(Clone)/Background") && l.Contains("sprite=Street1"));
        // The circle fade is the transition into Room, sampled halfway through.
        Assert.Contains(background, l => l.Contains("_2dxFX_CircleFade _InOut=0 _Offset=0.5"));
        Assert.Contains(background, l => l.Contains("MiddlePoint/Room(Clone)/Background") && l.Contains("sprite=Room0"));
        string[] save = File.ReadAllLines(Path.Combine(data, "save.txt"));
        // xUnit's Subset takes the superset first: this checks that all three stage sprites were
        // written to the save, whatever else it holds.
        Assert.Subset(save.ToHashSet(), new[] { "Street0", "Street1", "Room0" }.ToHashSet());

        // A variant change with a negative duration swaps at once.
        output = Run("wait 1\nshow Street(Clone)/Background\nshow NameBox\n", "DemoLevel",
            build: Level("Stage True Street 0 0", "Stage True Street 1 -1", "Dialogue True Crys Done."));
        // After one second the sprite is already Street1 and the dialogue has begun, so the swap
        // took no transition time.
        Assert.Contains("sprite=Street1", Shown(output, "Background")[0]);
        Assert.Contains("text=\"Crys\"", Shown(output, "NameBox")[0]);
        // A character line waiting on a stage change that another change cuts short lets the level end.
        output = Run("toggle AutoToggle on\nwait 8\nshow TitleManager\n", "DemoLevel",
            build: Level("Stage False Room 0 2", "Character False 0 Move 1 1", "Stage True Street 0 1", "Dialogue True Crys Done."));
        // TitleManager in Normal after eight seconds means the level finished and the title scene
        // loaded, rather than hanging on the released character line.
        Assert.Contains("currentState=Normal", Shown(output, "TitleManager")[0]);
    }

    [Fact]
    public void EachCharacterCommandMovesTheCharacter()
    {
        // Auto mode carries the level to the character commands, which are then sampled every 0.05
        // s across their runs.
        string output = Run("toggle AutoToggle on\nwait 6\n" + Every(0.05, 4.5, "Crys", "Crys/Back"), "DemoLevel");
        string[] crys = Shown(output, "Crys"), back = Shown(output, "Crys/Back");
        // Move to the centre, then Jump back to the left in an arc.
        Assert.Contains(crys, l => l.Contains("/Center/Crys") && l.Contains("pos=(-1.8"));
        Assert.Contains(crys, l => l.Contains("/Left/Crys") && l.Contains("pos=(-1.4,0.99"));
        // Pose: the new pose fades in on the back renderer, then takes the front.
        Assert.Contains(back, l => l.Contains("sprite=CrysPose1 color=(1,1,1,0.4"));
        // A separate, later run, because the pose only settles on the front renderer after the
        // sampling window ends.
        Assert.Contains("sprite=CrysPose1", Run("toggle AutoToggle on\nwait 10\nshow Crys/Front\n", "DemoLevel"));
        // Nod dips 0.7 down; Tremble shakes sideways; Rotate turns 15 degrees.
        Assert.Contains(crys, l => l.Contains("pos=(-3,-0.7,0)"));
        Assert.Contains(crys, l => l.Contains("pos=(-3.098,0,0)"));
        // A mid-turn sample between 0 and the 15-degree target.
        Assert.Contains(crys, l => l.Contains("rot=8.8"));
        // The last sample shows the rotation finished exactly on its target.
        Assert.Contains("rot=15 ", crys[^1]);
        Assert.Contains("targetDegree=15", crys[^1]);
        // A jump in place rises and lands where it stood.
        output = Run("wait 0.3\nshow Crys\nwait 1\nshow Crys\n", "DemoLevel",
            build: Level("Stage True Street 0 0", "Character True 0 Jump 0 0.5", "Dialogue True Crys Done."));
        // At 0.3 s Crys is 0.9 above the start; at 1.3 s the jump has landed back on x -3 with y
        // 0.
        Assert.Contains("pos=(-3,0.9", Shown(output, "Crys")[0]);
        Assert.Contains("pos=(-3,0,0)", Shown(output, "Crys")[1]);
    }

    [Fact]
    public void ScreenShakeMovesTheCameraUpAndDownAndBack()
    {
        string output = Run("toggle AutoToggle on\nwait 10.3\n" + Every(0.05, 0.6, "Camera"), "DemoLevel");
        string[] camera = Shown(output, "Camera");
        Assert.Contains(camera, l => l.Contains("pos=(0,0.2"));
        Assert.Contains(camera, l => l.Contains("pos=(0,-0.2"));
        // The last sample is back at the camera's resting position, so the shake leaves no offset.
        Assert.Contains("pos=(0,0,-10)", camera[^1]);
        // A shake that replaces a running one releases its line, so the level ends.
        output = Run("toggle AutoToggle on\nwait 6\nshow TitleManager\n", "DemoLevel",
            build: Level("VFX False ShakeVer 1", "VFX False ShakeHor 0.5", "Dialogue True Crys Done."));
        Assert.Contains("currentState=Normal", Shown(output, "TitleManager")[0]);
    }

    [Fact]
    public void LevelSoundFadesMusicInPlaysTheListWithItsTitleAndTheOtherChannels()
    {
        // The script checks music early, then lets auto play through the sound lines while
        // sampling the three one-shot channels, then turns auto off and waits for the next track
        // and for the title panel to hide.
        string output = Run("wait 0.25\nshow MusicSource\nwait 1\nshow SELoopSource\ntoggle AutoToggle on\nwait 8\n"
            + Every(0.1, 2.5, "SESource", "SFXSource", "CVSource") + "wait 0.5\nshow MusicSource\nshow BGMTitleText\nshow BGMTitlePanel\n"
            + "toggle AutoToggle off\nwait 3.5\nshow MusicSource\nshow BGMTitleText\nwait 4.5\nshow BGMTitlePanel\n", "DemoLevel");
        string[] music = Shown(output, "MusicSource"), title = Shown(output, "BGMTitleText"), panel = Shown(output, "BGMTitlePanel");
        // The exact time and volume fix where the fade-in stands 0.25 s into the scene.
        Assert.Contains("clip=M01 playing=True time=0.233 volume=0.467", music[0]);
        Assert.Contains("clip=S02 playing=True", Shown(output, "SELoopSource")[0]);
        Assert.Contains(Shown(output, "SESource"), l => l.Contains("clip=S01 playing=True"));
        Assert.Contains(Shown(output, "SFXSource"), l => l.Contains("clip=F01 playing=True"));
        Assert.Contains(Shown(output, "CVSource"), l => l.Contains("clip=V01 playing=True"));
        Assert.Contains("clip=M01", music[1]);
        Assert.Contains("text=\"When everything hasn't yet begun.\"", title[0]);
        Assert.Contains("alpha=1", panel[0]);
        // With auto off, the music still moves on from M01 to M02, and the title text follows the
        // new track.
        Assert.Contains("clip=M02 playing=True", music[2]);
        Assert.Contains("text=\"Wind\"", title[1]);
        // After 4.5 s more the panel is hidden while the track plays on.
        Assert.Contains("alpha=0", panel[1]);
    }

    [Fact]
    public void TheEndOfTheLevelRecordsItWritesTheSaveAndReturnsToTheTitle()
    {
        string data = NewData();
        // Twenty seconds with auto on is enough to finish the level and reach the title scene with
        // its music.
        string output = Run("toggle AutoToggle on\nwait 20\nshow TitleManager\nshow MusicSource\n", "DemoLevel", data);
        Assert.Contains("currentState=Normal", Shown(output, "TitleManager")[0]);
        Assert.Contains("clip=M04", Shown(output, "MusicSource")[0]);
        string[] save = File.ReadAllLines(Path.Combine(data, "save.txt"));
        Assert.Equal("21", save[0]);
        Assert.Equal("DemoLevel", save[^1]);
        Assert.Contains("M02", save);
    }
}
