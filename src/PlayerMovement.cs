/*
 * Drives the player along the sections that LineSpawner queues. GetMoveTo picks a target from the
 * section at the head of the queue, MoveTowards advances toward it, and CheckIfDestinationReached
 * dequeues the section and checks whether the player ended on a switch's End marker. Reaching that
 * marker ends the run unless invincibility or an extra life absorbs it. Update dispatches on the
 * GameManager state: menu autoplay, adventure play with rising score and speed and tap input that
 * flips sections, or a one-time game-over sequence. currPart, moveTo and insideBothSwitch carry
 * progress between frames, and PreparePlayer resets them for a new run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayerMovement : MonoBehaviour
{    
    public delegate void PlayerDelegates(Vector3 position);
    public event PlayerDelegates gameEndDelegate;
    public event PlayerDelegates closeCallSwitchDelegate;

    public GameObject playerDeathEffect;
    GameObject deathEffect;

    public float speed = 1;
    float scoreModifier;
    /// <summary>
    /// Seconds Gameplay waits before moving. PreparePlayer sets it back to 1.
    /// </summary>
    float waitStartTime = 1;

    Vector3 moveTo;

    /// <summary>
    /// The section being travelled, taken from the head of the queue. When it is null, GetMoveTo
    /// picks the next one.
    /// </summary>
    GameObject currPart;

    /// <summary>
    /// Set while on a BothSwitch section, which is travelled in two legs. While it is set, the
    /// section stays queued.
    /// </summary>
    bool insideBothSwitch;
    TrailRenderer trail;

    LineSpawner ls;
    GameManager gm;
    PowerupManager pm;

    bool newHighScoreSet;
    bool gameOverCoroutineFinished;

    public float timePlayedTimer;

    bool invincibilityCoroutineRunning;
    bool anotherLifeCoroutineRunning;

    Coroutine highscoreTextCoroutine;

    void Start()
    {
        gm = GameManager.Instance;
        ls = LineSpawner.Instance;
        pm = PowerupManager.Instance;

        trail = transform.Find("Trail").GetComponent<TrailRenderer>();

        transform.position = new Vector3(0, 10, 0);

        trail.Clear();
        trail.gameObject.SetActive(true);
    }

    void Update()
    {
        switch(gm.CurrentState)
        {
            case GameManager.State.Menu:
                GameplayMenu();
                break;

            case GameManager.State.AdventureMode:

                if (!gm.gamePaused)
                {
                    // Unscaled time keeps counting during Timestop's zero time scale, but stops
                    // while the game is paused.
                    timePlayedTimer += Time.unscaledDeltaTime;
                }

                Gameplay();
                break;

            case GameManager.State.GameOver:
                // The sequence starts only once, because gameOverCoroutineFinished stays true
                // until PreparePlayer clears it.
                if(!gameOverCoroutineFinished)
                {
                    gm.allowInput = false;
                    StartCoroutine(GameOverCoroutine());
                    gameOverCoroutineFinished = true;
                }
                break;
        }

        // The camera, with the triggers that recycle the track, follows the player.
        Camera.main.transform.position = transform.position + new Vector3(0, -6, -10);
    }

    /// <summary>
    /// Fetches LineSpawner again if the cached reference is missing, and logs an error when no
    /// instance exists.
    /// </summary>
    bool GetLineSpawner()
    {
        bool success = true;

        if (!ls)
        {
            ls = LineSpawner.Instance;

            if (!ls)
            {
                Debug.LogError("LineSpawner not found");
                success = false;
            }
        }

        return success;
    }

    void GameplayMenu()
    {
        if (!GetLineSpawner())
        {
            return;
        }

        GetMoveTo();
        transform.position = Vector3.MoveTowards(transform.position, moveTo, speed * Time.deltaTime);
        CheckIfDestinationReached();
    }

    void Gameplay()
    {
        if(waitStartTime > 0)
        {
            waitStartTime -= Time.deltaTime;
            return;
        }

        if (!GetLineSpawner())
        {
            return;
        }

        if(gm.gamePaused)
        {
            return;
        }

        float score = gm.score;

        // Lower is slower
        scoreModifier = .2f;

        // Score grows by scoreModifier times 100 per second, so 0.2 gives 20 points per second and
        // 0.45 gives 45. The run-length limits are only ever raised or lowered here and are never
        // set back. Past 3000 only the minimum changes, so max keeps the 4 set between 2000 and
        // 3000, and runs become Random.Range(2, 4), which is 2 or 3.
        if (score > 6000)
        {
            scoreModifier = .45f;
        }
        else if (score > 4000)
        {
            scoreModifier = .4f;
        }
        else if (score > 3000)
        {
            ls.minNumOfStraightInARow = 2;
            scoreModifier = .35f;
        }
        else if (score > 2000)
        {
            ls.maxNumOfStraightInARow = 4;
            scoreModifier = .35f;
        }
        else if (score > 1000)
        {
            ls.maxNumOfStraightInARow = 5;
            scoreModifier = .3f;
        }
        else if (score > 500)
        {
            ls.maxNumOfStraightInARow = 6;
            scoreModifier = .25f;
        }

        // Higher is slower
        // Acceleration tapers as speed grows and stops above 9. At speeds up to 5, speed grows by
        // 0.11 per second.
        float modifier = 1.1f;
        if (speed > 9)
        {
            modifier = 0;
        }
        else if (speed > 8)
        {
            modifier = .3f;
        }
        else if (speed > 7)
        {
            modifier = .5f;
        }
        else if (speed > 6)
        {
            modifier = .7f;
        }
        else if (speed > 5)
        {
            modifier = 1f;
        }

        // Both increments use scaled delta time, so neither grows while Timestop holds the time
        // scale at zero.
        gm.score += scoreModifier * Time.deltaTime * 100;
        speed += modifier * Time.deltaTime * .1f;

        // This one-time slowdown fires once the score passes 2500 and then clears its flag. For
        // example, a speed of 6.5 drops to 3.5 and is raised to 4.
        if (gm.slowDownAfter && gm.score > 2500)
        {
            speed -= 3;

            if(speed < 4)
            {
                speed = 4;
            }

            gm.FadeOutCoroutineCaller(gm.slowDownAfterGameplayObject);
            gm.slowDownAfter = false;
        }

        GetMoveTo();
        GameplayInputs();

        // Movement is multiplied by the PowerupManager speed factor, but speed itself is not.
        transform.position = Vector3.MoveTowards(transform.position, moveTo, speed * pm.powerupSpeedModifier * Time.deltaTime);
        CheckIfDestinationReached();
        CheckIfHighscoreBeaten();
    }

    void CheckIfHighscoreBeaten()
    {
        // The message shows at most once per run and only above a score of 5. A previous message
        // coroutine is stopped first.
        if (!newHighScoreSet && gm.score > gm.Highscore)
        {
            newHighScoreSet = true;

            if (gm.score > 5)
            {
                if (highscoreTextCoroutine != null)
                {
                    StopCoroutine(highscoreTextCoroutine);
                }

                highscoreTextCoroutine = StartCoroutine(NewHighscoreCoroutine());
            }
        }
    }

    void CheckIfDestinationReached()
    {
        // Exact equality is reached because MoveTowards lands on the target once it is within one
        // step.
        if (transform.position == moveTo)
        {
            // Arriving at a Switch section's End child ends the run. Invincibility is checked
            // first, then an extra life, then the state changes to GameOver.
            if (currPart.CompareTag("Switch"))
            {
                // check if I'm in the right spot
                foreach (Transform child in currPart.transform)
                {
                    if (child.CompareTag("End"))
                    {
                        if (transform.position == child.transform.position)
                        {
                            if (pm.invincibility)
                            {
                                if(!invincibilityCoroutineRunning)
                                {
                                    invincibilityCoroutineRunning = true;
                                    StartCoroutine(InvincibilityCoroutine());
                                }
                            }
                            else if (gm.anotherLife)
                            {
                                if (!anotherLifeCoroutineRunning)
                                {
                                    gm.FadeOutCoroutineCaller(gm.anotherLifeGameplayObject);
                                    StartCoroutine(AnotherLifeCoroutine());
                                    gm.anotherLife = false;
                                }
                            }
                            else
                            {
                                // Game Over
                                gm.SetState(GameManager.State.GameOver);
                            }
                        }
                    }
                }
            }

            // A BothSwitch section stays queued after its first leg, so the next GetMoveTo returns
            // to it for the second leg.
            if (!insideBothSwitch)
            {
                ls.listOfParts.Dequeue();
            }
           
            currPart = null;
        }
    }

    /// <summary>
    /// Both saving coroutines read currPart before their first yield. That code runs inside
    /// StartCoroutine, before CheckIfDestinationReached sets currPart to null. This one holds still
    /// for 0.5 seconds, flips the section, then pins the player to its animation's second child for
    /// another 0.5 seconds. Afterwards speed is the old value minus 2, at least 4, so 7 becomes 5.
    /// </summary>
    IEnumerator AnotherLifeCoroutine()
    {
        gm.allowInput = false;
        float tmpSpeed = speed;
        speed = 0;

        float tmpTimer = 0;

        LinePart tmpCurr = null;

        if (currPart)
        {
            tmpCurr = currPart.GetComponent<LinePart>();
        }

        while (tmpTimer < 0.5f)
        {
            // Speed is zeroed every frame because Gameplay keeps adding acceleration while the
            // coroutine runs.
            speed = 0;
            tmpTimer += Time.deltaTime;
            yield return null;
        }

        tmpTimer = 0;

        if (tmpCurr)
        {
            tmpCurr.SwitchMe();
        }

        while (tmpTimer < 0.5f)
        {
            speed = 0;
            tmpTimer += Time.deltaTime;

            if (tmpCurr)
            {
                transform.position = tmpCurr.activeAnimation.transform.GetChild(1).transform.position;
            }
            yield return null;
        }

        speed = tmpSpeed - 2;

        if (speed < 4)
        {
            speed = 4;
        }

        gm.allowInput = true;

        anotherLifeCoroutineRunning = false;
    }

    /// <summary>
    /// This flips the section at once, pins the player to the animated end for 0.2 seconds, then
    /// restores the exact previous speed.
    /// </summary>
    IEnumerator InvincibilityCoroutine()
    {
        gm.allowInput = false;
        float tmpSpeed = speed;
        speed = 0;

        float tmpTimer = 0;

        LinePart tmpCurr = null;

        if (currPart)
        {
            tmpCurr = currPart.GetComponent<LinePart>();
        }

        if (tmpCurr)
        {
            tmpCurr.SwitchMe();
        }

        while (tmpTimer < 0.2f)
        {
            speed = 0;
            tmpTimer += Time.deltaTime;

            if (tmpCurr)
            {
                transform.position = tmpCurr.activeAnimation.transform.GetChild(1).transform.position;
            }
            yield return null;
        }

        speed = tmpSpeed;
        gm.allowInput = true;

        invincibilityCoroutineRunning = false;
    }

    IEnumerator GameOverCoroutine()
    {
        // move down a little first so that you're not colliding with any sections
        Vector3 destination = transform.position - Vector3.up;
        // Sinks one unit while still adding score, so the player clears the sections before
        // stopping.
        while (!Mathf.Approximately(transform.position.y, destination.y))
        {
            gm.score += Time.deltaTime * 100 * scoreModifier;

            transform.position = Vector3.MoveTowards(transform.position, destination, speed * Time.deltaTime);
            yield return null;
        }

        speed = 0;

        // Play time, the end event, the death effect and hiding the player happen only when some
        // listener has subscribed to gameEndDelegate.
        if (gameEndDelegate != null)
        {
            // The cast drops the fraction and the timer is then reset, so 12.8 seconds adds 12.
            gm.totalTimePlayed += (int)timePlayedTimer;
            timePlayedTimer = 0;

            gameEndDelegate(Vector3.zero);

            if(!deathEffect)
            {
                // The death effect is created once and reused on later deaths.
                deathEffect = Instantiate(playerDeathEffect);
            }

            deathEffect.SetActive(true);
            deathEffect.transform.position = transform.position;

            gameObject.SetActive(false);
        }

        if (highscoreTextCoroutine != null)
        {
            StopCoroutine(highscoreTextCoroutine);
            gm.newHighScoreText.SetActive(false);
        }
    }

    public IEnumerator NewHighscoreCoroutine()
    {
        gm.newHighScoreText.SetActive(true);
        yield return new WaitForSecondsRealtime(2f);
        gm.newHighScoreText.SetActive(false);
    }

    /// <summary>
    /// Resets position, camera, trail, speed (4), start delay and per-run flags for a new run.
    /// Children hidden during play are shown again. playCount counts only runs outside the menu.
    /// </summary>
    public void PreparePlayer()
    {
        gameObject.SetActive(true);

        if(deathEffect)
        {
            deathEffect.SetActive(false);
        }

        trail.Clear();
        transform.position = new Vector3(0, 10, 0);
        Camera.main.transform.position = transform.position + new Vector3(0, -6, -10);

        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(true);
        }

        speed = 4;
        waitStartTime = 1f;

        newHighScoreSet = false;
        gameOverCoroutineFinished = false;

        if (gm.CurrentState != GameManager.State.Menu)
        {
            gm.playCount++;
        }
    }

    /// <summary>
    /// A new target is computed only when currPart is null. Switch sections and the first leg of a
    /// BothSwitch target the end of the active line. In the second leg, the player goes to NextPart
    /// if it stands exactly one unit above it, and otherwise steps three units down. For example,
    /// at y 4 with NextPart at y 3, the player moves to NextPart and leaves the BothSwitch. Other
    /// sections target the end of their own line.
    /// </summary>
    void GetMoveTo()
    {
        if (currPart == null)
        {
            if (ls.listOfParts.Count == 0)
            {
                return;
            }

            currPart = ls.listOfParts.Peek();

            if (currPart.CompareTag("Switch"))
            {
                LineRenderer active = currPart.GetComponent<LinePart>().active;
                moveTo = active.transform.position + active.GetPosition(1);
            }
            else if(currPart.CompareTag("BothSwitch"))
            {
                if(!insideBothSwitch)
                {
                    insideBothSwitch = true;
                    LineRenderer active = currPart.GetComponent<LinePart>().active;
                    moveTo = active.transform.position + active.GetPosition(1);
                }
                else
                {
                    foreach (Transform child in currPart.transform)
                    {
                        if (child.CompareTag("NextPart"))
                        {
                            if (transform.position.y == child.position.y + 1)
                            {
                                moveTo = child.position;
                                insideBothSwitch = false;
                            }
                            else
                            {
                                moveTo = transform.position + Vector3.up * -3;
                            }
                        }
                    }
                }
            }
            else
            {
                moveTo = currPart.transform.position + currPart.GetComponent<LineRenderer>().GetPosition(1);
            }                
        }
    }

    void GameplayInputs()
    {
        if (gm.allowInput)
        {
            // Keyboard or touch
            if (Input.GetKeyDown(KeyCode.Space) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
            {
                // Dont switch when over ui.
                if (EventSystem.current.currentSelectedGameObject == null)
                {
                    // An odd count uses up the tap without switching, and an even count uses it up
                    // and switches. Starting from 3, the taps go: no switch, switch, no switch,
                    // and the count reaches 0. LinePart shows its triangle while the count is odd.
                    if(pm.tapsNeededToUnblock > 0)
                    {
                        // If the type with the triangle thingie is active, don't switch it but decrement the counter.
                        if (pm.tapsNeededToUnblock % 2 != 0)
                        {
                            pm.tapsNeededToUnblock--;
                            return;
                        }
                        else
                        {
                            pm.tapsNeededToUnblock--;
                        }
                    }

                    // The copy with its head removed lets Peek show the section after the current
                    // one without changing the real queue.
                    Queue<GameObject> partsCopy = new Queue<GameObject>(ls.listOfParts);
                    partsCopy.Dequeue();

                    float distance = Mathf.Abs(transform.position.y - moveTo.y);

                    // A tap within closeCallDistance of the current target, just before a switch,
                    // counts as a close call. It triggers a 0.3-second freeze, the event, and a
                    // coin text of +2, or +8 with tripleCloseCall.
                    if(distance < gm.closeCallDistance)
                    {
                        if(partsCopy.Peek().CompareTag("Switch") || partsCopy.Peek().CompareTag("BothSwitch"))
                        {
                            StartCoroutine(Timestop());
                            closeCallSwitchDelegate(transform.position);

                            string addCoins = (gm.tripleCloseCall) ? "+8" : "+2";
                            gm.AddCoinsAnim(transform.position + Vector3.right, addCoins);
                        }                        
                    }

                    // Every section except the one being travelled is flipped, so the player's
                    // current path never changes mid-section.
                    foreach (Transform child in ls.transform)
                    {
                        // Except for the current one.
                        if (child != currPart.transform)
                        {
                            child.GetComponent<LinePart>().SwitchMe();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The wait has to use real time, because scaled waits never finish while the time scale is
    /// zero.
    /// </summary>
    IEnumerator Timestop()
    {
        gm.allowInput = false;

        Time.timeScale = 0;
        yield return new WaitForSecondsRealtime(.3f);
        Time.timeScale = 1;

        gm.allowInput = true;        
    }

    /// <summary>
    /// A powerup goes to PowerupManager and then vanishes, and only the coin powerups pass text to
    /// AddCoinsAnim. A plain coin passes "+10".
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Powerup"))
        {
            PowerupTypes type = other.GetComponent<PowerupEffectHandler>().type;

            pm.PowerupTaken(type);
            StartCoroutine(other.GetComponent<Rotator>().Vanish());

            if (type == PowerupTypes.plusCoins)
            {
                gm.AddCoinsAnim(transform.position + Vector3.right, "+25");
            }
            else if (type == PowerupTypes.minusCoins)
            {
                gm.AddCoinsAnim(transform.position + Vector3.right, "-15");
            }
        }
        if(other.CompareTag("Coin"))
        {
            StartCoroutine(other.GetComponent<Rotator>().Vanish());
            gm.AddCoinsAnim(transform.position + Vector3.right, "+10");
        }
    }
}
