using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>What a player does to the game, through the stand-in loop.</summary>
static class Play
{
    /// <summary>A fresh install started at LevelSelection, run until the grid is built.</summary>
    public static void Start(bool teachDone = true)
    {
        GameSetup.Boot();
        if (teachDone)
        {
            PlayerPrefs.SetInt("TeachFlag", 1);
        }
        SceneManager.LoadScene("LevelSelection");
        EngineLoop.Run(2f);
    }

    public static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>The events sent to the host's logEvent, in order.</summary>
    public static List<string> Events =>
        AndroidHost.Current.Calls.Where(c => c.Method == "logEvent").Select(c => (string)c.Args[0]).ToList();

    public static List<object[]> HostCalls(string method) =>
        AndroidHost.Current.Calls.Where(c => c.Method == method).Select(c => c.Args).ToList();

    public static float Alpha(string name) => GameObject.Find(name).GetComponent<CanvasGroup>().alpha;

    /// <summary>Taps a level button the way the EventSystem does: select it, then click.</summary>
    public static void TapLevel(int level)
    {
        GameObject button = GameObject.Find(level.ToString());
        EventSystem.current.SetSelectedGameObject(button);
        button.GetComponent<Button>().onClick.Invoke();
    }

    public static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
}
