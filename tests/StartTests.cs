/*
 * Starts the game and checks LevelSelection: the Home_Enter event is sent, level 1's cell shows
 * its image child instead of its text, lock images appear on levels 5 to 24 only, and the fade
 * panel is fully transparent.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartTests
{
    [Fact]
    public void LevelSelectionBuildsTheGridOnceTheStartObjectHasLoaded()
    {
        Play.Start();

        Assert.Equal("LevelSelection", Play.Scene);
        Assert.Contains("Home_Enter", Play.Events);
        Transform level1 = GameObject.Find("1").transform;
        Assert.True(level1.GetChild(1).GetComponent<Image>().enabled);
        Assert.False(level1.GetChild(0).GetComponent<Text>().enabled);
        for (int level = 2; level <= 24; level++)
        {
            bool locked = GameObject.Find(level.ToString()).transform.GetChild(2).GetComponent<Image>().enabled;
            Assert.Equal(level > 4, locked);
        }
        Assert.Equal(0f, Play.Alpha("FadePanel"));
    }
}
