/*
 * Tests the timed effects, the spawner and the pickups on the track through pm and gm. Effects
 * start when taken and end after effectTime, or after longerInvincibilityTime for invincibility
 * when gm.invincibilityTimeModifier is set, and Play ends them all. doublePoints doubles the rate
 * the score grows, playWithoutItems leaves only coins, and pickups change coins without going
 * below zero.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PowerupTests : GameTest
{
    [Fact]
    public void TimedEffectsStartAndEndAndANewGameEndsThemAll()
    {
        pm.PowerupTaken(PowerupTypes.slowmo);
        pm.PowerupTaken(PowerupTypes.shrink);
        pm.PowerupTaken(PowerupTypes.invincibility);
        Assert.True(pm.powerupSpeedModifier < 1f);
        Assert.True(player.transform.localScale.x < 1f);
        Assert.True(pm.invincibility);

        // The extra .1 s takes the run just past the moment the effects should end.
        Run(pm.effectTime + .1f);
        Assert.Equal(1f, pm.powerupSpeedModifier);
        Assert.Equal(Vector3.one, player.transform.localScale);
        Assert.False(pm.invincibility);

        gm.invincibilityTimeModifier = true;
        pm.PowerupTaken(PowerupTypes.invincibility);
        Run(pm.effectTime + .1f);
        Assert.True(pm.invincibility);
        // Both runs add up to longerInvincibilityTime + .1, so invincibility outlasts effectTime
        // and ends just after the longer time.
        Run(pm.longerInvincibilityTime - pm.effectTime);
        Assert.False(pm.invincibility);

        pm.PowerupTaken(PowerupTypes.slowmo);
        pm.PowerupTaken(PowerupTypes.shrink);
        pm.PowerupTaken(PowerupTypes.invincibility);
        pm.PowerupTaken(PowerupTypes.doublePoints);
        pm.tapsNeededToUnblock = 3;
        Play();
        Assert.Equal(1f, pm.powerupSpeedModifier);
        Assert.Equal(Vector3.one, player.transform.localScale);
        Assert.False(pm.invincibility);
        Assert.False(pm.doublePoints);
        Assert.Equal(0, pm.tapsNeededToUnblock);
    }

    [Fact]
    public void DoublePointsMakesTheScoreGrowTwiceAsFast()
    {
        Play();
        // Measuring starts at 1.5 s because the score stays at 0 through the first second, as
        // RunTests checks.
        Run(1.5f, safe: true);
        float start = gm.score;
        Run(1, safe: true);
        float normal = gm.score - start;

        pm.PowerupTaken(PowerupTypes.doublePoints);
        start = gm.score;
        Run(1, safe: true);
        Assert.InRange(gm.score - start, normal * 1.9f, normal * 2.1f);

        // One second of doublePoints has already passed, so this takes the run past its end before
        // the rate is measured again.
        Run(pm.effectTime, safe: true);
        start = gm.score;
        Run(1, safe: true);
        Assert.InRange(gm.score - start, normal * .95f, normal * 1.05f);
    }

    [Fact]
    public void OnlyCoinsAppearWhilePlayingWithoutItems()
    {
        // Thirty draws are taken so that, by chance, both kinds turn up.
        var spawned = Enumerable.Range(0, 30).Select(i => pm.SpawnPowerupOrCoin(Vector3.zero)).ToArray();
        Assert.Contains(spawned, pickup => pickup.CompareTag("Powerup"));
        Assert.Contains(spawned, pickup => pickup.CompareTag("Coin"));

        gm.playWithoutItems = true;
        Assert.All(Enumerable.Range(0, 30), i => Assert.True(pm.SpawnPowerupOrCoin(Vector3.zero).CompareTag("Coin")));
    }

    [Fact]
    public void PickupsOnTheTrackPayCoinsNeverBelowZeroAndStartTheirEffect()
    {
        gm.chanceOfPowerupOnStraight = 0;
        gm.chanceOfPowerupSection = 0;
        Play();
        // Placed from y 9 down to 5, below the player's start at y 10, so they are met in this
        // order and the first minusCoins comes while the run has no coins.
        GameObject firstMinus = Place(pm.powerups[(int)PowerupTypes.minusCoins], 9);
        GameObject coin = Place(pm.coin, 8);
        Place(pm.powerups[(int)PowerupTypes.plusCoins], 7);
        Place(pm.powerups[(int)PowerupTypes.minusCoins], 6);
        Place(pm.powerups[(int)PowerupTypes.slowmo], 5);

        Run(5, () => player.transform.position.y < 4.8f);
        Assert.True(pm.powerupSpeedModifier < 1f);
        Assert.Equal(0f, coin.GetComponent<SpriteRenderer>().color.a);
        Assert.Equal(0f, firstMinus.GetComponent<SpriteRenderer>().color.a);
        Run(3);
        Assert.Equal(20, gm.currentCoins);
    }

    static GameObject Place(GameObject prefab, float y) => Object.Instantiate(prefab, new Vector3(0, y, 0), Quaternion.identity);
}
