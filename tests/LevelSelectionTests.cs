/*
 * Drives the LevelSelection grid of 24 level buttons and the state it keeps in PlayerPrefs. Img
 * plus the level minus one marks a cleared level, Nation plus n an open nation (levels 1 to 4 form
 * nation 0, 5 to 14 nation 1, 15 to 24 nation 2), and Img_vl plus the level minus one the
 * video-lock roll. RunningLv, PassFlag and AskRankFlag hold the level last entered and the rating
 * prompt's progress. Each test boots with Play.Start and sets keys directly or plays through taps.
 * It then reloads with Back or returns with Home, and reads the button icons, panel alphas, host
 * calls and opened URLs.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LevelSelectionTests
{
    // With this seed the roll video-locks level 3 and leaves levels 2 and 4 open.
    const int Seed = 2;

    static Transform Btn(int l) => GameObject.Find(l.ToString()).transform;
    /// <summary>
    /// Button children by index: 0 is the number text, 1 is shown only on level 1 at a fresh start,
    /// 2 is the nation lock and 3 is the video lock.
    /// </summary>
    static bool Shown(int l, int child) => Btn(l).GetChild(child).GetComponent<Image>().enabled;
    /// <summary>
    /// The roll is 0 when never rolled, 1 when video-locked and 2 when open.
    /// </summary>
    static int Vl(int l) => PlayerPrefs.GetInt("Img_vl" + (l - 1));
    static int[] Rolls() => Enumerable.Range(1, 24).Select(Vl).ToArray();
    static int Flag(string key) => PlayerPrefs.GetInt(key);
    static AudioSource Music => AudioControl.instance.GetComponent<AudioSource>();

    /// <summary>LevelSelection started again (state set up before it).</summary>
    static void Back()
    {
        SceneManager.LoadScene("LevelSelection");
        // Two seconds let the reloaded scene start and settle before the tests read it.
        EngineLoop.Run(2f);
    }

    /// <summary>The Home button of the page shown: a full ad, then LevelSelection.</summary>
    static void Home()
    {
        InGame.instance.Home();
        // Three seconds cover the full ad and the scene change.
        EngineLoop.Run(3f);
        Assert.Equal("LevelSelection", Play.Scene);
    }

    static void Tap(int level, string scene)
    {
        Play.TapLevel(level);
        EngineLoop.Run(1f);
        Assert.Equal(scene, Play.Scene);
    }

    static int StartWithVideoLock()
    {
        Random.InitState(Seed);
        Play.Start();
        // Single throws unless exactly one of levels 2 to 4 is locked, so a change in the roll
        // fails here first.
        return Enumerable.Range(2, 3).Single(l => Vl(l) == 1);
    }

    [Fact]
    public void GridShowsClearedLockedAndVideoLockedLevelsAndKeepsRollAndScroll()
    {
        int locked = StartWithVideoLock();
        for (int l = 1; l <= 24; l++)
        {
            Assert.Equal(l.ToString(), Btn(l).GetChild(0).GetComponent<Text>().text);
            Assert.Equal(l == 1, Shown(l, 1));
            Assert.Equal(l > 4, Shown(l, 2));
            Assert.Equal(l == locked, Shown(l, 3));
        }
        int[] rolls = Rolls();
        RectTransform group = GameObject.Find("ObjectGroup").GetComponent<RectTransform>();
        // A scroll position set by hand; after the round trip the reloaded group must come back
        // with the same offsets.
        group.offsetMin = new Vector2(0f, -300f);
        group.offsetMax = new Vector2(0f, 200f);
        Tap(1, "Restart");

        // Reseeded so that a second roll would draw differently; the equal rolls below show the
        // grid does not roll a nation twice.
        Random.InitState(Seed + 1);
        Home();
        Assert.Equal(rolls, Rolls());
        Assert.True(Shown(locked, 3));
        // Looked up again because the reload built a new group.
        group = GameObject.Find("ObjectGroup").GetComponent<RectTransform>();
        Assert.Equal(-300f, group.offsetMin.y);
        Assert.Equal(200f, group.offsetMax.y);
    }

    [Theory]
    [InlineData(4, 1, 4, 1, true)]
    [InlineData(4, 1, 3, 1, false)]
    [InlineData(5, 5, 14, 2, true)]
    [InlineData(14, 5, 14, 2, true)]
    [InlineData(14, 6, 14, 2, false)]
    [InlineData(14, 5, 13, 2, false)]
    [InlineData(15, 15, 24, 3, true)]
    [InlineData(24, 14, 23, 3, false)]
    public void NextNationOpensOnceTheLastClearedLevelsNationIsCleared(int last, int from, int to, int next, bool opens)
    {
        Play.Start();
        for (int n = 1; n < next; n++)
        {
            PlayerPrefs.SetInt("Nation" + n, 1);
        }
        for (int l = from; l <= to; l++)
        {
            PlayerPrefs.SetInt("Img" + (l - 1), 1);
        }
        PlayerPrefs.SetInt("LastCompleteLevel", last);
        Back();

        // Worked: with last at 14 and levels 5 to 14 cleared, Nation2 opens. Without level 5 (from
        // 6) or level 14 (to 13) it stays shut. With last at 24 and only 15 to 23 cleared, level
        // 24 is uncleared, so Nation3 stays 0.
        Assert.Equal(opens ? 1 : 0, Flag("Nation" + next));
        int open = opens ? next : next - 1;
        for (int l = 1; l <= 24; l++)
        {
            // (l + 5) / 10 is the level's nation: 4 gives 0, 5 and 14 give 1, and 15 gives 2. Only
            // levels of nations above the highest open one show the lock.
            Assert.Equal((l + 5) / 10 > open, Shown(l, 2));
        }
    }

    [Fact]
    public void RollVideoLocksThirtyPercentOfEachOpenNationOnce()
    {
        Random.InitState(Seed);
        Play.Start();
        // A fresh start rolls only nation 0, and level 1 is never rolled.
        Assert.Equal(0, Vl(1));
        Assert.All(Enumerable.Range(5, 20), l => Assert.Equal(0, Vl(l)));
        PlayerPrefs.SetInt("Nation1", 1);
        PlayerPrefs.SetInt("Nation2", 1);
        Back();

        // Seed 2 locks level 3 of nation 0. Opening nations 1 and 2 then locks exactly 3 of each
        // nation's 10 levels and leaves the rest at 2, while nation 0's roll stays as it was.
        Assert.Equal(new[] { 2, 1, 2 }, Enumerable.Range(2, 3).Select(Vl));
        Assert.Equal(3, Enumerable.Range(5, 10).Count(l => Vl(l) == 1));
        Assert.Equal(3, Enumerable.Range(15, 10).Count(l => Vl(l) == 1));
        // The video-lock icon is shown exactly where the stored roll is 1.
        Assert.All(Enumerable.Range(2, 23), l => Assert.Equal(Vl(l) == 1, Shown(l, 3)));
        Assert.All(Enumerable.Range(2, 23), l => Assert.Contains(Vl(l), new[] { 1, 2 }));
    }

    [Fact]
    public void TappingLevelsOpensRestartGamePlayOrTheVideo()
    {
        int locked = StartWithVideoLock();
        // Level 1 goes to Restart without a full ad.
        Tap(1, "Restart");
        Assert.Empty(Play.HostCalls("showFullScreen"));
        Home();

        // An open level goes through the enter_play ad and records the level in RunningLv, in
        // SelectLevel and in the Home_Click_Content event.
        Tap(2, "GamePlay");
        Assert.Equal("enter_play", Play.HostCalls("showFullScreen").Last()[0]);
        Assert.Equal(2, Flag("RunningLv"));
        Assert.Equal(2, AdSdk.Instance.SelectLevel);
        Assert.Equal("2", Play.HostCalls("logEvent").Last(a => (string)a[0] == "Home_Click_Content")[1]);
        Home();

        // Without a loaded video the locked level stays on the grid and brings up the
        // unloaded-video dialog.
        Tap(locked, "LevelSelection");
        Assert.NotNull(GameObject.Find("VideoUnloadedDialog"));
        DialogManager.Instance.HideVideoUnloadedDialog();
        Assert.Null(GameObject.Find("VideoUnloadedDialog"));

        // Once a poll reports a video, the tap plays v_content_lock and enters the level; from
        // then on its roll is 2 and its icon is gone.
        AndroidHost.Current.VideoReady = true;
        EngineLoop.Run(10f);
        Tap(locked, "GamePlay");
        Assert.Equal("v_content_lock", Play.HostCalls("showVideoAds").Single()[0]);
        Assert.Equal(locked, Flag("RunningLv"));
        Home();
        Assert.Equal(2, Vl(locked));
        Assert.False(Shown(locked, 3));
    }

    [Fact]
    public void TappingALockedNationShowsTheUnlockTipForASecond()
    {
        Play.Start();
        // Level 5 belongs to the still-closed nation 1, so the tip shows at once, is gone by 1.1
        // s, and nothing is entered.
        Play.TapLevel(5);
        Assert.Equal(1f, Play.Alpha("UnlockPanel"));
        EngineLoop.Run(1.1f);
        Assert.Equal(0f, Play.Alpha("UnlockPanel"));
        Assert.Equal("LevelSelection", Play.Scene);
        Assert.Equal(0, Flag("RunningLv"));
    }

    [Fact]
    public void BackKeyShowsTheQuitPanelWhichHidesOrQuits()
    {
        Play.Start();
        // Escape opens the quit panel and logs Home_Click_Escape. Hiding the panel leaves the host
        // running; only QuitGame logs Game_Exit and tells the host to quit.
        Input.SetKeyDown(KeyCode.Escape);
        EngineLoop.Run(1f);
        Assert.Contains("Home_Click_Escape", Play.Events);
        Assert.Equal(1f, Play.Alpha("QuitPanel"));
        InGame.instance.HideQuitPanel();
        EngineLoop.Run(1f);
        Assert.Equal(0f, Play.Alpha("QuitPanel"));
        Assert.False(AndroidHost.Current.Quit);

        InGame.instance.QuitGame();
        Assert.Equal("Game_Exit", Play.Events.Last());
        Assert.True(AndroidHost.Current.Quit);
    }

    [Fact]
    public void PrivacyPolicyOpensThePrivacyPage()
    {
        Play.Start();
        CanvasScript.instance.Privacypolicy();
        // Application.OpenURL is recorded here, not opened, and only the end of the page path is
        // checked.
        Assert.EndsWith("/privacy-policy.html", Application.OpenedUrls.Single());
    }

    [Fact]
    public void RatingPromptAfterLevel7LeadsToTheStore()
    {
        Play.Start();
        // With Nation1 open and level 7's roll at 2, level 7 is playable without a video.
        PlayerPrefs.SetInt("Nation1", 1);
        PlayerPrefs.SetInt("Img_vl6", 2);
        Back();
        Tap(7, "GamePlay");
        Home();
        EngineLoop.Run(1f);
        // Coming home from level 7 shows the rating prompt. PassFlag is spent back to 0 and
        // AskRankFlag becomes 1.
        Assert.Equal(0, Flag("PassFlag"));
        Assert.Equal(1, Flag("AskRankFlag"));
        Assert.Equal(1f, Play.Alpha("RankPanel"));
        Assert.Equal(1f, Play.Alpha("EnjoyAskBox"));

        InGame.instance.ShowRankAskBox();
        Assert.Equal(0f, Play.Alpha("EnjoyAskBox"));
        Assert.Equal(1f, Play.Alpha("RankAskBox"));
        InGame.instance.HideRankPanel();
        EngineLoop.Run(1f);
        Assert.Equal(0f, Play.Alpha("RankPanel"));

        // The store link is the Google Play details page for Application.identifier. AskRankFlag
        // becomes 3, which the theory below shows keeps the level 13 prompt away. The level 15
        // lock is gone, so nation 2 counts as open.
        InGame.instance.JumpToAppStore();
        EngineLoop.Run(2f);
        Assert.Equal("https://play.google.com/store/apps/details?id=" + Application.identifier, Application.OpenedUrls.Single());
        Assert.Equal(3, Flag("AskRankFlag"));
        Assert.Equal("LevelSelection", Play.Scene);
        Assert.False(Shown(15, 2));
    }

    [Theory]
    [InlineData(7, 0, 1, true, 1)]
    [InlineData(13, 1, 1, true, 2)]
    [InlineData(7, 0, 0, false, 0)]
    [InlineData(7, 1, 1, false, 1)]
    [InlineData(13, 0, 1, false, 0)]
    [InlineData(8, 0, 1, false, 0)]
    [InlineData(13, 3, 1, false, 3)]
    public void RatingPromptShowsOnceAtLevel7AndOnceAt13(int lv, int flag, int pass, bool shown, int newFlag)
    {
        // Worked: the prompt needs PassFlag 1 and either level 7 with AskRankFlag 0, which moves
        // the flag to 1, or level 13 with AskRankFlag 1, which moves it to 2. Level 8, a flag that
        // does not match its level, or PassFlag 0 show nothing and keep the flag. PassFlag ends at
        // 0 every time.
        Play.Start();
        PlayerPrefs.SetInt("RunningLv", lv);
        PlayerPrefs.SetInt("AskRankFlag", flag);
        PlayerPrefs.SetInt("PassFlag", pass);
        Back();
        Assert.Equal(shown ? 1f : 0f, Play.Alpha("RankPanel"));
        Assert.Equal(newFlag, Flag("AskRankFlag"));
        Assert.Equal(0, Flag("PassFlag"));
    }

    [Fact]
    public void VideoLockIconFollowsTheVideo()
    {
        int locked = StartWithVideoLock();
        Image icon = Btn(locked).GetChild(3).GetComponent<Image>();
        Assert.Same(ConfigConst.Instance.VideoLockSprite, icon.sprite);
        // The icon keeps its sprite and only its alpha follows each poll: 0.5 before any video, 1
        // once a poll reads ready, and 0.5 again after a poll reads not ready.
        Assert.Equal(0.5f, icon.color.a);
        AndroidHost.Current.VideoReady = true;
        EngineLoop.Run(10f);
        Assert.Equal(1f, icon.color.a);
        AndroidHost.Current.VideoReady = false;
        EngineLoop.Run(10f);
        Assert.Equal(0.5f, icon.color.a);
    }

    [Theory]
    [InlineData(true, 1f)]
    [InlineData(false, 0.5f)]
    public void VideoLockIconIsDrawnByVideoReadiness(bool ready, float alpha)
    {
        int locked = StartWithVideoLock();
        AndroidHost.Current.VideoReady = ready;
        // Nine seconds hold the first poll; the reloaded scene then draws the icon from the
        // readiness that poll left.
        EngineLoop.Run(9f);
        Back();
        Assert.Equal(alpha, Btn(locked).GetChild(3).GetComponent<Image>().color.a);
    }

    [Fact]
    public void MusicIsOneInstancePlayingInLevelsKeptOnShareFadedOnLevelSelection()
    {
        Play.Start();
        AudioControl music = AudioControl.instance;
        // Renamed, so the Find for "AudioControl" below can only succeed on a second instance.
        music.name = "KeptMusic";
        Assert.Null(Music.clip);
        Tap(2, "GamePlay");
        Assert.Same(Resources.Load<AudioClip>("prefabs/lv0"), Music.clip);
        Assert.True(Music.isPlaying);
        Assert.Equal(1f, Music.volume);

        AndroidHost.Current.VideoReady = true;
        EngineLoop.Run(10f);
        InGame.instance.skipPlay();
        // Skipping with a video reaches Share, where the level's clip keeps playing at full
        // volume.
        EngineLoop.Run(4f);
        Assert.Equal("Share", Play.Scene);
        Assert.Same(Resources.Load<AudioClip>("prefabs/lv0"), Music.clip);
        Assert.Equal(1f, Music.volume);

        Home();
        // Back on the grid the same instance remains, no other exists, and it has no clip and is
        // silent.
        Assert.Same(music, AudioControl.instance);
        Assert.Null(GameObject.Find("AudioControl"));
        Assert.Null(Music.clip);
        Assert.False(Music.isPlaying);
    }

    [Theory]
    [InlineData(0, 0)]
    [InlineData(4, 0)]
    [InlineData(5, 1)]
    [InlineData(14, 1)]
    [InlineData(15, 2)]
    [InlineData(24, 2)]
    public void LevelOrTutorialPlaysItsNationsClip(int level, int nation)
    {
        // Level 0 stands for the tutorial: without teachDone the boot goes to Teach1 and plays
        // nation 0's clip.
        Play.Start(teachDone: level > 0);
        if (level > 0)
        {
            // Opening the level's nation and setting its roll to 2 make the level playable without
            // a video. The nation is (level + 5) / 10, so 14 gives 1 and 15 gives 2.
            PlayerPrefs.SetInt("Nation" + nation, 1);
            PlayerPrefs.SetInt("Img_vl" + (level - 1), 2);
            Back();
            Tap(level, "GamePlay");
        }
        Assert.Equal(level > 0 ? "GamePlay" : "Teach1", Play.Scene);
        Assert.Same(Resources.Load<AudioClip>("prefabs/lv" + nation), Music.clip);
        Assert.True(Music.isPlaying);
    }
}
