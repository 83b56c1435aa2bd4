// Stand-in for the Unity engine: the player loop in simulated time (Engine driver, Time, lifecycle, coroutines, Invoke, destruction).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// Every frame lasts exactly 0.05 simulated seconds, so deltaTime is a constant here,
        /// unlike Unity, where deltaTime is the measured length of the previous frame and varies
        /// from frame to frame.
        /// </summary>
        internal const float Step = 0.05f;
        internal static double now;

        /// <summary>Seconds of one frame (a fixed step).</summary>
        public static float deltaTime => Step;

        /// <summary>Simulated seconds since the start.</summary>
        public static float time => (float)now;
    }

    /// <summary>Drives the engine stand-in: settings, frames in simulated time, and a reset for tests.</summary>
    public static class Engine
    {
        private static string _assetsFolder;

        /// <summary>The Assets folder (Scenes/, Resources/); found by walking up from the current directory.</summary>
        internal static string AssetsFolder =>
            _assetsFolder ??= FindAssets(Directory.GetCurrentDirectory()) ?? FindAssets(AppContext.BaseDirectory);

        /// <summary>Extra content folders (each with Scenes/ and Resources/), searched before AssetsFolder.</summary>
        public static List<string> ContentFolders = new List<string>();

        /// <summary>Base URL (http://host:port) that stands in for every host WWW asks for; null: no network.</summary>
        public static string ServerUrl = Environment.GetEnvironmentVariable("GAME_SERVER");

        /// <summary>The file PlayerPrefs are kept in.</summary>
        public static string PlayerPrefsFile =
            Environment.GetEnvironmentVariable("GAME_PREFS") ?? Path.Combine(Directory.GetCurrentDirectory(), "playerprefs.txt");

        /// <summary>Every line the engine prints goes here.</summary>
        public static Action<string> Output = Console.WriteLine;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested;

        /// <summary>Exceptions thrown by scripts (caught and logged as the engine does) and load errors.</summary>
        public static List<Exception> Errors = new List<Exception>();

        // ---- world state ----
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> _invokes = new List<InvokeEntry>();
        private static readonly List<(Object target, double due)> _destroyQueue = new List<(Object, double)>();
        internal static int activationSuspended;
        internal static bool creatingTemplate;
        internal static int frame;
        private static bool _inFrame;
        private static long _invokeSequence;

        private sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string name;
            public MethodInfo method;
            public double due;
            public double rate;
            public long sequence;
        }

        private static string FindAssets(string start)
        {
            for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "Assets");
                if (Directory.Exists(candidate)) return candidate;
            }
            return null;
        }

        // ---- driver ----

        /// <summary>Destroys everything and clears scenes, timers, input, time and cached prefs.</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray())
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            foreach (Coroutine c in coroutines) c.done = true;
            coroutines.Clear();
            _invokes.Clear();
            _destroyQueue.Clear();
            activationSuspended = 0;
            creatingTemplate = false;
            frame = 0;
            Time.now = 0;
            SceneManager.ResetScenes();
            Resources.ClearCache();
            Input.ResetState();
            Screen.ResetState();
            SoundManager.MuteMusic(false);
            SoundManager.MuteSFX(false);
            PlayerPrefs.Reload();
            // A new start draws a new seed, as the engine does.
            Random.InitState(Guid.NewGuid().GetHashCode());
            QuitRequested = false;
            Errors.Clear();
        }

        /// <summary>Loads the scene (single) and runs one frame.</summary>
        public static void Boot(string sceneName)
        {
            SceneManager.LoadScene(sceneName);
            Frame();
        }

        /// <summary>Runs frames until that many simulated seconds have passed.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / Time.Step - 1e-4);
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>
        /// One frame: pending scene loads, Start of new scripts, Update, coroutines, Invoke timers and
        /// physics, then end-of-frame destruction; time then advances.
        /// </summary>
        public static void Frame()
        {
            _inFrame = true;
            try
            {
                FrameSteps();
            }
            finally
            {
                _inFrame = false;
            }
            Time.now = Math.Round(Time.now + Time.Step, 6);
            frame++;
            Input.EndFrame();
        }

        private static void FrameSteps()
        {
            SceneManager.ApplyPendingLoads();
            RunStarts();

            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && !mb.destroyed && mb.isActiveAndEnabled) CallLifecycle(mb, "Update");
            }
            RunCoroutines();
            RunInvokes();
            // Physics steps once per frame, after Update and the coroutines, with the frame's
            // fixed 0.05 seconds, unlike Unity, which runs its physics on its own fixed timestep
            // before Update, possibly several times or not at all in one frame.
            Physics.Simulate(Time.deltaTime);

            RunDestroyQueue();
            PlayerPrefs.FlushIfDirty();
        }

        private static void RunStarts()
        {
            for (int guard = 0; guard < 100 && pendingStart.Count > 0; guard++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in pendingStart.ToArray())
                {
                    if (mb.destroyed || mb.started)
                    {
                        pendingStart.Remove(mb);
                        continue;
                    }
                    if (!mb.isActiveAndEnabled) continue;
                    pendingStart.Remove(mb);
                    mb.started = true;
                    any = true;
                    MethodInfo start = FindMethod(mb.GetType(), "Start");
                    if (start == null) continue;
                    object result = Call(mb, start, null);
                    if (result is IEnumerator routine && !mb.destroyed) StartCoroutine(mb, routine);
                }
                if (!any) break;
            }
        }

        // ---- reflection helpers ----

        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        private static bool IsEngineBase(Type t) =>
            t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);

        /// <summary>A method of the script's class chain (private ones too) without parameters.</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            var key = (type, name);
            if (_methods.TryGetValue(key, out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; found == null && !IsEngineBase(t) && t.Namespace != "UnityEngine"; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == 0)
                    {
                        found = m;
                        break;
                    }
                }
            }
            return _methods[key] = found;
        }

        /// <summary>The receiver of a message: without a value one without parameters, else one whose parameter takes the value.</summary>
        internal static MethodInfo FindMessage(Type type, string name, object value)
        {
            if (value == null) return FindMethod(type, name);
            for (Type t = type; !IsEngineBase(t) && t.Namespace != "UnityEngine"; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (m.Name == name && ps.Length == 1 && ps[0].ParameterType.IsInstanceOfType(value)) return m;
                }
            }
            return null;
        }

        internal static void CallLifecycle(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m != null) Call(mb, m, null);
        }

        /// <summary>Calls a script method; an exception is logged, as the engine does, and the frame goes on.</summary>
        internal static object Call(object target, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException ?? e);
                return null;
            }
        }

        public static void Report(Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine(e);
        }

        internal static void ReportError(string message) => Report(new InvalidOperationException(message));

        // ---- objects ----

        internal static void SuspendActivation() => activationSuspended++;
        internal static void ResumeActivation() => activationSuspended--;

        /// <summary>Objects of a type on active GameObjects (or inactive ones too), never prefab templates.</summary>
        internal static IEnumerable<Object> LiveObjectsOfType(Type type, bool includeInactive)
        {
            foreach (GameObject g in objects.ToArray())
            {
                if (g.destroyed || g.isTemplate || (!includeInactive && !g.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (Component c in g.components.ToArray())
                {
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            _destroyQueue.Add((target, Time.now + Math.Max(0f, delay)));
        }

        private static void RunDestroyQueue()
        {
            foreach (var entry in _destroyQueue.ToArray())
            {
                if (entry.due > Time.now + 1e-6) continue;
                _destroyQueue.Remove(entry);
                if (!entry.target.destroyed) DestroyNow(entry.target);
            }
        }

        internal static void DestroyNow(Object target)
        {
            switch (target)
            {
                case GameObject g:
                    DestroyGameObject(g);
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.gameObjectField.components.Remove(c);
                    break;
            }
        }

        private static void DestroyGameObject(GameObject g)
        {
            if (g.destroyed) return;
            foreach (Transform child in g.transform.children.ToArray()) DestroyGameObject(child.gameObjectField);
            foreach (Component c in g.components.ToArray()) DestroyComponent(c);
            g.destroyed = true;
            g.transform.SetParentRaw(null);
            objects.Remove(g);
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                StopCoroutines(mb);
                CancelInvokes(mb, null);
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        /// <summary>Destroys every object not kept by DontDestroyOnLoad (a single-mode scene load).</summary>
        internal static void DestroySceneObjects()
        {
            foreach (GameObject g in objects.ToArray())
            {
                if (g.destroyed || g.isTemplate || g.transform.parentField != null) continue;
                if (!g.dontDestroyOnLoad) DestroyGameObject(g);
            }
        }

        // ---- coroutines ----

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.destroyed || !owner.gameObjectField.activeInHierarchy)
            {
                ReportError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return;
            }
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.owner == (object)owner)
                {
                    c.done = true;
                    coroutines.Remove(c);
                }
            }
        }

        /// <summary>Runs a coroutine to its next yield and records what it waits for.</summary>
        private static void Step(Coroutine c)
        {
            // Between frames (a host's click) counts as the end of the frame before.
            c.steppedFrame = _inFrame ? frame : frame - 1;
            c.waitingFor = null;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    Finish(c);
                    return;
                }
                if (c.done || c.owner.destroyed)
                {
                    Finish(c);
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitingFor = current;
                if (current is WaitForSeconds wait) c.resumeAt = Time.now + wait.seconds;
                return;
            }
        }

        private static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
        }

        private static bool Ready(Coroutine c)
        {
            switch (c.waitingFor)
            {
                case WaitForSeconds _:
                    return Time.now >= c.resumeAt - 1e-6;
                case WWW www:
                    return www.WaitUntilDone();
                default:
                    // Any other yielded value, null included, resumes in the next frame's
                    // coroutine pass. A yielded Coroutine therefore does not wait for that
                    // coroutine to finish, and WaitForEndOfFrame waits a whole frame. In Unity,
                    // yielding a Coroutine waits until it ends, and WaitForEndOfFrame resumes
                    // later in the same frame.
                    return c.steppedFrame < frame;
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.owner.destroyed || c.steppedFrame == frame) continue;
                if (Ready(c)) Step(c);
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string name, float delay, float rate)
        {
            MethodInfo m = FindMethod(owner.GetType(), name);
            if (m == null)
            {
                ReportError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            _invokes.Add(new InvokeEntry
            {
                owner = owner, name = name, method = m, due = Time.now + Math.Max(0f, delay),
                rate = rate, sequence = _invokeSequence++
            });
        }

        internal static void CancelInvokes(MonoBehaviour owner, string name)
        {
            _invokes.RemoveAll(e => e.owner == (object)owner && (name == null || e.name == name));
        }

        private static void RunInvokes()
        {
            var due = _invokes.Where(e => e.due <= Time.now + 1e-6).OrderBy(e => e.due).ThenBy(e => e.sequence).ToList();
            foreach (InvokeEntry e in due)
            {
                if (!_invokes.Contains(e)) continue;
                if (e.owner.destroyed)
                {
                    _invokes.Remove(e);
                    continue;
                }
                if (e.rate > 0) e.due += e.rate;
                else _invokes.Remove(e);
                Call(e.owner, e.method, null);
            }
        }
    }
}
