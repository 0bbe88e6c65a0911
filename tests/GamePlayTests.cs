/*
 * Plays level 2 of the rotation puzzle from the level grid through its GamePlay scene. Enter boots
 * on Android or in the editor, taps the level and waits for the Rotater model. The tests then turn
 * the model by touch drags or by setting its rotation, stepping frames with EngineLoop. They read
 * the outcome through the model's checkFlag, the HelpBar scrollbar size, panel alphas from
 * Play.Alpha, PlayerPrefs keys, the logged events and the scene name. Help, skip and back each go
 * through an ad, so a video must be loaded first (VideoLoads), and ad callbacks land a frame
 * later.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GamePlayTests
{
    /// <summary>
    /// One frame at 60 fps, the step the drag figures below are worked with.
    /// </summary>
    const float Dt = 1f / 60f;

    static Rotater Model => Play.Find<Rotater>();
    static InGame Game => InGame.instance;
    static float BarSize => GameObject.Find("HelpBar").GetComponent<Scrollbar>().size;
    /// <summary>
    /// Counts how many times an event name was logged, duplicates included, so a sequence that ran
    /// twice would show as 2.
    /// </summary>
    static int Count(string e) => Play.Events.Count(x => x == e);

    /// <summary>LevelSelection (seed 3: levels 2..4 open), tap level 2, the ad calls back, GamePlay loads and scrambles.</summary>
    static Rotater Enter(bool editor = false)
    {
        // Seeded before Play.Start because the boot rolls the video locks, and this seed is what
        // keeps level 2 open for the tap.
        UnityEngine.Random.InitState(3);
        Play.Start();
        if (editor)
        {
            // Set after the boot, which resets the platform, so only the later ad calls take the
            // editor path.
            Application.platform = RuntimePlatform.WindowsEditor;
        }
        Play.TapLevel(2);
        if (editor)
        {
            // In the editor the entry ad's callback waits for this close; on Android it arrives by
            // itself a frame later.
            Play.Find<TestAdManager>().CloseFullAd();
        }
        // Waits at most 120 frames, 2 s, for the scene load to bring the Rotater, then runs one
        // more second before the checks.
        for (int i = 0; i < 120 && Model == null; i++)
        {
            EngineLoop.Frame(Dt);
        }
        EngineLoop.Run(1f);
        Assert.Equal("GamePlay", Play.Scene);
        return Model;
    }

    /// <summary>A video is loaded; the host reports it at AdSdk's next 10 s poll.</summary>
    static void VideoLoads()
    {
        AndroidHost.Current.VideoReady = true;
        EngineLoop.Run(10f);
    }

    /// <summary>
    /// Undoes the scramble (about world up, then right) by touch drags read off the model: first Mouse Y while its up
    /// leans about world right, then Mouse X while its forward turns about world up. A value of 2 x the angle asks for
    /// exactly that turn (half a degree per unit at sensitivity 30, dt 1/60); the game clamps it to ±2.
    /// </summary>
    static void SolveByDragging(Transform model)
    {
        Input.SetTouch(TouchPhase.Moved);
        for (int i = 0; i < 600; i++)
        {
            // Pitch is how far the model's up leans toward world forward, about world right; yaw
            // is how far its forward points toward world x, about world up. Both are in degrees.
            Vector3 up = model.rotation * Vector3.up, forward = model.rotation * Vector3.forward;
            float pitch = Deg(Math.Atan2(up.z, up.y)), yaw = Deg(Math.Atan2(forward.x, forward.z));
            // Pitch is corrected first, and yaw only once pitch is within 0.01 degrees. With the
            // clamp to ±2 a frame turns at most 1 degree, so the scramble's 22.5 and 78.9 degrees
            // take about 23 and 79 frames, well inside 600.
            float y = Math.Abs(pitch) > 0.01f ? 2 * pitch : 0, x = y == 0 && Math.Abs(yaw) > 0.01f ? 2 * yaw : 0;
            if (x == 0 && y == 0)
            {
                break;
            }
            Input.SetAxis("Mouse X", x);
            Input.SetAxis("Mouse Y", y);
            EngineLoop.Frame(Dt);
        }
        Input.SetTouch(null);
    }

    static float Deg(double radians) => (float)(radians * 180 / Math.PI);

    [Fact]
    public void LoadingALevelScramblesItsModelUnderTheLevelsTagAndMusic()
    {
        Rotater model = Enter();
        Assert.NotNull(GameObject.Find("Level2"));
        Assert.Equal(4, GameObject.FindGameObjectsWithTag("fish").Length);
        Assert.Equal(0f, Play.Alpha("FadePanel"));
        AudioSource music = AudioControl.instance.GetComponent<AudioSource>();
        // lv0 is the clip of nation 0, which holds levels 1 to 4.
        Assert.Equal("lv0", music.clip.name);
        Assert.True(music.isPlaying);
        Assert.Equal(1f, music.volume);
        Assert.Equal(1, Count("GamePlay_Enter"));
        Assert.Equal("#Flower #Rose", GameObject.Find("Tag").GetComponent<Text>().text);
        Assert.False(model.checkFlag);
        // Scrambled to x 337.5, y 281.1: 22.5 + 78.9 = 101.4 degrees off, so the bar is (1 - 101.4 / 360) x 0.2.
        Assert.Equal(0.1437f, BarSize, 4);
    }

    [Fact]
    public void SolvingByDraggingRunsTheSuccessSequenceOnceAndOpensShare()
    {
        Rotater model = Enter();
        Transform piece = GameObject.Find("Piece2").transform;
        Quaternion before = piece.rotation;
        EngineLoop.Run(5f); // the player looks at the model until the help button has come
        SolveByDragging(model.transform);
        // Piece2 was turned by the drags as well.
        Assert.NotEqual(before, piece.rotation);
        // One more frame after the last drag lets the completion check run on the solved rotation.
        EngineLoop.Frame(Dt);
        Assert.True(model.checkFlag);
        EngineLoop.Run(1.5f);
        // 1.5 s after the check, the model has been set to exactly zero Euler angles and the play
        // buttons have faded out.
        Assert.Equal(Vector3.zero, model.transform.eulerAngles);
        foreach (string ui in new[] { "Help", "HelpBar", "Skip", "Help360" })
        {
            Assert.Equal(0f, Play.Alpha(ui));
        }
        // New Game Object is the name Unity gives an object created without one, and the
        // completion sound plays on such an object.
        AudioSource sound = GameObject.Find("New Game Object").GetComponent<AudioSource>();
        Assert.True(sound.isPlaying && sound.clip.name == "complete");
        Animation animation = GameObject.FindGameObjectWithTag("animation").GetComponent<Animation>();
        Assert.True(animation.isPlaying);
        // The level is saved only when the animation ends 0.6 s later. Then LastCompleteLevel
        // becomes 2 and Img1, level 2's cleared mark (the key index is the level minus one),
        // becomes 1.
        Assert.Equal(0, PlayerPrefs.GetInt("LastCompleteLevel"));
        EngineLoop.Run(0.6f);
        Assert.False(animation.isPlaying);
        Assert.Equal(2, PlayerPrefs.GetInt("LastCompleteLevel"));
        Assert.Equal(1, PlayerPrefs.GetInt("Img1"));
        // A further second reaches Share, and the success event was logged only once for the whole
        // sequence.
        EngineLoop.Run(1f);
        Assert.Equal("Share", Play.Scene);
        Assert.Equal(1, Count("GamePlay_Success"));
    }

    [Fact]
    public void HelpAppearsOnceAndItsBarNeedsAVideo()
    {
        Enter();
        Game.CommonHelp360Hide();
        // After the 360 hint is hidden and 3.5 s pass, neither hint is visible. A single
        // touch-move frame brings Help in within a second, and after 5 more seconds the tip event
        // has still been logged only once.
        EngineLoop.Run(3.5f);
        Assert.Equal(0f, Play.Alpha("Help360"));
        Assert.Equal(0f, Play.Alpha("Help"));
        Input.SetTouch(TouchPhase.Moved);
        EngineLoop.Frame(Dt);
        Input.SetTouch(null);
        EngineLoop.Run(1f);
        Assert.Equal(1f, Play.Alpha("Help"));
        EngineLoop.Run(5f);
        Assert.Equal(1, Count("GamePlay_Show_Tip"));

        Assert.Null(GameObject.Find("VideoUnloadedDialog"));
        // Without a loaded video the bar brings up the unloaded-video dialog instead, and hiding
        // that dialog leaves the bar hidden.
        Game.HelpShowBar();
        Assert.NotNull(GameObject.Find("VideoUnloadedDialog"));
        DialogManager.Instance.HideVideoUnloadedDialog();
        Assert.Equal(0f, Play.Alpha("HelpBar"));

        VideoLoads();
        // With a video the bar is requested through v_show_help. A second later it is up, and
        // Help, Help360 and Tag are all down, since their alphas sum to 0.
        Game.HelpShowBar();
        Assert.Equal("v_show_help", Play.HostCalls("showVideoAds").Single()[0]);
        EngineLoop.Run(1f);
        Assert.Equal(1f, Play.Alpha("HelpBar"));
        Assert.Equal(0f, Play.Alpha("Help") + Play.Alpha("Help360") + Play.Alpha("Tag"));
        Assert.Equal(0f, Play.Alpha("Skip"));
        // Skip is still hidden 1 s after the bar comes and visible by 5.5 s.
        EngineLoop.Run(4.5f);
        Assert.Equal(1f, Play.Alpha("Skip"));
        Assert.Null(GameObject.Find("VideoUnloadedDialog"));
    }

    [Fact]
    public void SkipWithAVideoSolvesTheLevel()
    {
        Rotater model = Enter();
        Game.skipPlay();
        Assert.NotNull(GameObject.Find("VideoUnloadedDialog"));
        DialogManager.Instance.HideVideoUnloadedDialog();
        Assert.False(model.checkFlag);

        VideoLoads();
        // The skip video's callback lands one frame later and marks the level solved without any
        // drag; 3 s more reach Share with level 2 saved.
        Game.skipPlay();
        Assert.Equal("v_skip_to_next", Play.HostCalls("showVideoAds").Single()[0]);
        EngineLoop.Frame(Dt);
        Assert.True(model.checkFlag);
        Assert.Contains("GamePlay_Begin_Skip", Play.Events);
        EngineLoop.Run(3f);
        Assert.Equal("Share", Play.Scene);
        Assert.Equal(2, PlayerPrefs.GetInt("LastCompleteLevel"));
        Assert.Null(GameObject.Find("VideoUnloadedDialog"));
    }

    [Fact]
    public void FullHelpShowsTheImageThenTurnsTheModelToTheHelpPosition()
    {
        Rotater model = Enter();
        Game.HelpEnable();
        // The first call shows the level's full image, a sprite named after the level number,
        // which is up at 2.5 s and gone by 3.5 s.
        Assert.Equal("2", GameObject.Find("FullImage").GetComponent<Image>().sprite.name);
        EngineLoop.Run(2.5f);
        Assert.Equal(1f, Play.Alpha("HelpPanel"));
        EngineLoop.Run(1f);
        Assert.Equal(0f, Play.Alpha("HelpPanel"));

        // A second call turns the model to the help position, reached within 1.1 s.
        Game.HelpEnable();
        EngineLoop.Run(1.1f);
        Assert.Equal(new Vector3(342, 340, 348), model.transform.eulerAngles);

        // A third call is cancelled half a second in, and the panel is down 0.6 s later.
        Game.HelpEnable();
        EngineLoop.Run(0.5f);
        Game.HelpFullCancel();
        EngineLoop.Run(0.6f);
        Assert.Equal(0f, Play.Alpha("HelpPanel"));

        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        // Debug.Log writes through Console.WriteLine, so Console.Out is swapped to catch
        // PositionTips' lines. The finally puts it back even if the call throws; otherwise later
        // tests would log into this writer.
        Console.SetOut(log);
        try
        {
            Game.PositionTips();
        }
        finally
        {
            Console.SetOut(console);
        }
        // The first line gives the model's angles, 342 340 348 from the help turn above, and the
        // next line starts with the child's.
        Assert.StartsWith("eulerAngles:342 340 348" + Environment.NewLine + "ChildEulerAngles:", log.ToString());
    }

    [Fact]
    public void BackKeyShowsAnAdAndReturnsToLevelSelection()
    {
        Enter();
        // Escape is down for one frame only, and the back_home ad is requested on that frame. Its
        // callback on the next frame sets PassFlag to 1, and the scene returns to LevelSelection
        // within 0.5 s.
        Input.SetKeyDown(KeyCode.Escape);
        EngineLoop.Frame(Dt);
        Assert.Contains("GamePlay_Click_Escape", Play.Events);
        Assert.Equal("back_home", Play.HostCalls("showFullScreen").Last()[0]);
        EngineLoop.Frame(Dt);
        Assert.Equal(1, PlayerPrefs.GetInt("PassFlag"));
        EngineLoop.Run(0.5f);
        Assert.Equal("LevelSelection", Play.Scene);
    }

    // |x| + |y| of the model's Euler angles, each folded into 0..180 (z ignored): solved under 4; the help bar
    // shrinks from 1 at 0 to 0.2 at 70, then to 0 at 360.
    [Theory]
    [InlineData(0f, 0f, 0f, true, 1f)]
    [InlineData(2f, 1.5f, 0f, true, 0.96f)]
    [InlineData(0f, 356.5f, 90f, true, 0.96f)]
    [InlineData(358f, 3f, 0f, false, 0.942857f)]
    [InlineData(0f, 4.01f, 0f, false, 0.954171f)]
    [InlineData(20f, 15f, 0f, false, 0.6f)]
    [InlineData(30f, 40f, 0f, false, 0.2f)]
    [InlineData(45f, 60f, 0f, false, 0.141667f)]
    [InlineData(60f, 120f, 0f, false, 0.1f)]
    public void CompletionRuleAndHelpBarSize(float x, float y, float z, bool solved, float size)
    {
        // Worked through: (358, 3) folds to 2 + 3 = 5, which is not under 4, giving 1 - 0.8 x 5 /
        // 70 = 0.942857. (0, 356.5, 90) folds to 3.5 with z ignored, so it is solved at 0.96, and
        // 4.01 misses the bound. Above 70 the cases fit 0.2 x (1 - d / 360): 105 gives 0.141667
        // and 180 gives 0.1.
        Rotater model = Enter();
        model.transform.rotation = Quaternion.Euler(x, y, z);
        // One frame lets the completion check and the bar read the rotation just set.
        EngineLoop.Frame(Dt);
        Assert.Equal(solved, model.checkFlag);
        Assert.Equal(size, BarSize, 4);
    }

    // One drag frame turns the model by -value x sensitivity x dt about world up (Mouse X) or right (Mouse Y),
    // the value clamped to ±2 for touch on Android and ±5 for the editor's mouse.
    [Theory]
    [InlineData(false, 1f, 0f, -0.5f, 0f)]
    [InlineData(false, 10f, 0f, -1f, 0f)]
    [InlineData(false, 0f, -10f, 0f, 1f)]
    [InlineData(true, 10f, 0f, -2.5f, 0f)]
    [InlineData(true, -4f, 0f, 2f, 0f)]
    [InlineData(true, 0f, 9f, 0f, -2.5f)]
    public void DragsAreClamped(bool editor, float mouseX, float mouseY, float aboutUp, float aboutRight)
    {
        // Worked: on Android 1 gives -1 x 30 / 60 = -0.5 degrees about up, 10 is clamped to 2 for
        // -1, and Mouse Y -10 is clamped to -2 for +1 about right. In the editor 10 is clamped to
        // 5 for -2.5, and -4 passes unchanged for +2.
        Rotater model = Enter(editor);
        Quaternion before = model.transform.rotation;
        // Touch and mouse button are both set, so the same frame drives whichever input path the
        // platform reads.
        Input.SetTouch(TouchPhase.Moved);
        Input.SetMouseButton(0, true);
        Input.SetAxis("Mouse X", mouseX);
        Input.SetAxis("Mouse Y", mouseY);
        EngineLoop.Frame(Dt);
        // turn = q x the conjugate of before (the inverse, since rotations are unit quaternions)
        // is this frame's turn in world axes. For a turn about one axis, its angle is 2 x atan2 of
        // that axis's component and w.
        Quaternion q = model.transform.rotation, turn = q * new Quaternion(-before.x, -before.y, -before.z, before.w);
        Assert.Equal(aboutUp, 2 * Deg(Math.Atan2(turn.y, turn.w)), 3);
        Assert.Equal(aboutRight, 2 * Deg(Math.Atan2(turn.x, turn.w)), 3);
    }
}
