/*
 * Runs whole games through Play, Run, Tap and Engine.Step and checks the rules as seen from
 * outside. These cover a first second with no score or movement, score and speed growth and their
 * higher band, and taps switching junctions. They also cover close calls, wrong branches survived
 * with invincibility or anotherLife, the slowDownAfter item and pausing. The last test covers the
 * end of a run with its saving, leaderboard report and analytics event.
 */
using System.IO;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.EventSystems;
using Xunit;

public class RunTests : GameTest
{
    [Fact]
    public void AfterAGraceSecondScoreAndSpeedGrowFasterInHigherBandsAndRunsGetShorter()
    {
        Play();
        // Still inside the first second: there is no score yet and the player has not left (0, 10,
        // 0).
        Run(.9f);
        Assert.Equal(GameManager.State.AdventureMode, gm.CurrentState);
        Assert.Equal(0f, gm.score);
        Assert.Equal(new Vector3(0, 10, 0), player.transform.position);

        Run(.2f, safe: true);
        float score = gm.score, speed = player.speed;
        Run(1, safe: true);
        // After the grace second, one second adds about 20 to the score and 0.1 to 0.12 to the
        // speed.
        Assert.InRange(gm.score - score, 19.5f, 20.5f);
        Assert.InRange(player.speed - speed, .1f, .12f);
        Assert.True(player.transform.position.y < 6);

        gm.score = 2100;
        player.speed = 9.5f;
        Run(1, safe: true);
        // From a score of 2100 the score grows by about 35 a second, while a speed of 9.5 no
        // longer rises.
        Assert.InRange(gm.score - 2100, 34.5f, 35.5f);
        Assert.Equal(9.5f, player.speed);
        Assert.Equal(4, LineSpawner.Instance.maxNumOfStraightInARow);
    }

    [Fact]
    public void ATapSwitchesEveryPartButTheCurrentOneUnlessBlockedOrOverTheUI()
    {
        Play();
        // Stops once the first part is a Switch and the player has gone below its y, so that part
        // is the current one.
        Run(20, () => Parts[0].CompareTag("Switch") && player.transform.position.y < Parts[0].transform.position.y, safe: true);
        LinePart current = Parts[0];
        LinePart[] junctions = LineSpawner.Instance.transform.Cast<Transform>().Select(part => part.GetComponent<LinePart>()).Where(part => part.gameObject.activeSelf && part.active).ToArray();
        var ends = junctions.ToDictionary(part => part, End);

        Tap();
        Assert.Equal(ends[current], End(current));
        // A switched part's end is mirrored about the part's x: expected x = 2·part.x − end.x, so
        // an end at 1.5 on a part at 0 moves to −1.5.
        Assert.All(junctions.Where(part => part != current), part => Assert.Equal(ends[part].x - 2 * (ends[part].x - part.transform.position.x), End(part).x));

        // The ends are taken here, before the blocked tap, so the last check shows that neither
        // the blocked tap nor the tap over the UI moved an end.
        ends = junctions.ToDictionary(part => part, End);
        pm.tapsNeededToUnblock = 1;
        Engine.Step(1f / 60f);
        Assert.True(current.activeAnimation.transform.GetChild(0).gameObject.activeSelf);
        Tap();
        Assert.Equal(0, pm.tapsNeededToUnblock);
        Assert.False(current.activeAnimation.transform.GetChild(0).gameObject.activeSelf);

        EventSystem.current.currentSelectedGameObject = gm.backgrounds[0];
        Tap();
        Assert.All(junctions, part => Assert.Equal(ends[part], End(part)));
    }

    [Theory]
    [InlineData(false, 2)]
    [InlineData(true, 8)]
    public void ATapJustBeforeAJunctionFreezesTimeShowsTheEffectAndPaysCoins(bool tripleCloseCall, int coins)
    {
        gm.chanceOfPowerupOnStraight = 0;
        gm.chanceOfPowerupSection = 0;
        gm.tripleCloseCall = tripleCloseCall;
        Play();
        Run(20, () => IsJunction(Parts[1]) && Mathf.Abs(player.transform.position.y - Parts[1].transform.position.y) < .1f, safe: true);
        Tap();
        // A tap within .1 of a junction's y freezes time completely and puts the close-call
        // particles on the player.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(gm.closeCallParticles.GetComponent<ParticleSystem>().isPlaying);
        Assert.True(Vector3.Distance(player.transform.position, gm.closeCallParticles.transform.position) < .1f);

        Run(.35f, safe: true);
        Assert.Equal(1f, Time.timeScale);
        Run(2, safe: true);
        Assert.Equal(coins, gm.currentCoins);
    }

    [Fact]
    public void AWrongBranchIsSurvivedWithInvincibilityThenAnotherLifeElseTheRunEnds()
    {
        gm.anotherLife = true;
        Play();
        OpenJunctions();
        LinePart junction = NextSwitch();
        junction.SwitchMe();
        pm.invincibility = true;
        // Invincibility carries the player 3.5 below the switched junction while the run goes on
        // and anotherLife stays unused.
        Run(20, () => player.transform.position.y < junction.transform.position.y - 3.5f);
        Assert.Equal(GameManager.State.AdventureMode, gm.CurrentState);
        Assert.False(DeadEnd(junction));
        Assert.True(gm.anotherLife);

        pm.invincibility = false;
        OpenJunctions();
        junction = NextSwitch();
        junction.SwitchMe();
        Run(20, () => player.transform.position.y < junction.transform.position.y - 2.9f);
        // A speed raised to 8 just past the junction ends between 6 and 6.05 once anotherLife has
        // been spent.
        player.speed = 8;
        Run(20, () => player.transform.position.y < junction.transform.position.y - 3.5f);
        Assert.Equal(GameManager.State.AdventureMode, gm.CurrentState);
        Assert.False(gm.anotherLife);
        Assert.InRange(player.speed, 6f, 6.05f);

        OpenJunctions();
        NextSwitch().SwitchMe();
        // With neither invincibility nor anotherLife left, the third wrong branch ends the run.
        Run(20, () => gm.CurrentState == GameManager.State.GameOver);
        Assert.Equal(GameManager.State.GameOver, gm.CurrentState);
    }

    [Fact]
    public void SlowDownAfterTakesSpeedOncePast2500()
    {
        gm.slowDownAfter = true;
        Play();
        Assert.Equal(1f, gm.slowDownAfterGameplayObject.GetComponent<CanvasGroup>().alpha);
        Run(1.1f, safe: true);
        gm.score = 2499;
        player.speed = 5;
        // Stops as soon as slowDownAfter clears once the score passes 2500; the speed then drops
        // by 1, from 5 to 4, and only once.
        Run(.2f, () => !gm.slowDownAfter, safe: true);
        Assert.Equal(4f, player.speed);
        Assert.False(gm.slowDownAfter);

        player.speed = 8;
        Run(1, safe: true);
        Assert.True(player.speed > 8);
        Assert.Equal(0f, gm.slowDownAfterGameplayObject.GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void WhilePausedThePlayerScoreAndPlayTimeStandStill()
    {
        Play();
        Run(2, safe: true);
        gm.gamePaused = true;
        Vector3 position = player.transform.position;
        float score = gm.score, played = player.timePlayedTimer;
        Run(1, safe: true);
        // While paused for a second, nothing moves, scores or counts played time; half a second
        // after unpausing, the player moves down again.
        Assert.Equal(position, player.transform.position);
        Assert.Equal(score, gm.score);
        Assert.Equal(played, player.timePlayedTimer);

        gm.gamePaused = false;
        Run(.5f, safe: true);
        Assert.True(player.transform.position.y < position.y);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ARunEndsAtADeadEndAndIsScoredSavedAndReported(bool doubleCoins)
    {
        gm.chanceOfPowerupOnStraight = 0;
        gm.chanceOfPowerupSection = 0;
        if (doubleCoins)
        {
            gm.TotalCoins = 90;
            // The final total is score / 100 × 2 and does not include the 90 set here.
            gm.DoubleCoinsOnEnd();
        }
        gm.Highscore = 500;
        Play();
        Run(1.2f);
        gm.score = 1000;
        // One frame with a score of 1000, over the Highscore of 500, shows the new high score
        // text.
        Engine.Step(1f / 60f);
        Assert.True(gm.newHighScoreText.activeSelf);
        OpenJunctions();
        NextSwitch().SwitchMe();

        Run(20, () => gm.CurrentState == GameManager.State.GameOver);
        Run(8);
        Assert.Null(player);
        Assert.False(gm.newHighScoreText.activeSelf);
        int score = (int)gm.score;
        // Coins are whole hundreds of the score: 1234 gives 12, or 24 with double coins.
        int coins = score / 100 * (doubleCoins ? 2 : 1);
        Assert.Equal(score, gm.Highscore);
        Assert.Equal(coins, gm.TotalCoins);
        Assert.True(gm.totalTimePlayed >= 5);
        // PlayGamesPlatform keeps each board's best score, and one run was reported, so it equals
        // the run's score.
        Assert.Equal(score, PlayGamesPlatform.Instance.BestScore("LEADERBOARD_ID_PLACEHOLDER"));
        Assert.Equal(score, AnalyticsEvent.sent.Single(e => e.name == "GameEnd").data["highscore"]);
        Assert.Equal(0f, gm.doubleCoinsGameplayObject.GetComponent<CanvasGroup>().alpha);

        Restart();
        Assert.Equal(score, gm.Highscore);
        Assert.Equal(coins, gm.TotalCoins);
    }
}
