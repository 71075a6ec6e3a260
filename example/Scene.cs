/*
 * Assembles every object the game needs from code and hands the references to PowerupManager and
 * GameManager through their public fields. Because Make leaves each root inactive, the player,
 * pickups, junctions and line spawner stay inactive templates; only the roots listed at the end
 * are switched on, in a fixed order. Track geometry lies at z 0. Each line part reaches three
 * units down, or seven for the both-ways junction, and ends in a NextPart child.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part of loading the scene: builds the game objects and prefabs in code, fills
/// each while inactive, then activates them in the scene's order.
/// </summary>
public class Scene
{
    public KeepMeInTheCorner corner;

    /// <summary>
    /// One colour per button index from 0 to 5; every row of colour buttons uses the same six.
    /// </summary>
    static readonly Color[] colors =
    {
        new Color(.1f, .1f, .15f), new Color(.2f, .1f, .3f), new Color(.1f, .3f, .3f),
        new Color(.4f, .1f, .1f), new Color(.1f, .3f, .1f), new Color(.6f, 1f, 1f),
    };

    public static Scene Build()
    {
        var scene = new Scene();

        // The camera is tagged MainCamera so that Camera.main finds it. With orthographic size 10
        // at y 4 on the stub's 1080 by 1920 screen, the view spans y -6 to 14 and x about -5.6 to
        // 5.6.
        GameObject camera = Make("Main Camera", null, "MainCamera");
        camera.AddComponent<Camera>().orthographicSize = 10f;
        camera.transform.position = new Vector3(0, 4, -10);
        // Wide thin triggers above and below the view, level with the track (z 0).
        Box(Make("UpperTrigger", camera.transform, "UpperTrigger", new Vector3(0, 18, 10)), Vector3.zero, new Vector3(40, 1, 1));
        // As camera children, these triggers move with it. The upper one sits at world y 22, eight
        // above the view's top, and the bottom one at y -7, one below its bottom edge at -6.
        Box(Make("BottomTrigger", camera.transform, "BottomTrigger", new Vector3(0, -11, 10)), Vector3.zero, new Vector3(40, 1, 1));

        GameObject eventSystem = Make("EventSystem");
        eventSystem.AddComponent<EventSystem>();

        GameObject powerupManagerObject = Make("PowerupManager");
        PowerupManager powerupManager = powerupManagerObject.AddComponent<PowerupManager>();
        powerupManager.coin = Pickup("Coin", "Coin");
        powerupManager.powerups = new GameObject[6];
        // Index i must equal the PowerupTypes value, because SpawnPowerupOrCoin indexes this array
        // directly and each prefab's handler carries that same type.
        for (int i = 0; i < 6; i++)
        {
            powerupManager.powerups[i] = Pickup(((PowerupTypes)i).ToString(), "Powerup");
            powerupManager.powerups[i].AddComponent<PowerupEffectHandler>().type = (PowerupTypes)i;
        }
        // Bloom is a child, so it is active while the PowerupManager object is; BloomSetupStart
        // switches it on and off.
        powerupManager.bloomObject = Make("Bloom", powerupManagerObject.transform);

        GameObject playGames = Make("PlayGames");
        playGames.AddComponent<PlayGamesScript>();

        GameObject canvas = Make("Canvas");
        GameObject coinsText = Make("CoinsText", canvas.transform, null, new Vector3(150, 1800, 0));
        coinsText.AddComponent<Text>().text = "0";
        GameObject scoreText = Make("ScoreText", canvas.transform, null, new Vector3(540, 1800, 0));
        GameObject newHighScoreText = Make("NewHighscoreText", canvas.transform);
        newHighScoreText.AddComponent<Text>().text = "NEW HIGHSCORE";
        // It is inactive itself even though its parent will be active, so it stays hidden until
        // game code turns it on.
        newHighScoreText.SetActive(false);

        // This is a root left out of the activation list below, so it stays inactive; GameManager
        // gets its Text through gm.plusCoins.
        GameObject plusCoins = Make("PlusCoinsText");
        plusCoins.AddComponent<Text>();
        plusCoins.AddComponent<CanvasGroup>();

        GameObject bgParticles = Make("BackgroundParticles");
        bgParticles.AddComponent<ParticleSystem>();
        GameObject closeCallParticles = Make("CloseCallParticles");
        closeCallParticles.AddComponent<ParticleSystem>();

        GameObject gameManagerObject = Make("GameManager");
        GameManager gm = gameManagerObject.AddComponent<GameManager>();
        // Player() and LineSpawnerPrefab() return inactive templates, not live objects.
        gm.player = Player();
        gm.lineSpawner = LineSpawnerPrefab();
        gm.bgParticles = bgParticles;
        gm.closeCallParticles = closeCallParticles;
        gm.lineMaterial = new Material { name = "Line" };
        gm.lineColorChangeSpeed = .5f;
        gm.playerColorChangeSpeed = .5f;
        gm.backgrounds = ColorButtons("Background", canvas.transform);
        gm.lineColors = ColorButtons("LineColor", canvas.transform);
        gm.playerColors = ColorButtons("PlayerColor", canvas.transform);
        gm.doubleCoinsInCustomization = ShopItem("DoubleCoins", canvas.transform);
        gm.playWithoutItemsInCustomization = ShopItem("PlayWithoutItems", canvas.transform);
        gm.tripleCloseCallInCustomization = ShopItem("TripleCloseCall", canvas.transform);
        gm.slowDownAfterInCustomization = ShopItem("SlowDownAfter", canvas.transform);
        gm.invincibilityInCustomization = ShopItem("Invincibility", canvas.transform);
        gm.anotherLifeInCustomization = ShopItem("AnotherLife", canvas.transform);
        gm.doubleCoinsGameplayObject = Icon("DoubleCoinsIcon", canvas.transform);
        gm.playWithoutItemsGameplayObject = Icon("PlayWithoutItemsIcon", canvas.transform);
        gm.tripleCloseCallGameplayObject = Icon("TripleCloseCallIcon", canvas.transform);
        gm.slowDownAfterGameplayObject = Icon("SlowDownAfterIcon", canvas.transform);
        gm.invincibilityGameplayObject = Icon("InvincibilityIcon", canvas.transform);
        gm.anotherLifeGameplayObject = Icon("AnotherLifeIcon", canvas.transform);
        gm.coinsTextObject = coinsText;
        gm.coinsTextTransform = coinsText.transform;
        gm.canvas = canvas.transform;
        gm.scoreTransform = scoreText.transform;
        gm.plusCoins = plusCoins.GetComponent<Text>();
        gm.newHighScoreText = newHighScoreText;

        GameObject corner = Make("Corner");
        corner.AddComponent<SpriteRenderer>();
        scene.corner = corner.AddComponent<KeepMeInTheCorner>();

        // Activation order matters: PowerupManager wakes before GameManager, so its Awake has set
        // PowerupManager.Instance by the time GameManager's Awake runs. Start waits for the first
        // Engine.Step.
        foreach (GameObject go in new[] { camera, eventSystem, powerupManagerObject, playGames, canvas, bgParticles, closeCallParticles, gameManagerObject, corner })
        {
            go.SetActive(true);
        }

        return scene;
    }

    // A root object starts inactive (a prefab, or a scene object not yet loaded); a child is
    // active under its parent.
    static GameObject Make(string name, Transform parent = null, string tag = null, Vector3 localPosition = default)
    {
        var go = new GameObject(name);
        if (parent)
        {
            go.transform.SetParent(parent);
        }
        else
        {
            go.SetActive(false);
        }
        // The position is set after parenting, so it is relative to the parent.
        go.transform.localPosition = localPosition;
        if (tag != null)
        {
            go.tag = tag;
        }
        return go;
    }

    static void Box(GameObject go, Vector3 center, Vector3 size)
    {
        Collider collider = go.AddComponent<Collider>();
        collider.center = center;
        collider.size = size;
    }

    static GameObject Player()
    {
        // The death effect is an inactive template handed to PlayerMovement.
        GameObject deathEffect = Make("PlayerDeathEffect");
        deathEffect.AddComponent<ParticleSystem>();

        GameObject player = Make("Player");
        player.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "Player" };
        Box(player, Vector3.zero, new Vector3(.2f, .2f, .2f));
        Make("Trail", player.transform).AddComponent<TrailRenderer>();
        player.AddComponent<PlayerMovement>().playerDeathEffect = deathEffect;
        return player;
    }

    static GameObject Pickup(string name, string tag)
    {
        GameObject pickup = Make(name, null, tag);
        pickup.AddComponent<SpriteRenderer>();
        pickup.AddComponent<Rotator>();
        Box(pickup, Vector3.zero, new Vector3(.5f, .5f, .5f));
        return pickup;
    }

    static GameObject LineSpawnerPrefab()
    {
        GameObject lineSpawner = Make("LineSpawner");
        lineSpawner.AddComponent<LineSpawner>();
        // Pool order is Straight, Diagl and Diagr, then the Left, Right and Both junctions; each
        // number is the part's sideways offset, -1 for left and 1 for right.
        lineSpawner.AddComponent<ObjectPool>().parts = new[]
        {
            Line(TypeOfLine.Straight, 0), Line(TypeOfLine.Diagl, -1), Line(TypeOfLine.Diagr, 1),
            Junction(TypeOfLine.Left, -1), Junction(TypeOfLine.Right, 1), Junction(TypeOfLine.Both, -1),
        };
        return lineSpawner;
    }

    // A straight or diagonal part: a line from its origin three units down, x units across.
    static LinePart Line(TypeOfLine type, float x)
    {
        GameObject part = Make(type.ToString());
        part.AddComponent<LineRenderer>().SetPosition(1, new Vector3(x, -3, 0));
        // The box covers the line: its centre is halfway along, its width is |x| + 0.2 and its
        // height is 3. For Diagl (x = -1) that gives centre (-0.5,-1.5) and size (1.2,3,1);
        // Straight is 0.2 wide.
        Box(part, new Vector3(x / 2, -1.5f, 0), new Vector3(Mathf.Abs(x) + .2f, 3, 1));
        // NextPart marks the line's lower end, the same point as the LineRenderer's end.
        Make("NextPart", part.transform, "NextPart", new Vector3(x, -3, 0));
        LinePart linePart = part.AddComponent<LinePart>();
        linePart.type = type;
        return linePart;
    }

    // A junction whose active line first leads to side (-1 left, 1 right); Both then goes down to
    // meet at its NextPart, with a pickup place on each lane.
    static LinePart Junction(TypeOfLine type, float side)
    {
        bool both = type == TypeOfLine.Both;
        GameObject part = Make(type.ToString(), null, both ? "BothSwitch" : "Switch");
        // Left and Right end one unit sideways and three down; Both ends seven down, straight
        // below its start.
        Vector3 next = both ? new Vector3(0, -7, 0) : new Vector3(side, -3, 0);
        // The box runs from the top down to next and is 2 wide: Left is centred at (0,-1.5) and 3
        // tall, Both at (0,-3.5) and 7 tall.
        Box(part, new Vector3(0, next.y / 2, 0), new Vector3(2, -next.y, 1));
        // The Active line first leads towards side; for Both, side -1 makes it start pointing
        // left.
        Make("Active", part.transform, "Active").AddComponent<LineRenderer>().SetPosition(1, new Vector3(side, -3, 0));
        GameObject animation = Make("ActiveAnimation", part.transform, "ActiveAnimation");
        animation.AddComponent<Animator>();
        Make("Indicator", animation.transform);
        Make("EndPoint", animation.transform, null, next);
        Make("NextPart", part.transform, "NextPart", next);
        LinePart linePart = part.AddComponent<LinePart>();
        linePart.type = type;
        if (both)
        {
            // There is one pickup place per lane, at x -1 and 1, 4.5 units down.
            linePart.powerupPositions = new[]
            {
                Make("PowerupPosition", part.transform, null, new Vector3(-1, -4.5f, 0)).transform,
                Make("PowerupPosition", part.transform, null, new Vector3(1, -4.5f, 0)).transform,
            };
        }
        else
        {
            // End is placed opposite the active line's first direction, so Left gets End at
            // (1,-3). Program's NextJunction calls a junction a dead end when the active line ends
            // there.
            Make("End", part.transform, "End", new Vector3(-side, -3, 0));
        }
        return linePart;
    }

    static GameObject[] ColorButtons(string name, Transform canvas)
    {
        var buttons = new GameObject[6];
        for (int i = 0; i < 6; i++)
        {
            // Buttons are named by row and index, Background0 to Background5 for example. Their
            // sizeDelta is left at zero, so none counts as selected until it is widened to 150.
            buttons[i] = Make(name + i, canvas);
            buttons[i].AddComponent<Image>().color = colors[i];
            buttons[i].AddComponent<RectTransform>();
            Make("Lock", buttons[i].transform).AddComponent<Image>();
            GameObject price = Make("Price", buttons[i].transform);
            price.AddComponent<Text>();
            price.AddComponent<CanvasGroup>();
        }
        return buttons;
    }

    static GameObject ShopItem(string name, Transform canvas)
    {
        GameObject item = Make(name, canvas);
        Make("Icon", item.transform).AddComponent<Image>();
        Make("Price", item.transform).AddComponent<CanvasGroup>();
        return item;
    }

    static GameObject Icon(string name, Transform canvas)
    {
        GameObject icon = Make(name, canvas);
        icon.AddComponent<CanvasGroup>();
        return icon;
    }
}
