/*
 * Exercises the ad layer behind AdSdk.Instance in two modes chosen by Application.platform. On
 * Android every request becomes a call recorded by AndroidHost.Current, and the held callback runs
 * on the following frame. In the editor the requests go to the test ad parts under AdSdk, whose
 * callbacks wait for their close methods. Play.Start boots each test on Android, EngineLoop.Frame
 * and Run advance time, and Play.HostCalls returns the argument arrays recorded for one host
 * method. Video readiness is the shared state: on Android it is only what the last timed poll of
 * the host read, and in the editor it is a fresh roll on each call.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AdsTests
{
    /// <summary>A part of the start object ("AdSdk") by name, active or not.</summary>
    static GameObject Part(string name) => Find(AdSdk.Instance.transform, name);

    /// <summary>
    /// Searches depth-first in child order, checking the node itself first, so it reaches inactive
    /// parts that GameObject.Find would miss, since in Unity that sees only active objects. The
    /// first match wins, and null means no part has that name.
    /// </summary>
    static GameObject Find(Transform t, string name)
    {
        if (t.gameObject.name == name) return t.gameObject;
        for (int i = 0; i < t.childCount; i++)
        {
            GameObject found = Find(t.GetChild(i), name);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Gives the method names of every call the host has recorded so far, in order. A test takes
    /// Count before a batch and skips that many to look at just the batch.
    /// </summary>
    static List<string> HostNames => AndroidHost.Current.Calls.Select(c => c.Method).ToList();

    /// <summary>Play.Start on Android, then the editor from here on (the boot resets the platform).</summary>
    static void StartInEditor()
    {
        Play.Start();
        Application.platform = RuntimePlatform.WindowsEditor;
    }

    [Fact]
    public void TheHostBridgeCarriesReadinessAdsEventsAndCalls()
    {
        Play.Start();
        // Set before time runs, so the first poll, which falls within the first 9 s, reads true
        // and LoadedEvent fires exactly once with true.
        AndroidHost.Current.VideoReady = true;
        var loaded = new List<bool>();
        AdSdk.Instance.LoadedEvent += loaded.Add;
        EngineLoop.Run(9f);
        Assert.Equal(new[] { true }, loaded);
        Assert.True(AdSdk.Instance.isVideoReady());

        int full = 0, video = 0;
        AdSdk.Instance.showFullAds(() => full++, AdSdk.AD_CHANCE_NAME_BACK_HOME_GAME);
        // The chance name constant reaches the host as its only argument. The callback has not run
        // yet; only the next frame runs it.
        Assert.Equal(new object[] { "back_home" }, Play.HostCalls("showFullScreen").Single());
        Assert.Equal(0, full);
        EngineLoop.Frame(0.02f);
        Assert.Equal(1, full);

        AdSdk.Instance.showVedioAds(() => video++, AdSdk.VAD_CHANCE_NAME_SHOW_HELP);
        Assert.Equal(new object[] { "v_show_help" }, Play.HostCalls("showVideoAds").Single());
        // Showing a video spends it, so readiness drops to false at once, without waiting for the
        // next poll.
        Assert.False(AdSdk.Instance.isVideoReady());
        EngineLoop.Frame(0.02f);
        Assert.Equal(1, video);

        AdSdk.Instance.SendEvent("Game_Exit", "");
        AdSdk.Instance.SelectLevel = 7;
        // SendEventAndLevel sends SelectLevel as a string second argument (7 becomes "7"), while
        // SendEvent passes its second argument as given.
        AdSdk.Instance.SendEventAndLevel("GamePlay_Success");
        var logged = Play.HostCalls("logEvent").TakeLast(2).ToList();
        Assert.Equal(new object[] { "Game_Exit", "" }, logged[0]);
        Assert.Equal(new object[] { "GamePlay_Success", "7" }, logged[1]);

        int before = AndroidHost.Current.Calls.Count;
        AdSdk.Instance.loadBannerAds();
        AdSdk.Instance.loadNativeAds();
        AdSdk.Instance.loadFullAds();
        AdSdk.Instance.loadVideoAds();
        AdSdk.Instance.getExitAdShow();
        AdSdk.Instance.startGooglePlay();
        AdSdk.Instance.showNativeBannerAds();
        AdSdk.Instance.hideNativeBannerAds();
        AdSdk.Instance.showNativeAds(true, 40, 120);
        AdSdk.Instance.hideNativeAds();
        // Each AdSdk call maps to exactly one host method under a different spelling, such as
        // loadBannerAds to loadBannerADS or showNativeBannerAds to showNativeBanner, and
        // showNative gets its three arguments in the same order.
        Assert.Equal(new[] { "loadBannerADS", "loadNativeADS", "loadFullADS", "loadVideoADS", "getExitAdShow",
            "startGooglePlay", "showNativeBanner", "hideNativeBanner", "showNative", "hideNative" }, HostNames.Skip(before));
        Assert.Equal(new object[] { true, 40, 120 }, Play.HostCalls("showNative").Single());
    }

    [Fact]
    public void TheEditorShowsTheTestAdsInsteadOfTheHost()
    {
        StartInEditor();
        int full = 0, video = 0;
        AdSdk.Instance.showFullAds(() => full++, AdSdk.AD_CHANCE_NAME_ENTER_PLAY);
        // In the editor the full ad shows as the TestFullAd part, and its callback waits for
        // CloseFullAd however long time runs.
        EngineLoop.Run(3f);
        Assert.True(Part("TestFullAd").activeSelf);
        Assert.Equal(0, full);
        Play.Find<TestAdManager>().CloseFullAd();
        Assert.False(Part("TestFullAd").activeSelf);
        Assert.Equal(1, full);

        AdSdk.Instance.showVedioAds(() => video++, AdSdk.VAD_CHANCE_NAME_SKIP_TO_NEXT);
        Assert.True(Part("VideoPanel").activeSelf);
        // The count shows whole elapsed seconds and the bar fills over 15 s. After 6 s of 0.05 s
        // frames it reads 6, and 6 / 15 = 0.4. After 16 s both stop, at 15 and 1.
        EngineLoop.Run(6f, 0.05f);
        Assert.Equal("6秒", Part("Time").GetComponent<Text>().text);
        Assert.Equal(0.4f, Part("Progress").GetComponent<Slider>().value, 2);
        EngineLoop.Run(10f, 0.05f);
        Assert.Equal("15秒", Part("Time").GetComponent<Text>().text);
        Assert.Equal(1f, Part("Progress").GetComponent<Slider>().value, 3);
        // Reaching the end does not pay by itself; the reward comes with OnPlayTermanite, which
        // also hides the panel.
        Assert.Equal(0, video);
        Play.Find<TestVideoAd>().OnPlayTermanite();
        Assert.False(Part("VideoPanel").activeSelf);
        Assert.Equal(1, video);

        // Neither editor ad went through the host.
        Assert.DoesNotContain("showFullScreen", HostNames);
        Assert.DoesNotContain("showVideoAds", HostNames);
    }

    /// <summary>A quit from the test video: before the end the confirm window opens and holds the time.</summary>
    [Theory]
    [InlineData(6f, "OnDiscard", 0)]
    [InlineData(6f, "OnGoOn", 1)]
    [InlineData(16f, null, 1)]
    public void AQuitFromTheTestVideoPaysOnlyAfterTheEnd(float watched, string choice, int rewards)
    {
        StartInEditor();
        int video = 0;
        AdSdk.Instance.showVedioAds(() => video++, AdSdk.VAD_CHANCE_NAME_CONTENT_LOCK);
        EngineLoop.Run(watched, 0.05f);
        TestVideoAd ad = Play.Find<TestVideoAd>();
        ad.OnPlayTermanite();
        // The confirm window opens only for a quit before the 15 s end: after 6 s watched it
        // opens, while after 16 s the panel closes straight away.
        Assert.Equal(choice != null, Part("QuitConfirm").activeSelf);
        if (choice != null)
        {
            // Five more seconds with the window open leave the count at 6, so the window holds the
            // clock.
            EngineLoop.Run(5f, 0.05f);
            Assert.Equal("6秒", Part("Time").GetComponent<Text>().text);
            // The choice is a public method called by name through reflection, so the InlineData
            // strings must match TestVideoAd's method names exactly.
            typeof(TestVideoAd).GetMethod(choice).Invoke(ad, null);
            Assert.False(Part("QuitConfirm").activeSelf);
            Assert.Equal(choice == "OnGoOn", Part("VideoPanel").activeSelf);
            // Going on from 6 s, 10 more seconds pass the 15 s end, so the count stops at 15 and
            // the next quit pays. A discard pays nothing and leaves the panel closed.
            EngineLoop.Run(10f, 0.05f);
            if (choice == "OnGoOn")
            {
                Assert.Equal("15秒", Part("Time").GetComponent<Text>().text);
                ad.OnPlayTermanite();
            }
        }
        Assert.False(Part("VideoPanel").activeSelf);
        Assert.Equal(rewards, video);
    }

    /// <summary>The held callbacks: a second full ad replaces the first, and each call back runs what is held.</summary>
    [Fact]
    public void CallbacksRunWhatIsHeldWhenTheAdCallsBack()
    {
        Play.Start();
        var ran = new List<string>();
        AdSdk.Instance.showFullAds(() => ran.Add("first"), AdSdk.AD_CHANCE_NAME_ENTER_PLAY);
        AdSdk.Instance.showFullAds(() => ran.Add("second"), AdSdk.AD_CHANCE_NAME_ENTER_RESTART_PLAY);
        // Both requests came before any frame, so the second replaced the first's held callback,
        // and both host call backs on this frame run "second".
        EngineLoop.Frame(0.02f);
        Assert.Equal(new[] { "second", "second" }, ran);

        // The platform is switched without a restart, so from here showFullAds goes to
        // TestAdManager, and the two closes run the held "editor" callback twice.
        Application.platform = RuntimePlatform.WindowsEditor;
        AdSdk.Instance.showFullAds(() => ran.Add("editor"), AdSdk.AD_CHANCE_NAME_ENTER_EXIT_GAME);
        Play.Find<TestAdManager>().CloseFullAd();
        Play.Find<TestAdManager>().CloseFullAd();
        Assert.Equal(new[] { "second", "second", "editor", "editor" }, ran);
    }

    /// <summary>On Android each poll, every interval, overwrites readiness and fires LoadedEvent; a shown video is used up.</summary>
    [Fact]
    public void TheHostIsPolledEveryIntervalAndAShownVideoIsUsedUp()
    {
        Play.Start();
        var loaded = new List<bool>();
        AdSdk.Instance.LoadedEvent += loaded.Add;
        AndroidHost.Current.VideoReady = true;
        // The first poll falls after 7.9 s (and by 9 s, as the first test shows). So nothing has
        // fired yet, and readiness is still false although the host would say true.
        EngineLoop.Run(7.9f);
        Assert.Empty(loaded);
        Assert.False(AdSdk.Instance.isVideoReady());
        // Each further 10 s holds one more poll, and each poll fires LoadedEvent even when the
        // value has not changed.
        EngineLoop.Run(10f);
        Assert.Equal(new[] { true }, loaded);
        EngineLoop.Run(10f);
        Assert.Equal(new[] { true, true }, loaded);
        AdSdk.Instance.showVedioAds(null, AdSdk.VAD_CHANCE_NAME_SHOW_HELP);
        // The host still says true, yet the shown video stays spent until a poll reads the host
        // again.
        Assert.False(AdSdk.Instance.isVideoReady());
        AndroidHost.Current.VideoReady = false;
        EngineLoop.Run(10f);
        Assert.Equal(new[] { true, true, false }, loaded);
        // Three polls have run by 37.9 s, one each in (7.9, 17.9], (17.9, 27.9] and (27.9, 37.9].
        Assert.Equal(3, Play.HostCalls("isVideoReady").Count);
    }

    /// <summary>In the editor the test video loads with its probability: 0 never, 100 always.</summary>
    [Theory]
    [InlineData(0, false)]
    [InlineData(100, true)]
    public void TheEditorsVideoLoadsByItsProbability(int probability, bool ready)
    {
        StartInEditor();
        // The private field is set by reflection, so the name must match TestVideoAd's field as
        // spelled.
        typeof(TestVideoAd).GetField("_loadProbility", System.Reflection.BindingFlags.Instance
            | System.Reflection.BindingFlags.NonPublic).SetValue(Play.Find<TestVideoAd>(), probability);
        // The seed is fixed, but with 0 and 100 every one of the 500 rolls must give the same
        // answer whatever it draws.
        Random.InitState(7);
        for (int i = 0; i < 500; i++)
        {
            Assert.Equal(ready, AdSdk.Instance.isVideoReady());
        }
        // The editor never asks the host for readiness.
        Assert.Empty(Play.HostCalls("isVideoReady"));
    }
}
