// Stand-in for the Unity engine's player loop: the frame step that the host calls, messages sent by
// reflection, coroutines, trigger overlaps, Time and Input. Not Unity; it draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
            }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitingFor;
        internal double resumeAt;
        internal int frame;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForSecondsRealtime
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        internal static double scaledTime;
        internal static double realTime;
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time => (float)scaledTime;

        internal static void Advance(float step)
        {
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            scaledTime += deltaTime;
            realTime += step;
        }
    }

    public enum KeyCode { Space }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public TouchPhase phase;
    }

    // This stand-in has no touch screen: the host presses keys instead.
    public static class Input
    {
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        public static int touchCount => 0;

        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");

        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);

        // The host presses a key for the next frame.
        public static void PressKey(KeyCode key) => pressed.Add(key);

        internal static void Clear() => pressed.Clear();
    }

    // What the host calls: Step runs one frame, Clear empties the scene.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int frame;

        public static void Step(float seconds)
        {
            frame++;
            Time.Advance(seconds);
            // Physics runs once per Step here, whereas Unity steps physics on its fixed timestep,
            // which can run zero or several times in one frame.
            Physics();
            MonoBehaviour[] now = behaviours.ToArray();
            foreach (MonoBehaviour behaviour in now)
            {
                if (behaviour.awoken && !behaviour.started && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            // Only Start and Update are sent each frame; Unity also sends FixedUpdate and
            // LateUpdate.
            foreach (MonoBehaviour behaviour in now)
            {
                if (behaviour.started && behaviour.gameObject.activeInHierarchy)
                {
                    Send(behaviour, "Update");
                }
            }
            foreach (Coroutine routine in coroutines.ToArray())
            {
                if (!routine.done && routine.frame < frame && Ready(routine))
                {
                    Advance(routine);
                }
            }
            coroutines.RemoveAll(routine => routine.done);
            Input.Clear();
        }

        public static void Clear()
        {
            foreach (GameObject go in objects.ToArray())
            {
                Destroy(go);
            }
            objects.Clear();
            behaviours.Clear();
            colliders.Clear();
            coroutines.Clear();
            touching.Clear();
            Time.scaledTime = Time.realTime = 0;
            Time.timeScale = 1f;
            Input.Clear();
            Analytics.AnalyticsEvent.sent.Clear();
            Social.Clear();
        }

        internal static void Track(Component component)
        {
            if (component is MonoBehaviour behaviour)
            {
                behaviours.Add(behaviour);
            }
            else if (component is Collider collider)
            {
                colliders.Add(collider);
            }
        }

        internal static void Forget(Component component)
        {
            behaviours.Remove(component as MonoBehaviour);
            colliders.Remove(component as Collider);
        }

        internal static void Awake(MonoBehaviour behaviour)
        {
            behaviour.awoken = true;
            Send(behaviour, "Awake");
        }

        internal static void Activated(GameObject go)
        {
            // Only Awake is sent on activation; Unity also sends OnEnable here and OnDisable on
            // deactivation, which this stub never calls.
            foreach (Component component in go.components.ToArray())
            {
                if (component is MonoBehaviour behaviour && !behaviour.awoken && go.activeInHierarchy)
                {
                    Awake(behaviour);
                }
            }
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeInHierarchy)
                {
                    Activated(child.gameObject);
                }
            }
        }

        // An object going inactive stops its coroutines and forgets its overlaps.
        internal static void Deactivated(GameObject go)
        {
            foreach (Coroutine routine in coroutines)
            {
                if (routine.owner.transform.IsWithin(go.transform))
                {
                    routine.done = true;
                }
            }
            touching.RemoveWhere(pair => pair.Item1.transform.IsWithin(go.transform) || pair.Item2.transform.IsWithin(go.transform));
        }

        internal static void Destroy(GameObject go)
        {
            Deactivated(go);
            go.transform.parentTransform?.children.Remove(go.transform);
            go.transform.parentTransform = null;
            MarkDestroyed(go);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (Component component in go.components)
            {
                component.destroyed = true;
                Forget(component);
            }
            foreach (Transform child in go.transform.children)
            {
                MarkDestroyed(child.gameObject);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var started = new Coroutine { owner = owner, routine = routine };
            coroutines.Add(started);
            Advance(started);
            return started;
        }

        static bool Ready(Coroutine routine)
        {
            switch (routine.waitingFor)
            {
                case Coroutine inner:
                    return inner.done;
                case WaitForSeconds _:
                    return Time.scaledTime >= routine.resumeAt;
                case WaitForSecondsRealtime _:
                    return Time.realTime >= routine.resumeAt;
                // Any other yielded value, including an IEnumerator, resumes on the next frame;
                // Unity would first run a yielded IEnumerator as a nested coroutine.
                default:
                    return true;
            }
        }

        // Runs a coroutine up to its next yield.
        static void Advance(Coroutine routine)
        {
            routine.frame = frame;
            try
            {
                if (!routine.routine.MoveNext())
                {
                    routine.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                routine.done = true;
                Debug.LogError(e);
                return;
            }
            routine.waitingFor = routine.routine.Current;
            if (routine.waitingFor is WaitForSeconds wait)
            {
                routine.resumeAt = Time.scaledTime + wait.seconds;
            }
            else if (routine.waitingFor is WaitForSecondsRealtime realtime)
            {
                routine.resumeAt = Time.realTime + realtime.seconds;
            }
        }

        // Colliders that start to overlap send OnTriggerEnter to both sides.
        static void Physics()
        {
            // Every overlapping pair of active colliders gets OnTriggerEnter here, with no
            // Rigidbody or trigger flag needed as Unity requires.
            Collider[] live = colliders.Where(c => c.gameObject.activeInHierarchy).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            var entered = new List<(Collider, Collider)>();
            for (int i = 0; i < live.Length; i++)
            {
                for (int j = i + 1; j < live.Length; j++)
                {
                    if (live[i].Overlaps(live[j]))
                    {
                        now.Add((live[i], live[j]));
                        if (!touching.Contains((live[i], live[j])))
                        {
                            entered.Add((live[i], live[j]));
                        }
                    }
                }
            }
            touching = now;
            // Only OnTriggerEnter is sent; Unity also sends OnTriggerStay and OnTriggerExit.
            foreach ((Collider a, Collider b) in entered)
            {
                SendToObject(a.gameObject, b);
                SendToObject(b.gameObject, a);
            }
        }

        static void SendToObject(GameObject go, Collider other)
        {
            foreach (Component component in go.components.ToArray())
            {
                if (component is MonoBehaviour behaviour && behaviour.awoken && go.activeInHierarchy)
                {
                    Send(behaviour, "OnTriggerEnter", other);
                }
            }
        }

        static void Send(MonoBehaviour behaviour, string message, params object[] args)
        {
            Type type = behaviour.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                messages[(type, message)] = method;
            }
            try
            {
                method?.Invoke(behaviour, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }
}
