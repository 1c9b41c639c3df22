// Stand-in for the Unity engine API (not Unity's code): the frame loop, script messages, coroutines, Time, async operations.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Host API: the host calls Frame() once per frame and reads quitRequested.
    public static class Engine
    {
        public static bool quitRequested;

        // Live scene and DontDestroyOnLoad objects in creation order (assets excluded).
        public static IEnumerable<GameObject> GameObjects => allObjects.ToArray();

        internal static readonly List<GameObject> allObjects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<AsyncOperation> pendingOps = new List<AsyncOperation>();
        static readonly List<List<MonoBehaviour>> deferStack = new List<List<MonoBehaviour>>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal static int assetDepth;
        internal static bool inFrame;
        internal static int frameCount;

        public static void Frame()
        {
            inFrame = true;
            try
            {
                if (frameCount > 0) Time.now += Time.deltaTime;
                frameCount++;
                foreach (MonoBehaviour mb in Behaviours())
                    if (Runnable(mb) && !mb.started) { mb.started = true; Send(mb, "Start"); }
                foreach (MonoBehaviour mb in Behaviours())
                    if (Runnable(mb) && mb.started) Send(mb, "Update");
                foreach (Coroutine c in coroutines.ToArray())
                    if (!c.done && c.Ready()) Advance(c);
                foreach (MonoBehaviour mb in Behaviours())
                    if (Runnable(mb) && mb.started) Send(mb, "LateUpdate");
                foreach (AudioSource source in components.OfType<AudioSource>().ToArray())
                    source.Advance(Time.deltaTime);
                foreach (AsyncOperation op in pendingOps.ToArray())
                    if (op.EndOfFrame()) RemoveRef(pendingOps, op);
                ProcessDestroys();
                SceneManager.RunPending();
                Screen.EndFrame();
                Input.EndFrame();
            }
            finally { inFrame = false; }
        }

        static MonoBehaviour[] Behaviours() => components.OfType<MonoBehaviour>().ToArray();

        static bool Runnable(MonoBehaviour mb) =>
            mb.awakened && !mb.destroyed && !mb.pendingDestroy && mb.enabled && mb.gameObject.activeInHierarchy;

        // Calls a message method by name (private or public, no parameters), as Unity does.
        internal static void Send(MonoBehaviour mb, string message)
        {
            Type type = mb.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                if (method.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null) is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (Exception e) { LogException(e); }
        }

        // As in Unity, an exception in a script message or coroutine is logged and the loop goes on.
        internal static void LogException(Exception e) => Console.Error.WriteLine(e.ToString());

        // ---- object registry and deferred Awake ----

        internal static void Register(GameObject go)
        {
            if (assetDepth > 0) go.isAsset = true;
            else allObjects.Add(go);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.isAsset) return;
            components.Add(c);
            if (c is MonoBehaviour mb) QueueAwake(mb);
        }

        // While a scene or a copy is built, Awakes wait until the whole build is in place.
        internal static void BeginDefer() => deferStack.Add(new List<MonoBehaviour>());

        internal static void EndDefer()
        {
            List<MonoBehaviour> list = deferStack[deferStack.Count - 1];
            deferStack.RemoveAt(deferStack.Count - 1);
            if (deferStack.Count > 0) deferStack[deferStack.Count - 1].AddRange(list);
            else foreach (MonoBehaviour mb in list) TryAwake(mb);
        }

        static void QueueAwake(MonoBehaviour mb)
        {
            if (deferStack.Count > 0) deferStack[deferStack.Count - 1].Add(mb);
            else TryAwake(mb);
        }

        static void TryAwake(MonoBehaviour mb)
        {
            if (mb.awakened || mb.destroyed || mb.pendingDestroy || mb.gameObject.isAsset || !mb.gameObject.activeInHierarchy) return;
            mb.awakened = true;
            Send(mb, "Awake");
        }

        // Becoming active in hierarchy wakes components not yet awakened; becoming inactive stops coroutines.
        internal static void ActivationChanged(GameObject go)
        {
            if (go.isAsset) return;
            bool active = go.activeInHierarchy;
            foreach (GameObject g in go.Subtree())
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (!active) StopCoroutines(mb);
                    else if (!mb.awakened && g.activeInHierarchy) QueueAwake(mb);
                }
        }

        // ---- destruction ----

        internal static void ProcessDestroys()
        {
            while (pendingDestroys.Count > 0)
            {
                Object[] batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                List<GameObject> subtree = go.Subtree();
                foreach (GameObject g in subtree)
                {
                    g.pendingDestroy = true;
                    foreach (Component c in g.components.ToArray())
                    {
                        c.pendingDestroy = true;
                        if (c is MonoBehaviour mb && mb.awakened) Send(mb, "OnDestroy");
                    }
                }
                Transform t = go.transform;
                if (t._parent != null) RemoveRef(t._parent._children, t);
                t._parent = null;
                foreach (GameObject g in subtree)
                {
                    foreach (Component c in g.components) Forget(c);
                    RemoveRef(allObjects, g);
                    g.destroyed = true;
                }
            }
            else if (o is Component c)
            {
                c.pendingDestroy = true;
                if (c is MonoBehaviour mb && mb.awakened) Send(mb, "OnDestroy");
                RemoveRef(c.gameObject.components, c);
                Forget(c);
            }
            else o.destroyed = true;
        }

        static void Forget(Component c)
        {
            if (c is MonoBehaviour mb) StopCoroutines(mb);
            RemoveRef(components, c);
            c.destroyed = true;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        // Runs the coroutine to its next yield and records what it waits for.
        static void Advance(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { LogException(e); more = false; }
            if (c.done) return;
            if (!more) { StopCoroutine(c); return; }
            object yielded = c.routine.Current;
            c.resumeFrame = frameCount + 1;
            c.wait = yielded;
            if (yielded is WaitForSeconds w) c.resumeTime = Time.now + w.seconds;
        }

        internal static void StopCoroutine(Coroutine c)
        {
            if (c.done) return;
            c.done = true;
            RemoveRef(coroutines, c);
        }

        internal static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine c in coroutines.ToArray())
                if (ReferenceEquals(c.owner, mb)) StopCoroutine(c);
        }

        // ---- helpers ----

        internal static int IndexOfRef<T>(List<T> list, T item) where T : class
        {
            for (int i = 0; i < list.Count; i++) if (ReferenceEquals(list[i], item)) return i;
            return -1;
        }

        internal static void RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = IndexOfRef(list, item);
            if (i >= 0) list.RemoveAt(i);
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal object wait;
        internal int resumeFrame;
        internal double resumeTime;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal bool Ready()
        {
            if (Engine.frameCount < resumeFrame) return false;
            switch (wait)
            {
                case WaitForSeconds _: return Time.now + 1e-6 >= resumeTime;
                case AsyncOperation op: return op.isDone;
                // A yielded Coroutine falls here and resumes on the next frame, unlike Unity,
                // where yield return of a started coroutine waits until that coroutine finishes.
                default: return true;
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;

        internal AsyncOperation() { Engine.pendingOps.Add(this); }

        // Called at the end of each frame while pending; true once the operation no longer needs it.
        internal virtual bool EndOfFrame()
        {
            // In this base version a pending operation completes at the end of the frame it was
            // created in and pays no heed to allowSceneActivation, unlike Unity, where loading
            // takes as long as the work needs.
            progress = 1f;
            isDone = true;
            return true;
        }
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        public Object asset { get; }
        internal ResourceRequest(Object asset) { this.asset = asset; }
    }

    public static class Time
    {
        internal static double now;
        /// <summary>
        /// Fixed at one sixtieth of a second whatever the host's real frame time, unlike Unity,
        /// where deltaTime is measured each frame; Time.time and WaitForSeconds therefore advance
        /// in steps of this size.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float time => (float)now;
    }
}
