/*
 * Builds the track as a chain of pooled sections, each placed at the NextPart marker of the one
 * before. Start lays startStraight plain straights with the straight-powerup chance held at zero,
 * then calls SpawnPart numOfStartingParts times. After that, LinePart calls SpawnPart when a
 * section reaches the bottom trigger. Each call adds straights or diagonals until the run reaches
 * its target length, then adds a turn and picks a new target. Every placed section is queued in
 * listOfParts, which PlayerMovement peeks and dequeues as it travels.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LineSpawner : MonoBehaviour
{
    public static LineSpawner Instance;

    ObjectPool objPool;
    /// <summary>
    /// Where the next section goes; AddSection moves it to the placed section's NextPart child, so
    /// sections join end to start.
    /// </summary>
    Vector3 nextPos;

    /// <summary>
    /// Sections added since the last turn, checked against numOfStraightInARow, which is the length
    /// of the current run.
    /// </summary>
    int currentNumOfStraightInARow;
    int numOfStraightInARow;

    TypeOfLine lastPartType = TypeOfLine.Straight;

    public int numOfStartingParts = 20;

    public int minNumOfStraightInARow = 4;
    public int maxNumOfStraightInARow = 8;

    public Queue<GameObject> listOfParts = new Queue<GameObject>();

    public int startStraight = 5;

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        if (GameManager.Instance.CurrentState == GameManager.State.Menu)
        {
            // In the menu the first run length is 4, and later runs get Random.Range(4, max).
            maxNumOfStraightInARow = 4;
        }

        numOfStraightInARow = maxNumOfStraightInARow;

        objPool = ObjectPool.Instance;

        nextPos = new Vector3(0, 10, 0);

        // The chance is zeroed so the opening straights carry no pickups, then restored before the
        // random parts.
        float storedChanceOfPowerupOnStraight = GameManager.Instance.chanceOfPowerupOnStraight;
        GameManager.Instance.chanceOfPowerupOnStraight = 0;

        for (int i = 0; i < startStraight; i++)
        {
            AddSection(TypeOfLine.Straight);
        }

        GameManager.Instance.chanceOfPowerupOnStraight = storedChanceOfPowerupOnStraight;

        for (int i = 0; i < numOfStartingParts; i++)
        {
            SpawnPart();
        }
    }

    public void SpawnPart()
    {
        if (currentNumOfStraightInARow < numOfStraightInARow)
        {
            TypeOfLine newType = TypeOfLine.Straight;

            // Chances of spawning a diag line.
            if (Random.value <= GameManager.Instance.chanceOfDiag / 100f && lastPartType != TypeOfLine.Both)
            {
                newType = (Random.Range(0, 2) == 1) ? TypeOfLine.Diagr : TypeOfLine.Diagl;

                // After a Left turn or a left diagonal only left diagonals follow, and the same
                // holds on the right side.
                if (newType == TypeOfLine.Diagr)
                {
                    if (lastPartType == TypeOfLine.Left || lastPartType == TypeOfLine.Diagl)
                    {
                        newType = TypeOfLine.Diagl;
                    }
                }
                else
                {
                    if (lastPartType == TypeOfLine.Right || lastPartType == TypeOfLine.Diagr)
                    {
                        newType = TypeOfLine.Diagr;
                    }
                }

                // Make sure you don't get into a dead end diag.
                int diff = numOfStraightInARow - currentNumOfStraightInARow + 1;
                diff = Mathf.Clamp(diff, 0, 4);
                int rnd = Random.Range(0, diff);

                for (int i = 0; i < rnd; i++)
                {
                    AddSection(newType);
                    currentNumOfStraightInARow++;
                }
            }
            else
            {
                AddSection(newType);
                currentNumOfStraightInARow++;
            }
        }
        else
        {
            // A turn that follows a diagonal bends in the same direction as that diagonal.
            TypeOfLine newType = (Random.Range(0, 2) == 1) ? TypeOfLine.Left : TypeOfLine.Right;
            if (lastPartType == TypeOfLine.Diagl)
            {
                newType = TypeOfLine.Left;
            }
            else if (lastPartType == TypeOfLine.Diagr)
            {
                newType = TypeOfLine.Right;
            }

            if (GameManager.Instance.CurrentState == GameManager.State.AdventureMode && (Random.value <= GameManager.Instance.chanceOfPowerupSection / 100f))
            {
                // A straight goes between a diagonal and a Both section.
                if(lastPartType == TypeOfLine.Diagr || lastPartType == TypeOfLine.Diagl)
                {
                    AddSection(TypeOfLine.Straight);
                }

                newType = TypeOfLine.Both;
            }

            AddSection(newType);
            currentNumOfStraightInARow = 0;
            // The int overload excludes the maximum, so 4 and 8 give runs of 4 to 7.
            numOfStraightInARow = Random.Range(minNumOfStraightInARow, maxNumOfStraightInARow);
        }
    }

    /// <summary>
    /// If a section has more than one NextPart child, the last one found sets nextPos.
    /// </summary>
    public void AddSection(TypeOfLine type)
    {
        GameObject go = objPool.GetFromPool(type, nextPos);
        foreach (Transform child in go.transform)
        {
            if (child.CompareTag("NextPart"))
            {
                nextPos = child.position;
            }
        }
        listOfParts.Enqueue(go);
        lastPartType = type;
    }
}
