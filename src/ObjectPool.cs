/*
 * Keeps inactive track sections in one queue per line type and hands them out again. GetFromPool
 * reuses a queued section or clones the first prefab in parts with that type, calls OnObjectSpawn
 * on it outside the menu, and parents it under the pool. AddToPool deactivates a section and
 * queues it, creating that type's queue on first use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public enum PowerupTypes { invincibility, doublePoints, shrink, slowmo, plusCoins, minusCoins };
public enum TypeOfLine { Straight, Diagl, Diagr, Left, Right, Both};
public interface IPooledObject { void OnObjectSpawn(); }

public class ObjectPool : MonoBehaviour
{
    public static ObjectPool Instance;

    public LinePart[] parts;
    /// <summary>
    /// A type has a key only after its first section has been returned through AddToPool.
    /// </summary>
    public Dictionary<TypeOfLine, Queue<GameObject>> poolDictionary = new Dictionary<TypeOfLine, Queue<GameObject>>();

    void Awake()
    {
        Instance = this;
    }

    public GameObject GetFromPool(TypeOfLine type, Vector3 position)
    {
        GameObject go = null;

        if (!poolDictionary.ContainsKey(type))
        { 
            for (int i = 0; i < parts.Length; i++)
            {
                // Without a pooled instance, a new one is cloned from the first prefab of the
                // matching type; if there is none, go stays null and the GetComponent below
                // throws.
                if (parts[i].type == type)
                {
                    go = Instantiate(parts[i].gameObject, position, Quaternion.identity);
                    break;
                }
            }
        }
        else if (poolDictionary[type].Count > 0)
        {
            // A reused section is reactivated and moved to the requested position with no
            // rotation.
            go = poolDictionary[type].Dequeue();
            go.SetActive(true);
            go.transform.position = position;
            go.transform.rotation = Quaternion.identity;
        }
        else
        {
            for (int i = 0; i < parts.Length; i++)
            {
                if (parts[i].type == type)
                {
                    go = Instantiate(parts[i].gameObject, position, Quaternion.identity);
                    break;
                }
            }
        }

        IPooledObject pooledObject = go.GetComponent<IPooledObject>();

        // Outside the menu this resets the section's random switch state and pickups, while menu
        // sections keep their prefab state.
        if(pooledObject != null && GameManager.Instance.CurrentState != GameManager.State.Menu)
        {
            pooledObject.OnObjectSpawn();
        }

        // Cloned and reused sections alike end up as children of the pool.
        go.transform.SetParent(transform);

        return go;
    }

    public void AddToPool(TypeOfLine type, GameObject go)
    {
        // The section is hidden before it is queued, and GetFromPool shows it again.
        go.SetActive(false);

        if (poolDictionary.ContainsKey(type))
        {
            poolDictionary[type].Enqueue(go);
        }
        else
        {
            Queue<GameObject> newQue = new Queue<GameObject>();
            newQue.Enqueue(go);
            poolDictionary.Add(type, newQue);
        }
    }
}
