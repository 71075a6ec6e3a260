/*
 * Checks a first launch and later reloads. On start the game is saved, sits in the Menu state, is
 * signed in and takes its camera and line colors from the first background and line-color entries.
 * Five seconds of the menu demo move the player below y 7 with no Rotator and no dead end. Coins
 * that are set and saved survive a restart.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LaunchTests : GameTest
{
    [Fact]
    public void FirstStartSavesAndShowsTheMenuDemoTrackThenTheNextStartLoads()
    {
        Assert.True(File.Exists(Path.Combine(saveDir, "playerData.dat")));
        Assert.Equal(GameManager.State.Menu, gm.CurrentState);
        // Authenticate sets authenticated only once PlayGamesPlatform.Activate has run, so startup
        // must have activated it.
        Assert.True(Social.localUser.authenticated);
        Assert.Equal(gm.backgrounds[0].GetComponent<Image>().color, Camera.main.backgroundColor);
        Assert.Equal(gm.lineColors[0].GetComponent<Image>().color, gm.lineMaterial.color);
        Assert.False(gm.backgrounds[1].transform.GetChild(0).gameObject.activeSelf);
        Assert.True(gm.backgrounds[1].transform.GetChild(1).gameObject.activeSelf);
        Assert.True(gm.backgrounds[2].transform.GetChild(0).gameObject.activeSelf);

        Run(5);
        Assert.True(player.transform.position.y < 7);
        Assert.Null(Object.FindObjectOfType<Rotator>());
        Assert.All(Parts, part => Assert.False(DeadEnd(part)));

        gm.TotalCoins = 500;
        gm.SaveGame();
        Restart();
        Assert.Equal(500, gm.TotalCoins);

        // An unreadable save file counts as none: the game starts anew and saves over it.
        File.WriteAllText(Path.Combine(saveDir, "playerData.dat"), "not a save file");
        Restart();
        Assert.Equal(GameManager.State.Menu, gm.CurrentState);
        Assert.Equal(0, gm.TotalCoins);
        Assert.NotNull(player);
        gm.TotalCoins = 40;
        gm.SaveGame();
        Restart();
        Assert.Equal(40, gm.TotalCoins);
    }
}
