// Stand-in for Unity's player loop (Unity can't be had here): loaded roots, life cycle, cloning, coroutines, frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class SceneHost
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<Object> doomed = new List<Object>();
        static readonly Queue<(SendOrPostCallback d, object s)> posted = new Queue<(SendOrPostCallback, object)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Context context = new Context();

        public static IEnumerable<GameObject> Roots => roots.ToArray();

        public static void Load(GameObject root)
        {
            roots.Add(root);
            SynchronizationContext.SetSynchronizationContext(context);
            Sync(root);
        }

        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            // Coroutines started during this frame resume in the next one.
            var due = routines.ToArray();
            int n;
            lock (posted)
                n = posted.Count;
            for (; n > 0; n--)
            {
                (SendOrPostCallback d, object s) p;
                lock (posted)
                {
                    if (posted.Count == 0)
                        break;
                    p = posted.Dequeue();
                }
                Run(() => p.d(p.s));
            }
            var all = Components();
            foreach (var c in all)
                if (c.live && !c.started)
                {
                    c.started = true;
                    Call(c, "Start");
                }
            foreach (var c in all)
                if (c.live && c.started)
                    Call(c, "Update");
            foreach (var co in due)
                if (!co.done && Time.time + 1e-4f >= co.until)
                    Step(co);
            while (doomed.Count > 0)
            {
                var o = doomed[0];
                doomed.RemoveAt(0);
                Destroy(o);
            }
            Input.keys.Clear();
            Time.frameCount++;
        }

        public static void PressKey(KeyCode key) => Input.keys.Add(key);

        public static void Quit()
        {
            foreach (var c in Components())
                Call(c, "OnApplicationQuit");
        }

        public static void Unload()
        {
            foreach (var r in roots.ToArray())
                Destroy(r);
            routines.Clear();
            doomed.Clear();
            Input.keys.Clear();
            lock (posted)
                posted.Clear();
        }

        static List<Component> Components()
        {
            var list = new List<Component>();
            foreach (var r in roots.ToArray())
                Collect(r, list);
            return list;
        }

        static void Collect(GameObject g, List<Component> list)
        {
            list.AddRange(g.comps);
            foreach (var t in g.transform.kids)
                Collect(t.go, list);
        }

        /// <summary>
        /// Behaviour.enabled is never checked, so a disabled behaviour still gets Start and Update;
        /// Unity skips both for disabled behaviours.
        /// </summary>
        static bool Want(Component c)
        {
            var t = c.transform;
            while (t.p != null)
                t = t.p;
            return !c.destroyed && c.go.activeInHierarchy && roots.Contains(t.go);
        }

        // Brings every component under g in line with whether it is active in a loaded scene.
        internal static void Sync(GameObject g)
        {
            foreach (var c in g.comps.ToArray())
            {
                if (Want(c) && !c.live)
                {
                    if (!c.awoken)
                    {
                        c.awoken = true;
                        Call(c, "Awake");
                        if (!Want(c) || c.live)
                            continue;
                    }
                    c.live = true;
                    Call(c, "OnEnable");
                }
                else if (!Want(c) && c.live)
                {
                    c.live = false;
                    StopAll(c);
                    Call(c, "OnDisable");
                }
            }
            foreach (Transform t in g.transform)
                Sync(t.go);
        }

        internal static void Destroy(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject g)
            {
                Kill(g);
                g.transform.p?.kids.Remove(g.transform);
                roots.Remove(g);
            }
            else if (obj is Component c)
            {
                Kill(c);
                c.go.comps.Remove(c);
            }
            obj.destroyed = true;
        }

        static void Kill(GameObject g)
        {
            foreach (var c in g.comps.ToArray())
                Kill(c);
            foreach (Transform t in g.transform)
                Kill(t.go);
            g.destroyed = true;
        }

        static void Kill(Component c)
        {
            if (c.live)
            {
                c.live = false;
                Call(c, "OnDisable");
            }
            if (c.awoken)
                Call(c, "OnDestroy");
            StopAll(c);
            c.destroyed = true;
        }

        internal static Object Instantiate(Object original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            var g = Clone(original as GameObject ?? ((Component)original).go, map);
            g.nm += "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component c)
                    for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                        foreach (var f in t.GetFields(All))
                            if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                                f.SetValue(kv.Value, Map(f.GetValue(c), map));
            // A null parent leaves the clone outside every loaded root, so it is never awoken or
            // updated; Unity puts it at the scene root, where it runs.
            g.transform.SetParent(parent);
            return map[original];
        }

        static GameObject Clone(GameObject g, Dictionary<Object, Object> map)
        {
            var n = new GameObject(g.nm) { active = g.active };
            map[g] = n;
            map[g.transform] = n.transform;
            foreach (var c in g.comps)
                if (!(c is Transform))
                {
                    var k = (Component)Activator.CreateInstance(c.GetType(), true);
                    k.go = n;
                    n.comps.Add(k);
                    map[c] = k;
                }
            foreach (var t in g.transform.kids)
            {
                var k = Clone(t.go, map).transform;
                k.p = n.transform;
                n.transform.kids.Add(k);
            }
            return n;
        }

        /// <summary>
        /// Arrays and instances of plain serializable classes pass through unchanged, so the clone
        /// shares them; Unity's Instantiate gives the clone its own copies.
        /// </summary>
        static object Map(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o)
                return map.TryGetValue(o, out var r) ? r : o;
            if (v is UnityEvent e)
                return e.Clone(map);
            if (v is IList l && v.GetType().IsGenericType)
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var x in l)
                    n.Add(Map(x, map));
                return n;
            }
            return v;
        }

        static void Call(Component c, string name)
        {
            var key = (c.GetType(), name);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = key.Item1; m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(name, All, Type.EmptyTypes);
                methods[key] = m;
            }
            if (m != null)
                Run(() => m.Invoke(c, BindingFlags.DoNotWrapExceptions, null, null, null));
        }

        static void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!Want(owner))
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            routines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopAll(Component owner)
        {
            foreach (var co in routines)
                if ((object)co.owner == owner)
                    co.done = true;
            routines.RemoveAll(co => co.done);
        }

        // Runs the coroutine to its next yield: a nested enumerator first runs to its end.
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                var e = co.stack.Peek();
                bool more;
                try
                {
                    more = e.MoveNext();
                }
                catch (Exception x)
                {
                    Debug.LogError(x);
                    co.done = true;
                    routines.Remove(co);
                    return;
                }
                if (co.done)
                    return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.done = true;
                        routines.Remove(co);
                    }
                }
                else if (e.Current is IEnumerator nested)
                    co.stack.Push(nested);
                else
                {
                    // Any other yielded value, a Coroutine included, resumes on the next frame;
                    // Unity waits for a yielded Coroutine to finish.
                    co.until = e.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
                    return;
                }
            }
        }

        class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                lock (posted)
                    posted.Enqueue((d, state));
            }

            /// <summary>
            /// Send only queues the callback and returns at once; SynchronizationContext.Send runs
            /// it before returning.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => Post(d, state);
            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
