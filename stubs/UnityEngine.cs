// Stand-in for the Unity engine (not rebuilt): only what src/Assets, the start and the tests call.
// MonoBehaviour.Step runs one frame: Start, then Update, then the coroutines whose wait has run out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 one => new Vector3(1f, 1f, 1f);
    }

    // Holds only a local turn, in degrees, that DOLocalRotate can change
    public struct Quaternion
    {
        public Vector3 eulerAngles;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }

    public class GameObject
    {
        public string name;
        public GameObject parent;
        internal readonly List<GameObject> children = new List<GameObject>();
        readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name, GameObject parent = null)
        {
            this.name = name;
            this.parent = parent;
            parent?.children.Add(this);
        }

        public bool activeInHierarchy => active && (parent == null || parent.activeInHierarchy);

        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.GetComponent<Transform>();

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// Matches only a direct child's exact name; Unity's Find also takes paths such as "a/b".
        /// </summary>
        public Transform Find(string child) => gameObject.children.Find(c => c.name == child)?.GetComponent<Transform>();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public class WaitForSeconds
    {
        public readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class MonoBehaviour : Component
    {
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static double now;
        readonly List<(IEnumerator routine, double resumeAt)> routines = new List<(IEnumerator, double)>();
        bool started;

        public MonoBehaviour()
        {
            behaviours.Add(this);
        }

        // One frame of the given seconds
        public static void Step(float seconds)
        {
            Time.deltaTime = seconds;
            now += seconds;
            // Start is called for every new behaviour, active or not; Unity calls Start only once
            // the object is active and the script enabled.
            foreach (MonoBehaviour b in behaviours.Where(b => !b.started).ToList())
            {
                b.started = true;
                b.Call("Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b.gameObject.activeInHierarchy).ToList())
            {
                b.Call("Update");
            }
            // Coroutines of an inactive object are only held back here and go on when it is active
            // again; Unity stops them when the object is deactivated.
            foreach (MonoBehaviour b in behaviours.Where(b => b.gameObject.activeInHierarchy).ToList())
            {
                foreach (var r in b.routines.Where(r => r.resumeAt <= now).ToList())
                {
                    if (b.routines.Remove(r)) b.StartCoroutine(r.routine);
                }
            }
        }

        void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }

        // Runs the routine up to its next yield
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                // A routine started during Update that yields anything but a WaitForSeconds is due
                // at once and resumes in the same frame's coroutine pass, whereas Unity resumes a
                // yield of null on the next frame.
                routines.Add((routine, now + ((routine.Current as WaitForSeconds)?.seconds ?? 0f)));
            }
        }

        public void StopAllCoroutines() => routines.Clear();
    }

    public static class Random
    {
        static System.Random random = new System.Random();

        public static void InitState(int seed) => random = new System.Random(seed);

        public static int Range(int min, int max) => random.Next(min, max);
    }

    // Kept in a plain file in the working directory, one "key=value" a line
    public static class PlayerPrefs
    {
        const string File = "PlayerPrefs.txt";

        static Dictionary<string, int> Load() => System.IO.File.Exists(File)
            ? System.IO.File.ReadAllLines(File).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        public static int GetInt(string key) => Load().GetValueOrDefault(key);

        public static void SetInt(string key, int value)
        {
            Dictionary<string, int> prefs = Load();
            if (prefs.TryGetValue(key, out int saved) && saved == value) return;
            prefs[key] = value;
            System.IO.File.WriteAllLines(File, prefs.Select(p => p.Key + "=" + p.Value));
        }
    }

    // No sound device here: Play prints which sound played
    public class AudioSource : Component
    {
        public string clip;

        public void Play() => Console.WriteLine("sound: " + clip);
    }
}

namespace UnityEngine.UI
{
    public class Text : Component
    {
        public string text = string.Empty;
    }

    public class Image : Component
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
    }

    public class Button : Component
    {
        public readonly ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            Action listeners;

            public void AddListener(Action call) => listeners += call;

            public void RemoveAllListeners() => listeners = null;

            public void Invoke() => listeners?.Invoke();
        }
    }
}
