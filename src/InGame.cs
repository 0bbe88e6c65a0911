/*
 * Drives the in-game UI and scene routing. Button handlers play a click sound, send analytics
 * events through AdSdk, and often show a full-screen or rewarded-video ad. Inside the ad callback
 * they move on through SceneChangeWithAudioAndLayout, which shows FadePanel and loads the next
 * scene. Most UI work finds objects by name with GameObject.Find and calls their ToolTilePanel
 * show or hide methods. PlayerPrefs carries state between scenes (RunningLv, PassFlag, HelpFlag,
 * TeachFlag). Enter events are reported from Start, and completion events from OnDestroy, which
 * runs when a scene load tears this object down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// 游戏场景总入口脚本
/// 控制游戏中的各个行为，控制场子路由
/// </summary>
public class InGame : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so when several instances exist, the last one to wake is the one it
    /// points to.
    /// </summary>
    public static InGame instance; // 静态实例: 保持脚本的唯一性

    /// <summary>
    /// Cached in Start; stays null when no active object named Help exists at that moment, because
    /// GameObject.Find skips inactive objects.
    /// </summary>
    GameObject _helpObj; // Help按钮对象
    /// <summary>
    /// Set to true in Awake for each new scene; HideTeachPanel clears it so ShowLayoutForShare
    /// stops showing TeachPanel again.
    /// </summary>
    bool TeachSharePanelFlag; // teach关卡flag是否显示
    /// <summary>
    /// Keeps HelpShow to a single reveal and a single analytics event for the life of this
    /// instance.
    /// </summary>
    bool _helpShowMark; // 游戏中的帮助按钮显示标记

    void Awake()
    {
        instance = this;
        TeachSharePanelFlag = true;
    }

    // 重新开始点击响应
    public void Restart()
    {
        StartCoroutine("PlayButtonMusic");
        AdSdk.Instance.SendEventAndLevel("Restart_Again_Click_Yes");

        // The scene switch is deferred to the callback given to showFullAds, so GamePlay loads
        // only after the ad flow reports back.
        AdSdk.Instance.showFullAds(() =>
        {
            // 切换场景
            StartCoroutine(SceneChangeWithAudioAndLayout("GamePlay"));
        }, AdSdk.AD_CHANCE_NAME_ENTER_RESTART_PLAY);
    }

    void Start()
    {
        // 隐藏游戏内的Help
        _helpObj = GameObject.Find("Help");
        if (_helpObj != null)
        {
            // The Help button starts hidden; BeginPlay later reveals it through a delayed
            // HelpShow.
            _helpObj.GetComponent<ToolTilePanel>().HideNow();
        }

        // 有Ad_sdk场景的埋点上报
        reportEnterScene();
    }

    void OnDestroy()
    {
        // A scene load destroys this object, so completion analytics for the scene being left is
        // sent here.
        reportCompleteScene();
    }

    // 场景完成埋点
    void reportCompleteScene()
    {
        string currentSceneName = SceneManager.GetActiveScene().name;
        string readyToLogInSceneName = "Complete";

        // Only the four teach scenes report completion, for example Teach2 sends
        // "Teach2_Complete"; GamePlay and every other scene send nothing, and GamePlay success is
        // logged in LevelCompleted instead.
        if (currentSceneName == "Teach1")
        {
            readyToLogInSceneName = currentSceneName + "_" + readyToLogInSceneName;
        }
        else if (currentSceneName == "Teach2")
        {
            readyToLogInSceneName = currentSceneName + "_" + readyToLogInSceneName;
        }
        else if (currentSceneName == "Teach3")
        {
            readyToLogInSceneName = currentSceneName + "_" + readyToLogInSceneName;
        }
        else if (currentSceneName == "Teach4")
        {
            readyToLogInSceneName = currentSceneName + "_" + readyToLogInSceneName;
        }
        else if (currentSceneName == "GamePlay")
        {
            // 啥也不做
            readyToLogInSceneName = null;
        }
        else
        {
            readyToLogInSceneName = null;
        }

        if (readyToLogInSceneName != null)
        {
            AdSdk.Instance.SendEventAndLevel(readyToLogInSceneName);
        }
    }

    // 场景进入埋点
    void reportEnterScene()
    {
        // AdSdk may not exist yet when the scene starts; in that case the report moves to a
        // polling coroutine instead of calling through a null instance.
        if (AdSdk.Instance != null)
        {
            // 正常进入
            reportEnterSceneImpl();
            return;
        }

        StartCoroutine(_delayReportEnterScene());
    }

    void reportEnterSceneImpl()
    {
        string currentSceneName = SceneManager.GetActiveScene().name;
        string readyToLogInSceneName = "Enter";

        // Teach1 to Teach4 and GamePlay report "<scene>_Enter", for example GamePlay sends
        // "GamePlay_Enter"; any other scene reports nothing.
        if (currentSceneName == "Teach1")
        {
            readyToLogInSceneName = currentSceneName + "_" + readyToLogInSceneName;
        }
        else if (currentSceneName == "Teach2")
        {
            readyToLogInSceneName = currentSceneName + "_" + readyToLogInSceneName;
        }
        else if (currentSceneName == "Teach3")
        {
            readyToLogInSceneName = currentSceneName + "_" + readyToLogInSceneName;
        }
        else if (currentSceneName == "Teach4")
        {
            readyToLogInSceneName = currentSceneName + "_" + readyToLogInSceneName;
        }
        else if (currentSceneName == "GamePlay")
        {
            readyToLogInSceneName = currentSceneName + "_" + readyToLogInSceneName;
        }
        else
        {
            readyToLogInSceneName = null;
        }

        if (readyToLogInSceneName != null)
        {
            AdSdk.Instance.SendEventAndLevel(readyToLogInSceneName);
        }
    }

    // 等待AdSdk就绪后进行进入埋点
    IEnumerator _delayReportEnterScene()
    {
        // Polls every 0.2 s with no limit; the loop ends only when AdSdk appears, or when this
        // object is destroyed and its coroutines stop.
        while (true)
        {
            if (AdSdk.Instance != null)
            {
                break;
            }
            yield return new WaitForSeconds(0.2f);
        }
        reportEnterSceneImpl();
    }

    #region  普通场景跳转的封装
    // 点击继续按钮
    public void Continue()
    {
        // After the ad, Next runs AdSdk.AD_DISPEAR_TIME seconds later; Invoke finds it by its
        // string name, so renaming Next breaks this without a compile error.
        StartCoroutine("PlayButtonMusic");

        // 埋点
        _reportEventClickHome();

        // 播放广告
        AdSdk.Instance.showFullAds(() =>
        {
            // 切换场景
            Invoke("Next", AdSdk.AD_DISPEAR_TIME);
        }, AdSdk.AD_CHANCE_NAME_BACK_HOME_GAME);
    }


    // Teach1场景点击继续，跳转Teach2
    public void TeachContinueOne()
    {
        // RunningLv: 切换下一关
        PlayerPrefs.SetInt("RunningLv", 2);

        // 播放按钮音效
        StartCoroutine("PlayButtonMusic");

        // 切换场景
        StartCoroutine(SceneChangeWithAudioAndLayout("Teach2"));
    }

    // Teach2场景点击继续，跳转Teach3
    public void TeachContinueTwo()
    {
        // RunningLv: 切换下一关
        PlayerPrefs.SetInt("RunningLv", 3);

        // 播放按钮音效
        StartCoroutine("PlayButtonMusic");

        // 切换场景
        StartCoroutine(SceneChangeWithAudioAndLayout("Teach3"));
    }


    // Teach3场景点击继续，跳转Teach4
    public void TeachContinueThree()
    {
        // RunningLv: 切换下一关
        PlayerPrefs.SetInt("RunningLv", 4);

        // 播放按钮音效
        StartCoroutine("PlayButtonMusic");

        // 切换场景
        StartCoroutine(SceneChangeWithAudioAndLayout("Teach4"));
    }

    /// <summary>
    /// PassFlag is written only once the ad callback runs, just before LevelSelection loads; Next
    /// writes the same flag on the Continue path.
    /// </summary>
    public void Home()
    {
        StartCoroutine("PlayButtonMusic");

        // 播放广告
        AdSdk.Instance.showFullAds(() =>
        {
            // 标记，是否要调用过关
            PlayerPrefs.SetInt("PassFlag", 1);

            // 切换场景
            StartCoroutine(SceneChangeWithAudioAndLayout("LevelSelection"));
        }, AdSdk.AD_CHANCE_NAME_BACK_HOME_GAME);
    }

    // GamePlay/Restart/Share 场景，点击Home按钮埋点
    void _reportEventClickHome()
    {
        // TeachShare shares the Share event name; scenes not listed here send nothing.
        string currentSceneName = SceneManager.GetActiveScene().name;
        string readyToLogInSceneName = null;

        if (currentSceneName == "GamePlay")
        {
            readyToLogInSceneName = "GamePlay_Click_Home";
        }
        else if (currentSceneName == "Restart")
        {
            readyToLogInSceneName = "Restart_Click_Home";
        }
        else if (currentSceneName == "Share" || currentSceneName == "TeachShare")
        {
            readyToLogInSceneName = "Share_Click_Home";
        }

        if (readyToLogInSceneName != null)
        {
            AdSdk.Instance.SendEventAndLevel(readyToLogInSceneName);
        }
    }

    // 不提示直接跳转的普通关卡场景切换关卡
    public void Next()
    {
        // 过关标记
        PlayerPrefs.SetInt("PassFlag", 1);

        // 切换场景
        StartCoroutine(SceneChangeWithAudioAndLayout("LevelSelection"));
    }
    #endregion
    // 过关动作
    public void LevelPassLayout()
    {
        // Swaps the help and continue controls for Restart and Camera, then plays the
        // ToolTilePanel show on both.
        GameObject.Find("Help360").SetActive(false);
        GameObject.Find("Help").SetActive(false);
        GameObject.Find("Continue").SetActive(false);
        GameObject.Find("Restart").SetActive(true);
        GameObject.Find("Camera").SetActive(true);
        GameObject.Find("Restart").GetComponent<ToolTilePanel>().ShowNow();
        GameObject.Find("Camera").GetComponent<ToolTilePanel>().ShowNow();
    }

    // 关卡过关流程
    public void LevelCompleted()
    {
        // 过关埋点
        AdSdk.Instance.SendEventAndLevel("GamePlay_Success");
        // Success is logged before the transition starts; PhotoShareScene then fades and loads
        // Share.
        StartCoroutine(PhotoShareScene());
    }

    // 藏起来HELP TIPS UI
    public void HideSomeUI()
    {
        // Help360 exists only in some scenes, so it is checked first; the other names are looked
        // up without a check.
        if (GameObject.Find("Help360"))
        {
            GameObject.Find("Help360").GetComponent<ToolTilePanel>().Hide();
        }

        GameObject.Find("Help").GetComponent<ToolTilePanel>().Hide();
        GameObject.Find("HelpBar").GetComponent<ToolTilePanel>().Hide();
        // Cancels a pending Skip reveal started by HelpShowBar. Stopping by name works only
        // because that coroutine was started with its string name.
        StopCoroutine("_delayShowSkip");
        GameObject.Find("Skip").GetComponent<ToolTilePanel>().Hide();
    }

    // Teach1场景特殊处理
    public void TeachLevelCompletedOne()
    {
        GameObject.Find("Continue").GetComponent<ToolTilePanel>().Show();
    }

    // Teach2场景特殊处理
    public void TeachLevelCompletedTwo()
    {
        // Does the same hiding as HideSomeUI, except that it does not stop _delayShowSkip; it then
        // stores the teach settings and loads TeachShare.
        if (GameObject.Find("Help360"))
        {
            GameObject.Find("Help360").GetComponent<ToolTilePanel>().Hide();
        }

        GameObject.Find("Help").GetComponent<ToolTilePanel>().Hide();
        GameObject.Find("HelpBar").GetComponent<ToolTilePanel>().Hide();
        GameObject.Find("Skip").GetComponent<ToolTilePanel>().Hide();

        TeachPhotoShare();
    }

    IEnumerator MaskEnable()
    {
        // After one second, turns on the Image and Mask components of Panel and shows Mask,
        // HelpFinger and ShareText.
        yield return new WaitForSeconds(1.0f);
        GameObject.Find("Panel").GetComponent<Image>().enabled = true;
        GameObject.Find("Panel").GetComponent<Mask>().enabled = true;
        GameObject.Find("Mask").GetComponent<ToolTilePanel>().Show();
        GameObject.Find("HelpFinger").GetComponent<ToolTilePanel>().Show();
        GameObject.Find("ShareText").GetComponent<ToolTilePanel>().Show();
    }

    // 解除或开启trunTable上的物体
    public void HelpEnable()
    {
        // HelpFlag toggles between two states. A value of 1 means help is out, so this click
        // restores positions and stores 0. Any other value, including an unset key read as 0,
        // opens the full help panel and stores 1.
        if (PlayerPrefs.GetInt("HelpFlag") == 1) // 回弹
        {
            // 判断是否是引导关
            if (FindObjectOfType<Rotater>())
            {
                FindObjectOfType<Rotater>().HelpPositionRestore();
            }
            else
            {
                // With no Rotater in the scene the level uses TeachRotater2, which offers the same
                // restore call.
                FindObjectOfType<TeachRotater2>().HelpPositionRestore();
            }

            PlayerPrefs.SetInt("HelpFlag", 0);
        }
        else // 弹出
        {
            StartCoroutine(HelpFullEnable());
            PlayerPrefs.SetInt("HelpFlag", 1);
        }
    }

    #region 带有转场特效的跳转
    // 关卡游戏内部场景带有转场动画的路由切换
    public void InGameSceneChangeWithLayout(string loadSceneName)
    {
        // A public entry point so UI events can start the private fade-and-load coroutine.
        StartCoroutine(SceneChangeWithAudioAndLayout(loadSceneName));
    }

    IEnumerator SceneChangeWithAudioAndLayout(string loadSceneName)
    {
        // The fade panel starts first; LoadScene runs 0.3 s later, which destroys this object and
        // triggers the completion report in OnDestroy.
        PanelFadeIn();
        yield return new WaitForSeconds(0.3f); // 淡入0.3s后调用载入场景的函数
        SceneManager.LoadScene(loadSceneName);
    }
    #endregion

    IEnumerator HelpFullEnable()
    {
        // RunningLv picks the sprite; for example, 3 loads Resources path "Textures/3".
        int nLv = PlayerPrefs.GetInt("RunningLv");

        SetFullImage(nLv);
        GameObject.Find("HelpPanel").GetComponent<ToolTilePanel>().Show();
        yield return new WaitForSeconds(3.0f);

        // Hides after 3 s only if the CanvasGroup alpha is still exactly 1, so a panel already
        // hidden or mid-fade is left alone.
        if (GameObject.Find("HelpPanel").GetComponent<CanvasGroup>().alpha == 1)
        {
            GameObject.Find("HelpPanel").GetComponent<ToolTilePanel>().Hide();
        }
    }

    // 取消full help演示
    public void HelpFullCancel()
    {
        GameObject.Find("HelpPanel").GetComponent<ToolTilePanel>().Hide();
    }

    // 点击提示按钮，观看激励视频后显示求助的bar
    public void HelpShowBar()
    {
        StartCoroutine("PlayButtonMusic");

        AdSdk.Instance.SendEventAndLevel("GamePlay_Click_Tip");
        AdSdk.Instance.SendEvent("Reward_AD_Chance", AdSdk.VAD_CHANCE_NAME_SHOW_HELP); // 纯打点：Reward_AD_Chance 请求广告次数打点
        // With no ready video, the player gets the unloaded-video dialog and the help bar stays
        // hidden.
        if (AdSdk.Instance.isVideoReady())
        {
            AdSdk.Instance.SendEvent("Reward_AD_Ready", AdSdk.VAD_CHANCE_NAME_SHOW_HELP); // 纯打点：Reward_AD_Ready 有广告返回数打点
            AdSdk.Instance.showVedioAds(() =>
            {
                AdSdk.Instance.SendEventAndLevel("GamePlay_Show_Helpbar");
                // Reward granted: show HelpBar, hide the help buttons and Tag at once, and
                // schedule Skip after DelayShowHelpTime.
                GameObject.Find("HelpBar").GetComponent<ToolTilePanel>().Show();
                GameObject.Find("Help").GetComponent<ToolTilePanel>().HideNow();
                GameObject.Find("Help360").GetComponent<ToolTilePanel>().HideNow();
                GameObject.Find("Tag").GetComponent<ToolTilePanel>().HideNow();

                // Started by name so HideSomeUI can cancel it with
                // StopCoroutine("_delayShowSkip").
                StartCoroutine("_delayShowSkip");
            }, AdSdk.VAD_CHANCE_NAME_SHOW_HELP); // 激励视频广告
        }
        else
        {
            // 显示视频广告弹窗
            DialogManager.Instance.ShowVideoUnloadedDialog();
        }
    }

    IEnumerator _delayShowSkip()
    {
        yield return new WaitForSeconds(ConfigConst.Instance.DelayShowHelpTime);
        GameObject.Find("Skip").GetComponent<ToolTilePanel>().Show();
    }

    // 隐藏提示文字和手指
    public void TipsTextUnable()
    {
        // Both objects are optional; each is hidden only if an active object with that name
        // exists.
        if (GameObject.Find("HelpContent"))
        {
            GameObject.Find("HelpContent").GetComponent<ToolTilePanel>().Hide();
        }

        if (GameObject.Find("HelpFinger"))
        {
            GameObject.Find("HelpFinger").GetComponent<ToolTilePanel>().Hide();
        }
    }

    // 显示帮助按钮
    public void HelpShow()
    {
        // Returns early once the button has been shown, so repeated calls neither log
        // GamePlay_Show_Tip again nor replay the reveal.
        if (_helpShowMark == true)
        {
            return;
        }

        AdSdk.Instance.SendEventAndLevel("GamePlay_Show_Tip");

        GameObject.Find("Help360").GetComponent<ToolTilePanel>().HideNow();
        GameObject.Find("Help").GetComponent<ToolTilePanel>().Show();

        // Help360 disappears at once while Help animates in; Help then becomes clickable through
        // its CanvasGroup.
        GameObject.Find("Help").GetComponent<CanvasGroup>().interactable = true;

        _helpShowMark = true;
    }

    #region Teach场景改造

    // 设置仅teach参数
    void TeachPhotoShare()
    {
        // RunningLv is forced to 4 whatever the current teach level, and all four preferences are
        // written before TeachShare starts loading.
        int tNextLv = 4; // 强制设置4
        PlayerPrefs.SetInt("RunningLv", tNextLv);
        PlayerPrefs.SetInt("TeachFlag", 1);
        PlayerPrefs.SetFloat("ViewOffsetMinY", -28659f);
        PlayerPrefs.SetFloat("ViewOffsetMaxY", 1647f);
        StartCoroutine(SceneChangeWithAudioAndLayout("TeachShare"));
    }

    public void CommonHelp360Hide()
    {
        GameObject.Find("Help360").GetComponent<ToolTilePanel>().Hide();
    }

    #endregion

    // 切换到分享场景
    IEnumerator PhotoShareScene()
    {
        // 加载sharing场景
        StartCoroutine(SceneChangeWithAudioAndLayout("Share"));
        // Yields a single frame; the fade and the load run in the separate coroutine started
        // above.
        yield return null;
    }

    // 分享按钮用于下载手机分享
    public void SavePhoto()
    {
        // 纯点击音效，留了空白
        StartCoroutine("PlayButtonMusic");

        // 埋点
        _reportEventClickDownLoad();

        // With storage permission the photo is saved at once. Otherwise the request callback saves
        // on grant, or shows SaveErrorFeedback for one second on denial.
        if (PermissionManager.Instance.HasPermission(PermissionManager.PM_STORGE_NAME))
        {
            OutLog.Log("有权限，直接存");
            FindObjectOfType<SavePhoto>().Save();
        }
        else
        {
            OutLog.Log("无权限，请求授权");
            PermissionManager.Instance.VerifyStorage(yesMark => {
                if (yesMark)
                {
                    OutLog.Log("授权成功");
                    Debug.Log("android data: yes permission");
                    FindObjectOfType<SavePhoto>().Save();
                }
                else
                {
                    OutLog.Log("授权失败");
                    Debug.Log("android data: deney permission");
                    ShowSaveErrorFeedback();
                }
            });
        }
    }

    // 分享按钮用于点击但朋友的分享
    public void SharePhoto()
    {
        // 纯点击音效，留了空白
        StartCoroutine("PlayButtonMusic");

        // 埋点
        _reportEventClickShareMore();

        // The share itself is handed to the SavePhoto component found in the scene.
        FindObjectOfType<SavePhoto>().Share();
    }

    // 分享场景和Restart场景，点击Share More按钮埋点
    void _reportEventClickShareMore()
    {
        // Restart and the two share scenes map to separate event names; any other scene sends
        // nothing.
        string currentSceneName = SceneManager.GetActiveScene().name;
        string readyToLogInSceneName = null;

        if (currentSceneName == "Restart")
        {
            readyToLogInSceneName = "Restart_Click_ShareMore";
        }
        else if (currentSceneName == "Share" || currentSceneName == "TeachShare")
        {
            readyToLogInSceneName = "Share_Click_ShareMore";
        }

        if (readyToLogInSceneName != null)
        {
            AdSdk.Instance.SendEventAndLevel(readyToLogInSceneName);
        }
    }

    // 分享场景和Restart场景，点击Share Instgram按钮埋点
    void _reportEventClickShareInstgram()
    {
        // Same scene mapping as _reportEventClickShareMore, with a different event suffix.
        string currentSceneName = SceneManager.GetActiveScene().name;
        string readyToLogInSceneName = null;

        if (currentSceneName == "Restart")
        {
            readyToLogInSceneName = "Restart_Click_ShareInstgram";
        }
        else if (currentSceneName == "Share" || currentSceneName == "TeachShare")
        {
            readyToLogInSceneName = "Share_Click_ShareInstgram";
        }

        if (readyToLogInSceneName != null)
        {
            AdSdk.Instance.SendEventAndLevel(readyToLogInSceneName);
        }
    }

    // 分享场景和我Restart场景，点击Wiki按钮埋点
    void _reportEventClickWiki()
    {
        // Same scene mapping again, for the wiki button.
        string currentSceneName = SceneManager.GetActiveScene().name;
        string readyToLogInSceneName = null;

        if (currentSceneName == "Restart")
        {
            readyToLogInSceneName = "Restart_Click_Wiki";
        }
        else if (currentSceneName == "Share" || currentSceneName == "TeachShare")
        {
            readyToLogInSceneName = "Share_Click_Wiki";
        }

        if (readyToLogInSceneName != null)
        {
            AdSdk.Instance.SendEventAndLevel(readyToLogInSceneName);
        }
    }

    // 分享场景和我Restart场景，点击下载按钮埋点
    void _reportEventClickDownLoad()
    {
        // Same scene mapping again, for the download button.
        string currentSceneName = SceneManager.GetActiveScene().name;
        string readyToLogInSceneName = null;

        if (currentSceneName == "Restart")
        {
            readyToLogInSceneName = "Restart_Click_Download";
        }
        else if (currentSceneName == "Share" || currentSceneName == "TeachShare")
        {
            readyToLogInSceneName = "Share_Click_Download";
        }

        if (readyToLogInSceneName != null)
        {
            AdSdk.Instance.SendEventAndLevel(readyToLogInSceneName);
        }
    }

    // 可选按钮用于在instgram中分享
    public void SharePhotoToInstagram()
    {
        // 纯点击音效，留了空白
        StartCoroutine("PlayButtonMusic");

        // 埋点
        _reportEventClickShareInstgram();

        FindObjectOfType<SavePhoto>().ShareToInstagram();
    }

    // 可选按钮用于再facebook中分享
    public void SharePhotoToFacebook()
    {
        // Unlike the other share buttons, this one plays no click sound and sends no analytics
        // event.
        FindObjectOfType<SavePhoto>().ShareToFacebook();
    }

    // 协程: 显示保存图片的反馈
    IEnumerator SavePhotoFeedbackCoroutine()
    {
        GameObject.Find("SaveFeedback").GetComponent<ToolTilePanel>().Show();
        // The feedback stays for one second, then hides.
        yield return new WaitForSeconds(1.0f);
        GameObject.Find("SaveFeedback").GetComponent<ToolTilePanel>().Hide();
    }

    // 暴露函数: 显示保存图片的反馈
    public void SavePhotoFeedback()
    {
        StartCoroutine(SavePhotoFeedbackCoroutine());
    }

    // 打印位置信息
    public void PositionTips()
    {
        FindObjectOfType<Rotater>().PrintRotation();
    }

    // 设置全屏使用的图片
    public void SetFullImage(int runningLv)
    {
        // The sprite path is "Textures/" plus the level number; for example, level 12 loads
        // "Textures/12".
        GameObject.Find("FullImage").GetComponent<Image>().sprite = Resources.Load("Textures/" + runningLv.ToString(), typeof(Sprite)) as Sprite;
    }

    // 设置粘贴板中的文字，用于share界面
    public void SetCopyBuffer()
    {
        // Copies the current text of the Name label to the system clipboard, then shows
        // CopyFeedback for one second.
        GUIUtility.systemCopyBuffer = GameObject.Find("Name").GetComponent<Text>().text;
        StartCoroutine("SaveCopyBufferFeedbackCoroutine");
    }

    // 协程: 显示copy保存名字的反馈
    IEnumerator SaveCopyBufferFeedbackCoroutine()
    {
        GameObject.Find("CopyFeedback").GetComponent<ToolTilePanel>().Show();
        yield return new WaitForSeconds(1.0f);
        GameObject.Find("CopyFeedback").GetComponent<ToolTilePanel>().Hide();
    }

    // 全屏图片淡出
    public void PanelFadeOut()
    {
        GameObject.Find("FadePanel").GetComponent<ToolTilePanel>().Hide();
    }

    // 全屏图片淡入
    public void PanelFadeIn()
    {
        GameObject.Find("FadePanel").GetComponent<ToolTilePanel>().Show();
    }

    /// <summary>
    /// 在share页隐藏layout
    /// </summary>
    public void HideLayoutForShare()
    {
        // TeachPanel exists only in some scenes, so it is checked before hiding; both hide at once
        // rather than animating.
        GameObject.Find("Layout").GetComponent<ToolTilePanel>().HideNow();

        if (GameObject.Find("TeachPanel"))
        {
            GameObject.Find("TeachPanel").GetComponent<ToolTilePanel>().HideNow();
        }
    }

    /// <summary>
    /// 在share页显示layout
    /// </summary>
    public void ShowLayoutForShare()
    {
        GameObject.Find("Layout").GetComponent<ToolTilePanel>().ShowNow();
        
        // TeachPanel comes back only while TeachSharePanelFlag is still true.
        if (GameObject.Find("TeachPanel") && TeachSharePanelFlag)
        {
            GameObject.Find("TeachPanel").GetComponent<ToolTilePanel>().ShowNow();
        }
    }

    /// <summary>
    /// 隐藏teach提示
    /// </summary>
    public void HideTeachPanel()
    {
        GameObject.Find("TeachPanel").GetComponent<ToolTilePanel>().Hide();
        // Clearing the flag keeps later ShowLayoutForShare calls from bringing TeachPanel back in
        // this scene.
        TeachSharePanelFlag = false;
    }

    /// <summary>
    /// restart页面显示
    /// </summary>
    public void ShowRestartPanel()
    {
        // 纯点击音效，留了空白
        StartCoroutine("PlayButtonMusic");

        // 埋点
        AdSdk.Instance.SendEventAndLevel("Restart_Play");
        // 显示面板
        GameObject.Find("RestartPanel").GetComponent<ToolTilePanel>().Show();
    }

    /// <summary>
    /// restart页面隐藏
    /// </summary>
    public void HideRestartPanel()
    {
        // 纯点击音效，留了空白
        StartCoroutine("PlayButtonMusic");

        // 埋点
        AdSdk.Instance.SendEventAndLevel("Restart_Again_Click_No");
        // 隐藏面板
        GameObject.Find("RestartPanel").GetComponent<ToolTilePanel>().Hide();
    }

    /// <summary>
    /// restart页面wiki跳转
    /// </summary>
    public void DescriptionMoreButton()
    {
        // Logs the wiki click first, then hands the description action to ShareCanvasScript.
        _reportEventClickWiki();
        FindObjectOfType<ShareCanvasScript>().DescriptionMore();
    }

    /// <summary>
    /// 显示要求评价的面板
    /// </summary>
    public void ShowRankPanel()
    {
        // Opens the rating flow at its first step, with EnjoyAskBox showing and RankAskBox hidden
        // at once.
        GameObject.Find("RankPanel").GetComponent<ToolTilePanel>().Show();
        GameObject.Find("EnjoyAskBox").GetComponent<ToolTilePanel>().Show();
        GameObject.Find("RankAskBox").GetComponent<ToolTilePanel>().HideNow();
    }

    /// <summary>
    /// 关闭评价
    /// </summary>
    public void HideRankPanel()
    {
        GameObject.Find("RankPanel").GetComponent<ToolTilePanel>().Hide();
    }

    /// <summary>
    /// 询问是否切换面板
    /// </summary>
    public void ShowRankAskBox()
    {
        // Second step: the enjoy question is swapped for the rating question without animation.
        GameObject.Find("EnjoyAskBox").GetComponent<ToolTilePanel>().HideNow();
        GameObject.Find("RankAskBox").GetComponent<ToolTilePanel>().ShowNow();
    }

    /// <summary>
    /// 跳转到应用商店进行评价
    /// </summary>
    public void JumpToAppStore()
    {
        // Opens the store listing built from this app's identifier, writes two preferences, and
        // returns to LevelSelection directly, with no fade transition.
        Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.identifier);
        HideRankPanel();
        PlayerPrefs.SetInt("Nation2", 1);
        PlayerPrefs.SetInt("AskRankFlag", 3);
        SceneManager.LoadScene("LevelSelection");
    }

    /// <summary>
    /// 更新帮助条的大小
    /// </summary>
    public void UpdateHelpBarSize(float size)
    {
        // Maps the size to a bar fraction. 180 gives (1 - 180/360) * 0.2 = 0.1, and 35 gives (1 -
        // 35/70) * 0.8 + 0.2 = 0.6. Exactly 70 matches neither branch and keeps 0.2, while 0 gives
        // 1.0.
        float miniSize = 0.2f;
        if (size > 70f)
        {
            miniSize = System.Convert.ToSingle((1f - size / 360f) * 0.2);
        }

        if (size < 70f)
        {
            miniSize = System.Convert.ToSingle((1f - size / 70f) * 0.8 + 0.2);
        }
        // 处理help
        GameObject.Find("HelpBar").GetComponent<Scrollbar>().size = miniSize;

    }

    /// <summary>
    /// 在游戏可以开始的情况下调用
    /// </summary>
    public void BeginPlay()
    {
        // Help appears after ConfigConst.Instance.DelayShowHelpTime seconds; Invoke looks HelpShow
        // up by its string name.
        Invoke("HelpShow", ConfigConst.Instance.DelayShowHelpTime);
    }

    /// <summary>
    /// 跳过的方法
    /// </summary>
    public void skipPlay()
    {
        // 纯点击音效，留了空白
        StartCoroutine("PlayButtonMusic");

        AdSdk.Instance.SendEventAndLevel("GamePlay_Click_Skip");
        AdSdk.Instance.SendEvent("Reward_AD_Chance", AdSdk.VAD_CHANCE_NAME_SKIP_TO_NEXT); // 纯打点：Reward_AD_Chance 请求广告次数打点
        // Skipping needs a ready rewarded video; otherwise the unloaded-video dialog is shown and
        // nothing is skipped.
        if (AdSdk.Instance.isVideoReady())
        {
            AdSdk.Instance.SendEvent("Reward_AD_Ready", AdSdk.VAD_CHANCE_NAME_SKIP_TO_NEXT); // 纯打点：Reward_AD_Ready 有广告返回数打点
            AdSdk.Instance.showVedioAds(() =>
            {
                AdSdk.Instance.SendEventAndLevel("GamePlay_Begin_Skip");
                Debug.Log("PolyTravel::播放视频成功，开始跳过");

                // 开始自动演示
                if (FindObjectOfType<Rotater>())
                {
                    // Regular levels use Rotater; scenes without it use TeachRotater2, as in
                    // HelpEnable.
                    FindObjectOfType<Rotater>().SkipPlay();
                }
                else
                {
                    FindObjectOfType<TeachRotater2>().SkipPlay();
                }
            }, AdSdk.VAD_CHANCE_NAME_SKIP_TO_NEXT); // 激励视频广告
        }
        else
        {
            // 显示视频广告弹窗
            DialogManager.Instance.ShowVideoUnloadedDialog();
        }
    }

    // 游戏内部修改tag
    public void ChangeTagInGamePlay(string tagString)
    {
        GameObject.Find("Tag").GetComponent<Text>().text = tagString;
    }

    // 获取控件显示现状
    public bool getGameObjectShowStatus(string gameObjectName)
    {
        // Counts as shown only when the object has a CanvasGroup with alpha above 0, so a panel
        // partway through a fade reports true. An object without a CanvasGroup reports false.
        GameObject t = GameObject.Find(gameObjectName);
        
        // 特殊处理panel
        if (t.GetComponent<CanvasGroup>() && t.GetComponent<CanvasGroup>().alpha > 0) {
            return true;
        }

        return false;
    }

    // 播放button反馈
    IEnumerator PlayButtonMusic()
    {
        // Each click creates its own temporary object with an AudioSource playing Resources
        // "prefabs/button", destroyed 2 s later, so rapid clicks overlap their sounds.
        GameObject completeMusic = new GameObject();
        completeMusic.AddComponent<AudioSource>();
        AudioSource tAudioSource = completeMusic.GetComponent<AudioSource>();
        tAudioSource.clip = Resources.Load<AudioClip>("prefabs/button");
        tAudioSource.Play();
        yield return new WaitForSeconds(2f);

        // Unity's bool check on an object is false once it is destroyed, so Destroy is skipped if
        // the object is already gone.
        if (completeMusic)
        {
            Destroy(completeMusic);
        }
    }

    // 显示解锁关卡信息
    public void ShowUnlockTip()
    {
        StartCoroutine("ShowUnlockTipCoroutine");
    }

    IEnumerator ShowUnlockTipCoroutine()
    {
        // Kept in a local before the wait, so the hide after one second needs no second Find.
        GameObject panel = GameObject.Find("UnlockPanel");
        panel.GetComponent<ToolTilePanel>().ShowNow();
        yield return new WaitForSeconds(1.0f);
        panel.GetComponent<ToolTilePanel>().HideNow();
    }

    public void ShowQuitPanel()
    {
        // 纯点击音效，留了空白
        StartCoroutine("PlayButtonMusic");
        GameObject.Find("QuitPanel").GetComponent<ToolTilePanel>().Show();
    }

    public void HideQuitPanel()
    {
        StartCoroutine("PlayButtonMusic");
        GameObject.Find("QuitPanel").GetComponent<ToolTilePanel>().Hide();
    }

    public void QuitGame()
    {
        StartCoroutine("PlayButtonMusic");

        // Sends the exit event, then calls the Java method quitSelf on the current Android
        // activity through UnityPlayer; this only works in an Android player.
        AdSdk.Instance.SendEvent("Game_Exit", "");
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        jc.GetStatic<AndroidJavaObject>("currentActivity").Call("quitSelf");
    }

    IEnumerator ShowSaveErrorFeedbackCoroutine()
    {
        // Shows the error feedback for one second, like the save and copy feedback.
        GameObject.Find("SaveErrorFeedback").GetComponent<ToolTilePanel>().Show();
        yield return new WaitForSeconds(1.0f);
        GameObject.Find("SaveErrorFeedback").GetComponent<ToolTilePanel>().Hide();
    }

    public void ShowSaveErrorFeedback()
    {
        StartCoroutine("ShowSaveErrorFeedbackCoroutine");
    }
}
