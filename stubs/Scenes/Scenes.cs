// Stand-in for the Unity scenes and prefabs, built in code: every scene and prefab the scripts load, by name.
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

public static class Scenes
{
    public const int LevelCount = 24;

    // Opening scrambles at deltaTime 1/60: Rotater (230, -230) x dt x 30 = 115 degrees per axis;
    // TeachRotater 10 x dt x 60 = 10 degrees (Teach1/2: 20 apart from the pieces; Teach3: 14 against 10);
    // TeachRotater2 (5..9, 16..17) x dt x 60 degrees. Full drags then turn 1 degree a frame.
    public const float LevelSensitivity = 30f;
    public const float TeachSensitivity = 60f;

    public static void LevelSelection()
    {
        Transform canvas = Common();
        CanvasScript script = canvas.gameObject.AddComponent<CanvasScript>();
        Transform group = Obj("ObjectGroup", canvas, typeof(RectTransform)).transform;
        script.lvls = new GameObject[LevelCount];
        for (int i = 0; i < LevelCount; i++)
        {
            GameObject button = Obj((i + 1).ToString(), group, typeof(Button));
            Label("Text", button.transform, (i + 1).ToString());
            Obj("Cleared", button.transform, typeof(Image));
            Obj("Lock", button.transform, typeof(Image));
            Obj("VideoLock", button.transform, typeof(Image));
            script.lvls[i] = button;
        }
        Serialize(script, "_startObjPrefab", EngineLoop.Prefab("Start"));
        Obj("AudioControl", null, typeof(AudioSource), typeof(AudioControl));
        Panel("QuitPanel", canvas, false);
        Panel("UnlockPanel", canvas, false);
        Transform rank = Panel("RankPanel", canvas, false).transform;
        Panel("EnjoyAskBox", rank, false);
        Panel("RankAskBox", rank, false);
    }

    public static void GamePlay()
    {
        HelpUi(Common());
        Obj("ModelInstance", null, typeof(ModelInstance));
    }

    public static void TeachOneAxis()
    {
        Panel("Continue", Teach<TeachRotater>(out _), false);
    }

    public static void Teach3()
    {
        Panel("Continue", Teach<TeachRotater>(out GameObject camera), false);
        // In front of the nearest piece: the pieces turn to face it, which is then the identity.
        camera.transform.position = new Vector3(0f, 0f, 10f);
    }

    public static void Teach4()
    {
        HelpUi(Teach<TeachRotater2>(out _));
    }

    public static void Share()
    {
        SharePage();
    }

    public static void TeachShare()
    {
        Transform canvas = SharePage();
        Panel("TeachPanel", canvas, true);
        GameObject panel = Obj("Panel", canvas, typeof(Image), typeof(Mask));
        panel.GetComponent<Image>().enabled = false;
        panel.GetComponent<Mask>().enabled = false;
        Panel("Mask", canvas, false);
        Panel("HelpFinger", canvas, false);
        Panel("ShareText", canvas, false);
    }

    public static void Restart()
    {
        Panel("RestartPanel", SharePage(), false);
    }

    /// <summary>The "Start" prefab: the ad, config, dialog and permission object with the editor's fake ads.</summary>
    public static GameObject StartObject()
    {
        GameObject root = Obj(AndroidHost.CallbackObject, null, typeof(AdSdk), typeof(TestAdManager), typeof(ConfigManager),
            typeof(ConfigConst), typeof(DialogManager), typeof(PermissionManager));
        GameObject fullAd = Obj("TestFullAd", root.transform);
        fullAd.SetActive(false);

        TestVideoAd video = Obj("TestVideoAd", root.transform, typeof(TestVideoAd)).GetComponent<TestVideoAd>();
        GameObject videoPanel = Obj("VideoPanel", video.transform);
        Serialize(video, "_myObj", videoPanel);
        Serialize(video, "_timeText", Label("Time", videoPanel.transform, ""));
        Serialize(video, "_slider", Obj("Progress", videoPanel.transform, typeof(Slider)).GetComponent<Slider>());
        GameObject quitConfirm = Obj("QuitConfirm", videoPanel.transform);
        quitConfirm.SetActive(false);
        Serialize(video, "_terminateWindow", quitConfirm);
        Serialize(video, "_videoTime", 15f);
        Serialize(video, "_loadProbility", 50);
        videoPanel.SetActive(false);

        GameObject unloadedDialog = Obj("VideoUnloadedDialog", root.transform);
        unloadedDialog.SetActive(false);

        Serialize(root.GetComponent<AdSdk>(), "_testAdManager", root.GetComponent<TestAdManager>());
        Serialize(root.GetComponent<TestAdManager>(), "_testFullAd", fullAd);
        Serialize(root.GetComponent<TestAdManager>(), "_testVideAd", video);
        Serialize(root.GetComponent<DialogManager>(), "_videoUnloadedDialog", unloadedDialog);
        ConfigConst config = root.GetComponent<ConfigConst>();
        Serialize(config, "_videoLockProbality", 30);
        Serialize(config, "_videoLockSprite", new Sprite { name = "video_lock" });
        Serialize(config, "_delayShowHelpTime", 5f);
        return root;
    }

    /// <summary>The "prefabs/N" level: a Rotater with 3 to 6 pieces, and the "animation" object.</summary>
    public static GameObject Level(int level)
    {
        GameObject root = Obj("Level" + level, null);
        Puzzle<Rotater>(root.transform, LevelSensitivity, 3 + (level - 1) % 4);
        Tagged(Obj("Animation", root.transform, typeof(Animation)), "animation");
        return root;
    }
}
