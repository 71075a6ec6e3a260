using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine's statics are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test loads the scene that example/ builds, with its own save folder, and runs frames.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string saveDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());
    protected Scene scene;

    protected GameTest()
    {
        Engine.Clear();
        Directory.CreateDirectory(saveDir);
        Application.persistentDataPath = saveDir;
        UnityEngine.Random.InitState(7);
        Load();
    }

    protected static GameManager gm => GameManager.Instance;
    protected static PowerupManager pm => PowerupManager.Instance;
    protected static PlayerMovement player => UnityEngine.Object.FindObjectOfType<PlayerMovement>();

    // Starts the game anew from its save file, as a restart of the app would.
    protected void Restart()
    {
        Engine.Clear();
        Load();
    }

    // The scene loads, then shows its first frame before any button can be pressed.
    void Load()
    {
        scene = Scene.Build();
        Engine.Step(1f / 60f);
    }

    // Runs frames for some seconds, or until a condition holds; safe keeps every junction open.
    protected static void Run(float seconds, Func<bool> until = null, bool safe = false)
    {
        for (int i = 0; i < seconds * 60 && !(until?.Invoke() ?? false); i++)
        {
            if (safe)
            {
                OpenJunctions();
            }
            Engine.Step(1f / 60f);
        }
    }

    // The Play button; the new track is built on the next frame.
    protected static void Play()
    {
        gm.PlayGame();
        Engine.Step(1f / 60f);
    }

    protected static void Tap()
    {
        Input.PressKey(KeyCode.Space);
        Engine.Step(1f / 60f);
    }

    protected static bool IsJunction(LinePart part) => part.CompareTag("Switch") || part.CompareTag("BothSwitch");

    // The next Left or Right junction whose start the player has not reached.
    protected static LinePart NextSwitch() => Parts.First(part => part.CompareTag("Switch") && part.transform.position.y < player.transform.position.y);

    protected static LinePart[] Parts => LineSpawner.Instance.listOfParts.Select(part => part.GetComponent<LinePart>()).ToArray();

    protected static Vector3 End(LinePart part) => part.active.transform.position + part.active.GetPosition(1);

    protected static bool DeadEnd(LinePart part) => part.transform.Cast<Transform>().Any(child => child.CompareTag("End") && child.position == End(part));

    // Points every junction on the track at its open side.
    protected static void OpenJunctions()
    {
        foreach (Transform child in LineSpawner.Instance.transform)
        {
            LinePart part = child.GetComponent<LinePart>();
            if (part.gameObject.activeSelf && part.CompareTag("Switch") && DeadEnd(part))
            {
                part.SwitchMe();
            }
        }
    }

    public void Dispose()
    {
        Engine.Clear();
        Directory.Delete(saveDir, true);
    }
}
