/*
 * Runs the level-selection screen: it waits for the ad bridge and the level config, then lays out
 * level buttons from saved PlayerPrefs state. Start runs _checkStartUp, which spawns
 * _startObjPrefab when no AdSdk exists and waits until AdSdk and a loaded ConfigManager are
 * present. It then subscribes to video readiness and runs the tutorial check, layout, rating
 * prompt, scroll restore and music check. Level state lives in preferences: Img{i} marks level i+1
 * as passed, Img_vl{i} is 1 for video-locked or 2 for open, and Nation{n} opens a nation.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class CanvasScript : MonoBehaviour
{

	public static CanvasScript instance;

	/// <summary>
	/// Level buttons in order, where index i is level i+1. Their children are: 0 number text, 1
	/// passed image, 2 lock image, 3 video-lock image.
	/// </summary>
	public GameObject[] lvls;
	private InGame inGame;

	[SerializeField]
	private GameObject _startObjPrefab;

	void Awake()
	{	
		instance = this;
		inGame = FindObjectOfType<InGame>();

		// Seeds progress on every load: Img0 and Nation0 are set to 1, so level 1 always shows as
		// passed and nation 0 as open.
		PlayerPrefs.SetInt("1", 1);
		PlayerPrefs.SetInt("Img"+0, 1);
		PlayerPrefs.SetInt("Nation"+0, 1);
	}

	// Use this for initialization
	void Start ()
    {
		// The lambda runs only after the startup checks, so AdSdk.Instance and
		// ConfigManager.Instance are non-null inside it.
		StartCoroutine (this._checkStartUp (()=>{
			StartCoroutine("JudgeTeach");//开始游戏执行的烤机方法
			inGame.PanelFadeOut();//点击关卡列表后页面的更换效果
			FirstStep();//开始游戏执行的第一个方法

			// Coming back from a level (PassFlag 1): the flag is cleared and the rating prompt is checked.
			if (PlayerPrefs.GetInt("PassFlag") == 1)
			{
				PlayerPrefs.SetInt("PassFlag", 0);
				JudgeAskRank();
			}
			
			//判断是否需要根据存档调整关卡选择界面的offset
			if (PlayerPrefs.GetFloat("ViewOffsetMinY") != 0 && PlayerPrefs.GetFloat("ViewOffsetMaxY") != 0)
			{
				// Both saved offsets must be non-zero; a saved zero, or no save at all, keeps the
				// scene's default layout.
				FindObjectOfType<CanvasScript>().ChangeRectTransformOffset();
			}

			FindObjectOfType<AudioControl>().ChangeJudgeMusic();//初始化音频
		}));
	}

	IEnumerator _checkStartUp(System.Action action){
		// The prefab is spawned only while AdSdk.Instance is null, and it is kept across scene
		// loads.
		if (AdSdk.Instance == null) {
			DontDestroyOnLoad (GameObject.Instantiate (this._startObjPrefab));
		}
		while (true) {
			if (AdSdk.Instance != null && ConfigManager.Instance != null && ConfigManager.Instance.Loaded) {
				break;
			}
			// When everything is ready on the first pass there is no wait; otherwise each retry
			// waits one second.
			yield return new WaitForSeconds (1f);
		}
		// Subscribed only once AdSdk exists. OnDestroy removes it, so AdSdk does not call back
		// into a destroyed canvas.
		AdSdk.Instance.LoadedEvent += this._onVideoLoaded;
		if (action != null) {
			action ();
		}
	}

	/// <summary>
	/// Updates every icon collected by CheckingLevelsCompleted: full alpha when a video is ready,
	/// half otherwise.
	/// </summary>
	private void _onVideoLoaded(bool loaded){
		foreach (Image img in this._videoLockImages) {
			Color c1 = img.color;
			c1.a = loaded ? 1f : 0.5f;
			img.color = c1;
		}
	}
	// Update is called once per frame
	void Update ()
	{
		// Escape, which is the Android back button, logs an event and opens the quit panel.
		if (Input.GetKeyDown (KeyCode.Escape)) {
			AdSdk.Instance.SendEvent("Home_Click_Escape","");
			inGame.ShowQuitPanel();
		}
	}

    //国家关卡
	void FirstStep()
	{
        //为国家关卡录入关卡名和文字显示
		for (int i = 0; i < lvls.Length; ++i){
			// Button 3 keeps the name and label it has in the scene, so its name must still parse
			// as a level number when pressed.
			if (i != 3) {
				lvls[i].name = (i + 1).ToString();
				lvls[i].transform.GetChild(0).GetComponent<Text>().text = (i+1).ToString();
			}
		}
        //确认过关卡状态
		CheckingLevelsCompleted();
	}

    //国家关卡图片
	public void LevelBtnPressed()
	{
		// The pressed button's name is its level number, set in FirstStep; int.Parse throws if the
		// name is not numeric.
		string currentClickLevelStr = EventSystem.current.currentSelectedGameObject.name;

		//更新rectTransform位置
		PlayerPrefs.SetFloat("ViewOffsetMinY",GameObject.Find("ObjectGroup").GetComponent<RectTransform>().offsetMin.y);
		PlayerPrefs.SetFloat("ViewOffsetMaxY",GameObject.Find("ObjectGroup").GetComponent<RectTransform>().offsetMax.y);

		PlayerPrefs.SetInt("RunningLv", int.Parse(currentClickLevelStr));

		int clevel = int.Parse(currentClickLevelStr);
		// Preference keys are zero-based: level 7 checks Img6 and Img_vl6.
		string imgCheck = "Img" + (clevel-1).ToString();
		string checkLvVideoLock = "Img_vl" + (clevel - 1).ToString();
		AdSdk.Instance.SelectLevel = clevel;
		AdSdk.Instance.SendEventAndLevel ("Home_Click_Content");
		if (PlayerPrefs.GetInt(imgCheck) == 1)//可以通过查询图片类型PlayerPref值来判断是否曾经通关过
		{
			// A replay goes through the Restart layout without any ad.
			inGame.InGameSceneChangeWithLayout("Restart");
			return;
		}
		if (PlayerPrefs.GetInt (checkLvVideoLock) == 1) {
			//后面的关卡内容要给视频才能解锁
			AdSdk.Instance.SendEvent ("Reward_AD_Chance", AdSdk.VAD_CHANCE_NAME_CONTENT_LOCK);
			if (AdSdk.Instance.isVideoReady ()) {
				AdSdk.Instance.SendEvent("Reward_AD_Ready",AdSdk.VAD_CHANCE_NAME_CONTENT_LOCK);
				AdSdk.Instance.showVedioAds (() => {
					// Setting 2 marks the level as opened by video, so later presses take the
					// full-ad path instead.
					PlayerPrefs.SetInt (checkLvVideoLock, 2);
					inGame.InGameSceneChangeWithLayout ("GamePlay");
				}, AdSdk.VAD_CHANCE_NAME_CONTENT_LOCK);
			} else {				
				DialogManager.Instance.ShowVideoUnloadedDialog ();
			}
		} else {
			// Open levels that have not been passed enter after a full-screen ad, and the scene
			// changes only when the ad's callback fires.
			AdSdk.Instance.showFullAds(()=>{
				inGame.InGameSceneChangeWithLayout ("GamePlay");
			},AdSdk.AD_CHANCE_NAME_ENTER_PLAY);
		}
	}
	
	
	void CheckingLevelsCompleted()
	{
		// Nation of the last completed level, as (level+5)/10: LastCompleteLevel 14 gives 1 and 15
		// gives 2.
		int lastNationNum = (PlayerPrefs.GetInt ("LastCompleteLevel") + 5) / 10;
        // If the next nation is not open yet, it opens once every Img key in the current nation's
        // range is 1.
        if (PlayerPrefs.GetInt ("Nation" + (lastNationNum + 1)) !=1 ) {
			int start = 0;
			int end = 3;
			bool isCompleted = true;
			if (lastNationNum > 0) {
				// Range of Img indices: nation 0 uses 0-3 and nation n uses 10n-6 to 10n+3, e.g.
				// nation 1 checks Img4 to Img13, which are levels 5-14.
				start = lastNationNum * 10 - 6;
				end = lastNationNum * 10 + 3;
			}
			for (int i = start; i <= end; i++) {
				if (PlayerPrefs.GetInt ("Img" + i) != 1) {
					isCompleted = false;
					break;
				}
			}
			if (isCompleted) {
				PlayerPrefs.SetInt ("Nation" + (lastNationNum + 1),1);
			}
		}
		List<int> contentVideoLock = null;
		int curNationLv = 0;
		for (int i = 0; i < lvls.Length; i++) {
			// Nation of button i, as (i+6)/10: indices 0-3 give 0, 4-13 give 1 and 14-23 give 2.
			int c = (i+6) / 10;
            //检测是否达到该国家关卡，没有则lock
			if (PlayerPrefs.GetInt ("Nation" + c) == 1) {
                //该国家的关卡被开启
                //激活Button事件
				lvls[i].transform.GetComponent<Button> ().onClick.AddListener (LevelBtnPressed);
				lvls[i].transform.GetChild (2).GetComponent<Image>().enabled = false;
				lvls[i].transform.GetChild (3).GetComponent<Image>().enabled = false;
				if (PlayerPrefs.GetInt ("Img" + i) == 0) {
					// Img_vl defaults to 0, meaning not decided yet. Once decided it is stored and
					// reused on later visits, so the random roll stays fixed.
					int v_loadCheck = PlayerPrefs.GetInt ("Img_vl" + i,0);
					if (v_loadCheck == 0) {
						// The first fetch happens here; the next check fetches again whenever the
						// button's nation differs from the last one fetched.
						if (contentVideoLock == null) {
							contentVideoLock = _getLevelContentSeed (c);
						}
						if (curNationLv != c) {
							curNationLv = c;
							contentVideoLock = _getLevelContentSeed (c);
						}
						// Levels whose number (i+1) stays in the list come out open (2); levels
						// removed by _getLevelContentSeed become video-locked (1).
						if (!contentVideoLock.Contains (i + 1)) {
							v_loadCheck = 1;
						} else {
							v_loadCheck = 2;
						}
						PlayerPrefs.SetInt ("Img_vl" + i, v_loadCheck);
					}
					//显示未通关的图片
					lvls[i].transform.GetChild (1).GetComponent<Image>().enabled = false;
					//check local check mark is exists
					if (v_loadCheck == 1) {
						//show the icon
						Image img = lvls [i].transform.GetChild (3).GetComponent<Image> ();
						img.sprite = ConfigConst.Instance.VideoLockSprite;
						img.enabled = true;
						// Collected so _onVideoLoaded can refresh their alpha on each readiness
						// poll.
						this._videoLockImages.Add (img);
						Color c1 = img.color;
						// Alpha shows video readiness: 1 when ready, 0.5 when not. _onVideoLoaded
						// updates it on every poll.
						if (AdSdk.Instance.isVideoReady ()) {
							c1.a = 1f;
						} else {
							c1.a = 0.5f;
						}
						img.color = c1;
					}
				}
                //关卡已通过
                else if (PlayerPrefs.GetInt ("Img" + i) == 1) {
                    //显示已通关图片
                    lvls[i].transform.GetChild(1).GetComponent<Image>().enabled = true;
                    //关卡数目不显示
                    lvls[i].transform.GetChild(0).GetComponent<Text>().enabled = false;
					lvls[i].transform.GetChild (3).GetComponent<Image>().enabled = false;
				}
			} else {
				//该国家的关卡未被开启，所有图标不显示
				lvls[i].transform.GetComponent<Button> ().onClick.AddListener (UnlockBtnPressed);
				//显示lock图标
				lvls[i].transform.GetChild (2).GetComponent<Image>().enabled = true;
				lvls[i].transform.GetChild (0).GetComponent<Text>().enabled = false;
				lvls[i].transform.GetChild (1).GetComponent<Image>().enabled = false;
				lvls[i].transform.GetChild (3).GetComponent<Image>().enabled = false;
			}
		}
    }

	/// <summary>
	/// Picks at random which of a nation's content numbers stay open: the list is shuffled and the
	/// first VideoLockProbality percent of it is removed. For example, 10 entries at 30 remove
	/// RoundToInt(3.0) = 3, leaving 7. RoundToInt rounds halves to even, so 5 entries at 50 remove
	/// 2. The percentage must keep the count within the list, or RemoveRange throws.
	/// </summary>
	private List<int> _getLevelContentSeed(int nationNum){
		// The nation index is matched against level_no in the config.
		ConfigManager.LevelData configData =  ConfigManager.Instance.GetLevelDataByLevelNo(nationNum);
		if (configData == null) {
			Debug.LogError ("找不到关卡配置： id 为：" + nationNum);
			return null;
		}
		List<int> customLock = ConfigManager.Instance.GetRandomContent (nationNum);
		int probility = ConfigConst.Instance.VideoLockProbality;
		int removeCount = Mathf.RoundToInt (configData.content.Length * probility * 0.01f);
		Debug.Log ("remove count ::" + removeCount);
		customLock.RemoveRange (0, removeCount);
		string s = "";
		foreach (var i in customLock) {
			s = s + i + ",";
		}
		Debug.Log ("current nation level:" + nationNum + "[" + s + "]");
		return customLock;
	}

	public void Privacypolicy()
	{
		Application.OpenURL("https://appmaker.example/privacy-policy.html");
	}

    public void ChangeRectTransformOffset()
    {
        // Keeps the current x offsets and replaces only y with the saved values.
        Vector2 currentOffsetMin = GameObject.Find("ObjectGroup").GetComponent<RectTransform>().offsetMin;
        Vector2 currentOffsetMax = GameObject.Find("ObjectGroup").GetComponent<RectTransform>().offsetMax;

        GameObject.Find("ObjectGroup").GetComponent<RectTransform>().offsetMin = new Vector2(currentOffsetMin.x, PlayerPrefs.GetFloat("ViewOffsetMinY"));
        GameObject.Find("ObjectGroup").GetComponent<RectTransform>().offsetMax = new Vector2(currentOffsetMax.x, PlayerPrefs.GetFloat("ViewOffsetMaxY"));
    }

	//执行检测评价方法
	private void JudgeAskRank()
	{
		// The rating panel opens at most twice: on return from level 7 with the flag at 0, then
		// from level 13 with the flag at 1. Each time it raises the flag so that step does not
		// repeat.
		int lv = PlayerPrefs.GetInt("RunningLv");//lv关卡号
		int f = PlayerPrefs.GetInt("AskRankFlag");//评价检测flag
		Debug.Log(lv + "   " + f);

		if (lv == 7 && f == 0)
		{
			//弹出评价
			inGame.ShowRankPanel();
			//更新评价检测flag
			PlayerPrefs.SetInt("AskRankFlag",1);
		}

		if (lv == 13 && f == 1)
		{
			//弹出评价
			inGame.ShowRankPanel();
			//更新评价检测flag
			PlayerPrefs.SetInt("AskRankFlag",2);
		}
	}

	//**新手引导部分，已引导状态，跳转**
	private IEnumerator JudgeTeach()
	{
		//已引导过
		if (PlayerPrefs.GetInt("TeachFlag") == 1)
		{
			AdSdk.Instance.SendEventAndLevel ("Home_Enter");
		}
		//未引导过
		else
		{
			// Until TeachFlag is 1, the screen moves to a tutorial scene: Teach plus the saved
			// TeachLevel, or Teach1 when none is saved. RunningLv is set to match.
			int lastTeachlv = PlayerPrefs.GetInt("TeachLevel");

			//未引导过利用teachlevel判断
			if (lastTeachlv > 0)
			{
				string nextTeach = "Teach" + lastTeachlv;

				PlayerPrefs.SetInt("RunningLv",lastTeachlv);

				SceneManager.LoadScene(nextTeach);
			}
			else
			{
				//未引導過，進入教學第一關
				SceneManager.LoadScene("Teach1");

				// LoadScene takes effect after the current frame, so setting RunningLv after the
				// call still happens before the tutorial scene starts.
				PlayerPrefs.SetInt("RunningLv",1);
			}
		}

		yield return null;
	}

	void OnDestroy()
	{
		if (AdSdk.Instance != null) {
			AdSdk.Instance.LoadedEvent -= this._onVideoLoaded;
		}
	}

	/// <summary>
	/// Filled by CheckingLevelsCompleted and read by _onVideoLoaded.
	/// </summary>
	List<Image> _videoLockImages = new List<Image>();
	
	public void UnlockBtnPressed() {
		inGame.ShowUnlockTip ();
	}
}
