// Stand-in for the Unity player loop: message dispatch (Awake, OnEnable, Start, Update, FixedUpdate,
// OnDisable, OnDestroy), coroutines, deferred Destroy and scene loading by index. The host drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static int buildingScene;
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static readonly HashSet<Component> awoken = new HashSet<Component>();
        static readonly HashSet<Component> enabled = new HashSet<Component>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<Action> endOfFrame = new List<Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static bool loading;
        static int frames;

        // Destroys every object and forgets every coroutine and pending action.
        public static void Reset()
        {
            foreach (GameObject r in roots.ToList())
            {
                DestroyNow(r);
            }
            coroutines.Clear();
            destroyQueue.Clear();
            endOfFrame.Clear();
            awoken.Clear();
            enabled.Clear();
            started.Clear();
        }

        // Registers the code that builds scene `index`, as a scene file would hold it.
        public static void RegisterScene(int index, Action build)
        {
            scenes[index] = build;
        }

        public static IEnumerable<GameObject> AllObjects()
        {
            var list = new List<GameObject>();
            foreach (GameObject r in roots.ToList())
            {
                Walk(r, list);
            }
            return list;
        }

        static void Walk(GameObject g, List<GameObject> list)
        {
            if (g.destroyed)
            {
                return;
            }
            list.Add(g);
            foreach (Transform c in g.transform.children.ToList())
            {
                Walk(c.gameObject, list);
            }
        }

        // Builds scene `index` now: objects first, then Awake and OnEnable on the active ones.
        public static void BuildScene(int index)
        {
            int before = buildingScene;
            bool wasLoading = loading;
            buildingScene = index;
            loading = true;
            var existing = new HashSet<GameObject>(roots);
            try
            {
                if (scenes.TryGetValue(index, out Action build))
                {
                    build();
                }
            }
            finally
            {
                loading = wasLoading;
                buildingScene = before;
            }
            if (!loading)
            {
                foreach (GameObject r in roots.Where(r => !existing.Contains(r)).ToList())
                {
                    foreach (GameObject g in AllUnder(r))
                    {
                        if (g.activeInHierarchy)
                        {
                            Wake(g);
                        }
                    }
                }
            }
        }

        static List<GameObject> AllUnder(GameObject g)
        {
            var list = new List<GameObject>();
            Walk(g, list);
            return list;
        }

        public static void LoadScene(int index, bool additive)
        {
            endOfFrame.Add(() =>
            {
                if (!additive)
                {
                    foreach (GameObject r in roots.Where(r => r.scene != -1).ToList())
                    {
                        DestroyNow(r);
                    }
                    SceneManagement.SceneManager.activeIndex = index;
                }
                BuildScene(index);
            });
        }

        public static void UnloadScene(int index)
        {
            endOfFrame.Add(() =>
            {
                foreach (GameObject r in roots.Where(r => r.scene == index).ToList())
                {
                    DestroyNow(r);
                }
            });
        }

        internal static bool IsAwake(Component c)
        {
            return awoken.Contains(c);
        }

        internal static void ComponentAdded(Component c)
        {
            if (!loading && c.gameObject.activeInHierarchy)
            {
                WakeComponent(c);
            }
        }

        static void Wake(GameObject g)
        {
            foreach (Component c in g.components.ToList())
            {
                WakeComponent(c);
            }
        }

        // Awake once, then OnEnable if the component is enabled and has not had it yet.
        static void WakeComponent(Component c)
        {
            if (c.destroyed)
            {
                return;
            }
            if (awoken.Add(c))
            {
                Call(c, "Awake");
            }
            if ((!(c is Behaviour b) || b.enabled) && c.gameObject.activeInHierarchy && enabled.Add(c))
            {
                Call(c, "OnEnable");
            }
        }

        // OnDisable for a component that had OnEnable; its coroutines stop with its object.
        static void Sleep(Component c, bool stopCoroutines)
        {
            if (enabled.Remove(c))
            {
                Call(c, "OnDisable");
            }
            if (stopCoroutines && c is MonoBehaviour m)
            {
                StopAllCoroutines(m);
            }
        }

        internal static void BehaviourEnabled(Behaviour b, bool value)
        {
            if (value && b.gameObject.activeInHierarchy && !loading)
            {
                WakeComponent(b);
            }
            else if (!value)
            {
                Sleep(b, false);
            }
        }

        internal static void ActivationChanged(GameObject g, bool active)
        {
            if (loading)
            {
                return;
            }
            foreach (GameObject o in AllUnder(g))
            {
                if (active && o.activeInHierarchy)
                {
                    Wake(o);
                }
                else if (!active && !o.activeInHierarchy)
                {
                    foreach (Component c in o.components.ToList())
                    {
                        Sleep(c, true);
                    }
                }
            }
        }

        static MethodInfo Find(Type t, string name)
        {
            lock (methods)
            {
                if (!methods.TryGetValue((t, name), out MethodInfo m))
                {
                    for (Type x = t; x != null && m == null; x = x.BaseType)
                    {
                        m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == 0);
                    }
                    methods[(t, name)] = m;
                }
                return m;
            }
        }

        // Calls a message by name; exceptions are logged, as the player does.
        public static void Call(Component c, string name)
        {
            MethodInfo m = Find(c.GetType(), name);
            if (m == null)
            {
                return;
            }
            try
            {
                object r = m.Invoke(c, null);
                if (r is IEnumerator e && c is MonoBehaviour mb)
                {
                    StartCoroutine(mb, e);
                }
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
        }

        // One frame: Start, FixedUpdate, Update, coroutines, then destroys and scene loads.
        public static void Frame(float deltaTime = 0.02f)
        {
            Time.deltaTime = deltaTime;
            // FixedUpdate runs exactly once per frame here, with Time.fixedDeltaTime set to the
            // frame's deltaTime. Unity steps FixedUpdate on its own fixed timestep instead, so in
            // Unity it can run zero, one or several times in one frame.
            Time.fixedDeltaTime = deltaTime;
            Time.time += deltaTime;
            frames++;
            var live = AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Behaviour>()
                .Where(b => enabled.Contains(b)).ToList();
            foreach (Behaviour b in live)
            {
                if (enabled.Contains(b) && started.Add(b))
                {
                    Call(b, "Start");
                }
            }
            foreach (string message in new[] { "FixedUpdate", "Update" })
            {
                foreach (Behaviour b in live)
                {
                    if (enabled.Contains(b) && started.Contains(b))
                    {
                        Call(b, message);
                    }
                }
            }
            RunCoroutines();
            foreach (Behaviour b in live)
            {
                if (enabled.Contains(b) && started.Contains(b))
                {
                    Call(b, "LateUpdate");
                }
            }
            EndFrame();
            Input.EndFrame();
        }

        static void EndFrame()
        {
            var queue = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (Object o in queue)
            {
                DestroyNow(o);
            }
            var actions = endOfFrame.ToList();
            endOfFrame.Clear();
            foreach (Action a in actions)
            {
                a();
            }
            UI.InputField.ApplyFocus();
        }

        internal static void QueueDestroy(Object o)
        {
            destroyQueue.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed)
            {
                return;
            }
            if (o is GameObject g)
            {
                foreach (GameObject x in AllUnder(g))
                {
                    foreach (Component c in x.components.ToList())
                    {
                        Kill(c);
                    }
                    x.destroyed = true;
                }
                Transform p = g.transform.parentField;
                if (p != null)
                {
                    p.children.Remove(g.transform);
                }
                roots.Remove(g);
            }
            else if (o is Component c)
            {
                // Destroying a Transform is silently ignored here. Unity also refuses it, but it
                // logs an error saying to destroy the GameObject instead.
                if (c is Transform)
                {
                    return;
                }
                Kill(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                o.destroyed = true;
            }
        }

        // OnDisable and OnDestroy if it had OnEnable and Awake, then the engine forgets it.
        static void Kill(Component c)
        {
            Sleep(c, true);
            if (awoken.Contains(c))
            {
                Call(c, "OnDestroy");
            }
            awoken.Remove(c);
            enabled.Remove(c);
            started.Remove(c);
            c.destroyed = true;
        }

        // Sends a message such as OnApplicationQuit to every live component.
        public static void Broadcast(string message)
        {
            foreach (Component c in AllObjects().SelectMany(g => g.components).ToList())
            {
                Call(c, message);
            }
        }

        // Coroutines -----------------------------------------------------------------------

        public static int RequestsInFlight;

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner && c.root == routine).ToList())
            {
                StopCoroutine(co);
            }
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co != null)
            {
                co.done = true;
                coroutines.Remove(co);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner).ToList())
            {
                StopCoroutine(co);
            }
        }

        static bool Ready(Coroutine co)
        {
            object w = co.waiting;
            switch (w)
            {
                case null:
                    return true;
                case AsyncOperation a:
                    return a.isDone;
                case Coroutine other:
                    return other.done;
                // Any other yielded value resumes the coroutine on the next frame in this stub.
                // Unity holds a coroutine on WaitForSeconds, WaitForEndOfFrame or
                // WaitForFixedUpdate until its time or its point in the frame comes.
                default:
                    return true;
            }
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (co.done || co.owner.destroyed)
                {
                    coroutines.Remove(co);
                    continue;
                }
                if (co.frame != frames && Ready(co))
                {
                    Step(co);
                }
            }
        }

        static void Step(Coroutine co)
        {
            co.waiting = null;
            while (!co.done && co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    more = false;
                    co.stack.Clear();
                    break;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waiting = y;
                co.frame = frames;
                return;
            }
            co.done = true;
            coroutines.Remove(co);
        }
    }

    public class YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    // Run as a nested iterator: the predicate is checked once a frame, and never again once it has
    // returned true, since the iterator has then ended.
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !predicate(); }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool doneField = true;

        public bool isDone
        {
            get { return doneField; }
        }
    }
}
