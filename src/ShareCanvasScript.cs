using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Share, TeachShare and Restart pages: shows the running level's entry of Resources/InputData
/// (level N at index N-1) and fades the page in; on TeachShare it starts the share hint.
/// </summary>
public class ShareCanvasScript : MonoBehaviour
{
    private InputDescription description;

    void Start()
    {
        int runningLv = PlayerPrefs.GetInt("RunningLv");
        TextAsset asset = Resources.Load<TextAsset>("InputData");
        description = JsonUtility.FromJson<InputData>(asset.text).descriptions[runningLv - 1];

        GameObject.Find("Name").GetComponent<Text>().text = description.name;
        GameObject.Find("Description").GetComponent<Text>().text = description.description;

        InGame inGame = FindObjectOfType<InGame>();
        inGame.PanelFadeOut();
        FindObjectOfType<AudioControl>().ChangeJudgeMusic();

        // TeachShare (the page with the teach hint) points at the share button after a second.
        if (GameObject.Find("TeachPanel"))
        {
            inGame.StartCoroutine("MaskEnable");
        }
    }

    // 打开当前关卡的wiki页面
    public void DescriptionMore()
    {
        Application.OpenURL(description.url);
    }
}
