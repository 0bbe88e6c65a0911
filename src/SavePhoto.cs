/*
 * Takes a screenshot of the game with the in-game UI hidden, then saves it as a JPEG or passes it
 * to the native share sheet. Each public entry point starts a coroutine. Each coroutine finds the
 * InGame object, hides its layout, waits for the end of a frame and grabs the screen as a texture.
 * It then restores the layout, encodes the texture to JPEG and destroys it. Saving goes to the
 * device gallery on Android and iOS, or to a timestamped file on Windows. Sharing writes one
 * fixed-name file under the path cached in Awake.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SavePhoto : MonoBehaviour
{
    public string ScreenshotName = "screenshot.jpg";
    /// <summary>
    /// Set in Awake. The share coroutines join it with ScreenshotName, so each share writes to the
    /// same file.
    /// </summary>
    string saveBasePath;
    string shareText = "Welcome To The PolyTravel";
    /// <summary>
    /// Read live from Screen, so file names match the resolution at capture time; 1080 by 1920
    /// gives "screen_1080x1920_" plus a timestamp.
    /// </summary>
    int width { get => Screen.width; }
    int height { get => Screen.height; }
    string instgramUrl { get => "https://play.google.com/store/apps/details?id=com.instagram.android"; }
    string facebookUrl { get => "https://play.google.com/store/apps/details?id=com.facebook.katana"; }

    void Awake()
    {
        saveBasePath = Application.persistentDataPath;
    }

    #region avail
    public void Save()
    {
        // Starts the coroutine by its string name, so renaming LoadImg breaks this call without a
        // compile error.
        StartCoroutine("LoadImg");
    }

    public void Share()
    {
        StartCoroutine(ShareScreenshotWithText(shareText));
    }

    public void ShareToInstagram()
    {
        StartCoroutine(ShareScreenshotToApp(shareText, "instagram"));
    }

    public void ShareToFacebook()
    {
        StartCoroutine(ShareScreenshotToApp(shareText, "facebook"));
    }
    #endregion

    #region Help


    IEnumerator LoadImg()
    {
        // Every branch below calls layout and feedback methods on this InGame instance, so one
        // must exist in the scene.
        var myInGame = FindObjectOfType<InGame>();
        // Platforms matched by neither branch capture nothing, show no feedback, and only wait
        // briefly at the end.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // The time format uses hyphens instead of colons, so the name is a valid file name on
            // every target.
            string fileName = string.Format("screen_{0}x{1}_{2}.jpg", width, height, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));

            // UIレイアウトを非表示
            myInGame.HideLayoutForShare();

            //ステート更新待ち
            yield return new WaitForSeconds(0.03f);
            // The 0.03 s wait lets the hidden layout render out, and the end-of-frame wait
            // captures a fully rendered frame without the UI.
            yield return new WaitForEndOfFrame();

            //スクリーンショットをとる

            Texture2D screenImage;
            // Only the capture sits inside the try, because C# does not allow yield return inside
            // a try block that has a catch clause.
            try
            {
                OutLog.Log("创建屏幕截屏");
                screenImage = ScreenCapture.CaptureScreenshotAsTexture();
            }
            catch (Exception e)
            {
                OutLog.Log("创建屏幕截屏失败:" + e.Message);
                myInGame.ShowSaveErrorFeedback();
                yield break;
            }
            OutLog.Log("创建屏幕截屏成功");
            yield return new WaitForSeconds(0.01f);

            // The layout comes back before the gallery save, so the UI returns whether or not the
            // save succeeds.
            myInGame.ShowLayoutForShare();

            // The gallery save returns a permission result; the texture is released on both paths.
            NativeGallery.Permission permission = NativeGallery.SaveImageToGallery(screenImage.EncodeToJPG(), "PloyTravel", fileName);
            // Any result other than Granted counts as failure, and the texture is destroyed before
            // returning.
            if (permission != NativeGallery.Permission.Granted)
            {
                OutLog.Log("创建截屏文件失败");
                Destroy(screenImage);
                myInGame.ShowSaveErrorFeedback();
                yield break;
            }
            Destroy(screenImage);

            yield return new WaitForSeconds(0.01f);
            myInGame.SavePhotoFeedback();
        }
        else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor)
        {
            // This branch only logs the permission state and does not act on it.
            Debug.Log(NativeGallery.CheckPermission());

            //UI レイアウトを非表示
            myInGame.HideLayoutForShare();

            // Here the name is a full path under persistentDataPath, while the mobile branch gives
            // the gallery only a bare file name.
            string fileName = ScreenShotName(width, height);

            //スクリーンショットをとる
            yield return new WaitForEndOfFrame();
            // The capture comes before the 0.03 s wait here, so the layout is restored after that
            // delay.
            var screenImage = ScreenCapture.CaptureScreenshotAsTexture();
            yield return new WaitForSeconds(0.03f);
            myInGame.ShowLayoutForShare();

            {
                File.WriteAllBytes(fileName, screenImage.EncodeToJPG());
                Destroy(screenImage);
                myInGame.SavePhotoFeedback();
            }
        }
        yield return new WaitForSeconds(0.01f);
    }

    /// <summary>
    /// Granted starts LoadImg. ShouldAsk checks the permission once more and starts LoadImg only if
    /// it now reads Granted. Any other result shows save-error feedback.
    /// </summary>
    private void AskPermissionAndSave()
    {
        var myInGame = FindObjectOfType<InGame>();
        var permission = NativeGallery.CheckPermission();
        if (permission.Equals(NativeGallery.Permission.Granted))
        {
            StartCoroutine("LoadImg");
            return;
        }
        else if (permission.Equals(NativeGallery.Permission.ShouldAsk))
        {
            if (NativeGallery.CheckPermission().Equals(NativeGallery.Permission.Granted))
            {
                StartCoroutine("LoadImg");
                return;
            }
            else
            {
                myInGame.ShowSaveErrorFeedback();
                return;
            }
        }
        else
        {
            myInGame.ShowSaveErrorFeedback();
            return;
        }
    }
    #endregion

    #region share
    /// <summary>
    /// Captures with the UI hidden, overwrites the fixed file and shares it together with the given
    /// text.
    /// </summary>
    IEnumerator ShareScreenshotWithText(string text)
    {
        var myInGame = FindObjectOfType<InGame>();

        // Any earlier file is deleted first, so the new capture is written fresh.
        string screenShotPath = saveBasePath + "/" + ScreenshotName;
        if (File.Exists(screenShotPath))
        {
            File.Delete(screenShotPath);
        }

        // UIレイアウトを非表示
        myInGame.HideLayoutForShare();

        //ステート更新待ち
        yield return new WaitForSeconds(0.03f);
        yield return new WaitForEndOfFrame();
        var screenImage = ScreenCapture.CaptureScreenshotAsTexture();

        yield return new WaitForSeconds(0.01f);

        myInGame.ShowLayoutForShare();

        File.WriteAllBytes(screenShotPath, screenImage.EncodeToJPG());
        Destroy(screenImage);
        yield return new WaitForSeconds(0.01f);

        // The share sheet opens without waiting for a result, and the coroutine ends right after.
        new NativeShare()
                                    .AddFile(screenShotPath)
                             .SetText(text)
                             .Share();
    }

    /// <summary>
    /// Only Android and iPhone take the capture branch; on other platforms the coroutine ends at
    /// once without capturing.
    /// </summary>
    IEnumerator ShareScreenshotToApp(string text, string appName)
    {
        var myInGame = FindObjectOfType<InGame>();

        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            string screenShotPath = saveBasePath + "/" + ScreenshotName;
            if (File.Exists(screenShotPath))
            {
                File.Delete(screenShotPath);
            }

            // UI レイアウトを非表示
            myInGame.HideLayoutForShare();
             
            //ステート更新待ち
            yield return new WaitForSeconds(0.03f);
            yield return new WaitForEndOfFrame();
            var screenImage = ScreenCapture.CaptureScreenshotAsTexture(); 
            //ステート更新待ち
            yield return new WaitForSeconds(0.01f);
            //  UIレイアウトを表示
            myInGame.ShowLayoutForShare();
            
        
            File.WriteAllBytes(screenShotPath, screenImage.EncodeToJPG());
            Destroy(screenImage);
            yield return new WaitForSeconds(0.01f);
            // appName is compared with exact lowercase literals. Any other value still writes the
            // file but shares nothing.
            if (appName == "instagram")
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    // If the target package is not installed on Android, the matching store page
                    // opens instead of a share. This branch sends no text.
                    if (NativeShare.TargetExists("com.instagram.android"))
                    {
                        new NativeShare()
                                .AddFile(screenShotPath)
                             .SetTarget("com.instagram.android")
                             .Share();
                    }
                    else
                    {
                        Application.OpenURL(instgramUrl);
                    }
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    new NativeShare()
                                .AddFile(screenShotPath)
                             .SetTarget("com.instagram.android")
                             .Share();
                }
            }
             
            
            if (appName == "facebook")
            { 
                if (Application.platform == RuntimePlatform.Android)
                {
                    if (NativeShare.TargetExists("com.facebook.katana"))
                    {
                        new NativeShare()
                                .AddFile(screenShotPath)
                                .SetText(text)
                             .SetTarget("com.facebook.katana")
                             .Share();
                    }
                    else
                    {
                        Application.OpenURL(facebookUrl);
                    }
                }
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    new NativeShare()
                                .AddFile(screenShotPath)
                             .SetText(text)
                             .SetTarget("com.facebook.katana")
                             .Share();
                }
            }
            //iosのバグ　なぜかにシーンに戻る
            if (SceneManager.GetActiveScene().name == "TeachShare")
            {
                yield return new WaitForSeconds(1.0f);
            }

           

        }
    }
    #endregion

    #region 保存
    /// <summary>
    /// Static, and reads persistentDataPath itself rather than saveBasePath, so it works without an
    /// instance. For example, 1080 by 1920 gives
    /// "&lt;persistentDataPath&gt;/screen_1080x1920_&lt;timestamp&gt;.jpg". Two calls within the
    /// same second return the same name.
    /// </summary>
    public static string ScreenShotName(int width, int height)
    {
        return string.Format("{0}/screen_{1}x{2}_{3}.jpg",
                            Application.persistentDataPath,
                             width, height,
                             DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
    }

    /// <summary>
    /// Same format as ScreenShotName, but rooted at a fixed external-storage directory instead of
    /// persistentDataPath.
    /// </summary>
    public static string ScreenShotNameForAndroid(int width, int height)
    {
        return string.Format("{0}/screen_{1}x{2}_{3}.jpg",
                         "/storage/emulated/0/PolyTravel",
                             width, height,
                             DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
    }

    #endregion
}
