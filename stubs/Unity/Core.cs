// Stand-in for UnityEngine and UnityEngine.Events (Unity can't be had here): objects, hierarchy, maths, time, input, logging.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        internal string nm;

        Object Holder => this is Component c ? c.go : this;
        public string name { get => Holder.nm; set => Holder.nm = value; }

        public static implicit operator bool(Object o) => (object)o != null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? (object)a == b : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)SceneHost.Instantiate(original, parent);
        public static void Destroy(Object obj) => SceneHost.doomed.Add(obj);
        public static void DestroyImmediate(Object obj) => SceneHost.Destroy(obj);
        /// <summary>
        /// Empty here, so Unload destroys such objects with the rest; Unity keeps them alive when
        /// another scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class GameObject : Object
    {
        internal List<Component> comps = new List<Component>();
        internal bool active = true;

        public GameObject(string name)
        {
            nm = name;
            // Every object gets a RectTransform here; in Unity a new GameObject gets a plain
            // Transform.
            comps.Add(new RectTransform { go = this });
        }

        public Transform transform => (Transform)comps[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.p == null || transform.p.go.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            SceneHost.Sync(this);
        }

        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.go = this;
            comps.Add(c);
            SceneHost.Sync(this);
            return c;
        }

        public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken, live, started;

        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public T GetComponent<T>() => go.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => SceneHost.StartCoroutine(this, routine);
        public void StopAllCoroutines() => SceneHost.StopAll(this);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform p;
        internal List<Transform> kids = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public int childCount => kids.Count;
        Vector3 Origin => p == null ? Vector3.zero : p.position;
        /// <summary>
        /// Only parent offsets are added; Unity also applies parent rotation and scale, which
        /// localScale never affects here.
        /// </summary>
        public Vector3 position { get => Origin + localPosition; set => localPosition = value - Origin; }

        /// <summary>
        /// The local position is kept, so the world position shifts with the new parent; Unity's
        /// SetParent keeps the world position.
        /// </summary>
        public void SetParent(Transform parent)
        {
            p?.kids.Remove(this);
            p = parent;
            parent?.kids.Add(this);
            SceneHost.Sync(go);
        }

        /// <summary>
        /// Matches direct children by name only; Unity's Find also takes slash-separated paths.
        /// </summary>
        public Transform Find(string name) => kids.Find(k => k.name == name);
        public Transform GetChild(int index) => kids[index];
        // By index, as Unity's: a child removed during the loop shifts the ones after it.
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < kids.Count; i++)
                yield return kids[i];
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta, anchoredPosition;
        /// <summary>
        /// Size comes straight from sizeDelta; in Unity that holds only when the anchors meet at
        /// one point.
        /// </summary>
        public Rect rect => new Rect { width = sizeDelta.x, height = sizeDelta.y };
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) => (this.x, this.y) = (x, y);
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Rect
    {
        public float width, height;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
    }

    public class Sprite : Object
    {
    }

    public class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases()
        {
        }
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        /// <summary>
        /// Fixed at 60 frames per second, so only Frame calls move time; Unity uses scaled elapsed
        /// time.
        /// </summary>
        public static float time => frameCount / 60f;
    }

    public enum KeyCode { Tab = 9, Return = 13 }

    public static class Input
    {
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
    }

    public enum LogType { Error, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Application.Write("" + message, LogType.Log);
        public static void LogError(object message) => Application.Write("" + message, LogType.Error);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        /// <summary>
        /// Without the variable a fixed Launcher folder is used; Unity builds the path from the
        /// company and product names.
        /// </summary>
        public static string persistentDataPath => Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Launcher");

        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

        internal static void Write(string text, LogType type)
        {
            Console.Out.WriteLine(text);
            logMessageReceived?.Invoke(text, "", type);
        }
    }

    public class SerializeField : Attribute
    {
    }

    public class TextAreaAttribute : Attribute
    {
    }

    public class HeaderAttribute(string header) : Attribute
    {
        public string header = header;
    }

    public class TooltipAttribute(string tooltip) : Attribute
    {
        public string tooltip = tooltip;
    }

    public class HelpURLAttribute(string url) : Attribute
    {
        public string URL = url;
    }

    public class WaitForSeconds(float seconds)
    {
        internal float seconds = seconds;
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float until;
        internal bool done;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        List<(Object target, string method)> persistent = new List<(Object, string)>();
        List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveAllListeners() => calls.Clear();
        public void AddPersistentListener(Object target, string methodName) => persistent.Add((target, methodName));

        public void Invoke()
        {
            foreach (var (target, method) in persistent.ToArray())
                ((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, method))();
            foreach (var call in calls.ToArray())
                call();
        }

        internal UnityEvent Clone(Dictionary<Object, Object> map)
        {
            var e = new UnityEvent();
            foreach (var (target, method) in persistent)
                e.persistent.Add((map.TryGetValue(target, out var t) ? t : target, method));
            return e;
        }
    }
}
