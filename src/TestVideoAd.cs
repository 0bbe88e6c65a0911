/*
 * Simulates a rewarded video in the editor. StartPlay resets and shows the panel. Update advances
 * _playTime while _startMark is set, drives the slider and the seconds label, and clears the flag
 * once _videoTime is reached. Quitting early opens a window that pauses the timer: OnGoOn resumes,
 * and OnDiscard hides the panel. Only OnPlayEnd sends DoVideoCallBack, so only a completed view
 * runs AdSdk's reward callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestVideoAd : MonoBehaviour
{
    private bool _startMark;

    [SerializeField]
    private GameObject _myObj;

    [SerializeField]
    private Text _timeText;

    [SerializeField]
    private float _videoTime = 15f;

    [SerializeField]
    private int _loadProbility;

    public int LoadProbility{
        get{
            return this._loadProbility;
        }
    }

    [SerializeField]
    private GameObject _terminateWindow;

    [SerializeField]
    private Slider _slider;

    private float _playTime;
    private void _show()
    {
        _myObj.SetActive(true);
    }

    private void _hide(){
        _myObj.SetActive(false);
    }
    public void StartPlay(){
        this._playTime = 0;
        // Shows 0 seconds before the first Update runs.
        this._timeText.text = this._playTime+"秒";
        _slider.value = 0;
        this._startMark = true;
        this._show();
    }

    /// <summary>
    /// 正常播放完
    /// </summary>
    public void OnPlayEnd()
    {
        AdSdk.Instance.SendMessage("DoVideoCallBack","");
        this._hide();
    }
    /// <summary>
    /// 中途退出
    /// </summary>
    public void OnPlayTermanite(){
        // A quit with _playTime at or below _videoTime counts as early and pauses. Once the timer
        // has passed the end, a quit counts as a full view and grants the reward.
        if (this._playTime <= this._videoTime) {
            this._terminateWindow.SetActive (true);
            this._startMark = false;
        }
        else {
            this.OnPlayEnd ();
        }      
    }
    /// <summary>
    /// 在中途退出窗口选择继续
    /// </summary>
    public void OnGoOn(){
        this._terminateWindow.SetActive(false);
        this._startMark = true;
    }
    /// <summary>
    /// 中途退出窗口选择放弃
    /// </summary>
    public void OnDiscard(){
        // Closes without DoVideoCallBack, so AdSdk's stored video callback does not run.
        this._terminateWindow.SetActive (false);
        this._hide ();
    }
    // Update is called once per frame
    void Update()
    {
        if (this._startMark) {
            this._playTime = this._playTime + Time.deltaTime;
            // The slider gets the played fraction, e.g. 7.5 of 15 s gives 0.5; the label rounds to
            // whole seconds.
            float percent = this._playTime / this._videoTime;
            this._slider.value = percent;
            this._timeText.text = Mathf.RoundToInt(this._playTime)+"秒";
            if (this._playTime >= this._videoTime) {
                // Only stops the timer; the reward still waits for OnPlayEnd.
                this._startMark = false;
            }
        }
    }

    /// <summary>
    /// 强制退出
    /// </summary>
    public void OnForceStop(){

    }

    public bool IsVideoReady(){
        // The integer Random.Range excludes its max, so it gives 0 to 99: a probability of 0 never
        // passes and 100 always does.
        if (Random.Range (0, 100) < this._loadProbility) {
            return true;
        }
        return false;
    }
}
