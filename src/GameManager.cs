/*
 * Runs a single-instance game controller: it loads and saves the player's progress to a binary
 * file, sets up each run, and at the end of a run banks coins, records stats and sends analytics.
 * The same class drives the customization shop, where backgrounds, line colors and player colors
 * unlock in order for a rising coin price and one-off powerups are bought as flags. Flags and
 * selections are saved on every change and read back on start. Coin pickups fly as animated text
 * toward the coin counter, and a shared counter makes the end-of-run tally wait until every flight
 * has landed.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

/// <summary>
/// Other code reaches this component through the static Instance, so only one copy is kept alive in
/// the scene.
/// </summary>
public class GameManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake to the first instance that wakes; a later instance destroys its own GameObject.
    /// </summary>
    public static GameManager Instance = null;
    /// <summary>
    /// Changed only through SetState, which also copies the old value into prevState.
    /// </summary>
    private State state;
    public State CurrentState { get { return state; } }
    private State prevState;
    public State PrevState { get { return prevState; } }
    /// <summary>
    /// Stays 0 until a loaded save supplies the 1 that SaveGame always writes, so 0 after Awake's
    /// LoadGame means no readable save was found.
    /// </summary>
    private int saveDataCheck = 0;

    /// <summary>
    /// Serialized so the Inspector shows it; code outside the Highscore property and
    /// ResetGameProgress never writes the field directly.
    /// </summary>
    [SerializeField]
    private int highscore;
    /// <summary>
    /// The setter only ever raises the value: assigning 500 when 800 is stored leaves 800, so a
    /// worse run can never lower the record.
    /// </summary>
    public int Highscore {
        get { return highscore; }
        set { if (highscore < value) highscore = value; }
    }

    private int totalCoins = 0;
    public int TotalCoins {
        get { return totalCoins; }
        set { totalCoins = value; }
    }

    public enum State {
        Load,
        Menu,
        AdventureMode,
        GameOver
    }

    public GameObject player;
    public GameObject lineSpawner;
    private GameObject playerObject;
    private GameObject lineSpawnerObject;

    /// <summary>
    /// Score of the run in progress, reset to 0 in PrepareTheNewGame and truncated to int when it
    /// is banked.
    /// </summary>
    [HideInInspector]
    public float score;
    /// <summary>
    /// Coins picked up in the current run; AddCoinsAnimation adds to it, and it moves into
    /// TotalCoins only at the end of the run.
    /// </summary>
    [HideInInspector]
    public int currentCoins;
    [HideInInspector]
    public int coinsSpentInShop = 0;

    private PlayerMovement playerScript;
    public GameObject bgParticles;
    public GameObject closeCallParticles;

    /// <summary>
    /// Percent chances, exposed in the Inspector as sliders clamped to 0–100.
    /// </summary>
    [Range(0f, 100f)]
    public float chanceOfPowerup = 50f;
    [Range(0f, 100f)]
    public float chanceOfDoublePowerup = 5f;
    [Range(0f, 100f)]
    public float chanceOfPowerupSection = 20f;
    [Range(0f, 100f)]
    public float chanceOfPowerupOnStraight = 5f;
    [Range(0f, 100f)]
    public float chanceOfDiag = 10f;
    public float closeCallDistance = 0.2f;

    //customization
    public Material lineMaterial;
    /// <summary>
    /// Working copies of the colors being stepped by the cycling coroutines, one channel at a time.
    /// </summary>
    private Color tempLineColor;
    private Color tempPlayerColor;
    private MeshRenderer playerObjectRenderer;
    private TrailRenderer playerTrailRenderer;
    /// <summary>
    /// Handles to the running link of each color cycle, so StopCoroutine stops whichever step is
    /// currently live.
    /// </summary>
    private Coroutine lineColorChangeCoroutine;
    private Coroutine playerColorChangeCoroutine;
    public bool mirrorFlipCameraBool = false;
    public float lineColorChangeSpeed;
    public float playerColorChangeSpeed;

    //backgrounds
    private bool[] unlockedBackgrounds = { true, false, false, false, false, false };
    /// <summary>
    /// Index into backgrounds; unlockedBackgrounds must be at least as long as backgrounds, because
    /// CheckUnlocks indexes both arrays with the same i.
    /// </summary>
    private int selectedBackground = 0;
    private GameObject currentlySelectedBackground;
    public GameObject[] backgrounds;

    //line colors
    private bool[] unlockedLineColors = { true, false, false, false, false, false };
    /// <summary>
    /// Index into lineColors; index 5 selects the cycling color instead of a fixed one.
    /// </summary>
    private int selectedLineColor = 0;
    private GameObject currentlySelectedLineColor;
    public GameObject[] lineColors;

    //player colors
    private bool[] unlockedPlayerColors = { true, false, false, false, false, false };
    /// <summary>
    /// Index into playerColors; index 5 likewise selects the cycling color.
    /// </summary>
    private int selectedPlayerColor = 0;
    private GameObject currentlySelectedPlayerColor;
    public GameObject[] playerColors;

    /// <summary>
    /// Side length in UI units given to the selected button (150) and to the button it replaces
    /// (120).
    /// </summary>
    private float selectedWidthHeight = 150f;
    private float notSelectedWidthHeight = 120f;

    //powerups in customization
    //double coins
    public GameObject doubleCoinsInCustomization;
    public GameObject doubleCoinsGameplayObject;
    /// <summary>
    /// Each powerup is a saved flag that is bought once in the shop; its gameplay icon is shown at
    /// run start while the flag is set, and some flags are cleared again when a run ends.
    /// </summary>
    private bool doubleCoinsOnEnd;

    //play without items
    public GameObject playWithoutItemsInCustomization;
    public GameObject playWithoutItemsGameplayObject;
    [HideInInspector]
    public bool playWithoutItems;

    //triple close call
    public GameObject tripleCloseCallInCustomization;
    public GameObject tripleCloseCallGameplayObject;
    [HideInInspector]
    public bool tripleCloseCall;

    //slow down after
    public GameObject slowDownAfterInCustomization;
    public GameObject slowDownAfterGameplayObject;
    [HideInInspector]
    public bool slowDownAfter;

    //invincibility
    public GameObject invincibilityInCustomization;
    public GameObject invincibilityGameplayObject;
    [HideInInspector]
    public bool invincibilityTimeModifier;

    //another life
    public GameObject anotherLifeInCustomization;
    public GameObject anotherLifeGameplayObject;
    [HideInInspector]
    public bool anotherLife;

    /// <summary>
    /// Guards NotEnoughCoinsAnimation so repeated failed purchases do not stack overlapping scale
    /// animations on the coins text.
    /// </summary>
    private bool notEnoughCoinsCoroutineRunning = false;
    public GameObject coinsTextObject;
    /// <summary>
    /// Holds the last purchase fade so CheckUnlocks can stop it before rewriting the lock visuals.
    /// </summary>
    private Coroutine buyingCoroutine;

    /// <summary>
    /// Number of AddCoinsAnimation coroutines still running; OnGameEndScoreCoroutine waits for it
    /// to reach 0 before tallying the run.
    /// </summary>
    public int numOfAddCoinsCoroutinesRunning = 0;

    public bool bloom = true;

    public Transform coinsTextTransform;
    public Transform canvas;
    public Transform scoreTransform;
    public Text plusCoins;

    //analytics
    public int playCount;
    public GameObject newHighScoreText;
    /// <summary>
    /// Per-run coin and score history, appended together at each run end so both lists always have
    /// the same count; saved, and used for the analytics averages.
    /// </summary>
    [HideInInspector]
    public List<int> coinsOnEnd = new List<int>();
    [HideInInspector]
    public List<int> scoreOnEnd = new List<int>();

    public int totalTimePlayed;

    #region private methods

    /// <summary>
    /// Load must run before PrepareTheNewGame, and PrepareTheNewGame before the color setters,
    /// because SetPlayerColor writes through the player renderers that PrepareTheNewGame looks up.
    /// </summary>
    private void Awake() {
        if (Instance == null)
            Instance = this;
        else if (Instance != this)
            Destroy(gameObject);

        //framerate
        Application.targetFrameRate = 60;

        // Fills saveDataCheck, the unlock arrays and the selections that the rest of this method
        // applies.
        LoadGame();
        PrepareTheNewGame();
        PowerupManager.Instance.BloomSetupStart(bloom);

        //first time startup
        if (saveDataCheck == 0) {
            Debug.Log("reset on first time startup");
            ResetGameProgress();
            PowerupManager.Instance.BloomSetupStart(true);
        }

        //checking for last unlocks
        CheckUnlocks(backgrounds, unlockedBackgrounds);
        SetBackgroundColor(selectedBackground);
        CheckUnlocks(lineColors, unlockedLineColors);
        SetLineColor(selectedLineColor);
        CheckUnlocks(playerColors, unlockedPlayerColors);
        SetPlayerColor(selectedPlayerColor);

        CheckPowerupUnlocks();

        Instantiate(plusCoins, Vector3.up * 20f, Quaternion.identity);
    }

    /// <summary>
    /// the play button, also for playing again
    /// </summary>
    public void PlayGame() {
        // The state is switched to AdventureMode before the run is rebuilt, and the same call
        // serves a replay after a game over.
        SetState(State.AdventureMode);
        PrepareTheNewGame();
    }

    /// <summary>
    /// Tears down the previous run's line spawner and builds a new one; the player object is
    /// created once and reused after that.
    /// </summary>
    public void PrepareTheNewGame() {

        // The spawner's part list is cleared before the object is destroyed, so nothing still
        // holds the old parts.
        if (lineSpawnerObject) {
            lineSpawnerObject.GetComponent<LineSpawner>().listOfParts.Clear();
            Destroy(lineSpawnerObject);
        }


        // True only on a replay, since the player script exists only after the first call; input
        // is re-enabled here.
        if (playerScript) {
            playerScript.PreparePlayer();
            allowInput = true;
        }

        score = 0f;
        currentCoins = 0;

        //resetting all powerup variables
        PowerupManager.Instance.ResetAllPowerups();

        lineSpawnerObject = Instantiate(lineSpawner, Vector3.zero, Quaternion.identity);

        // The delegates are subscribed only when the player is first created; because the player
        // is reused, this keeps a single handler per event instead of adding one per run.
        if (!playerObject) {
            playerObject = Instantiate(player, Vector3.zero, Quaternion.identity);
            playerScript = playerObject.GetComponent<PlayerMovement>();
            playerScript.gameEndDelegate += position => StartCoroutine(OnGameEndScoreCoroutine());
            playerScript.closeCallSwitchDelegate += position => {
                closeCallParticles.transform.position = position;
                closeCallParticles.GetComponent<ParticleSystem>().Play();
            };
        }

        // Cached here because the player color setters and cycling coroutines write through these
        // renderers.
        playerObjectRenderer = playerObject.GetComponent<MeshRenderer>();
        playerTrailRenderer = playerObject.GetComponentInChildren<TrailRenderer>();

        bgParticles.GetComponent<ParticleSystem>().Clear();

        //check which powerups are on
        if (doubleCoinsOnEnd) {
            doubleCoinsGameplayObject.GetComponent<CanvasGroup>().alpha = 1f;
        } else {
            doubleCoinsGameplayObject.GetComponent<CanvasGroup>().alpha = 0f;
        }

        if (playWithoutItems) {
            playWithoutItemsGameplayObject.GetComponent<CanvasGroup>().alpha = 1f;
        } else {
            playWithoutItemsGameplayObject.GetComponent<CanvasGroup>().alpha = 0f;
        }

        if (tripleCloseCall) {
            tripleCloseCallGameplayObject.GetComponent<CanvasGroup>().alpha = 1f;
        } else {
            tripleCloseCallGameplayObject.GetComponent<CanvasGroup>().alpha = 0f;
        }

        if (slowDownAfter) {
            slowDownAfterGameplayObject.GetComponent<CanvasGroup>().alpha = 1f;
        } else {
            slowDownAfterGameplayObject.GetComponent<CanvasGroup>().alpha = 0f;
        }

        if (invincibilityTimeModifier) {
            invincibilityGameplayObject.GetComponent<CanvasGroup>().alpha = 1f;
        } else {
            invincibilityGameplayObject.GetComponent<CanvasGroup>().alpha = 0f;
        }

        if (anotherLife) {
            anotherLifeGameplayObject.GetComponent<CanvasGroup>().alpha = 1f;
        } else {
            anotherLifeGameplayObject.GetComponent<CanvasGroup>().alpha = 0f;
        }
    }

    /// <summary>
    /// wait for the coin animations to finish before saving
    /// </summary>
    /// <returns></returns>
    public IEnumerator OnGameEndScoreCoroutine() {

        // Coins still flying toward the counter would raise currentCoins after the tally, so the
        // tally waits until every flight has landed.
        while (numOfAddCoinsCoroutinesRunning > 0) {
            yield return null;
        }

        Highscore = (int)score;

        // Integer division of the truncated score: a score of 1234.7 gives 1234 / 100 = 12 bonus
        // coins, which reach currentCoins when the yielded animation lands.
        var coinsToAdd = (int)score / 100;
        // Offsets are given in pixels for a 1920-pixel-tall screen and scaled by this ratio; on a
        // 960-pixel-tall screen the ratio is 0.5, so 180 becomes 90.
        var screenRatio = Screen.height / 1920f;

        //wait for it!
        yield return StartCoroutine(AddCoinsAnimation(scoreTransform.position + 180f * Vector3.right * screenRatio - 80f * Vector3.up * screenRatio, "+" + (coinsToAdd), true));

        // Double coins adds the run's current coin count a second time, so a run with 12 coins
        // ends with 24, and the flag is then consumed.
        if (doubleCoinsOnEnd) {
            StartCoroutine(FadeOutIcon(doubleCoinsGameplayObject));
            yield return StartCoroutine(AddCoinsAnimation(doubleCoinsGameplayObject.transform.position + Vector3.right * -50f * screenRatio, "+" + (currentCoins), true));
            doubleCoinsOnEnd = false;
        }

        if (tripleCloseCall) {
            StartCoroutine(FadeOutIcon(tripleCloseCallGameplayObject));
            tripleCloseCall = false;
        }

        // Invincibility is cleared only when playWithoutItems is not set; this check has to run
        // before playWithoutItems is cleared just below.
        if (invincibilityTimeModifier && !playWithoutItems) {
            StartCoroutine(FadeOutIcon(invincibilityGameplayObject));
            invincibilityTimeModifier = false;
        }

        if (playWithoutItems) {
            StartCoroutine(FadeOutIcon(playWithoutItemsGameplayObject));
            playWithoutItems = false;
        }

        yield return new WaitForSeconds(0.5f);

        // The run's coins, including any bonus and doubling, are banked only after the pause.
        TotalCoins += currentCoins;

        // Both history lists are appended before SaveGame so that the save includes this run.
        coinsOnEnd.Add(currentCoins);
        scoreOnEnd.Add((int)score);

        SaveGame();
        PlayGamesScript.AddScoreToLeaderboard("LEADERBOARD_ID_PLACEHOLDER", Highscore);

        // Averages use integer division: coin history {3, 4} gives avg_coins 7 / 2 = 3. Every
        // value stays 0 when a history list is empty.
        int avgCoins = 0,
            avgScore = 0,
            maxCoins = 0,
            runs = 0;

        if (coinsOnEnd.Count > 0) {
            avgCoins = coinsOnEnd.Sum() / coinsOnEnd.Count;
            runs = coinsOnEnd.Count;
            maxCoins = coinsOnEnd.Max();
        }

        if (scoreOnEnd.Count > 0) {
            avgScore = scoreOnEnd.Sum() / scoreOnEnd.Count;
            runs = scoreOnEnd.Count;
        }

        // The time value is divided by 60 and rounded to one decimal place, for example 125
        // becomes 2.1.
        AnalyticsEvent.Custom("GameEnd", new Dictionary<string, object> {
            {"highscore", Highscore },
            {"avg_score", avgScore},
            {"max_coins", maxCoins},
            {"avg_coins", avgCoins},
            {"runs", runs},
            {"total_time_played", (System.Math.Round(totalTimePlayed / 60f, 1)) },
            {"bloom_settings", bloom },
            {"bg_color" , backgrounds[selectedBackground].name},
            {"line_color", lineColors[selectedLineColor].name },
            {"player_color" , playerColors[selectedPlayerColor].name },
        });
    }

    /// <summary>
    /// Lets other components fade an icon through this MonoBehaviour's coroutine runner.
    /// </summary>
    public void FadeOutCoroutineCaller(GameObject go) {
        StartCoroutine(FadeOutIcon(go));
    }

    /// <summary>
    /// Fades the icon's CanvasGroup from 1 to 0 in about 0.2 seconds. Lerp clamps its input, so the
    /// last frame, where the timer passes 1, leaves alpha at exactly 0.
    /// </summary>
    private IEnumerator FadeOutIcon(GameObject go) {

        var timer = 0f;
        while (timer <= 1f) {
            timer += Time.deltaTime * 5f;

            var alphaFadeout = Mathf.Lerp(1f, 0f, timer);
            go.GetComponent<CanvasGroup>().alpha = alphaFadeout;

            yield return null;
        }
    }

    /// <summary>
    /// Writes every saved field to the same file on each call, replacing the previous contents; it
    /// is called after every purchase, selection and run end.
    /// </summary>
    public void SaveGame() {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(Application.persistentDataPath + "/playerData.dat");
        PlayerData data = new PlayerData();

        // Always 1, which marks the file as a valid save for the next start.
        data.saveDataCheck = 1;

        data.savedHighscore = Highscore;
        data.totalCoins = TotalCoins;

        data.bloom = bloom;

        data.unlockedBackgrounds = unlockedBackgrounds;
        data.selectedBackground = selectedBackground;

        data.unlockedLineColors = unlockedLineColors;
        data.selectedLineColor = selectedLineColor;

        data.unlockedPlayerColors = unlockedPlayerColors;
        data.selectedPlayerColor = selectedPlayerColor;

        //powerups
        data.doubleCoinsOnEnd = doubleCoinsOnEnd;
        data.playWithoutItems = playWithoutItems;
        data.tripleCloseCall = tripleCloseCall;
        data.slowDownAfter = slowDownAfter;
        data.invincibilityTimeModifier = invincibilityTimeModifier;
        data.anotherLife = anotherLife;
        data.coinsSpentInShop = coinsSpentInShop;

        //stats
        data.coinsOnEnd = coinsOnEnd;
        data.scoreOnEnd = scoreOnEnd;
        data.totalTimePlayed = totalTimePlayed;

        bf.Serialize(file, data);
        file.Close();
    }

    /// <summary>
    /// Restores saved state when the file exists and always finishes by setting the state to Menu,
    /// including the early return after a failed read.
    /// </summary>
    public void LoadGame() {
        if (File.Exists(Application.persistentDataPath + "/playerData.dat")) {
            BinaryFormatter bf = new BinaryFormatter();
            // The stream is closed in the finally block on both the success path and the exception
            // path.
            FileStream file = File.Open(Application.persistentDataPath + "/playerData.dat", FileMode.Open);
            PlayerData data;
            try {
                data = (PlayerData)bf.Deserialize(file);
            } catch (SerializationException) {
                //an unreadable save counts as none, so the first time startup resets it
                SetState(State.Menu);
                return;
            } finally {
                file.Close();
            }

            // Fields are applied only after deserialization has succeeded, so a bad file leaves
            // every default untouched.
            saveDataCheck = data.saveDataCheck;

            Highscore = data.savedHighscore;
            TotalCoins = data.totalCoins;

            bloom = data.bloom;

            // An empty saved array is ignored, and the six-entry default with index 0 unlocked is
            // kept.
            if (data.unlockedBackgrounds.Length > 0)
                unlockedBackgrounds = data.unlockedBackgrounds;
            selectedBackground = data.selectedBackground;

            if (data.unlockedLineColors.Length > 0)
                unlockedLineColors = data.unlockedLineColors;
            selectedLineColor = data.selectedLineColor;

            if (data.unlockedPlayerColors.Length > 0)
                unlockedPlayerColors = data.unlockedPlayerColors;
            selectedPlayerColor = data.selectedPlayerColor;

            doubleCoinsOnEnd = data.doubleCoinsOnEnd;
            playWithoutItems = data.playWithoutItems;
            tripleCloseCall = data.tripleCloseCall;
            slowDownAfter = data.slowDownAfter;
            invincibilityTimeModifier = data.invincibilityTimeModifier;
            anotherLife = data.anotherLife;
            coinsSpentInShop = data.coinsSpentInShop;
            // An empty saved list is ignored, and the existing list object is kept.
            if (data.coinsOnEnd.Count > 0)
                coinsOnEnd = data.coinsOnEnd;
            if (data.scoreOnEnd.Count > 0)
                scoreOnEnd = data.scoreOnEnd;
            totalTimePlayed = data.totalTimePlayed;
        }

        SetState(State.Menu);
    }

    /// <summary>
    /// Writes the field directly because the Highscore setter would refuse to lower it to 0.
    /// </summary>
    public void ResetGameProgress() {

        highscore = 0;
        TotalCoins = 0;

        unlockedBackgrounds = new bool[] { true, false, false, false, false, false };
        selectedBackground = 0;

        unlockedLineColors = new bool[] { true, false, false, false, false, false };
        selectedLineColor = 0;

        unlockedPlayerColors = new bool[] { true, false, false, false, false, false };
        selectedPlayerColor = 0;

        doubleCoinsOnEnd = false;
        playWithoutItems = false;
        tripleCloseCall = false;
        slowDownAfter = false;
        invincibilityTimeModifier = false;
        anotherLife = false;

        // The history lists are cleared in place rather than replaced.
        scoreOnEnd.Clear();
        coinsOnEnd.Clear();
        coinsSpentInShop = 0;
        totalTimePlayed = 0;

        // Saved before the UI refresh, so the file holds the reset state even if a refresh step
        // fails.
        SaveGame();

        //for things to update right in the "customization" screen
        CheckUnlocks(backgrounds, unlockedBackgrounds);
        SetBackgroundColor(selectedBackground);
        CheckUnlocks(lineColors, unlockedLineColors);
        SetLineColor(selectedLineColor);
        CheckUnlocks(playerColors, unlockedPlayerColors);
        SetPlayerColor(selectedPlayerColor);
        CheckPowerupUnlocks();
    }

    /// <summary>
    /// Keeps one step of history: after Menu then AdventureMode, PrevState is Menu.
    /// </summary>
    public void SetState(State newState) {
        prevState = CurrentState;
        state = newState;
    }

    /// <summary>
    /// Restarts the line color cycle from (0.6, 1, 1), stopping any live step first so only one
    /// cycle writes the material.
    /// </summary>
    private void ChangeColors() {

        if (lineColorChangeCoroutine != null)
            StopCoroutine(lineColorChangeCoroutine);
        // The cycle is entered at the blue step. From this start, each step moves one channel to
        // its other limit, 0.6 or 1: B down gives (0.6, 1, 0.6), then R up (1, 1, 0.6), G down (1,
        // 0.6, 0.6), B up (1, 0.6, 1), R down (0.6, 0.6, 1), and G up returns to (0.6, 1, 1).
        lineMaterial.color = new Color(0.6f, 1f, 1f);
        lineColorChangeCoroutine = StartCoroutine(ChangeB());

    }

    /// <summary>
    /// Moves the red channel toward whichever limit it is not at, snaps it to that limit, then
    /// starts ChangeG and stores its handle so that stopping the cycle stops the live link.
    /// </summary>
    private IEnumerator ChangeR() {
        tempLineColor = lineMaterial.color;
        // Any value below 1 rises to 1; a value of exactly 1 or more falls to 0.6. The step size
        // per frame is lineColorChangeSpeed multiplied by the frame time.
        if (tempLineColor.r < 1f) {
            while (tempLineColor.r < 1f) {
                tempLineColor.r += lineColorChangeSpeed * Time.deltaTime;
                lineMaterial.color = tempLineColor;
                yield return null;
            }
            tempLineColor.r = 1f;
            lineMaterial.color = tempLineColor;
            lineColorChangeCoroutine = StartCoroutine(ChangeG());
        } else {
            while (tempLineColor.r > 0.6f) {
                tempLineColor.r -= lineColorChangeSpeed * Time.deltaTime;
                lineMaterial.color = tempLineColor;
                yield return null;
            }
            tempLineColor.r = 0.6f;
            lineMaterial.color = tempLineColor;
            lineColorChangeCoroutine = StartCoroutine(ChangeG());
        }
    }

    /// <summary>
    /// Same pattern as ChangeR for the green channel; hands off to ChangeB.
    /// </summary>
    private IEnumerator ChangeG() {
        tempLineColor = lineMaterial.color;
        if (tempLineColor.g < 1f) {
            while (tempLineColor.g < 1f) {
                tempLineColor.g += lineColorChangeSpeed * Time.deltaTime;
                lineMaterial.color = tempLineColor;
                yield return null;
            }
            tempLineColor.g = 1f;
            lineMaterial.color = tempLineColor;
            lineColorChangeCoroutine = StartCoroutine(ChangeB());
        } else {
            while (tempLineColor.g > 0.6f) {
                tempLineColor.g -= lineColorChangeSpeed * Time.deltaTime;
                lineMaterial.color = tempLineColor;
                yield return null;
            }
            tempLineColor.g = 0.6f;
            lineMaterial.color = tempLineColor;
            lineColorChangeCoroutine = StartCoroutine(ChangeB());
        }
    }

    /// <summary>
    /// Same pattern for the blue channel; hands off to ChangeR, which closes the loop.
    /// </summary>
    private IEnumerator ChangeB() {
        tempLineColor = lineMaterial.color;
        if (tempLineColor.b < 1f) {
            while (tempLineColor.b < 1f) {
                tempLineColor.b += lineColorChangeSpeed * Time.deltaTime;
                lineMaterial.color = tempLineColor;
                yield return null;
            }
            tempLineColor.b = 1f;
            lineMaterial.color = tempLineColor;
            lineColorChangeCoroutine = StartCoroutine(ChangeR());
        } else {
            while (tempLineColor.b > 0.6f) {
                tempLineColor.b -= lineColorChangeSpeed * Time.deltaTime;
                lineMaterial.color = tempLineColor;
                yield return null;
            }
            tempLineColor.b = 0.6f;
            lineMaterial.color = tempLineColor;
            lineColorChangeCoroutine = StartCoroutine(ChangeR());
        }
    }

    /// <summary>
    /// Player counterpart of ChangeColors. It writes the renderer's shared material, which changes
    /// that material asset for every renderer using it, and the trail start color is set to the
    /// same value.
    /// </summary>
    private void ChangePlayerColors() {

        if (playerColorChangeCoroutine != null)
            StopCoroutine(playerColorChangeCoroutine);
        var startR = new Color(0.6f, 1f, 1f);
        playerObjectRenderer.sharedMaterial.color = startR;
        playerTrailRenderer.startColor = startR;

        playerColorChangeCoroutine = StartCoroutine(ChangePlayerB());

    }

    /// <summary>
    /// Red step of the player cycle; it mirrors ChangeR but uses playerColorChangeSpeed and also
    /// updates the trail color on every frame.
    /// </summary>
    private IEnumerator ChangePlayerR() {
        tempPlayerColor = playerObjectRenderer.sharedMaterial.color;
        if (tempPlayerColor.r < 1f) {
            while (tempPlayerColor.r < 1f) {
                tempPlayerColor.r += playerColorChangeSpeed * Time.deltaTime;
                playerObjectRenderer.sharedMaterial.color = tempPlayerColor;
                playerTrailRenderer.startColor = tempPlayerColor;
                yield return null;
            }
            tempPlayerColor.r = 1f;
            playerObjectRenderer.sharedMaterial.color = tempPlayerColor;
            playerTrailRenderer.startColor = tempPlayerColor;
            playerColorChangeCoroutine = StartCoroutine(ChangePlayerG());
        } else {
            while (tempPlayerColor.r > 0.6f) {
                tempPlayerColor.r -= playerColorChangeSpeed * Time.deltaTime;
                playerObjectRenderer.sharedMaterial.color = tempPlayerColor;
                playerTrailRenderer.startColor = tempPlayerColor;
                yield return null;
            }
            tempPlayerColor.r = 0.6f;
            playerObjectRenderer.sharedMaterial.color = tempPlayerColor;
            playerTrailRenderer.startColor = tempPlayerColor;
            playerColorChangeCoroutine = StartCoroutine(ChangePlayerG());
        }
    }

    /// <summary>
    /// Green step of the player cycle; hands off to ChangePlayerB.
    /// </summary>
    private IEnumerator ChangePlayerG() {
        tempPlayerColor = playerObjectRenderer.sharedMaterial.color;
        if (tempPlayerColor.g < 1f) {
            while (tempPlayerColor.g < 1f) {
                tempPlayerColor.g += playerColorChangeSpeed * Time.deltaTime;
                playerObjectRenderer.sharedMaterial.color = tempPlayerColor;
                playerTrailRenderer.startColor = tempPlayerColor;
                yield return null;
            }
            tempPlayerColor.g = 1f;
            playerObjectRenderer.sharedMaterial.color = tempPlayerColor;
            playerTrailRenderer.startColor = tempPlayerColor;
            playerColorChangeCoroutine = StartCoroutine(ChangePlayerB());
        } else {
            while (tempPlayerColor.g > 0.6f) {
                tempPlayerColor.g -= playerColorChangeSpeed * Time.deltaTime;
                playerObjectRenderer.sharedMaterial.color = tempPlayerColor;
                playerTrailRenderer.startColor = tempPlayerColor;
                yield return null;
            }
            tempPlayerColor.g = 0.6f;
            playerObjectRenderer.sharedMaterial.color = tempPlayerColor;
            playerTrailRenderer.startColor = tempPlayerColor;
            playerColorChangeCoroutine = StartCoroutine(ChangePlayerB());
        }
    }

    /// <summary>
    /// Blue step of the player cycle; hands off to ChangePlayerR.
    /// </summary>
    private IEnumerator ChangePlayerB() {
        tempPlayerColor = playerObjectRenderer.sharedMaterial.color;
        if (tempPlayerColor.b < 1f) {
            while (tempPlayerColor.b < 1f) {
                tempPlayerColor.b += playerColorChangeSpeed * Time.deltaTime;
                playerObjectRenderer.sharedMaterial.color = tempPlayerColor;
                playerTrailRenderer.startColor = tempPlayerColor;
                yield return null;
            }
            tempPlayerColor.b = 1f;
            playerObjectRenderer.sharedMaterial.color = tempPlayerColor;
            playerTrailRenderer.startColor = tempPlayerColor;
            playerColorChangeCoroutine = StartCoroutine(ChangePlayerR());
        } else {
            while (tempPlayerColor.b > 0.6f) {
                tempPlayerColor.b -= playerColorChangeSpeed * Time.deltaTime;
                playerObjectRenderer.sharedMaterial.color = tempPlayerColor;
                playerTrailRenderer.startColor = tempPlayerColor;
                yield return null;
            }
            tempPlayerColor.b = 0.6f;
            playerObjectRenderer.sharedMaterial.color = tempPlayerColor;
            playerTrailRenderer.startColor = tempPlayerColor;
            playerColorChangeCoroutine = StartCoroutine(ChangePlayerR());
        }
    }

    /// <summary>
    /// Sets the visuals of one shop row from its unlock flags. Child 0 of each button is shown only
    /// for items more than one step past the last unlocked item, and child 1 only for the single
    /// next item that can be bought.
    /// </summary>
    public void CheckUnlocks(GameObject[] unlocks, bool[] unlocked) {

        // A purchase fade still running would keep writing the same children's alpha values after
        // this method sets them, so it is stopped first.
        if (buyingCoroutine != null)
            StopCoroutine(buyingCoroutine);

        // Index 0 must be unlocked; the else-if reads the previous entry, so the row unlocks
        // strictly in order.
        for (int i = 0; i < unlocks.Length; i++) {

            if (unlocked[i]) {
                //the object is unlocked
                unlocks[i].transform.GetChild(0).gameObject.SetActive(false);
                // For a row unlocked up to index 1: index 2 shows child 1, and indices 3 and
                // higher show child 0 at full alpha.
                unlocks[i].transform.GetChild(1).gameObject.SetActive(false);
            } else if (i > 0 & unlocked[i - 1]) {
                //next object to be unlocked
                unlocks[i].transform.GetChild(0).gameObject.SetActive(false);
                unlocks[i].transform.GetChild(1).gameObject.SetActive(true);
                unlocks[i].transform.GetChild(1).gameObject.GetComponent<CanvasGroup>().alpha = 1f;

            } else {
                //still locked
                unlocks[i].transform.GetChild(0).gameObject.SetActive(true);

                // The alpha is restored to 1 because a purchase fade may have left this image
                // transparent.
                var color = unlocks[i].transform.GetChild(0).GetComponent<Image>().color;
                color.a = 1f;
                unlocks[i].transform.GetChild(0).GetComponent<Image>().color = color;

                unlocks[i].transform.GetChild(1).gameObject.SetActive(false);
            }
        }


    }

    /// <summary>
    /// One button handler with three outcomes: select an unlocked background, buy the next locked
    /// one, or shake the lock of one further out.
    /// </summary>
    public void SetBackgroundColor(int buttonNum) {
        if (unlockedBackgrounds[buttonNum]) {
            //the background is unlocked - set the background
            Camera.main.backgroundColor = backgrounds[buttonNum].GetComponent<Image>().color;

            // The previous selection shrinks back to 120 before the new one grows to 150, so only
            // one button appears selected.
            if (currentlySelectedBackground != null)
                currentlySelectedBackground.GetComponent<RectTransform>().sizeDelta = new Vector2(notSelectedWidthHeight, notSelectedWidthHeight);
            backgrounds[buttonNum].GetComponent<RectTransform>().sizeDelta = new Vector2(selectedWidthHeight, selectedWidthHeight);

            currentlySelectedBackground = backgrounds[buttonNum];

            selectedBackground = buttonNum;
            SaveGame();
        } else if (unlockedBackgrounds[buttonNum - 1]) {
            //the next background is not unlocked - buy the background
            var priceToUnlock = (int)(100f * Mathf.Round(Mathf.Pow(1.8f, buttonNum)));
            // Price is 100 × round(1.8^n): index 1 costs 200, 2 costs 300, 3 costs 600, 4 costs
            // 1000 and 5 costs 1900.
            if (TotalCoins >= priceToUnlock) {

                TotalCoins -= priceToUnlock;
                coinsSpentInShop += priceToUnlock;
                unlockedBackgrounds[buttonNum] = true;

                // The last item has no next entry, so BuyCoroutine must not touch index n + 1.
                var shouldUnlockNext = true;
                if (buttonNum == backgrounds.Length - 1) {
                    shouldUnlockNext = false;
                }
                // The fade ends by calling SetBackgroundColor again, which then takes the unlocked
                // branch and selects the new background.
                buyingCoroutine = StartCoroutine(BuyCoroutine(backgrounds, buttonNum, shouldUnlockNext, "bg"));

                SaveGame();
            } else {
                if (!notEnoughCoinsCoroutineRunning)
                    StartCoroutine(NotEnoughCoinsAnimation());
            }
        } else {
            StartCoroutine(ShakeMeAnimation(backgrounds[buttonNum].transform.GetChild(0)));
        }

    }

    /// <summary>
    /// Same three outcomes as SetBackgroundColor; an unlocked index 5 starts the cycling line
    /// color, and any other index stops the cycle and copies the button image's color.
    /// </summary>
    public void SetLineColor(int buttonNum) {
        if (unlockedLineColors[buttonNum]) {
            if (buttonNum == 5) {
                ChangeColors();
            } else {
                if (lineColorChangeCoroutine != null)
                    StopCoroutine(lineColorChangeCoroutine);
                lineMaterial.color = lineColors[buttonNum].GetComponent<Image>().color;
            }

            if (currentlySelectedLineColor != null)
                currentlySelectedLineColor.GetComponent<RectTransform>().sizeDelta = new Vector2(notSelectedWidthHeight, notSelectedWidthHeight);
            lineColors[buttonNum].GetComponent<RectTransform>().sizeDelta = new Vector2(selectedWidthHeight, selectedWidthHeight);

            currentlySelectedLineColor = lineColors[buttonNum];

            selectedLineColor = buttonNum;
            SaveGame();
        } else if (unlockedLineColors[buttonNum - 1]) {
            // Price is 100 × round(2^n): index 1 costs 200 and index 3 costs 800.
            var priceToUnlock = (int)(100f * Mathf.Round(Mathf.Pow(2.0f, buttonNum)));
            if (TotalCoins >= priceToUnlock) {
                TotalCoins -= priceToUnlock;
                coinsSpentInShop += priceToUnlock;
                unlockedLineColors[buttonNum] = true;

                var shouldUnlockNext = true;
                if (buttonNum == lineColors.Length - 1) {
                    shouldUnlockNext = false;
                }
                buyingCoroutine = StartCoroutine(BuyCoroutine(lineColors, buttonNum, shouldUnlockNext, "line"));

                SaveGame();
            } else {
                if (!notEnoughCoinsCoroutineRunning)
                    StartCoroutine(NotEnoughCoinsAnimation());
            }
        } else {
            StartCoroutine(ShakeMeAnimation(lineColors[buttonNum].transform.GetChild(0)));
        }
    }

    /// <summary>
    /// Same three outcomes for the player color, applied to both the shared material and the trail
    /// start color.
    /// </summary>
    public void SetPlayerColor(int buttonNum) {
        if (unlockedPlayerColors[buttonNum]) {
            if (buttonNum == 5) {
                ChangePlayerColors();
            } else {
                if (playerColorChangeCoroutine != null)
                    StopCoroutine(playerColorChangeCoroutine);
                var newColor = playerColors[buttonNum].GetComponent<Image>().color;
                playerObjectRenderer.sharedMaterial.color = newColor;
                playerTrailRenderer.startColor = newColor;
            }

            if (currentlySelectedPlayerColor != null)
                currentlySelectedPlayerColor.GetComponent<RectTransform>().sizeDelta = new Vector2(notSelectedWidthHeight, notSelectedWidthHeight);
            playerColors[buttonNum].GetComponent<RectTransform>().sizeDelta = new Vector2(selectedWidthHeight, selectedWidthHeight);

            currentlySelectedPlayerColor = playerColors[buttonNum];

            selectedPlayerColor = buttonNum;
            SaveGame();
        } else if (unlockedPlayerColors[buttonNum - 1]) {
            // Price is 100 × round(1.9^n): index 2 gives round(3.61) = 4, so 400; index 3 gives
            // round(6.859) = 7, so 700.
            var priceToUnlock = (int)(100f * Mathf.Round(Mathf.Pow(1.9f, buttonNum)));
            if (TotalCoins >= priceToUnlock) {
                TotalCoins -= priceToUnlock;
                coinsSpentInShop += priceToUnlock;
                unlockedPlayerColors[buttonNum] = true;

                var shouldUnlockNext = true;
                if (buttonNum == playerColors.Length - 1) {
                    shouldUnlockNext = false;
                }
                buyingCoroutine = StartCoroutine(BuyCoroutine(playerColors, buttonNum, shouldUnlockNext, "player"));

                SaveGame();
            } else {
                if (!notEnoughCoinsCoroutineRunning)
                    StartCoroutine(NotEnoughCoinsAnimation());
            }
        } else {
            StartCoroutine(ShakeMeAnimation(playerColors[buttonNum].transform.GetChild(0)));
        }
    }

    /// <summary>
    /// A one-time purchase: a flag that is already set makes a tap do nothing, and buying costs 90
    /// coins.
    /// </summary>
    public void DoubleCoinsOnEnd() {
        if (!doubleCoinsOnEnd) {
            var priceToUnlock = 90;
            if (TotalCoins >= priceToUnlock) {
                TotalCoins -= priceToUnlock;
                coinsSpentInShop += priceToUnlock;

                doubleCoinsOnEnd = true;
                // The item is wrapped in a one-element array with no next item and an empty type,
                // so BuyCoroutine only fades its child 1 and selects nothing afterwards.
                buyingCoroutine = StartCoroutine(BuyCoroutine(new GameObject[] { doubleCoinsInCustomization }, 0, false, string.Empty));

                SaveGame();
            } else {
                if (!notEnoughCoinsCoroutineRunning)
                    StartCoroutine(NotEnoughCoinsAnimation());
            }
        }
    }

    /// <summary>
    /// Costs 20 coins; this flag is cleared at the end of the next run.
    /// </summary>
    public void PlayWithoutItems() {
        if (!playWithoutItems) {
            var priceToUnlock = 20;
            if (TotalCoins >= priceToUnlock) {
                TotalCoins -= priceToUnlock;
                coinsSpentInShop += priceToUnlock;

                playWithoutItems = true;
                buyingCoroutine = StartCoroutine(BuyCoroutine(new GameObject[] { playWithoutItemsInCustomization }, 0, false, string.Empty));

                SaveGame();
            } else {
                if (!notEnoughCoinsCoroutineRunning)
                    StartCoroutine(NotEnoughCoinsAnimation());
            }

        }
    }

    /// <summary>
    /// Costs 30 coins; this flag is also cleared at the end of the next run.
    /// </summary>
    public void TripleCloseCall() {
        if (!tripleCloseCall) {
            var priceToUnlock = 30;
            if (TotalCoins >= priceToUnlock) {
                TotalCoins -= priceToUnlock;
                coinsSpentInShop += priceToUnlock;

                tripleCloseCall = true;
                buyingCoroutine = StartCoroutine(BuyCoroutine(new GameObject[] { tripleCloseCallInCustomization }, 0, false, string.Empty));

                SaveGame();
            } else {
                if (!notEnoughCoinsCoroutineRunning)
                    StartCoroutine(NotEnoughCoinsAnimation());
            }
        }
    }

    /// <summary>
    /// Costs 40 coins; the end-of-run routine does not clear this flag.
    /// </summary>
    public void SlowDownAfter() {
        if (!slowDownAfter) {
            var priceToUnlock = 40;
            if (TotalCoins >= priceToUnlock) {
                TotalCoins -= priceToUnlock;
                coinsSpentInShop += priceToUnlock;

                slowDownAfter = true;
                buyingCoroutine = StartCoroutine(BuyCoroutine(new GameObject[] { slowDownAfterInCustomization }, 0, false, string.Empty));

                SaveGame();
            } else {
                if (!notEnoughCoinsCoroutineRunning)
                    StartCoroutine(NotEnoughCoinsAnimation());
            }
        }
    }

    /// <summary>
    /// Costs 50 coins; cleared at run end only when playWithoutItems was not also set.
    /// </summary>
    public void Invincibility() {
        if (!invincibilityTimeModifier) {
            var priceToUnlock = 50;
            if (TotalCoins >= priceToUnlock) {
                TotalCoins -= priceToUnlock;
                coinsSpentInShop += priceToUnlock;

                invincibilityTimeModifier = true;
                buyingCoroutine = StartCoroutine(BuyCoroutine(new GameObject[] { invincibilityInCustomization }, 0, false, string.Empty));

                SaveGame();
            } else {
                if (!notEnoughCoinsCoroutineRunning)
                    StartCoroutine(NotEnoughCoinsAnimation());
            }
        }
    }

    /// <summary>
    /// Costs 60 coins; the end-of-run routine does not clear this flag.
    /// </summary>
    public void AnotherLife() {
        if (!anotherLife) {
            var priceToUnlock = 60;
            if (TotalCoins >= priceToUnlock) {
                TotalCoins -= priceToUnlock;
                coinsSpentInShop += priceToUnlock;

                anotherLife = true;
                buyingCoroutine = StartCoroutine(BuyCoroutine(new GameObject[] { anotherLifeInCustomization }, 0, false, string.Empty));

                SaveGame();
            } else {
                if (!notEnoughCoinsCoroutineRunning)
                    StartCoroutine(NotEnoughCoinsAnimation());
            }
        }
    }

    /// <summary>
    /// Shows each unowned powerup's child 1 at full alpha and hides it for owned ones, which undoes
    /// any half-finished purchase fade.
    /// </summary>
    public void CheckPowerupUnlocks() {
        if (doubleCoinsOnEnd) {
            doubleCoinsInCustomization.transform.GetChild(1).gameObject.SetActive(false);
        } else {
            doubleCoinsInCustomization.transform.GetChild(1).gameObject.SetActive(true);
            doubleCoinsInCustomization.transform.GetChild(1).gameObject.GetComponent<CanvasGroup>().alpha = 1f;
        }

        if (playWithoutItems) {
            playWithoutItemsInCustomization.transform.GetChild(1).gameObject.SetActive(false);
        } else {
            playWithoutItemsInCustomization.transform.GetChild(1).gameObject.SetActive(true);
            playWithoutItemsInCustomization.transform.GetChild(1).gameObject.GetComponent<CanvasGroup>().alpha = 1f;
        }

        if (tripleCloseCall) {
            tripleCloseCallInCustomization.transform.GetChild(1).gameObject.SetActive(false);
        } else {
            tripleCloseCallInCustomization.transform.GetChild(1).gameObject.SetActive(true);
            tripleCloseCallInCustomization.transform.GetChild(1).gameObject.GetComponent<CanvasGroup>().alpha = 1f;
        }

        if (slowDownAfter) {
            slowDownAfterInCustomization.transform.GetChild(1).gameObject.SetActive(false);
        } else {
            slowDownAfterInCustomization.transform.GetChild(1).gameObject.SetActive(true);
            slowDownAfterInCustomization.transform.GetChild(1).gameObject.GetComponent<CanvasGroup>().alpha = 1f;
        }

        if (invincibilityTimeModifier) {
            invincibilityInCustomization.transform.GetChild(1).gameObject.SetActive(false);
        } else {
            invincibilityInCustomization.transform.GetChild(1).gameObject.SetActive(true);
            invincibilityInCustomization.transform.GetChild(1).gameObject.GetComponent<CanvasGroup>().alpha = 1f;
        }

        if (anotherLife) {
            anotherLifeInCustomization.transform.GetChild(1).gameObject.SetActive(false);
        } else {
            anotherLifeInCustomization.transform.GetChild(1).gameObject.SetActive(true);
            anotherLifeInCustomization.transform.GetChild(1).gameObject.GetComponent<CanvasGroup>().alpha = 1f;
        }
    }

    /// <summary>
    /// Set to true in PrepareTheNewGame when a run is restarted.
    /// </summary>
    public bool allowInput {
        get; set;
    }

    public bool gamePaused {
        get; set;
    }
    #endregion

    #region animations

    /// <summary>
    /// Jitters the transform to random offsets within 10 units for about half a second, then
    /// returns it to local zero, so it assumes the transform normally rests there.
    /// </summary>
    private IEnumerator ShakeMeAnimation(Transform transformToShake) {
        float shakeAmount = 10f;
        float timer = 0f;

        while (timer <= 0.5f) {
            timer += Time.deltaTime;

            transformToShake.localPosition = Random.insideUnitSphere * shakeAmount;
            yield return null;
        }

        transformToShake.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Turns the coins text red, scales it from 1 to 1.2 and back in about a quarter second each
    /// way, then resets it to white.
    /// </summary>
    private IEnumerator NotEnoughCoinsAnimation() {
        notEnoughCoinsCoroutineRunning = true;

        coinsTextObject.GetComponent<Text>().color = Color.red;

        float finalScale = 1.2f;
        float scaleSpeed = 4f;

        float timer = 0f;

        while (timer <= 1f) {
            timer += Time.deltaTime * scaleSpeed;

            var newScale = Mathf.Lerp(1f, finalScale, timer);
            coinsTextObject.transform.localScale = new Vector3(newScale, newScale, 1f);
            yield return null;
        }

        timer = 0f;
        // The shrink starts from the scale actually reached rather than from exactly 1.2.
        finalScale = coinsTextObject.transform.localScale.x;

        while (timer <= 1f) {
            timer += Time.deltaTime * scaleSpeed;

            var newScale = Mathf.Lerp(finalScale, 1f, timer);
            coinsTextObject.transform.localScale = new Vector3(newScale, newScale, 1f);
            yield return null;
        }

        coinsTextObject.GetComponent<Text>().color = Color.white;

        notEnoughCoinsCoroutineRunning = false;
    }

    /// <summary>
    /// Sends a purchase analytics event, then over about one second fades out the bought item's
    /// child 1. When there is a next item, it also fades in that item's child 1 and fades out its
    /// child 0.
    /// </summary>
    private IEnumerator BuyCoroutine(GameObject[] objectsToBuy, int clickedObject, bool shouldUnlockNext, string type) {

        // Uses the score history count as the run count; the count is 0 before any run has ended.
        int runs = 0;
        if (scoreOnEnd.Count > 0) {
            runs = scoreOnEnd.Count;
        }

        //analytics buying
        AnalyticsEvent.Custom("Buying", new Dictionary<string, object> {
            {"item_name", objectsToBuy[clickedObject].name },
            {"coins_spent_in_shop", coinsSpentInShop },
            {"runs", runs },
        });

        if (shouldUnlockNext) {
            // Activated before the fade so that its alpha change is visible.
            objectsToBuy[clickedObject + 1].transform.GetChild(1).gameObject.SetActive(true);
        }

        var scaleSpeed = 1f;
        var timer = 0f;

        while (timer <= 1f) {
            timer += Time.deltaTime * scaleSpeed;

            var alphaFadein = Mathf.Lerp(0f, 1f, timer);
            var alphaFadeout = Mathf.Lerp(1f, 0f, timer);

            objectsToBuy[clickedObject].transform.GetChild(1).GetComponent<CanvasGroup>().alpha = alphaFadeout;
            if (shouldUnlockNext) {
                objectsToBuy[clickedObject + 1].transform.GetChild(1).GetComponent<CanvasGroup>().alpha = alphaFadein;

                var color = objectsToBuy[clickedObject + 1].transform.GetChild(0).GetComponent<Image>().color;
                color.a = alphaFadeout;
                objectsToBuy[clickedObject + 1].transform.GetChild(0).GetComponent<Image>().color = color;
            }

            yield return null;
        }

        // The type string picks the setter that selects the newly unlocked item; an empty string
        // selects nothing.
        if (type == "bg") {
            SetBackgroundColor(clickedObject);
        } else if (type == "line") {
            SetLineColor(clickedObject);
        } else if (type == "player") {
            SetPlayerColor(clickedObject);
        }
    }

    /// <summary>
    /// Converts a world position to a screen point, which is the space the canvas text is
    /// positioned in.
    /// </summary>
    public void AddCoinsAnim(Vector3 startPoint, string coins) {
        StartCoroutine(AddCoinsAnimation(Camera.main.WorldToScreenPoint(startPoint), coins));
    }

    /// <summary>
    /// Spawns the coin text under the canvas, grows and fades it in, flies it to the coin counter,
    /// and only on arrival adds the amount to currentCoins and pulses the counter.
    /// </summary>
    private IEnumerator AddCoinsAnimation(Vector3 startPoint, string coins, bool waitABit = false) {
        // Counted up here and down only at the very end, so OnGameEndScoreCoroutine waits through
        // the flight and the pulse.
        numOfAddCoinsCoroutinesRunning++;

        GameObject plusCoinsObject = Instantiate(plusCoins.gameObject);
        plusCoinsObject.transform.SetParent(canvas);
        plusCoinsObject.transform.position = startPoint;
        plusCoinsObject.transform.localScale = Vector3.one;
        plusCoinsObject.GetComponent<Text>().text = coins;

        var cg = plusCoinsObject.GetComponent<CanvasGroup>();

        cg.alpha = 0f;

        // Each of the three timed phases lasts about 1/8 second. They use unscaled time, so they
        // run at the same speed whatever Time.timeScale is.
        float scaleSpeed = 8f;

        float timer = 0f;
        while (timer <= 1f) {
            timer += Time.unscaledDeltaTime * scaleSpeed;

            var alphaFadein = Mathf.Lerp(0f, 1f, timer);

            cg.alpha = alphaFadein;
            plusCoinsObject.transform.localScale = Vector3.one * timer;
            yield return null;
        }

        var screenRatio = Screen.height / 1920f;
        // The target sits 40 pixels below the counter, scaled by the screen ratio.
        Vector3 destination = coinsTextTransform.position + Vector3.down * 40 * screenRatio;

        float distance = Vector3.Distance(plusCoinsObject.transform.position, destination);

        if (waitABit)
            yield return new WaitForSecondsRealtime(0.2f);

        // Moves at up to 1000 pixels per second, scaled, and stops once the text is within 70
        // scaled pixels of the target.
        while (distance >= 70f * screenRatio) {
            distance = Vector3.Distance(plusCoinsObject.transform.position, destination);
            plusCoinsObject.transform.position = Vector3.MoveTowards(plusCoinsObject.transform.position, destination, Time.unscaledDeltaTime * 1000f * screenRatio);
            yield return null;
        }

        cg.alpha = 0f;
        Destroy(plusCoinsObject);

        // The text is parsed back into a number, so "+12" adds 12 and a negative string subtracts;
        // the total is clamped so it never goes below 0.
        currentCoins += int.Parse(coins);
        if (currentCoins < 0)
            currentCoins = 0;

        // The counter grows from scale 1 to 1.2 and then shrinks back to 1.
        timer = 0f;
        while (timer <= 1f) {
            timer += Time.unscaledDeltaTime * scaleSpeed;
            coinsTextTransform.localScale = Vector3.one + Vector3.one * 0.2f * timer;
            yield return null;
        }

        timer = 0f;
        while (timer <= 1f) {
            timer += Time.unscaledDeltaTime * scaleSpeed;
            coinsTextTransform.localScale = Vector3.one * 1.2f - Vector3.one * 0.2f * timer;
            yield return null;
        }

        // Snaps the counter to exactly 1, since the timer overshoots 1 on the last frame.
        coinsTextTransform.localScale = Vector3.one;
        numOfAddCoinsCoroutinesRunning--;
    }

    #endregion
}
