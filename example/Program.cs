/*
 * Hosts the game in a console: it picks a save folder, builds the scene, shows one frame, then
 * reads one command per line until input ends or a line reads quit. Run turns each command into a
 * call on GameManager, PowerupManager or the engine and returns one line of reply. Status and its
 * helpers read the live objects back into text. Game time only advances inside Engine.Step, which
 * tap calls once and wait calls once per 1/60 s, so play, pause and shop commands reach the world
 * only at the next tap or wait.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
/// The start: loads the scene, then passes typed commands to the game as its buttons and taps
/// would, running 60 frames a second of game time only while a command asks.
/// </summary>
public static class Program
{
    /// <summary>
    /// One frame of game time; wait S runs Mathf.Round(S * 60) of these steps, so wait 2.5 runs
    /// 150.
    /// </summary>
    const float Frame = 1f / 60f;

    static readonly Dictionary<string, Action<GameManager>> items = new Dictionary<string, Action<GameManager>>
    {
        { "double-coins", gm => gm.DoubleCoinsOnEnd() },
        { "without-items", gm => gm.PlayWithoutItems() },
        { "triple-close-call", gm => gm.TripleCloseCall() },
        { "slow-down", gm => gm.SlowDownAfter() },
        { "invincibility", gm => gm.Invincibility() },
        { "another-life", gm => gm.AnotherLife() },
    };

    // The save folder comes from the first argument or GAME_SAVE_DIR, else the engine's default.
    public static void Main(string[] args)
    {
        // A first argument wins even when it is empty: an empty args[0] fails the check below, so
        // the engine default is kept and GAME_SAVE_DIR is never read.
        string saveDir = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
        if (!string.IsNullOrEmpty(saveDir))
        {
            System.IO.Directory.CreateDirectory(saveDir);
            // This is set before Scene.Build, so code that runs while the scene is built and woken
            // already sees the chosen folder.
            Application.persistentDataPath = saveDir;
        }
        Scene.Build();
        // The first frame shows before any button can be pressed.
        Engine.Step(Frame);
        Console.WriteLine("Game loaded; save folder " + Application.persistentDataPath + ". Commands: play, tap, wait S, pause, resume, background N, line N, player N, buy ITEM, bloom on|off, leaderboard, reset, status, quit.");

        string line;
        // Only a line that trims to exactly quit stops the loop; "quit now" goes to Run and is
        // reported as unknown.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            if (line.Trim().Length > 0)
            {
                Console.WriteLine(Run(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)));
            }
        }
    }

    static string Run(string[] words)
    {
        GameManager gm = GameManager.Instance;
        string argument = words.Length > 1 ? words[1] : null;
        switch (words[0])
        {
            case "play":
                gm.PlayGame();
                return "Play pressed.";
            case "tap":
                // The press lasts one frame, because Engine.Step clears Input at its end, so every
                // tap also costs 1/60 s of game time.
                Input.PressKey(KeyCode.Space);
                Engine.Step(Frame);
                return "Tapped.";
            case "wait":
                if (!float.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0)
                {
                    return "wait takes a number of seconds, e.g. wait 2.5";
                }
                // Small waits round to whole frames: wait 0.01 gives round(0.6) = 1 step, and wait
                // 0.005 gives round(0.3) = 0 steps.
                for (int i = 0; i < Mathf.Round(seconds * 60); i++)
                {
                    Engine.Step(Frame);
                }
                return "Waited " + seconds.ToString(CultureInfo.InvariantCulture) + " s.";
            case "pause":
            case "resume":
                gm.gamePaused = words[0] == "pause";
                return gm.gamePaused ? "Paused." : "Resumed.";
            case "background":
            case "line":
            case "player":
                if (!int.TryParse(argument, out int button) || button < 0 || button > 5)
                {
                    return words[0] + " takes a colour number from 0 to 5";
                }
                // The total is read before the press, so the reply shows what the press cost;
                // equal numbers mean no coins changed.
                int coins = gm.TotalCoins;
                if (words[0] == "background")
                {
                    gm.SetBackgroundColor(button);
                }
                else if (words[0] == "line")
                {
                    gm.SetLineColor(button);
                }
                else
                {
                    gm.SetPlayerColor(button);
                }
                return words[0] + " " + button + " pressed; coins " + coins + " -> " + gm.TotalCoins + ".";
            case "buy":
                // The null check comes first because Dictionary.ContainsKey throws on a null key,
                // which a bare "buy" would give.
                if (argument == null || !items.ContainsKey(argument))
                {
                    return "buy takes one of: " + string.Join(", ", items.Keys);
                }
                int before = gm.TotalCoins;
                items[argument](gm);
                return "buy " + argument + " pressed; coins " + before + " -> " + gm.TotalCoins + ".";
            case "bloom":
                if (argument != "on" && argument != "off")
                {
                    return "bloom takes on or off";
                }
                PowerupManager.Instance.BloomSetupStart(argument == "on");
                return "Bloom " + argument + ".";
            case "leaderboard":
                PlayGamesScript.ShowLeaderboards();
                return "Leaderboard shown.";
            case "reset":
                gm.ResetGameProgress();
                return "Progress reset.";
            case "status":
                return Status(gm);
            default:
                return "Unknown command: " + words[0];
        }
    }

    // What the screen shows, in words.
    static string Status(GameManager gm)
    {
        // If no player is found, as after the player is gone, player is null; each use below tests
        // it through Unity's object-to-bool conversion.
        PlayerMovement player = UnityEngine.Object.FindObjectOfType<PlayerMovement>();
        PowerupManager pm = PowerupManager.Instance;
        var powerups = new List<string>();
        if (pm.invincibility) powerups.Add("invincibility");
        if (pm.doublePoints) powerups.Add("double points");
        if (pm.powerupSpeedModifier < 1f) powerups.Add("slowmo");
        if (player && player.transform.localScale.x < 1f) powerups.Add("shrink");
        if (pm.tapsNeededToUnblock > 0) powerups.Add(pm.tapsNeededToUnblock + " taps to unblock");

        return string.Format(CultureInfo.InvariantCulture,
            "state {0}{1}, score {2}, speed {3:0.00}\ncoins this run {4}, total coins {5}, highscore {6}\nplayer {7}; {8}\npowerups: {9}\nselected colours: background {10}, line {11}, player {12}; bloom {13}",
            gm.CurrentState, gm.gamePaused ? " (paused)" : "", (int)gm.score, player ? player.speed : 0f,
            gm.currentCoins, gm.TotalCoins, gm.Highscore,
            player ? "at " + player.transform.position : "gone", NextJunction(),
            powerups.Count > 0 ? string.Join(", ", powerups) : "none",
            Selected(gm.backgrounds), Selected(gm.lineColors), Selected(gm.playerColors), gm.bloom ? "on" : "off");
    }

    /// <summary>
    /// Reports the first part, in listOfParts order, that is tagged Switch or BothSwitch; all other
    /// parts are skipped.
    /// </summary>
    static string NextJunction()
    {
        foreach (GameObject part in LineSpawner.Instance.listOfParts)
        {
            LinePart linePart = part.GetComponent<LinePart>();
            if (!part.CompareTag("Switch") && !part.CompareTag("BothSwitch"))
            {
                continue;
            }
            string where = string.Format(CultureInfo.InvariantCulture, "next junction {0} at y {1:0}", linePart.type, part.transform.position.y);
            if (part.CompareTag("BothSwitch"))
            {
                return where + ", both ways open";
            }
            // This is the world end of the active line: the Active child's position plus its
            // LineRenderer end point. For a Left junction built by Scene at the origin, that is
            // (0,0) + (-1,-3) = (-1,-3).
            Vector3 end = linePart.active.transform.position + linePart.active.GetPosition(1);
            // A junction is a dead end when the active line ends exactly on a direct child tagged
            // End. Scene puts a Left junction's End at (1,-3), so pointing left stays open and
            // pointing right is a dead end.
            bool dead = part.transform.Cast<Transform>().Any(child => child.CompareTag("End") && child.position == end);
            return where + ", points " + (end.x < part.transform.position.x ? "left" : "right") + (dead ? " (dead end)" : " (open)");
        }
        return "no junction ahead";
    }

    /// <summary>
    /// A button counts as selected when its RectTransform is exactly 150 wide. FindIndex returns
    /// the first such index, or -1 when there is none, which is what Scene's buttons give until one
    /// is widened.
    /// </summary>
    static int Selected(GameObject[] buttons) => Array.FindIndex(buttons, button => button.GetComponent<RectTransform>().sizeDelta.x == 150f);
}
