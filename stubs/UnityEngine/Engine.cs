// Stand-in for the game engine's player loop (UnityEngine): the frame loop with its message order,
// Time, coroutines, Invoke, deferred Destroy and scene loading. Engine is the stand-in's own host API:
// the example and the tests build scenes, register scene loaders and run frames through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Unscaled seconds that one frame lasts.</summary>
        public static float FrameTime = 0.02f;
        /// <summary>The folder behind Application.persistentDataPath.</summary>
        public static string DataPath = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
        /// <summary>Exceptions thrown by scripts; the engine logs them and goes on, as the real one does.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static string pendingScene;
        static bool inFrame, inEndOfFrame;

        internal static string activeScene = "";
        internal static bool inFixed;
        internal static int frame, fixedSteps;
        internal static double time, unscaledTime, fixedTime, levelLoadTime;
        internal static float deltaTime, unscaledDeltaTime;

        class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double at;
            public float repeat;
        }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>An object kept out of the scene, as a prefab asset is: nothing under it wakes or runs; Instantiate brings copies in.</summary>
        public static GameObject Prefab(string name, params Type[] types)
        {
            var g = new GameObject(name, types.Contains(typeof(RectTransform)), true);
            foreach (Type t in types)
                if (t != typeof(RectTransform))
                    g.AddComponent(t);
            return g;
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
                Frame();
        }

        /// <summary>Runs frames until done() holds or maxFrames have run; tells whether it holds.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
                Frame();
            return done();
        }

        /// <summary>Ends every object, kept ones too, and starts time and the scene list afresh.</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray())
                if (g.transform.parent == null)
                    DestroyNow(g);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            toDestroy.Clear();
            scenes.Clear();
            Errors.Clear();
            pendingScene = null;
            activeScene = "";
            frame = fixedSteps = 0;
            time = unscaledTime = fixedTime = levelLoadTime = 0;
            deltaTime = unscaledDeltaTime = 0;
            Time.timeScale = 1;
            Physics.ResetLayers();
            Input.EndFrame();
            RenderTexture.active = null;
            Application.internetReachability = NetworkReachability.NotReachable;
            global::AdNetwork.Reset();
        }

        static void Frame()
        {
            inFrame = true;
            frame++;
            // Every frame lasts exactly FrameTime here, and time moves by exactly that amount each
            // frame; Unity measures how long each frame really took.
            unscaledDeltaTime = FrameTime;
            unscaledTime += FrameTime;
            deltaTime = FrameTime * Time.timeScale;
            time += deltaTime;
            RunStarts();
            while (fixedTime + Time.fixedDeltaTime <= time + 1e-6)
            {
                fixedTime += Time.fixedDeltaTime;
                fixedSteps++;
                inFixed = true;
                Broadcast("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Resume(c => c.waitFor is WaitForFixedUpdate && fixedSteps >= c.resumeFrame);
                inFixed = false;
            }
            RunStarts();
            Broadcast("Update");
            Resume(Ready);
            RunInvokes();
            Broadcast("LateUpdate");
            Camera.RenderAll();
            inEndOfFrame = true;
            Resume(c => c.waitFor is WaitForEndOfFrame && frame >= c.resumeFrame);
            inEndOfFrame = false;
            Input.EndFrame();
            foreach (Object o in toDestroy.ToArray())
                DestroyNow(o);
            toDestroy.Clear();
            inFrame = false;
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                LoadNow(name);
            }
        }

        internal static void Register(GameObject g) => objects.Add(g);
        internal static IEnumerable<GameObject> Objects() => objects.Where(g => g.Live);
        internal static IEnumerable<T> Find<T>() => Objects().ToArray().SelectMany(g => g.GetComponents<T>());

        static IEnumerable<Behaviour> Behaviours() =>
            Objects().ToArray().SelectMany(g => g.components.ToArray()).OfType<Behaviour>();

        static void RunStarts()
        {
            Behaviour[] waiting;
            while ((waiting = Behaviours().Where(b => b.enabled && b.awoken && !b.started).ToArray()).Length > 0)
                foreach (Behaviour b in waiting)
                {
                    b.started = true;
                    if (!b.destroyed && b.gameObject.Live)
                        Send(b, "Start");
                }
        }

        static void Broadcast(string message)
        {
            foreach (Behaviour b in Behaviours().ToArray())
                if (b.enabled && b.started && !b.destroyed && b.gameObject.Live)
                    Send(b, message);
        }

        // ---- lifecycle ----

        internal static void Refresh(GameObject g, bool wasLive)
        {
            bool live = g.Live;
            if (!wasLive && live)
                Activated(g);
            else if (wasLive && !live)
                Deactivated(g);
        }

        /// <summary>Awake and OnEnable for what has just become active, parents before children.</summary>
        internal static void Activated(GameObject g)
        {
            if (!g.Live)
                return;
            foreach (Component c in g.components.ToArray())
                Wake(c);
            foreach (Transform child in g.transform.children.ToArray())
                Activated(child.gameObject);
        }

        internal static void Wake(Component c)
        {
            if (c.destroyed || !c.gameObject.Live)
                return;
            if (!c.awoken)
            {
                c.awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !b.enableSent && !b.destroyed && b.gameObject.Live)
            {
                b.enableSent = true;
                Send(b, "OnEnable");
            }
        }

        static void Deactivated(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
                if (c is Behaviour b && b.enableSent)
                {
                    b.enableSent = false;
                    Send(b, "OnDisable");
                }
            coroutines.RemoveAll(c => c.owner.gameObject == g);
            foreach (Transform child in g.transform.children.ToArray())
                Deactivated(child.gameObject);
        }

        internal static void EnableChanged(Behaviour b)
        {
            if (b.enabled)
                Wake(b);
            else if (b.enableSent)
            {
                b.enableSent = false;
                Send(b, "OnDisable");
            }
        }

        internal static void DestroyLater(Object o)
        {
            if (!toDestroy.Contains(o))
                toDestroy.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            // Destroying a Transform is silently ignored here; Unity refuses it and logs an error.
            if (o.destroyed || o is Transform)
                return;
            if (o is GameObject g)
            {
                foreach (Transform child in g.transform.children.ToArray())
                    DestroyNow(child.gameObject);
                foreach (Component c in g.components.ToArray())
                    End(c);
                g.transform.parent?.children.Remove(g.transform);
                g.destroyed = true;
                objects.Remove(g);
            }
            else if (o is Component c)
            {
                End(c);
                c.gameObject.components.Remove(c);
            }
            else
                o.destroyed = true;
        }

        static void End(Component c)
        {
            if (c is Behaviour b && b.enableSent)
            {
                b.enableSent = false;
                Send(b, "OnDisable");
            }
            if (c.awoken && c is MonoBehaviour)
                Send(c, "OnDestroy");
            c.destroyed = true;
            coroutines.RemoveAll(co => co.owner == (object)c);
            invokes.RemoveAll(i => i.owner == (object)c);
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found))
                return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            return methods[(type, name)] = found;
        }

        /// <summary>Calls the named message on a component, with arg when the method takes one.</summary>
        internal static void Send(Component c, string message, object arg = null)
        {
            MethodInfo m = FindMethod(c.GetType(), message);
            if (m == null || m.GetParameters().Length == 1 && arg == null)
                return;
            Call(c, m, m.GetParameters().Length == 0 ? null : new[] { arg });
        }

        static void Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        static void Report(Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine(e);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            // On an inactive object this stub quietly hands back a coroutine that is already
            // finished; Unity refuses to start the coroutine and logs an error.
            if (!owner.gameObject.Live)
            {
                co.done = true;
                return co;
            }
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == owner))
                co.done = true;
        }

        /// <summary>Runs a coroutine to its next yield and notes when that yield lets it go on.</summary>
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    co.done = true;
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    co.done = co.stack.Count == 0;
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitFor = y;
                co.resumeFrame = y is WaitForFixedUpdate ? fixedSteps + 1 : y is WaitForEndOfFrame && !inEndOfFrame && inFrame ? frame : frame + 1;
                co.resumeAt = y is WaitForSeconds s ? time + s.seconds : y is WaitForSecondsRealtime r ? unscaledTime + r.seconds : 0;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            if (c.waitFor is WaitForFixedUpdate || c.waitFor is WaitForEndOfFrame || frame < c.resumeFrame)
                return false;
            switch (c.waitFor)
            {
                case WaitForSeconds _:
                    return time + 1e-6 >= c.resumeAt;
                case WaitForSecondsRealtime _:
                    return unscaledTime + 1e-6 >= c.resumeAt;
                case Coroutine other:
                    return other.done;
                case WWW www:
                    www.Wait();
                    return true;
            }
            return true;
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            coroutines.RemoveAll(c => c.done || c.owner.destroyed || !c.owner.gameObject.Live);
            foreach (Coroutine co in coroutines.ToArray())
                if (!co.done && !co.owner.destroyed && co.owner.gameObject.Live && ready(co))
                    Step(co);
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat) =>
            invokes.Add(new Invocation { owner = owner, method = method, at = time + delay, repeat = repeat });

        internal static void CancelInvokes(MonoBehaviour owner) => invokes.RemoveAll(i => i.owner == owner);

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                while (invokes.Contains(i) && time + 1e-6 >= i.at && i.owner.gameObject.Live)
                {
                    if (i.repeat < 0)
                        invokes.Remove(i);
                    else
                        i.at += Math.Max(i.repeat, 0.001f);
                    MethodInfo m = FindMethod(i.owner.GetType(), i.method);
                    if (m == null)
                        Report(new MissingMethodException(i.owner.GetType().Name, i.method));
                    else
                        Call(i.owner, m, null);
                }
            }
        }

        // ---- scenes ----

        internal static void LoadScene(string name)
        {
            // Outside a frame the scene is built at once, before this call returns, and inside a
            // frame right after that frame's end; Unity never completes LoadScene within the call
            // but in the next frame.
            if (inFrame)
                pendingScene = name;
            else
                LoadNow(name);
        }

        static void LoadNow(string name)
        {
            // A scene with no registered loader throws here; Unity logs an error about a scene
            // missing from the build instead of throwing.
            if (!scenes.TryGetValue(name, out Action build))
                throw new ArgumentException("No scene loader is registered for " + name);
            foreach (GameObject g in objects.ToArray())
                if (g.transform.parent == null && !g.kept)
                    DestroyNow(g);
            activeScene = name;
            levelLoadTime = time;
            build();
        }
    }

    public static class Time
    {
        static float scale = 1;

        public static float timeScale { get => scale; set => scale = Math.Max(0, value); }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float deltaTime => Engine.inFixed ? fixedDeltaTime : Engine.deltaTime;
        public static float unscaledDeltaTime => Engine.unscaledDeltaTime;
        public static float time => (float)(Engine.inFixed ? Engine.fixedTime : Engine.time);
        public static float unscaledTime => (float)Engine.unscaledTime;
        /// <summary>
        /// This is the simulated unscaled clock, which moves only by FrameTime per frame and stands
        /// still within a frame; Unity reads the real clock here, so it also advances during a
        /// frame and by whatever time actually passed.
        /// </summary>
        public static float realtimeSinceStartup => (float)Engine.unscaledTime;
        public static float timeSinceLevelLoad => (float)(Engine.time - Engine.levelLoadTime);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };

        /// <summary>Ends the scene's objects but the kept ones and builds the named scene; inside a frame it happens at the frame's end.</summary>
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
    }
}
