using UnityEngine;

/// <summary>
/// Pooled track segment. Switching flips the active line's end point horizontally and plays the
/// matching animation.
/// </summary>
public class LinePart : MonoBehaviour, IPooledObject
{
    public TypeOfLine type;
    public Transform[] powerupPositions;

    bool switched = false;
    public LineRenderer active;
    public Animator activeAnimation;

    GameObject currentPowerupOrCoin;
    GameObject currentPowerupOrCoin2;

    /// <summary>
    /// Relies on children tagged "Active" and "ActiveAnimation"; without them active or
    /// activeAnimation stays null.
    /// </summary>
    void Awake()
    {
        foreach (Transform child in transform)
        {
            if(child.CompareTag("Active"))
            {
                active = child.GetComponent<LineRenderer>();
            }
            else if(child.CompareTag("ActiveAnimation"))
            {
                activeAnimation = child.GetComponent<Animator>();
            }
        }
    }

    // Hides the extra triangle sprite thingie depending if the amount of taps required to unlock is odd. When this thingie is there it indicates that you need to switch the part to unlock it.
    void Update()
    {
        // Only junction types carry the indicator child; an odd tap count means the next tap only
        // decrements the counter.
        if(type == TypeOfLine.Both || type == TypeOfLine.Left || type == TypeOfLine.Right)
        {
            if(PowerupManager.Instance.tapsNeededToUnblock % 2 == 0)
            {
                activeAnimation.transform.GetChild(0).gameObject.SetActive(false);
            }
            else
            {
                activeAnimation.transform.GetChild(0).gameObject.SetActive(true);
            }
        }
    }

    // Destroys left over coins/powerups and sets up new ones.
    public void OnObjectSpawn()
    {
        // Pooled parts keep their last pickups, so they are destroyed before new ones may be
        // placed.
        Destroy(currentPowerupOrCoin);
        Destroy(currentPowerupOrCoin2);

        if (type != TypeOfLine.Straight)
        {
            // Junctions start in a random orientation, 50/50.
            if (Random.Range(0, 2) == 1)
            {
                SwitchMe();
            }

            if (type == TypeOfLine.Both)
            {
                SetPowerupOrCoin();
            }
        }
        else if(type == TypeOfLine.Straight)
        {
            if (GameManager.Instance.CurrentState == GameManager.State.AdventureMode)
            {
                SetPowerupOrCoinOnStraight();
            }
        }
    }

    public void SwitchMe()
    {
        // Before any score is made the animation runs at 10 times speed.
        if (activeAnimation != null)
        {
            // At score 0 the part settles almost instantly, so the starting track never shows a
            // slow switch.
            if (GameManager.Instance.score == 0)
            {
                activeAnimation.speed = 10f;
            }
            else
            {
                activeAnimation.speed = 1f;
            }
        }

        // Both the "switched" flag and the end point flip together, so the animation and the path
        // stay in step; the flag chooses which direction clip plays.
        if (gameObject.activeSelf && active)
        {
            if (type == TypeOfLine.Left || type == TypeOfLine.Both)
            {
                if(activeAnimation)
                {
                    if(switched)
                    {
                        activeAnimation.Play("L_R2L");
                    }
                    else
                    {
                        activeAnimation.Play("L_L2R");
                    }
                }
            }
            else if(type == TypeOfLine.Right)
            {
                if (activeAnimation)
                {
                    if (switched)
                    {
                        activeAnimation.Play("R_L2R");
                    }
                    else
                    {
                        activeAnimation.Play("R_R2L");
                    }
                }
            }
            switched = !switched;

            Vector3 pos = active.GetPosition(1);
            // Negating x mirrors the end point, e.g. (1, -3, 0) becomes (-1, -3, 0).
            active.SetPosition(1, new Vector3(pos.x * -1, pos.y, pos.z));
        }
    }

    void SetPowerupOrCoin()
    {
        // chanceOfPowerup is a percent; 25 means a 0.25 chance.
        if (Random.value <= GameManager.Instance.chanceOfPowerup / 100f)
        {
            // Get a position to spawn the thing.
            Transform pos = powerupPositions[Random.Range(0, powerupPositions.Length)];

            // Spawn a coin or a random powerup.
            currentPowerupOrCoin = PowerupManager.Instance.SpawnPowerupOrCoin(pos.position);

            // Set parent in case of resetting.
            if(currentPowerupOrCoin != null)
            {
                // Parenting makes the pickup move with the part and lets the part destroy it on
                // respawn.
                currentPowerupOrCoin.transform.SetParent(transform);
            }

            // Chance for a double powerup/coin.
            if(Random.value <= GameManager.Instance.chanceOfDoublePowerup / 100f)
            {
                // Get position.
                Vector3 posDouble = pos.position;

                // Move to the other direction so that they are in both lanes.
                if(pos.localPosition.x > 0)
                {
                    // Offsets by 2 units toward the other lane, so the second pickup mirrors the
                    // first.
                    posDouble.x -= 2;
                }
                else
                {
                    posDouble.x += 2;
                }

                // Spawn the powerup.
                currentPowerupOrCoin2 = PowerupManager.Instance.SpawnPowerupOrCoin(posDouble);

                // Set parent in case of resetting.
                if (currentPowerupOrCoin2 != null)
                {
                    currentPowerupOrCoin2.transform.SetParent(transform);
                }
            }
        }
    }

    void SetPowerupOrCoinOnStraight()
    {
        // Straights sit half a unit below the part origin so the pickup lies on the path.
        if (Random.value <= GameManager.Instance.chanceOfPowerupOnStraight / 100f)
        {
            // Spawn the powerup.
            currentPowerupOrCoin = PowerupManager.Instance.SpawnPowerupOrCoin(transform.position + (-.5f * Vector3.up));

            // Set parent in case of resetting.
            if (currentPowerupOrCoin != null)
            {
                currentPowerupOrCoin.transform.SetParent(transform);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("UpperTrigger"))
        {
            // Leaving the top of the view returns the part to the pool for reuse.
            ObjectPool.Instance.AddToPool(type, gameObject);
        }

        if (other.CompareTag("BottomTrigger"))
        {
            // Each part crossing the bottom trigger spawns one new part, keeping the track length
            // roughly constant.
            LineSpawner.Instance.SpawnPart();
        }
    }
}
