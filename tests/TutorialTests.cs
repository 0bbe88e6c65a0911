/*
 * Plays the four tutorial levels with simulated one-finger drags and checks when each level counts
 * as solved, what it saves to PlayerPrefs and where it leads. Begin boots a fresh install at
 * LevelSelection with an optional saved TeachLevel and seeds Random with that level. Drag sets
 * touch and axis values and steps frames until its condition holds; Release clears them. Fold and
 * Gap turn Euler angles into the distances the rotaters compare, so a drag can stop just inside or
 * just outside a tolerance.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class TutorialTests
{
    static Transform Model => GameObject.Find("Model").transform;
    static Transform Piece(int n) => GameObject.Find("Piece" + n).transform;
    /// <summary>
    /// Looked up on each access, so it follows whatever InGame the current scene holds.
    /// </summary>
    static InGame Game => Play.Find<InGame>();

    /// <summary>A fresh install with a saved TeachLevel (0: none), started at LevelSelection.</summary>
    static void Begin(int teachLevel)
    {
        GameSetup.Boot();
        // Seeding with the teach level makes anything the scene draws from UnityEngine.Random
        // repeat on every run of that level.
        UnityEngine.Random.InitState(teachLevel);
        // 0 leaves TeachLevel unset, which the first theory row expects to start Teach1.
        if (teachLevel > 0)
        {
            PlayerPrefs.SetInt("TeachLevel", teachLevel);
        }
        SceneManager.LoadScene("LevelSelection");
        EngineLoop.Run(2f);
    }

    static float Fold(float a)
    {
        // Maps any angle to its distance from 0 on the circle, in 0..180; for example, 350 gives
        // 10, and -190 gives 190 and then 170.
        a = Math.Abs(a) % 360f;
        return a > 180f ? 360f - a : a;
    }

    /// <summary>What TeachRotater compares: x+y and z between the model and the nearest piece.</summary>
    static (float XY, float Z) Gap()
    {
        Vector3 m = Model.eulerAngles, p = Piece(1).eulerAngles;
        // For example, model (20, 350, 0) against piece (0, 0, 0) gives XY = 20 + 10 = 30 and Z =
        // 0.
        return (Fold(m.x - p.x) + Fold(m.y - p.y), Fold(m.z - p.z));
    }

    static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

    /// <summary>
    /// The model's own x+y distance from zero, which level 4 uses instead of Gap.
    /// </summary>
    static float OwnXY => Fold(Model.eulerAngles.x) + Fold(Model.eulerAngles.y);

    /// <summary>Drags one finger with the given axes, frame by frame, until `done` (at most 300 frames).</summary>
    static void Drag(float x, float y, Func<bool> done)
    {
        // Touch and axes stay set across frames, so the model keeps turning until done holds or
        // 300 frames (5 seconds at 60 per second) have passed. done is checked before each frame,
        // so a condition already true steps no frame.
        Input.SetTouch(TouchPhase.Moved);
        Input.SetAxis("Mouse X", x);
        Input.SetAxis("Mouse Y", y);
        for (int i = 0; i < 300 && !done(); i++)
        {
            EngineLoop.Frame(1f / 60f);
        }
    }

    static void Release()
    {
        // Clears the touch and zeroes both axes so later frames apply no further turn.
        Input.SetTouch(null);
        Input.SetAxis("Mouse X", 0f);
        Input.SetAxis("Mouse Y", 0f);
    }

    static void SolveTeach4()
    {
        // Level 4 is solved in two passes: a vertical drag until the model's x is within 0.5 of
        // zero, then a horizontal drag until its own x+y is under 5, well inside the limit of 10.
        Drag(0f, -1f, () => Fold(Model.eulerAngles.x) < 0.5f);
        Drag(-1f, 0f, () => OwnXY < 5f);
        Release();
    }

    /// <summary>
    /// A panel counts as shown when its CanvasGroup is interactable, whatever its alpha.
    /// </summary>
    static bool Shown(string name) => GameObject.Find(name).GetComponent<CanvasGroup>().interactable;

    [Theory]
    [InlineData(0, "Teach1")]
    [InlineData(3, "Teach3")]
    public void FirstStartSendsThePlayerIntoTheTutorialAtTheSavedTeachLevel(int saved, string scene)
    {
        Begin(saved);

        // Saved 0 lands in Teach1 with RunningLv 1, because Math.Max lifts 0 to 1; saved 3 lands
        // in Teach3 with RunningLv 3. In both cases that scene's _Enter is the only event.
        Assert.Equal(scene, Play.Scene);
        Assert.Equal(Math.Max(saved, 1), PlayerPrefs.GetInt("RunningLv"));
        Assert.Equal(new[] { scene + "_Enter" }, Play.Events);
    }

    [Fact]
    public void Teach1To3AreSolvedByDraggingAndContinueLeadsToTheNextLevel()
    {
        Play.Start(teachDone: false);
        // One drag per level: right for Teach1, down for Teach2 and a small down-left diagonal for
        // Teach3, each run until Gap().XY is under 5.
        float[][] drags = { new[] { 1f, 0f }, new[] { 0f, -1f }, new[] { -0.2f, -0.2f } };
        for (int level = 1; level <= 3; level++)
        {
            Assert.Equal("Teach" + level, Play.Scene);
            Assert.True(Shown("HelpContent") && Shown("HelpFinger"));
            Drag(drags[level - 1][0], drags[level - 1][1], () => Gap().XY < 5f);
            // The hint must disappear while the finger is still down, before Release.
            Assert.False(Shown("HelpContent") || Shown("HelpFinger"));
            Release();
            EngineLoop.Run(3f);

            // After a solve, LastCompleteLevel equals the level and the next level's key is 1. The
            // picture key Img(level-1) is also 1 (Img0 for Teach1), the model is back at zero
            // angles and the complete sound is playing.
            Assert.Equal(level, PlayerPrefs.GetInt("LastCompleteLevel"));
            Assert.Equal(1, PlayerPrefs.GetInt((level + 1).ToString()));
            Assert.Equal(1, PlayerPrefs.GetInt("Img" + (level - 1)));
            Assert.Equal(Vector3.zero, Model.eulerAngles);
            AudioSource sound = GameObject.Find("New Game Object").GetComponent<AudioSource>();
            Assert.True(sound.isPlaying && sound.clip == Resources.Load<AudioClip>("prefabs/complete"));
            GameObject animation = GameObject.FindGameObjectWithTag("animation");
            Assert.False(animation.GetComponent<Animation>().isPlaying);
            Assert.Equal(0f, Play.Alpha(animation.name));
            Assert.Equal(1f, Play.Alpha("Continue"));

            // Each Teach level has its own continue handler, and one second later the next Teach
            // scene must be loaded with RunningLv moved on.
            if (level == 1) Game.TeachContinueOne();
            if (level == 2) Game.TeachContinueTwo();
            if (level == 3) Game.TeachContinueThree();
            EngineLoop.Run(1f);
            Assert.Equal("Teach" + (level + 1), Play.Scene);
            Assert.Equal(level + 1, PlayerPrefs.GetInt("RunningLv"));
            Assert.Contains("Teach" + level + "_Complete", Play.Events);
            Assert.Contains("Teach" + (level + 1) + "_Enter", Play.Events);
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Teach4OffersHelpAndSkipAndOnceSolvedLoadsTeachShare(bool skip)
    {
        Begin(4);
        AndroidHost.Current.VideoReady = true;
        Assert.Equal("Teach4", Play.Scene);
        Assert.Equal("#Art of paper", GameObject.Find("Tag").GetComponent<Text>().text);
        Scrollbar bar = GameObject.Find("HelpBar").GetComponent<Scrollbar>();
        float scrambled = bar.size;

        int frames = 0;
        // done is false on the first check and true on the second, so exactly one frame of drag is
        // applied, and the help bar's size must grow from its starting value.
        Drag(0f, -1f, () => frames++ == 1);
        Release();
        Assert.True(bar.size > scrambled);
        // The Help button must appear between 4.8 and 5.1 seconds after the drag, with Help360
        // still hidden and the tip event sent.
        EngineLoop.Run(4.8f);
        Assert.False(Shown("Help"));
        EngineLoop.Run(0.3f);
        Assert.True(Shown("Help"));
        Assert.False(Shown("Help360"));
        Assert.Contains("GamePlay_Show_Tip", Play.Events);

        // The first HelpEnable shows the help panel with Textures/4 as the full image until about
        // 3.5 seconds later. The second call instead brings the model to Euler (-18, -20, -12)
        // within 1.1 seconds.
        Game.HelpEnable();
        Assert.True(Shown("HelpPanel"));
        Assert.Equal(Resources.Load<Sprite>("Textures/4"), GameObject.Find("FullImage").GetComponent<Image>().sprite);
        EngineLoop.Run(3.5f);
        Assert.False(Shown("HelpPanel"));
        Game.HelpEnable();
        EngineLoop.Run(1.1f);
        Assert.Equal(Quaternion.Euler(-18f, -20f, -12f).eulerAngles, Model.eulerAngles);

        // The help bar shows within half a second, and the Skip button within the 5 seconds after
        // that.
        Game.HelpShowBar();
        EngineLoop.Run(0.5f);
        Assert.True(Shown("HelpBar"));
        Assert.Contains("GamePlay_Show_Helpbar", Play.Events);
        EngineLoop.Run(5f);
        Assert.True(Shown("Skip"));

        // Skipping waits 4 more seconds first. Either path must then hide Help, HelpBar and Skip,
        // fill the bar to 1 within 2.1 seconds, and reach TeachShare 0.5 seconds later.
        if (skip)
        {
            EngineLoop.Run(4f);
            Game.skipPlay();
        }
        else
        {
            SolveTeach4();
        }
        EngineLoop.Run(2.1f);
        Assert.False(Shown("Help") || Shown("HelpBar") || Shown("Skip"));
        Assert.Equal(1f, bar.size);
        EngineLoop.Run(0.5f);

        Assert.Equal("TeachShare", Play.Scene);
        Assert.Equal(skip, Play.Events.Contains("GamePlay_Begin_Skip"));
        // RunningLv stays 4, TeachFlag becomes 1, level 5 is unlocked, and both view offsets are
        // stored; the next test reads ViewOffsetMinY back from ObjectGroup on LevelSelection.
        Assert.Equal(4, PlayerPrefs.GetInt("RunningLv"));
        Assert.Equal(1, PlayerPrefs.GetInt("TeachFlag"));
        Assert.Equal(1, PlayerPrefs.GetInt("5"));
        Assert.Equal(-28659f, PlayerPrefs.GetFloat("ViewOffsetMinY"));
        Assert.Equal(1647f, PlayerPrefs.GetFloat("ViewOffsetMaxY"));
        Assert.Contains("Teach4_Complete", Play.Events);
    }

    [Fact]
    public void TeachShareHidesItsHintForGoodAndContinueReturnsToTheLevelGrid()
    {
        Begin(4);
        SolveTeach4();
        EngineLoop.Run(4f);
        Assert.Equal("TeachShare", Play.Scene);
        Assert.Equal(1f, Play.Alpha("TeachPanel"));
        Assert.True(GameObject.Find("Panel").GetComponent<Mask>().enabled);
        // The product is 1 only if all three alphas are 1, since each CanvasGroup alpha lies in
        // 0..1.
        Assert.Equal(1f, Play.Alpha("Mask") * Play.Alpha("HelpFinger") * Play.Alpha("ShareText"));

        // Hiding and then showing the layout afterwards must bring the layout back to 1 while
        // TeachPanel stays at 0.
        Game.HideTeachPanel();
        EngineLoop.Run(1f);
        Game.HideLayoutForShare();
        Game.ShowLayoutForShare();
        Assert.Equal(1f, Play.Alpha("Layout"));
        Assert.Equal(0f, Play.Alpha("TeachPanel"));

        // Continue goes through the back_home ad to LevelSelection with the stored offset applied
        // and level 4's image shown. Two more seconds confirm the game does not move on from
        // LevelSelection.
        Game.Continue();
        EngineLoop.Run(2f);
        Assert.Equal("back_home", Play.HostCalls("showFullScreen")[0][0]);
        Assert.Equal("LevelSelection", Play.Scene);
        Assert.Contains("Home_Enter", Play.Events);
        Assert.Equal(-28659f, GameObject.Find("ObjectGroup").GetComponent<RectTransform>().offsetMin.y);
        Assert.True(GameObject.Find("4").transform.GetChild(1).GetComponent<Image>().enabled);
        EngineLoop.Run(2f);
        Assert.Equal("LevelSelection", Play.Scene);
    }

    /// <summary>Levels 1, 2 turn about one world axis; 3 about up+right, only for same-sign drags; 4 frees both.</summary>
    [Theory]
    [InlineData(1, 1f, 0f, 0f, 1f, 0f)]
    [InlineData(1, 0f, 1f, 0f, 0f, 0f)]
    [InlineData(2, 0f, 1f, 1f, 0f, 0f)]
    [InlineData(2, 1f, 0f, 0f, 0f, 0f)]
    [InlineData(3, 0.5f, 0.5f, 1f, 1f, 0f)]
    [InlineData(3, 0.5f, -0.5f, 0f, 0f, 0f)]
    [InlineData(4, 1f, 0f, 0f, 1f, 0f)]
    [InlineData(4, 0f, 1f, 1f, 0f, 0f)]
    public void EachLevelTurnsAboutItsOwnAxis(int level, float x, float y, float ax, float ay, float az)
    {
        Begin(level);
        Quaternion before = Model.rotation;
        int frames = 0;
        Drag(x, y, () => frames++ == 5);
        // The turn is the current rotation times the inverse of the start rotation (its conjugate,
        // for a unit quaternion), so its vector part points along the world axis the model turned
        // about.
        Quaternion q = Model.rotation * new Quaternion(-before.x, -before.y, -before.z, before.w);

        Vector3 turned = new Vector3(q.x, q.y, q.z), axis = new Vector3(ax, ay, az);
        // A zero axis means the drag must not turn the model at all, as with a vertical drag on
        // level 1 or an opposite-sign diagonal on level 3.
        if (axis == Vector3.zero)
        {
            Assert.True(turned.magnitude < 1e-5f);
            return;
        }
        Assert.True(turned.magnitude > 0.01f);
        // An absolute dot product of 1, to four places, accepts a turn in either sense; level 3's
        // axis (1, 1, 0) is normalized before comparing.
        Assert.Equal(1f, Math.Abs(Dot(turned.normalized, axis.normalized)), 4);
        if (level == 3)
        {
            // On level 3, every piece's forward must point along the line from Piece1 to the
            // camera.
            Vector3 camera = GameObject.Find("Main Camera").transform.position;
            for (int i = 1; i <= 3; i++)
            {
                Vector3 facing = Piece(i).rotation * Vector3.forward, toCamera = (camera - Piece(1).position).normalized;
                Assert.Equal(1f, Dot(facing, toCamera), 4);
            }
        }
    }

    /// <summary>
    /// TeachRotater: solved once still with x+y under 10 and z under 30 against the nearest piece (Piece1),
    /// whose z may be tilted just before release; TeachRotater2 (level 4): its own x+y under 10, z ignored.
    /// </summary>
    [Theory]
    [InlineData(1, 0.25f, 0f, 10.8f, 1, 0f, false)]
    [InlineData(1, 0.25f, 0f, 9.8f, 1, 0f, true)]
    [InlineData(2, 0f, -0.25f, 10.8f, 1, 0f, false)]
    [InlineData(2, 0f, -0.25f, 9.8f, 1, 0f, true)]
    [InlineData(3, -0.03f, -0.03f, 10.1f, 1, 0f, false)]
    [InlineData(3, -0.03f, -0.03f, 9.9f, 1, 0f, true)]
    [InlineData(1, 1f, 0f, 9f, 1, 29f, true)]
    [InlineData(1, 1f, 0f, 9f, 1, 31f, false)]
    [InlineData(1, 1f, 0f, 9f, 3, 90f, true)]
    [InlineData(4, 0f, -0.1f, 10.1f, 0, 0f, false)]
    [InlineData(4, 0f, -0.1f, 9.9f, 0, 0f, true)]
    [InlineData(4, 0f, -0.1f, 9.9f, 0, 90f, true)]
    public void CompletionNeedsTheAnglesWithinTolerance(int level, float x, float y, float stopAt, int tilted, float tiltZ, bool solved)
    {
        Begin(level);
        Func<float> xy = level == 4 ? () => OwnXY : () => Gap().XY;
        // The drag stops once the measure falls below stopAt, so rows just over and just under 10
        // (such as 10.8 against 9.8 on level 1) decide the outcome.
        Drag(x, y, () => xy() < stopAt);
        // tilted 0 means the model itself, used on level 4 where z is ignored. Tilting Piece3 by
        // 90 still passes because Gap compares only against Piece1.
        Transform turned = tilted == 0 ? Model : Piece(tilted);
        Vector3 e = turned.eulerAngles;
        turned.rotation = Quaternion.Euler(e.x, e.y, e.z + tiltZ);
        // The row's expectation is first checked against the same measures before release, so a
        // row that misses its tolerance fails here rather than after the game's own check.
        Assert.Equal(solved, xy() < 10f && (level == 4 || Gap().Z < 30f));
        Release();
        // 2.5 seconds give the game time to see the released model and record the solve before
        // LastCompleteLevel is read.
        EngineLoop.Run(2.5f);

        Assert.Equal(solved, PlayerPrefs.GetInt("LastCompleteLevel") == level);
    }
}
