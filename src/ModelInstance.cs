using UnityEngine;

public class ModelInstance : MonoBehaviour
{
    private int runningLv;
    private GameObject runningPrefabs;
    // Start is called before the first frame update
    void Start()
    {
        runningLv = PlayerPrefs.GetInt("RunningLv");

        // Level 7 loads Resources/prefabs/7, so prefab names must be level numbers; a missing one
        // gives null and Instantiate throws.
        runningPrefabs = Resources.Load<GameObject>("prefabs/" + runningLv.ToString());
        Instantiate(runningPrefabs);
        FindObjectOfType<InGame>().PanelFadeOut();
        FindObjectOfType<AudioControl>().ChangeJudgeMusic();
    }

    // Update is called once per frame
    void Update()
    {
    }
}
