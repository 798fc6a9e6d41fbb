/*
 * Stand-in for the Unity player (the host program): the settings, the scene registry, the frame
 * loop that sends MonoBehaviour messages and runs coroutines, the main-thread queue and timers, and
 * the player's commands, read one a line from standard input, by which a person drives the app
 * from a terminal. Plug-in stand-ins add their own commands (click, print ...) with AddCommand.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Runs a real-time frame loop that sends MonoBehaviour messages by reflection, steps
    /// coroutines, runs queued actions and timers, and plays terminal commands read from standard
    /// input between frames. Commands wait when the wait command or WaitUntil sets a deadline or a
    /// condition. Frames are paced by sleeping to TargetFrameRate; a rate of zero or below gives 60
    /// frames a second here. The real player has no command input.
    /// </summary>
    public static class Player
    {
        // ---- settings -------------------------------------------------------------------------
        /// <summary>A player setting: the environment variable UNITY_&lt;NAME&gt;, else the default.</summary>
        public static string Setting(string name, string fallback)
        {
            string v = Environment.GetEnvironmentVariable("UNITY_" + name.ToUpperInvariant());
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        /// <summary>The project folder that holds Assets/, found above the program's folder or the working one.</summary>
        public static string ProjectPath
        {
            get
            {
                if (_projectPath == null)
                {
                    foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                        for (var d = new DirectoryInfo(start); d != null && _projectPath == null; d = d.Parent)
                            if (Directory.Exists(Path.Combine(d.FullName, "Assets"))) _projectPath = d.FullName;
                    if (_projectPath == null) _projectPath = Directory.GetCurrentDirectory();
                }
                return _projectPath;
            }
        }
        static string _projectPath;

        // ---- output -----------------------------------------------------------------------------
        public static TextWriter Out = Console.Out;
        public static TextWriter LogOut = Console.Error;
        static readonly object _outLock = new object();
        /// <summary>A line from the host itself (what a stand-in was asked to do), always shown.</summary>
        public static void Host(string text)
        {
            lock (_outLock)
            {
                Out.WriteLine("[host] " + text);
                Out.Flush();
                _hostLines.Add(text);
                _hostCount++;
                if (_hostLines.Count > 500) _hostLines.RemoveAt(0);
            }
        }
        static readonly List<string> _hostLines = new List<string>();
        static int _hostCount;
        static string HostSince(int from)
        {
            lock (_outLock) return string.Join("\n", _hostLines.Skip(Math.Max(0, _hostLines.Count - (_hostCount - from))));
        }
        /// <summary>The screen as the print command writes it.</summary>
        public static string ScreenText()
        {
            var w = new StringWriter();
            OnPrint?.Invoke(w);
            foreach (string label in GUI.Labels) w.WriteLine("[gui] " + label);
            return w.ToString();
        }
        internal static void WriteLog(string text) { lock (_outLock) { LogOut.WriteLine(text); LogOut.Flush(); } }

        // ---- scenes and objects -----------------------------------------------------------------
        static readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();
        static readonly List<string> _sceneOrder = new List<string>();
        static readonly List<GameObject> _roots = new List<GameObject>();
        internal static Scene BuildingScene;
        internal static Scene ActiveScene = new Scene("", -1);
        internal static readonly Scene DontDestroyScene = new Scene("DontDestroyOnLoad", -1);

        /// <summary>Registers a scene by the code that builds its objects, as a scene file would.</summary>
        public static void RegisterScene(string name, Action build)
        {
            if (!_scenes.ContainsKey(name)) _sceneOrder.Add(name);
            _scenes[name] = build;
        }
        internal static int SceneIndex(string name) { return _sceneOrder.IndexOf(name); }

        internal static IEnumerable<GameObject> Roots() { return _roots.Where(r => !r.destroyed).ToArray(); }
        internal static void AddRoot(GameObject go) { if (!_roots.Contains(go)) _roots.Add(go); }
        internal static void RemoveRoot(GameObject go) { _roots.Remove(go); }

        internal static void LoadSceneNow(string name)
        {
            if (!_scenes.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not registered");
            foreach (GameObject root in Roots())
                if (root.scene.name != DontDestroyScene.name) DestroyNow(root);
            var scene = new Scene(name, SceneIndex(name));
            ActiveScene = scene;
            BuildingScene = scene;
            var before = new HashSet<GameObject>(_roots);
            try { _scenes[name](); }
            finally { BuildingScene = null; }
            foreach (GameObject root in _roots.Where(r => !before.Contains(r)).ToArray())
                if (root.activeSelf) ActivationChanged(root, true);
            SceneManager.RaiseLoaded(scene);
        }

        static readonly List<AsyncOperation> _loads = new List<AsyncOperation>();
        /// <summary>
        /// Unlike Unity, which loads over several frames, this stub loads the whole scene at once
        /// on a frame after the request, in Step, and only once allowSceneActivation is true.
        /// </summary>
        internal static AsyncOperation LoadSceneAsync(string name)
        {
            if (!_scenes.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not registered");
            var op = new AsyncOperation { sceneName = name };
            _loads.Add(op);
            return op;
        }

        // ---- messages -----------------------------------------------------------------------------
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo Message(Type t, string name, int args)
        {
            if (_methods.TryGetValue((t, name + args), out MethodInfo m)) return m;
            for (Type x = t; x != null && m == null; x = x.BaseType)
                m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(mi => mi.Name == name && mi.GetParameters().Length == args);
            return _methods[(t, name + args)] = m;
        }
        internal static void Send(Component c, string message, params object[] args)
        {
            MethodInfo m = Message(c.GetType(), message, args.Length);
            if (m == null || c.destroyed) return;
            Guard(() =>
            {
                object r = m.Invoke(c, args.Length == 0 ? null : args);
                if (r is System.Collections.IEnumerator e && c is MonoBehaviour mb && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            });
        }
        /// <summary>Runs a callback, logging what it throws as Unity does, so the frame goes on.</summary>
        public static void Guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static IEnumerable<Component> Subtree(GameObject go, bool activeOnly)
        {
            if (activeOnly && !go.activeSelf) yield break;
            foreach (Component c in go.components.ToArray()) yield return c;
            foreach (Transform child in go.transform)
                foreach (Component c in Subtree(child.gameObject, activeOnly)) yield return c;
        }

        internal static void ComponentAdded(Component c)
        {
            if (BuildingScene != null || !c.gameObject.activeInHierarchy) return;
            Wake(c);
        }
        static void Wake(Component c)
        {
            if (c.destroyed) return;
            if (!c.m_Awoken) { c.m_Awoken = true; Send(c, "Awake"); }
            if (c is Behaviour b && b.enabled && !c.m_EnabledCalled && c.gameObject.activeInHierarchy) { c.m_EnabledCalled = true; Send(c, "OnEnable"); }
        }
        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (BuildingScene != null && go.scene == BuildingScene) return;
            foreach (Component c in Subtree(go, true).ToArray())
            {
                if (active) Wake(c);
                else
                {
                    if (c is Behaviour b && c.m_EnabledCalled) { c.m_EnabledCalled = false; Send(c, "OnDisable"); }
                    if (c is MonoBehaviour mb) mb.StopAllCoroutines();
                }
            }
        }
        internal static void EnabledChanged(Behaviour b, bool enabled)
        {
            if (enabled && !b.m_EnabledCalled) { b.m_EnabledCalled = true; Send(b, "OnEnable"); }
            else if (!enabled && b.m_EnabledCalled) { b.m_EnabledCalled = false; Send(b, "OnDisable"); }
        }

        static readonly List<(double at, Object obj)> _toDestroy = new List<(double, Object)>();
        internal static void Destroy(Object obj, float t)
        {
            if (obj == null) return;
            lock (_toDestroy) _toDestroy.Add((Now + t, obj));
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                go.transform.Detach();
                go.destroyed = true;
            }
            else if (obj is Component c)
            {
                if (c is Transform) DestroyNow(c.gameObject);
                else { DestroyComponent(c); c.gameObject.components.Remove(c); }
            }
            else obj.destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour && c.m_EnabledCalled) { c.m_EnabledCalled = false; Send(c, "OnDisable"); }
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            if (c.m_Awoken) Send(c, "OnDestroy");
            c.destroyed = true;
        }

        // ---- the main thread, its queue and timers -----------------------------------------------
        static int _mainThreadId = -1;
        public static bool IsMainThread { get { return Thread.CurrentThread.ManagedThreadId == _mainThreadId; } }
        static readonly ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();
        static readonly List<(double at, long seq, Action action)> _timers = new List<(double, long, Action)>();
        static long _timerSeq;

        /// <summary>Queues an action for the main thread's next frame.</summary>
        public static void Post(Action action) { _posted.Enqueue(action); }
        /// <summary>Runs an action on the main thread once the given seconds of real time have passed.</summary>
        public static IDisposable After(double seconds, Action action)
        {
            var entry = (Now + Math.Max(0, seconds), Interlocked.Increment(ref _timerSeq), action);
            lock (_timers) _timers.Add(entry);
            return new Cancel(() => { lock (_timers) _timers.Remove(entry); });
        }
        sealed class Cancel : IDisposable
        {
            Action _a;
            public Cancel(Action a) { _a = a; }
            public void Dispose() { Interlocked.Exchange(ref _a, null)?.Invoke(); }
        }

        // ---- time and the frame loop -----------------------------------------------------------
        static readonly Stopwatch _clock = Stopwatch.StartNew();
        /// <summary>Seconds of real time since the player m_Started.</summary>
        public static double Now { get { return _clock.Elapsed.TotalSeconds; } }
        internal static int Frame;
        internal static float DeltaTime, GameTime;
        static double _lastFrame;
        internal static int TargetFrameRate = 60;
        static bool _quit;
        public static bool Quitting { get { return _quit; } }

        /// <summary>Called each frame after the behaviours' Update: plug-ins (the UI's stage) hook here.</summary>
        public static event Action OnUpdate;
        /// <summary>Writes what is on the screen: each UI system adds its part.</summary>
        public static event Action<TextWriter> OnPrint;
        /// <summary>Called once when the player quits.</summary>
        public static event Action OnQuit;

        /// <summary>One frame: timers and queued actions, Start, Update, coroutines, LateUpdate, destruction.</summary>
        public static void Step()
        {
            if (_mainThreadId < 0) _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            double now = Now;
            // Delta time is capped at 0.1 seconds here, unlike Unity, which caps it at
            // Time.maximumDeltaTime, a third of a second by default.
            DeltaTime = (float)Math.Min(now - _lastFrame, 0.1);
            _lastFrame = now;
            GameTime += DeltaTime * Time.timeScale;
            Frame++;
            Input.BeginFrame();

            while (_posted.TryDequeue(out Action a)) Guard(a);
            while (true)
            {
                Action due = null;
                lock (_timers)
                {
                    if (_timers.Count > 0)
                    {
                        var first = _timers.OrderBy(t => t.at).ThenBy(t => t.seq).First();
                        if (first.at <= now) { _timers.Remove(first); due = first.action; }
                    }
                }
                if (due == null) break;
                Guard(due);
            }

            foreach (AsyncOperation op in _loads.ToArray())
            {
                // Progress jumps straight to 0.9 on the first frame here, whereas Unity raises it
                // gradually while the scene loads.
                op.progress = 0.9f;
                if (op.allowSceneActivation && op.requestedFrame < Frame)
                {
                    _loads.Remove(op);
                    LoadSceneNow(op.sceneName);
                    op.Finish();
                }
                else if (op.requestedFrame == 0) op.requestedFrame = Frame;
            }

            var live = Roots().SelectMany(r => Subtree(r, true)).OfType<Behaviour>().Where(b => !b.destroyed && b.enabled && b.m_Awoken).ToList();
            foreach (Behaviour b in live)
                if (!b.m_Started && b.isActiveAndEnabled) { b.m_Started = true; Send(b, "Start"); }
            foreach (Behaviour b in live) if (b.m_Started && b.isActiveAndEnabled) Send(b, "Update");
            foreach (MonoBehaviour mb in Roots().SelectMany(r => Subtree(r, true)).OfType<MonoBehaviour>().ToList())
                foreach (Coroutine co in mb.coroutines.ToArray()) co.Step();
            foreach (Behaviour b in live) if (b.m_Started && b.isActiveAndEnabled) Send(b, "LateUpdate");
            SendGui(live);
            if (OnUpdate != null) foreach (Action handler in OnUpdate.GetInvocationList()) Guard(handler);

            List<Object> dead;
            lock (_toDestroy)
            {
                dead = _toDestroy.Where(d => d.at <= now).Select(d => d.obj).ToList();
                _toDestroy.RemoveAll(d => d.at <= now);
            }
            foreach (Object o in dead) DestroyNow(o);
        }

        /// <summary>OnGUI: first the touch of this frame as a mouse event, then a repaint.</summary>
        static void SendGui(List<Behaviour> live)
        {
            var events = new List<Event>();
            if (Input.touchCount > 0)
            {
                Touch t = Input.GetTouch(0);
                var type = t.phase == TouchPhase.Began ? EventType.MouseDown : t.phase == TouchPhase.Ended ? EventType.MouseUp : EventType.MouseDrag;
                events.Add(new Event { type = type, mousePosition = new Vector2(t.position.x, Screen.height - t.position.y) });
            }
            // Unity sends a Layout event before each input event and before the repaint; this stub
            // sends no Layout events, only the touch as a mouse event and a Repaint.
            events.Add(new Event { type = EventType.Repaint });
            GUI.Labels.Clear();
            foreach (Event e in events)
            {
                Event.current = e;
                foreach (Behaviour b in live) if (b.m_Started && b.isActiveAndEnabled) Send(b, "OnGUI");
            }
            Event.current = null;
        }

        /// <summary>Sends a message to every live behaviour (OnApplicationFocus, OnApplicationPause ...).</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (Component c in Roots().SelectMany(r => Subtree(r, true)).Where(c => c.m_Awoken).ToList()) Send(c, message, args);
        }

        public static void Quit()
        {
            if (_quit) return;
            _quit = true;
            Broadcast("OnApplicationQuit");
            if (OnQuit != null) Guard(OnQuit);
        }

        // ---- commands -----------------------------------------------------------------------------
        static readonly Dictionary<string, List<Func<string, bool>>> _commands = new Dictionary<string, List<Func<string, bool>>>();
        static readonly List<string> _help = new List<string>();
        static readonly ConcurrentQueue<string> _input = new ConcurrentQueue<string>();
        static bool _inputClosed;
        static double _busyUntil;
        static Func<bool> _waitCondition;

        /// <summary>Adds a player command; a handler answers false when the argument isn't its own, so the next one tries.</summary>
        public static void AddCommand(string name, string help, Func<string, bool> handler)
        {
            if (!_commands.TryGetValue(name, out var list)) _commands[name] = list = new List<Func<string, bool>>();
            list.Add(handler);
            if (help != null) _help.Add(name + " " + help);
        }

        /// <summary>Holds the next command until the condition is true or the seconds have passed.</summary>
        public static void WaitUntil(Func<bool> condition, double seconds)
        {
            _waitCondition = condition;
            _busyUntil = Now + seconds;
        }

        /// <summary>Runs a command line now, as if typed.</summary>
        public static void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            int sp = line.IndexOf(' ');
            string name = sp < 0 ? line : line.Substring(0, sp);
            string arg = sp < 0 ? string.Empty : line.Substring(sp + 1).Trim();
            lock (_outLock) { Out.WriteLine("> " + line); Out.Flush(); }
            if (!_commands.TryGetValue(name, out var handlers))
            {
                Host("unknown command '" + name + "'; type help");
                return;
            }
            foreach (var h in handlers)
            {
                bool done = false;
                Guard(() => done = h(arg));
                if (done) return;
            }
            Host(name + ": nothing answers '" + arg + "'");
        }

        static void AddOwnCommands()
        {
            AddCommand("help", "- lists the commands", a => { foreach (string h in _help) Out.WriteLine("  " + h); return true; });
            AddCommand("quit", "- quits the app", a => { Quit(); return true; });
            AddCommand("wait", "<seconds> [text] - lets the app run; with a text, until the screen or the host shows it", a =>
            {
                string[] p = a.Split(new[] { ' ' }, 2);
                double seconds = double.Parse(p[0], CultureInfo.InvariantCulture);
                if (p.Length == 1) { _busyUntil = Now + seconds; return true; }
                int from = _hostCount;
                WaitUntil(() => ScreenText().Contains(p[1]) || HostSince(from).Contains(p[1]), seconds);
                return true;
            });
            AddCommand("back", "- presses the back key", a => { Input.Press(KeyCode.Escape); return true; });
            AddCommand("touch", "- touches the screen once", a => { Input.Touch(); return true; });
            AddCommand("shake", "- shakes the phone", a => { Input.Accelerate(new Vector3(0.5f, 0.3f, -1), new Vector3(-0.5f, -0.3f, -1)); return true; });
            AddCommand("swipe", "<x1> <y1> <x2> <y2> - drags a finger across the screen (pixels from the top-left)", a =>
            {
                float[] p = a.Split(' ').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                // One frame a step of 50 pixels at most (a brisk drag); touches count from the bottom-left.
                int steps = Math.Max(1, (int)Math.Ceiling(Math.Max(Math.Abs(p[2] - p[0]), Math.Abs(p[3] - p[1])) / 50));
                Input.Touch(Enumerable.Range(0, steps + 1).Select(i => new Vector2(p[0] + (p[2] - p[0]) * i / steps, Screen.height - (p[1] + (p[3] - p[1]) * i / steps))).ToArray());
                return true;
            });
            AddCommand("camera", "<file>|none - holds a picture in front of the camera, or takes it away", a =>
            {
                WebCamTexture.HoldUp(a.Length == 0 || a == "none" ? null : Path.GetFullPath(a));
                return true;
            });
            AddCommand("focus", "<true|false> - the app gains or loses focus", a =>
            {
                bool f = bool.Parse(a);
                Broadcast("OnApplicationFocus", f);
                Broadcast("OnApplicationPause", !f);
                return true;
            });
            AddCommand("network", "<wifi|carrier|none> - the phone changes network", a => { Application.SetReachability(a); return true; });
            AddCommand("send", "<object> <method> [text] - calls a public method of a scene object (UnitySendMessage)", a =>
            {
                string[] p = a.Split(new[] { ' ' }, 3);
                GameObject go = GameObject.Find(p[0]);
                if (go == null) { Host("send: no object " + p[0]); return true; }
                go.SendMessage(p[1], p.Length > 2 ? p[2] : null);
                return true;
            });
            AddCommand("print", "- prints the screen", a =>
            {
                lock (_outLock)
                {
                    Out.WriteLine("--- screen (" + ActiveScene.name + ", " + Screen.orientation + ")");
                    Out.Write(ScreenText());
                    Out.WriteLine("---");
                    Out.Flush();
                }
                return true;
            });
            AddCommand("scene", "- prints the scene's objects", a =>
            {
                foreach (GameObject r in Roots()) PrintObject(r, 0);
                return true;
            });
        }
        static void PrintObject(GameObject go, int depth)
        {
            Out.WriteLine(new string(' ', depth * 2) + go.name + (go.activeSelf ? "" : " (inactive)") + " [" +
                string.Join(", ", go.components.Skip(1).Select(c => c.GetType().Name)) + "]");
            foreach (Transform t in go.transform) PrintObject(t.gameObject, depth + 1);
        }

        static void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) _input.Enqueue(line);
            _inputClosed = true;
        }

        /// <summary>
        /// Starts the player: runs the plug-ins' start-up methods, loads the first scene (the setting
        /// SCENE, else the given one) and runs frames in real time, taking commands from standard input.
        /// Standard input's end quits once its commands are done.
        /// </summary>
        public static void Run(string firstScene)
        {
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            AddOwnCommands();
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies().ToArray())
            {
                if (asm.IsDynamic || asm.GetName().Name.StartsWith("System") || asm.GetName().Name.StartsWith("Microsoft")) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type t in types)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false)) m.Invoke(null, null);
            }
            LoadSceneNow(Setting("scene", firstScene));
            new Thread(ReadInput) { IsBackground = true, Name = "stdin" }.Start();
            while (!_quit)
            {
                double start = Now;
                Step();
                if (Now >= _busyUntil || (_waitCondition != null && _waitCondition()))
                {
                    _waitCondition = null;
                    if (_busyUntil > Now) _busyUntil = 0;
                    if (_input.TryDequeue(out string line)) Execute(line);
                    else if (_inputClosed) Quit();
                }
                double frame = TargetFrameRate > 0 ? 1.0 / TargetFrameRate : 1.0 / 60;
                double rest = frame - (Now - start);
                if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
            Out.Flush();
        }

        /// <summary>Continuations of awaited tasks come back to the frame loop, as in Unity.</summary>
        sealed class MainThreadContext : SynchronizationContext
        {
            /// <summary>
            /// Only Post is overridden here, so Send runs the callback on the calling thread,
            /// whereas Unity's context, when Send is called off the main thread, hands the callback
            /// to the main thread and waits for it.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { Player.Post(() => d(state)); }
        }
    }
}
