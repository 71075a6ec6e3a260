/*
 * Checks how the track is built: ObjectPool reuse, LinePart switching and the part types
 * LineSpawner picks. Spawn chances are set directly before spawning. ObjectPool.Instance and
 * LineSpawner.Instance are shared across the checks. GameManager.SetState switches between menu
 * and adventure behaviour, which changes what a pooled part is given and which part types may
 * appear.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TrackTests : GameTest
{
    [Fact]
    public void PoolHandsBackAReturnedPartAndSkipsSpawnSetupInTheMenu()
    {
        ObjectPool pool = ObjectPool.Instance;
        // With chanceOfPowerup at 100, a part given its spawn setup carries a Rotator. Its absence
        // here shows that setup is skipped in the menu.
        gm.chanceOfPowerup = 100;
        GameObject menuPart = pool.GetFromPool(TypeOfLine.Both, new Vector3(0, -100, 0));
        Assert.Null(menuPart.GetComponentInChildren<Rotator>());

        // Returning a part deactivates it. The next Get of the same type in adventure mode hands
        // back that same object, active again, at the new position and now with its spawn setup.
        pool.AddToPool(TypeOfLine.Both, menuPart);
        Assert.False(menuPart.activeSelf);
        gm.SetState(GameManager.State.AdventureMode);
        GameObject reused = pool.GetFromPool(TypeOfLine.Both, new Vector3(0, -200, 0));
        Assert.Same(menuPart, reused);
        Assert.True(reused.activeSelf);
        Assert.Equal(new Vector3(0, -200, 0), reused.transform.position);
        Assert.NotNull(reused.GetComponentInChildren<Rotator>());

        // With two prefabs of one type, a missing part is made once, with or without a queue.
        CountsCopies.made = 0;
        pool.parts[0].gameObject.AddComponent<CountsCopies>();
        // The part list now holds the same prefab twice, so two entries match Straight. Four Gets,
        // one of them after a return, must make exactly 3 copies.
        pool.parts = new[] { pool.parts[0], pool.parts[0] };
        pool.GetFromPool(TypeOfLine.Straight, Vector3.zero);
        pool.AddToPool(TypeOfLine.Straight, pool.GetFromPool(TypeOfLine.Straight, Vector3.zero));
        pool.GetFromPool(TypeOfLine.Straight, Vector3.zero);
        pool.GetFromPool(TypeOfLine.Straight, Vector3.zero);
        Assert.Equal(3, CountsCopies.made);
    }

    /// <summary>
    /// Counts Awake calls, so each new instance of a prefab carrying this component raises made by
    /// one. An instance taken back from the queue does not run Awake again.
    /// </summary>
    class CountsCopies : MonoBehaviour
    {
        public static int made;

        void Awake() => made++;
    }

    [Fact]
    public void SwitchMirrorsAJunctionsEndAndPlaysItsAnimation()
    {
        LinePart left = ObjectPool.Instance.GetFromPool(TypeOfLine.Left, Vector3.zero).GetComponent<LinePart>();
        // A fresh Left part moves its end point to x = 1 and plays L_L2R at speed 10. At score 50
        // the switch back plays at speed 1, so the animation speed follows the score.
        left.SwitchMe();
        Assert.Equal(new Vector3(1, -3, 0), left.active.GetPosition(1));
        Assert.Equal("L_L2R", left.activeAnimation.playing);
        Assert.Equal(10f, left.activeAnimation.speed);

        gm.score = 50;
        left.SwitchMe();
        Assert.Equal(new Vector3(-1, -3, 0), left.active.GetPosition(1));
        Assert.Equal("L_R2L", left.activeAnimation.playing);
        Assert.Equal(1f, left.activeAnimation.speed);

        // A Right part mirrors this: its first switch moves the end to x = -1 and plays R_R2L.
        LinePart right = ObjectPool.Instance.GetFromPool(TypeOfLine.Right, Vector3.zero).GetComponent<LinePart>();
        right.SwitchMe();
        Assert.Equal(new Vector3(-1, -3, 0), right.active.GetPosition(1));
        Assert.Equal("R_R2L", right.activeAnimation.playing);
    }

    [Fact]
    public void JunctionsFollowDiagonalsAndBothSectionsComeOnlyInAdventureModeAfterNoDiagonal()
    {
        // With diagonals at 60, 200 spawns outside adventure mode must contain no Both part.
        gm.chanceOfDiag = 60;
        gm.chanceOfPowerupSection = 50;
        Engine.Step(1f / 60f);
        for (int i = 0; i < 200; i++)
        {
            LineSpawner.Instance.SpawnPart();
        }
        Assert.DoesNotContain(Parts, part => part.type == TypeOfLine.Both);

        // In adventure mode a junction right after Diagl must be Left, and one right after Diagr
        // must be Right. The 400 spawns must give more than three such pairs and at least one Both
        // part.
        gm.SetState(GameManager.State.AdventureMode);
        for (int i = 0; i < 400; i++)
        {
            LineSpawner.Instance.SpawnPart();
        }
        LinePart[] parts = Parts;
        int afterDiagonal = 0;
        for (int i = 1; i < parts.Length; i++)
        {
            TypeOfLine before = parts[i - 1].type;
            if (IsJunction(parts[i]) && (before == TypeOfLine.Diagl || before == TypeOfLine.Diagr))
            {
                afterDiagonal++;
                Assert.Equal(before == TypeOfLine.Diagl ? TypeOfLine.Left : TypeOfLine.Right, parts[i].type);
            }
        }
        Assert.True(afterDiagonal > 3);
        Assert.Contains(parts, part => part.type == TypeOfLine.Both);
    }

    [Fact]
    public void PartsLeavingTheTopAreReusedAndTheTrackAheadKeepsItsLength()
    {
        Play();
        GameObject[] first = LineSpawner.Instance.listOfParts.ToArray();
        // ahead is the vertical offset from the player to the last listed part. It is the length
        // the track ahead must keep.
        float ahead = first.Last().transform.position.y - player.transform.position.y;

        // After 30 s the run is still in adventure mode and the player is below y = -100. The
        // offset to the last part must stay within 12 of ahead, and at least one original part
        // object must still be listed. Every active part under the spawner must lie below the
        // camera's y plus 18.5.
        Run(30, safe: true);
        Assert.Equal(GameManager.State.AdventureMode, gm.CurrentState);
        Assert.True(player.transform.position.y < -100);
        GameObject[] now = LineSpawner.Instance.listOfParts.ToArray();
        Assert.InRange(now.Last().transform.position.y - player.transform.position.y, ahead - 12, ahead + 12);
        Assert.Contains(first, part => now.Contains(part));
        Assert.All(LineSpawner.Instance.transform.Cast<Transform>().Where(part => part.gameObject.activeSelf),
            part => Assert.True(part.position.y < Camera.main.transform.position.y + 18.5f));
    }
}
