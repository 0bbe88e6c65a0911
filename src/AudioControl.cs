/*
 * Keeps one background-music player alive across scenes and chooses the track for the current
 * nation. Awake destroys any later duplicate and keeps the first through scene loads. CanvasScript
 * calls ChangeJudgeMusic after a scene starts, and AudioInit forces a track. Tracks load from
 * Resources at prefabs/lv plus the nation number, which is derived from the RunningLv preference.
 * Each change fades in over 0.3 seconds in a coroutine that shares audioSource with the fade-out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AudioControl: MonoBehaviour
{
    //关卡bgm
    public AudioClip[] musicClip;
    
    //国家数，运行关卡数
    private int nationNum,runningLv;

    //背景音
    private AudioSource audioSource;

    //单例对象
    public static AudioControl instance;

    void Awake()
    {
        //单例初始化
        if(instance)
        {
            // The duplicate is destroyed at once and returns before it can overwrite instance.
            DestroyImmediate(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        instance = this;
    }

    //判断是否需要变更音乐。不需要变更则继续播放
    public void ChangeJudgeMusic()
    {
        string currentScene = SceneManager.GetActiveScene().name;

        // Fetched again on each call because this method can run before AudioInit has set
        // audioSource.
        audioSource = transform.GetComponent<AudioSource>();

        // Menu scenes fade out and clear the clip, and only when a clip is set. A later level
        // scene then finds a mismatch and starts its track fresh.
        if (currentScene == "Start" || currentScene == "LevelSelection")
        {
            if (audioSource.clip)
            {   
                AudioFadeOut();
            }
            return;
        }

        // Share scenes keep whatever is already playing.
        if (currentScene == "Share" || currentScene == "TeachShare")
        {
            return;
        }

        runningLv = PlayerPrefs.GetInt("RunningLv");
        nationNum = getNationNum();

        // When the clip already matches this nation's asset, the music keeps playing without a
        // restart.
        if (audioSource.clip != Resources.Load<AudioClip>("prefabs/lv" + nationNum))
        {
            changeNationMusic();
        }   
    }

    //初始化音频源
    public void AudioInit()
    {
        runningLv = PlayerPrefs.GetInt("RunningLv");
        audioSource = transform.GetComponent<AudioSource>();
        nationNum = getNationNum();
        changeNationMusic();            
    }

    //根据运行关卡数，计算当前移动到哪一关。小于5为第1个国家，从第5关开始，相隔10关算为第2国家
    private int getNationNum()
    {
        int result = 0;
        if (runningLv <= 4)
        {
            result = 0;
        }
        else 
        {
            // Levels up to 4 map to nation 0. From level 5 on, each block of ten levels is one
            // nation: 5-14 give 1, 15-24 give 2, e.g. 23 gives (23-5)/10+1 = 2.
            result = (runningLv - 5) / 10 + 1;
        }
        
        return result;
    }

    //更换关卡bgm
    private void changeNationMusic()
    {
        audioSource.clip = Resources.Load<AudioClip>("prefabs/lv"+ nationNum);
        audioSource.volume = 0f;
        StartCoroutine(FadeIn(0.3f));  
    }


    //渐入
    public void AudioFadeIn()
    {
        StartCoroutine(FadeIn(0.3f));
    }

    //渐出
    public void AudioFadeOut()
    {
        StartCoroutine(FadeOut(0.3f));
    }


    //渐出实现
    IEnumerator FadeOut(float FadeTime)
    {
        float startVolume = audioSource.volume;

        while (audioSource.volume > 0)
        {
            // Lowers the volume by the starting level spread over FadeTime. From 1 over 0.3 s at
            // 60 fps that is about 0.056 per frame; a start of 0 skips the loop.
            audioSource.volume -= startVolume * Time.deltaTime / FadeTime;

            yield return null;
        }
        // Clearing the clip makes the next ChangeJudgeMusic see a mismatch and reload the track.
        audioSource.Stop();
        audioSource.clip = null;
    }

    //渐入实现
    IEnumerator FadeIn(float FadeTime)
    {
        float startVolume = 1;

        audioSource.volume = 0f;
        audioSource.Play();

        while (audioSource.volume < 1.0f)
        {
            // Rises linearly and reaches 1 in about FadeTime seconds. The last step can overshoot,
            // so the volume is then set to exactly 1.
            audioSource.volume += startVolume * Time.deltaTime / FadeTime;

            yield return null;
        }

        audioSource.volume = 1f;
    }
}
