/*
 * Stand-in for Unity's coroutines and what they wait on: null (a frame), WaitForSeconds,
 * WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction (WWW), AsyncOperation, another
 * Coroutine or a nested IEnumerator. Also scenes: Scene, SceneManager, AsyncOperation.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour _owner;
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal readonly IEnumerator Routine;
        object _waiting;
        double _waitUntil;
        int _yieldFrame;
        bool _running;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            Routine = routine;
            _stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            _owner.coroutines.Remove(this);
        }

        bool Ready()
        {
            switch (_waiting)
            {
                case null: return Player.Frame > _yieldFrame;
                case WaitForSeconds _: return Time.time >= _waitUntil;
                case WaitForSecondsRealtime _: return Player.Now >= _waitUntil;
                case CustomYieldInstruction c: return !c.keepWaiting;
                case AsyncOperation op: return op.isDone;
                case Coroutine co: return co.done;
                // WaitForEndOfFrame and WaitForFixedUpdate land here, so the routine resumes on a
                // later frame in this stub. Unity resumes them at the end of the same frame, or
                // after the next physics step.
                default: return Player.Frame > _yieldFrame;
            }
        }

        internal void Step()
        {
            if (done || _running) return;
            _running = true;
            try
            {
                while (!done)
                {
                    if (_yieldFrame > 0 && !Ready()) return;
                    IEnumerator top = _stack.Peek();
                    bool moved;
                    try { moved = top.MoveNext(); }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        Stop();
                        return;
                    }
                    if (!moved)
                    {
                        _stack.Pop();
                        if (_stack.Count == 0) { Stop(); return; }
                        _yieldFrame = 0;
                        continue;
                    }
                    object y = top.Current;
                    if (y is IEnumerator nested) { _stack.Push(nested); _yieldFrame = 0; continue; }
                    _waiting = y;
                    _yieldFrame = Player.Frame;
                    if (y is WaitForSeconds w) _waitUntil = Time.time + w.seconds;
                    if (y is WaitForSecondsRealtime wr) _waitUntil = Player.Now + wr.waitTime;
                    if (Ready()) { _yieldFrame = Player.Frame; }
                    return;
                }
            }
            finally { _running = false; }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float waitTime;
        readonly double _until;
        public WaitForSecondsRealtime(float time) { waitTime = time; _until = Player.Now + time; }
        public override bool keepWaiting { get { return Player.Now < _until; } }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return !_predicate(); } }
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitWhile(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting { get { return _predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        internal int requestedFrame;
        bool _done;
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public bool isDone { get { return _done; } }
        public event Action<AsyncOperation> completed;
        internal void Finish()
        {
            progress = 1;
            _done = true;
            completed?.Invoke(this);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scene is a class here and isLoaded compares it by reference with the active scene, so it is
    /// true only for the active scene. In Unity, Scene is a struct, and isLoaded is also true for
    /// other loaded scenes.
    /// </summary>
    public sealed class Scene
    {
        public string name { get; }
        public int buildIndex { get; }
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public bool isLoaded { get { return Player.ActiveScene == this; } }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void RaiseLoaded(Scene s) { sceneLoaded?.Invoke(s, LoadSceneMode.Single); }
        public static Scene GetActiveScene() { return Player.ActiveScene; }
        /// <summary>Loads the scene at the start of the next frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) { Player.LoadSceneAsync(sceneName); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Player.LoadSceneAsync(sceneName); }
    }
}
