/*
 * Spawns either a coin or a random powerup at a given point. Each timed effect runs as a coroutine
 * that switches the effect on, waits, then switches it off again. The effects live in public
 * fields that other code reads, and Update adds a second copy of any score gained while
 * doublePoints is on. Instance is set in Awake, so other code can use it only after this object
 * wakes.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Spawns coins and powerups on the track and runs the timed powerup effects.
/// </summary>
public class PowerupManager : MonoBehaviour
{
    public static PowerupManager Instance;

    public GameObject coin;
    // One prefab per PowerupTypes value.
    public GameObject[] powerups;
    public GameObject bloomObject;

    public float effectTime = 5f;
    public float longerInvincibilityTime = 10f;
    public float slowmoSpeedModifier = .6f;
    public float shrinkScale = .5f;

    public int tapsNeededToUnblock;
    public bool invincibility;
    public float powerupSpeedModifier = 1f;
    public bool doublePoints;

    float lastScore;
    /// <summary>
    /// One slot per timed effect, indexed by PowerupTypes values 0 to 3.
    /// </summary>
    Coroutine[] effects = new Coroutine[4];

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        // Adds the score gained in play since the last frame once more.
        if (doublePoints && GameManager.Instance.CurrentState == GameManager.State.AdventureMode)
        {
            // Example: with lastScore 100 and score 103, 3 is added to make 106. lastScore then
            // becomes 106, so the added points are not doubled again.
            GameManager.Instance.score += GameManager.Instance.score - lastScore;
        }

        lastScore = GameManager.Instance.score;
    }

    public GameObject SpawnPowerupOrCoin(Vector3 position)
    {
        GameObject prefab = coin;

        // A coin is as likely as any one powerup.
        if (!GameManager.Instance.playWithoutItems)
        {
            // With six powerups, pick runs from 0 to 6 and a pick of 6 leaves the coin, so each
            // outcome has a one in seven chance.
            int pick = Random.Range(0, powerups.Length + 1);

            if (pick < powerups.Length)
            {
                prefab = powerups[pick];
            }
        }

        return Instantiate(prefab, position, Quaternion.identity);
    }

    public void PowerupTaken(PowerupTypes type)
    {
        // plusCoins and minusCoins only add coins, which PlayerMovement animates.
        if ((int)type >= effects.Length)
        {
            return;
        }

        // Taking the same powerup again starts its time anew.
        if (effects[(int)type] != null)
        {
            StopCoroutine(effects[(int)type]);
        }

        effects[(int)type] = StartCoroutine(EffectCoroutine(type));
    }

    IEnumerator EffectCoroutine(PowerupTypes type)
    {
        SetEffect(type, true);

        float time = effectTime;

        if (type == PowerupTypes.invincibility && GameManager.Instance.invincibilityTimeModifier)
        {
            time = longerInvincibilityTime;
        }

        yield return new WaitForSeconds(time);

        SetEffect(type, false);
        // The slot is cleared when the effect ends, so a later PowerupTaken has nothing to stop.
        effects[(int)type] = null;
    }

    void SetEffect(PowerupTypes type, bool on)
    {
        switch (type)
        {
            case PowerupTypes.invincibility:
                invincibility = on;
                break;

            case PowerupTypes.doublePoints:
                doublePoints = on;
                // Restarting from the current score keeps points earned before the effect from
                // being doubled.
                lastScore = GameManager.Instance.score;
                break;

            case PowerupTypes.shrink:
                PlayerMovement player = FindObjectOfType<PlayerMovement>();

                // If no player is found, shrink changes nothing.
                if (player)
                {
                    player.transform.localScale = on ? Vector3.one * shrinkScale : Vector3.one;
                }
                break;

            case PowerupTypes.slowmo:
                powerupSpeedModifier = on ? slowmoSpeedModifier : 1f;
                break;
        }
    }

    public void ResetAllPowerups()
    {
        for (int i = 0; i < effects.Length; i++)
        {
            if (effects[i] != null)
            {
                StopCoroutine(effects[i]);
                effects[i] = null;
            }

            // Every timed effect is switched off, running or not, so all flags return to their
            // defaults.
            SetEffect((PowerupTypes)i, false);
        }

        tapsNeededToUnblock = 0;
    }

    public void BloomSetupStart(bool on)
    {
        bloomObject.SetActive(on);
        GameManager.Instance.bloom = on;
    }
}
