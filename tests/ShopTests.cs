/*
 * Drives shop and progress behaviour through public calls, then checks coins, colours, analytics
 * events and scene objects. Each test starts from the state GameTest prepares and sets the coin
 * balance directly. Run or Engine.Step lets timed effects finish before the asserts. Restart shows
 * what is kept between runs. Waits such as 1.2 or 1.1 seconds give colour changes time to settle
 * before the next step.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Xunit;

public class ShopTests : GameTest
{
    static Color ColorOf(GameObject button) => button.GetComponent<Image>().color;

    [Fact]
    public void ColoursArePickedBoughtRefusedOrShakenAndTheLastOneCycles()
    {
        gm.TotalCoins = 250;
        // Child 0 of the colour-2 button must move off its rest position when a purchase is
        // refused, and return to zero once the refusal has played out.
        Transform locked = gm.backgrounds[2].transform.GetChild(0);
        gm.SetBackgroundColor(2);
        Engine.Step(1f / 60f);
        Assert.NotEqual(Vector3.zero, locked.localPosition);
        Assert.Equal(250, gm.TotalCoins);

        // Buying colour 1 takes the balance from 250 to 50, so it costs 200. The camera background
        // only takes the button's colour after Run.
        gm.SetBackgroundColor(1);
        Assert.Equal(50, gm.TotalCoins);
        Assert.Equal("Background1", AnalyticsEvent.sent.Last(e => e.name == "Buying").data["item_name"]);
        Run(1.2f);
        Assert.Equal(ColorOf(gm.backgrounds[1]), Camera.main.backgroundColor);
        Assert.Equal(Vector3.zero, locked.localPosition);

        // At 50 coins line colour 1 is refused. The coin text turns red, is white again after one
        // second, and the line keeps colour 0.
        gm.SetLineColor(1);
        Assert.Equal(50, gm.TotalCoins);
        Assert.Equal(Color.red, gm.coinsTextObject.GetComponent<Text>().color);
        Run(1);
        Assert.Equal(Color.white, gm.coinsTextObject.GetComponent<Text>().color);
        Assert.Equal(ColorOf(gm.lineColors[0]), gm.lineMaterial.color);

        // Switching back to colour 0 is asserted straight away, with no Run in between.
        gm.SetBackgroundColor(0);
        Assert.Equal(ColorOf(gm.backgrounds[0]), Camera.main.backgroundColor);

        // The loop must end on a zero balance, so 11300 is exactly the combined price of line and
        // player colours 1 to 5. Run(1.1f) lets each purchase settle before the next one.
        gm.TotalCoins = 6200 + 5100;
        for (int i = 1; i <= 5; i++)
        {
            gm.SetLineColor(i);
            gm.SetPlayerColor(i);
            Run(1.1f);
        }
        Assert.Equal(0, gm.TotalCoins);
        // Line colour 5 keeps changing over time, so two samples taken half a second apart must
        // differ.
        Color cycling = gm.lineMaterial.color;
        Run(.5f);
        Assert.NotEqual(cycling, gm.lineMaterial.color);

        // Picking the cycling colour again, then a plain one, leaves no cycle running.
        gm.SetLineColor(5);
        gm.SetPlayerColor(5);
        gm.SetLineColor(0);
        gm.SetPlayerColor(0);
        Run(.5f);
        Assert.Equal(ColorOf(gm.lineColors[0]), gm.lineMaterial.color);
        Assert.Equal(ColorOf(gm.playerColors[0]), player.GetComponent<MeshRenderer>().sharedMaterial.color);
    }

    [Fact]
    public void OneRunItemsCostTheirPriceAndShowTheirIconsInTheNextRun()
    {
        // Taking 290 minus the five single items leaves 60, and the two extra lives then use up
        // that 60.
        gm.TotalCoins = 290;
        gm.DoubleCoinsOnEnd();
        gm.PlayWithoutItems();
        gm.TripleCloseCall();
        gm.SlowDownAfter();
        gm.Invincibility();
        Assert.Equal(60, gm.TotalCoins);
        gm.AnotherLife();
        gm.AnotherLife();
        Assert.Equal(0, gm.TotalCoins);
        Assert.Equal(6, AnalyticsEvent.sent.Count(e => e.name == "Buying"));

        // Items bought before the restart show at full alpha once the next run starts. Child 1 of
        // the double-coins customisation entry must then be inactive.
        Restart();
        Play();
        GameObject[] icons = { gm.doubleCoinsGameplayObject, gm.playWithoutItemsGameplayObject, gm.tripleCloseCallGameplayObject, gm.slowDownAfterGameplayObject, gm.invincibilityGameplayObject, gm.anotherLifeGameplayObject };
        Assert.All(icons, icon => Assert.Equal(1f, icon.GetComponent<CanvasGroup>().alpha));
        Assert.False(gm.doubleCoinsInCustomization.transform.GetChild(1).gameObject.activeSelf);
    }

    [Fact]
    public void ProgressIsSavedLoadedAndReset()
    {
        // Player colour 1 takes 200 of the 300 coins. Run(1.2f) lets the change finish, so Restart
        // reloads 100 coins, the highscore and the chosen colour.
        gm.TotalCoins = 300;
        gm.Highscore = 700;
        gm.SetPlayerColor(1);
        Run(1.2f);
        Restart();
        Assert.Equal(100, gm.TotalCoins);
        Assert.Equal(700, gm.Highscore);
        Assert.Equal(ColorOf(gm.playerColors[1]), player.GetComponent<MeshRenderer>().sharedMaterial.color);

        // After ResetGameProgress and a restart, coins and highscore are 0 and the player is back
        // on colour 0. Child 1 of the colour-1 button is active again.
        gm.ResetGameProgress();
        Restart();
        Assert.Equal(0, gm.TotalCoins);
        Assert.Equal(0, gm.Highscore);
        Assert.Equal(ColorOf(gm.playerColors[0]), player.GetComponent<MeshRenderer>().sharedMaterial.color);
        Assert.True(gm.playerColors[1].transform.GetChild(1).gameObject.activeSelf);
    }

    [Fact]
    public void TheBloomSettingIsAppliedAtLaunchAndSurvivesARestart()
    {
        // Bloom starts enabled, and BloomSetupStart(false) hides its object at once. After
        // Restart, gm.bloom still reads false and the object stays hidden.
        Assert.True(pm.bloomObject.activeSelf);
        pm.BloomSetupStart(false);
        Assert.False(pm.bloomObject.activeSelf);
        gm.SetBackgroundColor(0);
        Restart();
        Assert.False(gm.bloom);
        Assert.False(pm.bloomObject.activeSelf);
    }

    [Fact]
    public void KeepMeInTheCornerStaysAtTheViewsCentreMirroredWhileTheCameraIsFlipped()
    {
        // The corner object sits 2 units along z from the camera, within 0.05. Its y scale turns
        // negative within 0.05 s of setting mirrorFlipCameraBool, and is positive again one frame
        // after the flag is cleared.
        Transform corner = scene.corner.transform;
        Assert.True(Vector3.Distance(Camera.main.transform.position + new Vector3(0, 0, 2), corner.position) < .05f);
        Assert.True(corner.localScale.y > 0);
        gm.mirrorFlipCameraBool = true;
        Run(.05f);
        Assert.True(corner.localScale.y < 0);
        gm.mirrorFlipCameraBool = false;
        Engine.Step(1f / 60f);
        Assert.True(corner.localScale.y > 0);
    }
}
