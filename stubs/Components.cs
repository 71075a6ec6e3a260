// Stand-in for the Unity engine's built-in components. They hold what would be drawn; nothing is drawn.
using System;
using System.IO;

namespace UnityEngine
{
    public class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed at 1080 by 1920 here, whereas Unity reports the real screen or window
        /// size.
        /// </summary>
        public static int width => 1080;
        public static int height => 1920;
    }

    public static class Application
    {
        static string dataPath;
        public static int targetFrameRate;

        public static string persistentDataPath
        {
            get
            {
                dataPath ??= Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
            // Unity's persistentDataPath is read-only; this stub lets the host set it, and it
            // creates the folder on every read.
            set => dataPath = value;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    // An orthographic camera looking down the z axis.
    public class Camera : Component
    {
        public float orthographicSize = 5f;
        public Color backgroundColor;

        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.objects)
                {
                    if (go.activeInHierarchy && go.CompareTag("MainCamera") && go.GetComponent<Camera>() is Camera camera)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>
        /// Both conversions ignore the camera's rotation, which Unity's conversions apply.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 point)
        {
            Vector3 centre = transform.position;
            return new Vector3(centre.x + (point.x - .5f) * 2 * orthographicSize * aspect, centre.y + (point.y - .5f) * 2 * orthographicSize, centre.z + point.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 point)
        {
            Vector3 centre = transform.position;
            return new Vector3(((point.x - centre.x) / (2 * orthographicSize * aspect) + .5f) * Screen.width, ((point.y - centre.y) / (2 * orthographicSize) + .5f) * Screen.height, point.z - centre.z);
        }
    }

    // A box trigger: center and size are local, scaled with the object.
    public class Collider : Component
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// This test is axis-aligned and ignores rotation, unlike Unity's colliders.
        /// </summary>
        internal bool Overlaps(Collider other)
        {
            Vector3 scale = transform.lossyScale, otherScale = other.transform.lossyScale;
            Vector3 a = transform.position + Scaled(center, scale), b = other.transform.position + Scaled(other.center, otherScale);
            Vector3 half = Scaled(size, scale) * .5f, otherHalf = Scaled(other.size, otherScale) * .5f;
            return Math.Abs(a.x - b.x) < Math.Abs(half.x) + Math.Abs(otherHalf.x)
                && Math.Abs(a.y - b.y) < Math.Abs(half.y) + Math.Abs(otherHalf.y)
                && Math.Abs(a.z - b.z) < Math.Abs(half.z) + Math.Abs(otherHalf.z);
        }

        static Vector3 Scaled(Vector3 v, Vector3 scale) => new Vector3(v.x * scale.x, v.y * scale.y, v.z * scale.z);
    }

    public class LineRenderer : Component
    {
        [SerializeField]
        Vector3[] positions = new Vector3[2];

        public Vector3 GetPosition(int index) => positions[index];
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class TrailRenderer : Component
    {
        public Color startColor = Color.white;
        /// <summary>
        /// Clear does nothing here; in Unity it removes the trail's points.
        /// </summary>
        public void Clear()
        {
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class MeshRenderer : Component
    {
        public Material sharedMaterial;
    }

    public class SpriteRenderer : Component
    {
        public Color color = Color.white;
    }

    // Remembers the state it was told to play.
    public class Animator : Component
    {
        public float speed = 1f;
        public string playing { get; private set; }
        public void Play(string stateName) => playing = stateName;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Clear()
        {
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public class RectTransform : Component
    {
        public Vector2 sizeDelta;
    }
}
