/*
 * Drives the Share, TeachShare and Restart pages through a stubbed Android host, and checks what
 * each button leaves behind: gallery pictures, share-sheet entries, opened URLs, clipboard text,
 * panel alphas and event names. Each test first calls Open, which boots the game, seeds
 * PlayerPrefs and runs LevelSelection before loading the page for a chosen level. Tap then sends a
 * handler name to the InGame object and lets the loop run. The permission tests read the kept
 * record from PlayerPrefs after one start and replay it into the next start.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SharePagesTests
{
    /// <summary>
    /// Read on each access rather than cached, so it follows whichever instance the last scene load
    /// left in InGame.instance.
    /// </summary>
    static InGame Game => InGame.instance;

    /// <summary>Every picture in the gallery, whatever the album.</summary>
    static string[] Gallery
    {
        get
        {
            string gallery = Path.Combine(Application.persistentDataPath, "Gallery");
            // The search is recursive, so a picture in any album subfolder counts. A missing
            // folder counts as an empty gallery, which lets tests assert zero pictures before
            // anything is saved.
            return Directory.Exists(gallery) ? Directory.GetFiles(gallery, "*", SearchOption.AllDirectories) : new string[0];
        }
    }

    /// <summary>Starts at LevelSelection (with a kept permission record, if any), then opens the page for the level.</summary>
    static void Open(string scene, int level, string keptPermissions = null, bool permissionsExist = true)
    {
        GameSetup.Boot();
        // Set before any scene loads, so the page sees from the start whether this Android needs a
        // runtime permission.
        AndroidHost.Current.NeedDynamicPermission = permissionsExist;
        // A null record leaves PlayerPrefs as boot left it, which the permission theory treats as
        // an unknown answer.
        if (keptPermissions != null)
        {
            PlayerPrefs.SetString(PermissionManager.PERMISSIONS_KEY, keptPermissions);
        }
        // TeachFlag 1 is the value the tutorial leaves after Teach4, so LevelSelection is entered
        // as after the tutorial rather than as a fresh install.
        PlayerPrefs.SetInt("TeachFlag", 1);
        SceneManager.LoadScene("LevelSelection");
        EngineLoop.Run(2f);
        // Written after LevelSelection has run and just before the page loads, so the page reads
        // this level; Open("Share", 7) gives the page of level 7.
        PlayerPrefs.SetInt("RunningLv", level);
        SceneManager.LoadScene(scene);
        EngineLoop.Run(1f);
    }

    static void Tap(string handler)
    {
        // SendMessage calls the handler by name on the InGame object, and the 0.8 seconds give
        // fades time to settle before the caller asserts.
        Game.gameObject.SendMessage(handler);
        EngineLoop.Run(0.8f);
    }

    [Fact]
    public void TheRestartPageOfAClearedLevelShowsItsTextsAndFadesIn()
    {
        // After Play.Start, tapping level 1 must open Restart rather than GamePlay, with the
        // level's name and description filled in and the fade panel fully transparent after one
        // second.
        Play.Start();
        Play.TapLevel(1);
        EngineLoop.Run(1f);

        Assert.Equal("Restart", Play.Scene);
        Assert.Equal("Heart", GameObject.Find("Name").GetComponent<Text>().text);
        Assert.Equal("The heart shape is a symbol of love and affection.", GameObject.Find("Description").GetComponent<Text>().text);
        Assert.Equal(0f, Play.Alpha("FadePanel"));
    }

    [Fact]
    public void SavingAsksForTheStoragePermissionAndSavesTheScreenWithTheLayoutHidden()
    {
        Open("Share", 7);
        Game.SavePhoto();
        // hidden becomes true only if, in some single frame, the layout is at alpha 0 while the
        // gallery is still empty, which shows the layout is hidden before the picture is written.
        bool hidden = false;
        // Ten frames at 60 per second cover about 0.17 seconds, and the check runs frame by frame
        // because the hidden state is expected to be brief.
        for (int i = 0; i < 10; i++)
        {
            EngineLoop.Frame(1f / 60f);
            hidden |= Play.Alpha("Layout") == 0f && Gallery.Length == 0;
        }
        EngineLoop.Run(0.5f);

        Assert.Single(Play.HostCalls("verifyPermissions"));
        Assert.True(hidden);
        Assert.Equal(1f, Play.Alpha("Layout"));
        string picture = Assert.Single(Gallery);
        // The name starts with the capture size, 1080x1920 here, and the rest of the name is left
        // unchecked.
        Assert.StartsWith("screen_1080x1920_", Path.GetFileName(picture));
        Assert.Equal(1f, Play.Alpha("SaveFeedback"));
        Assert.Contains("Share_Click_Download", Play.Events);
    }

    // The stored answer comes from an earlier start, where the host answered the first tap.
    [Theory]
    [InlineData(false, null, false, false, true)]  // no runtime permission on this Android
    [InlineData(true, true, false, false, true)]   // stored yes: saved without asking
    [InlineData(true, false, false, true, false)]  // stored no: asked again, refused
    [InlineData(true, null, false, true, false)]   // unknown: asked, refused
    public void SavingFollowsThePermissionKeptFromTheLastStart(bool needed, bool? stored, bool grant, bool asked, bool saved)
    {
        // When a stored answer is wanted, a first start taps Save with GrantPermissions set to
        // that answer and keeps whatever PERMISSIONS_KEY holds afterwards. The second start then
        // replays that string. In the stored-yes row the second start saves without asking even
        // though its host would refuse, so the kept yes wins over the host's current answer.
        string kept = null;
        if (stored.HasValue)
        {
            Open("Share", 2);
            AndroidHost.Current.GrantPermissions = stored.Value;
            Tap("SavePhoto");
            kept = PlayerPrefs.GetString(PermissionManager.PERMISSIONS_KEY);
        }
        Open("Share", 2, kept, needed);
        AndroidHost.Current.GrantPermissions = grant;
        Tap("SavePhoto");

        // saved must agree with all three checks: one picture with SaveFeedback at 1 and
        // SaveErrorFeedback at 0, or no picture with those alphas reversed.
        Assert.Equal(asked, Play.HostCalls("verifyPermissions").Any());
        Assert.Equal(saved ? 1 : 0, Gallery.Length);
        Assert.Equal(saved ? 1f : 0f, Play.Alpha("SaveFeedback"));
        Assert.Equal(saved ? 0f : 1f, Play.Alpha("SaveErrorFeedback"));
    }

    [Fact]
    public void AGrantedTapAfterARefusalSavesOnce()
    {
        // A refusal followed by a grant on the same page must end with exactly one picture, so the
        // refused tap must leave nothing pending that would save a second copy.
        Open("Share", 2);
        AndroidHost.Current.GrantPermissions = false;
        Tap("SavePhoto");
        Assert.Equal(1f, Play.Alpha("SaveErrorFeedback"));

        AndroidHost.Current.GrantPermissions = true;
        Tap("SavePhoto");

        Assert.Single(Gallery);
    }

    [Fact]
    public void InTheEditorThePictureIsWrittenUnderPersistentDataPath()
    {
        Open("Share", 2);
        // Switching the platform after the page has opened sends the save down the editor path:
        // one screen_*.jpg directly in persistentDataPath, and nothing in the gallery.
        Application.platform = RuntimePlatform.WindowsEditor;
        Tap("SavePhoto");

        string picture = Assert.Single(Directory.GetFiles(Application.persistentDataPath, "screen_*.jpg"));
        Assert.StartsWith("screen_1080x1920_", Path.GetFileName(picture));
        Assert.Empty(Gallery);
        Assert.Equal(1f, Play.Alpha("SaveFeedback"));
    }

    [Fact]
    public void ShareHandsTheScreenshotAndTextToTheShareSheet()
    {
        Open("Share", 2);
        Tap("SharePhoto");

        // Sharing writes a fixed screenshot.jpg, hands exactly that path with some text to one
        // share-sheet entry, and leaves the layout visible again.
        string file = Path.Combine(Application.persistentDataPath, "screenshot.jpg");
        Assert.True(File.Exists(file));
        SharedItem share = Assert.Single(AndroidHost.Current.Shares);
        Assert.Equal(new[] { file }, share.Files);
        Assert.NotEmpty(share.Text);
        Assert.Equal(1f, Play.Alpha("Layout"));
        Assert.Contains("Share_Click_ShareMore", Play.Events);
    }

    [Theory]
    [InlineData("SharePhotoToInstagram", "com.instagram.android", true)]
    [InlineData("SharePhotoToInstagram", "com.instagram.android", false)]
    [InlineData("SharePhotoToFacebook", "com.facebook.katana", true)]
    [InlineData("SharePhotoToFacebook", "com.facebook.katana", false)]
    public void AppSharesGoToTheInstalledAppOrItsStorePage(string handler, string package, bool installed)
    {
        // With the package installed, the share must go to that package with one file and no store
        // URL. Without it, no such share is made and exactly one URL ending in ?id= plus the
        // package is opened.
        Open("Share", 2);
        if (installed)
        {
            AndroidHost.Current.InstalledPackages.Add(package);
        }
        Tap(handler);

        Assert.Equal(installed, AndroidHost.Current.Shares.Any(s => s.Target == package && s.Files.Count == 1));
        Assert.Equal(installed ? 0 : 1, Application.OpenedUrls.Count(u => u.EndsWith("?id=" + package)));
    }

    [Fact]
    public void CopyPutsTheNameOnTheClipboardWithFeedback()
    {
        // Level 3's name is Cat. The copy feedback shows at once and must be back at 0 one second
        // later.
        Open("Share", 3);
        Tap("SetCopyBuffer");

        Assert.Equal("Cat", GUIUtility.systemCopyBuffer);
        Assert.Equal(1f, Play.Alpha("CopyFeedback"));
        EngineLoop.Run(1f);
        Assert.Equal(0f, Play.Alpha("CopyFeedback"));
    }

    [Fact]
    public void WikiOpensTheLevelsPage()
    {
        Open("Share", 3);
        // The only URL opened is built from the level's name, Cat for level 3, together with the
        // Share_Click_Wiki event.
        Tap("DescriptionMoreButton");

        Assert.Contains("Share_Click_Wiki", Play.Events);
        Assert.Equal(new[] { "https://en.wikipedia.org/wiki/Cat" }, Application.OpenedUrls);
    }

    [Fact]
    public void TheRestartPanelOpensClosesAndRestartsAfterTheAd()
    {
        Play.Start();
        Play.TapLevel(1);
        EngineLoop.Run(1f);

        // The three Restart_ events must arrive in exactly this order across show, hide and
        // restart. The last full-screen ad call must carry restart_play before GamePlay loads with
        // RunningLv still 1.
        Tap("ShowRestartPanel");
        Assert.Equal(1f, Play.Alpha("RestartPanel"));
        Tap("HideRestartPanel");
        Assert.Equal(0f, Play.Alpha("RestartPanel"));
        Tap("Restart");
        EngineLoop.Run(1f);

        Assert.Equal(new[] { "Restart_Play", "Restart_Again_Click_No", "Restart_Again_Click_Yes" },
            Play.Events.Where(e => e.StartsWith("Restart_")));
        Assert.Equal("restart_play", Play.HostCalls("showFullScreen").Last()[0]);
        Assert.Equal("GamePlay", Play.Scene);
        Assert.Equal(1, PlayerPrefs.GetInt("RunningLv"));
    }

    // Level 7 on return (PassFlag 1) brings up the rating prompt.
    [Theory]
    [InlineData("Continue")]
    [InlineData("Home")]
    public void LeavingShowsTheAdThenLevelSelectionAsAfterAPassedLevel(string handler)
    {
        Open("Share", 7);
        // Continue and Home must end alike: a back_home ad call, then LevelSelection with
        // AskRankFlag 1 and the rank panel fully shown. The extra two seconds let both the ad call
        // and the scene switch finish.
        Tap(handler);
        EngineLoop.Run(2f);

        Assert.Equal("back_home", Play.HostCalls("showFullScreen").Last()[0]);
        Assert.Equal("LevelSelection", Play.Scene);
        Assert.Equal(1, PlayerPrefs.GetInt("AskRankFlag"));
        Assert.Equal(1f, Play.Alpha("RankPanel"));
    }

    [Theory]
    [InlineData("Share", "SharePhoto", "Share_Click_ShareMore")]
    [InlineData("TeachShare", "SharePhoto", "Share_Click_ShareMore")]
    [InlineData("Restart", "SharePhoto", "Restart_Click_ShareMore")]
    [InlineData("TeachShare", "DescriptionMoreButton", "Share_Click_Wiki")]
    [InlineData("Restart", "DescriptionMoreButton", "Restart_Click_Wiki")]
    [InlineData("TeachShare", "SavePhoto", "Share_Click_Download")]
    [InlineData("Restart", "SavePhoto", "Restart_Click_Download")]
    [InlineData("TeachShare", "SharePhotoToInstagram", "Share_Click_ShareInstgram")]
    [InlineData("Restart", "SharePhotoToInstagram", "Restart_Click_ShareInstgram")]
    [InlineData("TeachShare", "Continue", "Share_Click_Home")]
    [InlineData("Restart", "Continue", "Restart_Click_Home")]
    public void EachPageSendsItsOwnEventNames(string scene, string handler, string sent)
    {
        // Exactly one event containing _Click_ may be sent. Its prefix follows the page, Restart_
        // on Restart and Share_ on both Share and TeachShare; for example, SavePhoto on Restart
        // sends Restart_Click_Download.
        Open(scene, 4);
        Tap(handler);

        Assert.Equal(sent, Assert.Single(Play.Events, e => e.Contains("_Click_")));
    }
}
