using UnityEngine;
using UnityEngine.UI;

public class TestAdManager : MonoBehaviour
{
    #region Full
    [SerializeField]
    private GameObject _testFullAd;
    /// <summary>
    /// chanceName is ignored. The fake ad stays up until CloseFullAd runs.
    /// </summary>
    public void TestShowFullAd(string chanceName)
    {
        _testFullAd.SetActive(true);
    }

    public void CloseFullAd()
    {
        _testFullAd.SetActive(false);
        // Fires the stored full-ad callback by name, the same way the host does.
        AdSdk.Instance.gameObject.SendMessage("DoCallBack","");
    }
    #endregion

    #region 视频广告
    [SerializeField]
    private TestVideoAd _testVideAd;
    public void TestShowVideoAd()
    {
        _testVideAd.StartPlay();
    }
    #endregion
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Rolls a fresh random result on every call.
    /// </summary>
    public bool IsVideoReady(){
        return this._testVideAd.IsVideoReady();
    }
}
