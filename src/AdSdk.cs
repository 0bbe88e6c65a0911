/*
 * Connects game code to the Android host activity for ads and analytics. Most methods get
 * UnityPlayer.currentActivity through JNI and call a Java method on it by name. Full-screen and
 * video ads store the caller's callback, which runs when DoCallBack or DoVideoCallBack is invoked
 * on this object; in the editor, TestAdManager and TestVideoAd do this through SendMessage. A
 * coroutine started in Start polls the host every _checkVideoDuration seconds for video readiness,
 * caches the answer and raises LoadedEvent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class AdSdk : MonoBehaviour {

	[SerializeField]
	private TestAdManager _testAdManager;

	public static AdSdk Instance;
	/// <summary>
	/// Callback for the current full-screen ad. Each showFullAds call replaces it, and DoCallBack
	/// runs it without clearing it.
	/// </summary>
	public System.Action FullAdCallback;
	/// <summary>
	/// Callback for the current reward video. Each showVedioAds call replaces it, and
	/// DoVideoCallBack runs it without clearing it.
	/// </summary>
	public System.Action videoCb;
	
	/// <summary>
	/// Level the player last picked. SendEventAndLevel sends it to the host as the event's second
	/// argument.
	/// </summary>
	private int _selectLevel;
	public int SelectLevel{
		set{
			this._selectLevel = value;
		}
		get{
			return this._selectLevel;
		}
	}

	public const float AD_DISPEAR_TIME = 0.5f;

	/// <summary>
	/// These chance names are passed to the host as the "where" argument.
	/// </summary>
	public const string AD_CHANCE_NAME_ENTER_PLAY = "enter_play";
	public const string AD_CHANCE_NAME_ENTER_RESTART_PLAY = "restart_play";
	public const string AD_CHANCE_NAME_ENTER_EXIT_GAME = "exit_game";
	public const string AD_CHANCE_NAME_BACK_HOME_GAME = "back_home";

	/// <summary>
	/// Reward-video chance names. CanvasScript sends VAD_CHANCE_NAME_CONTENT_LOCK both as the key
	/// of its reward-ad events and as the where argument of showVedioAds.
	/// </summary>
	public const string VAD_CHANCE_NAME_SHOW_HELP = "v_show_help";
	public const string VAD_CHANCE_NAME_SKIP_TO_NEXT = "v_skip_to_next";
	public const string VAD_CHANCE_NAME_CONTENT_LOCK = "v_content_lock";

	public delegate void OnVideoLoadStatusChange (bool loaded);
	/// <summary>
	/// Raised after every readiness poll with the fresh answer, whether or not it changed;
	/// CanvasScript subscribes to fade its video-lock icons.
	/// </summary>
	public event OnVideoLoadStatusChange LoadedEvent;

	/// <summary>
	/// 视频检测的间隔
	/// </summary>
	[SerializeField]
	private float _checkVideoDuration = 10f;

	/// <summary>
	/// Last readiness answer from the host. It is cleared after a video is shown on device, so it
	/// reads false until a later poll sets it again.
	/// </summary>
	private bool _videoLoaded;

	/// <summary>
	/// Built once on the first loop run and reused for every wait, so later changes to
	/// _checkVideoDuration have no effect.
	/// </summary>
	private YieldInstruction _waitCheckVideo;

	/// <summary>
	/// Instance is set in Awake, so scripts that wait for it in coroutines can use it once it is
	/// non-null.
	/// </summary>
	private void Awake(){
		AdSdk.Instance = this;
	}
	// Use this for initialization
	void Start () {
		this._startAutoCheckVideoLoaded();
	}

	public void setNoticeTarget(string s)
	{
	}

	public void setExitAds(string s)
	{
	}

	public void loadBannerAds()
	{
		// Each call builds fresh JNI handles for the current activity and calls a no-argument Java
		// method. This relies on the Android JNI bridge, so it only works in an Android player.
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call ("loadBannerADS");
	}

	public void loadNativeAds()
	{
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call ("loadNativeADS");
	}

	public void loadFullAds()
	{
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call ("loadFullADS");
	}

	public void loadVideoAds()
	{
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call ("loadVideoADS");
	}

	public void getExitAdShow()
	{
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call ("getExitAdShow");
	}

	public void startGooglePlay()
	{
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call ("startGooglePlay");
    }

	public void SendEventAndLevel(string mse)
	{
		Debug.Log("send event:"+mse);
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		// Appending an empty string turns the level into a string, so the host gets two strings,
		// e.g. ("Home_Click_Content", "7") after level 7 is picked.
		jo.Call("logEvent",mse,_selectLevel+"");
    }

	public void SendEvent(string ename,string key)
	{
		Debug.Log("send event:"+ename+"_"+key);
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call("logEvent",ename,key);
    }

	public void showNativeBannerAds()
	{
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call ("showNativeBanner");
	}

	public void hideNativeBannerAds()
	{
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call ("hideNativeBanner");
	}

	public void showNativeAds(bool isTop,int y, int adHeight)
	{
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call ("showNative",isTop,y,adHeight);
	}


	public void hideNativeAds()
	{
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call ("hideNative");
	}


	public void showFullAds(System.Action callback,string where)
	{
		// The callback is stored before the editor branch, so both the test ad and the host reach
		// it through DoCallBack.
		this.FullAdCallback = callback;
		// In the editor the test ad stands in for the host; TestAdManager.CloseFullAd calls back.
		if (Application.isEditor) {
			this._testAdManager.TestShowFullAd (where);
			return;
		}
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call ("showFullScreen",where);
	}

	/// <summary>
	/// Entry point reached by message; mes is ignored.
	/// </summary>
	public void DoCallBack(string mes)
	{
		if (this.FullAdCallback != null) {
			this.FullAdCallback ();
		}
	}

	public void DoVideoCallBack(string mes)
	{
		if (this.videoCb != null) {
			this.videoCb ();
		}
	}
	
	public void showVedioAds(System.Action callback,string where)
	{
		// A missing video is only logged; the call still stores the callback and asks for the
		// video.
		if (!this._videoLoaded) {
			Debug.LogError ("video is not loaded");
		}
		this.videoCb = callback;
		// In the editor the test video stands in for the host; TestVideoAd.OnPlayEnd calls back.
		if (Application.isEditor) {
			this._testAdManager.TestShowVideoAd ();
			return;
		}
		AndroidJavaClass jc = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		jo.Call ("showVideoAds",where);
		// Marks the video as used, so isVideoReady reports false until a later poll finds a new
		// one.
		this._videoLoaded = false;
    }

	/// <summary>
	/// In the editor each call makes a fresh random roll in TestVideoAd; on device it returns the
	/// cached poll result.
	/// </summary>
	public bool isVideoReady(){
		if (Application.isEditor) {
			return this._testAdManager.IsVideoReady ();
		}
		return this._videoLoaded;
	}

	private void _checkVideoLoaded(){
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject> ("currentActivity");
		// Asks the host synchronously, then passes the answer to every LoadedEvent subscriber.
		this._videoLoaded = jo.Call<bool>("isVideoReady");
		if (this.LoadedEvent != null) {
			this.LoadedEvent (_videoLoaded);
		}
	}

	private void _startAutoCheckVideoLoaded(){
		this.StartCoroutine ("_loopCheckVideo");
	}

	/// <summary>
	/// Waits before checking, so with the default of 10 the first check comes about 10 seconds
	/// after Start, and _videoLoaded stays false until then. The loop lasts as long as the
	/// component.
	/// </summary>
	IEnumerator _loopCheckVideo(){
		if (_waitCheckVideo == null) {
			this._waitCheckVideo = new WaitForSeconds(this._checkVideoDuration);
		}
		while (true) {
			yield return this._waitCheckVideo;
			this._checkVideoLoaded ();
		}
	}
}
