/*
 * Stand-in for UniRx's frame side: the frame operators (EveryUpdate, IntervalFrame, TimerFrame,
 * DelayFrame, SampleFrame), which count the player's frames (Time.frameCount) and run on its frame
 * loop, and FromCoroutine, which runs a coroutine on the hidden MainThreadDispatcher object.
 */
extern alias rx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Rx = rx::System.Reactive.Linq.Observable;
using RxUnit = rx::System.Reactive.Unit;

namespace UniRx
{
    /// <summary>Which of Unity's loops a frame operator counts in; the stand-in has one frame loop for all.</summary>
    public enum FrameCountType { Update, FixedUpdate, EndOfFrame }

    /// <summary>Actions run once a frame on the main thread (after the behaviours' Update), each guarded.</summary>
    static class FrameLoop
    {
        sealed class Tick : IDisposable
        {
            public Action Action;
            public volatile bool Dead;
            public void Dispose() { Dead = true; lock (_ticks) _ticks.Remove(this); }
        }
        static readonly List<Tick> _ticks = new List<Tick>();
        static bool _hooked;

        public static IDisposable Add(Action action)
        {
            var t = new Tick { Action = action };
            lock (_ticks)
            {
                if (!_hooked) { _hooked = true; Player.OnUpdate += Run; }
                _ticks.Add(t);
            }
            return t;
        }
        static void Run()
        {
            Tick[] now;
            lock (_ticks) now = _ticks.ToArray();
            foreach (Tick t in now) if (!t.Dead) Player.Guard(t.Action);
        }

        /// <summary>Runs the action now when on the main thread, else queues it there.</summary>
        public static void OnMainThread(Action action)
        {
            if (Player.IsMainThread) action(); else Player.Post(action);
        }
    }

    /// <summary>The hidden object that runs UniRx's coroutines; made on first use and kept across scenes.</summary>
    public sealed class MainThreadDispatcher : MonoBehaviour
    {
        static MainThreadDispatcher _instance;
        internal static MainThreadDispatcher Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("MainThreadDispatcher");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<MainThreadDispatcher>();
                }
                return _instance;
            }
        }
    }

    public static partial class Observable
    {
        /// <summary>Sends 0, 1, 2 ... once a frame.</summary>
        public static IObservable<long> EveryUpdate()
        {
            return Rx.Create<long>(o =>
            {
                long n = 0;
                return FrameLoop.Add(() => o.OnNext(n++));
            });
        }

        /// <summary>Sends 0, 1, 2 ... every frameCount frames.</summary>
        public static IObservable<long> IntervalFrame(int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            int every = Math.Max(1, frameCount);
            return Rx.Create<long>(o =>
            {
                long n = 0;
                int next = Time.frameCount + every;
                return FrameLoop.Add(() =>
                {
                    if (Time.frameCount < next) return;
                    next = Time.frameCount + every;
                    o.OnNext(n++);
                });
            });
        }

        /// <summary>Sends 0 once dueTimeFrameCount frames have passed, then completes.</summary>
        public static IObservable<long> TimerFrame(int dueTimeFrameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<long>(o =>
            {
                int at = Time.frameCount + Math.Max(0, dueTimeFrameCount);
                return FrameLoop.Add(() =>
                {
                    if (Time.frameCount < at) return;
                    o.OnNext(0);
                    o.OnCompleted();
                });
            });
        }

        /// <summary>Sends each value, and the end, frameCount frames after it came.</summary>
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            return Rx.Create<T>(o =>
            {
                var due = new Queue<KeyValuePair<int, Action>>();
                Action<Action> later = a => { lock (due) due.Enqueue(new KeyValuePair<int, Action>(Time.frameCount + Math.Max(0, frameCount), a)); };
                IDisposable tick = FrameLoop.Add(() =>
                {
                    while (true)
                    {
                        Action a;
                        lock (due)
                        {
                            if (due.Count == 0 || due.Peek().Key > Time.frameCount) return;
                            a = due.Dequeue().Value;
                        }
                        a();
                    }
                });
                IDisposable sub = source.Subscribe(rx::System.Reactive.Observer.Create<T>(
                    x => later(() => o.OnNext(x)), e => later(() => o.OnError(e)), () => later(o.OnCompleted)));
                return Disposable.Create(() => { sub.Dispose(); tick.Dispose(); });
            });
        }

        /// <summary>Every frameCount frames, sends the latest value if one came since the last sample.</summary>
        public static IObservable<T> SampleFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            int every = Math.Max(1, frameCount);
            return Rx.Create<T>(o =>
            {
                var gate = new object();
                T latest = default(T);
                bool fresh = false, ended = false;
                int next = Time.frameCount + every;
                IDisposable tick = FrameLoop.Add(() =>
                {
                    if (Time.frameCount < next) return;
                    next = Time.frameCount + every;
                    T v;
                    lock (gate)
                    {
                        if (!fresh) { if (ended) o.OnCompleted(); return; }
                        fresh = false;
                        v = latest;
                    }
                    o.OnNext(v);
                });
                IDisposable sub = source.Subscribe(rx::System.Reactive.Observer.Create<T>(
                    x => { lock (gate) { latest = x; fresh = true; } },
                    e => FrameLoop.OnMainThread(() => o.OnError(e)),
                    () => { lock (gate) ended = true; }));
                return Disposable.Create(() => { sub.Dispose(); tick.Dispose(); });
            });
        }

        /// <summary>Runs the coroutine on the frame loop; sends one value and completes when it ends.</summary>
        public static IObservable<RxUnit> FromCoroutine(Func<IEnumerator> coroutine)
        {
            return FromCoroutine<RxUnit>((o, token) => RunToEnd(coroutine(), o, token));
        }
        static IEnumerator RunToEnd(IEnumerator routine, IObserver<RxUnit> o, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                object current;
                try
                {
                    if (!routine.MoveNext()) { o.OnNext(RxUnit.Default); o.OnCompleted(); yield break; }
                    current = routine.Current;
                }
                catch (Exception e) { o.OnError(e); yield break; }
                yield return current;
            }
        }

        /// <summary>
        /// Runs a coroutine that reports to the observer itself, on the hidden dispatcher; disposing the
        /// subscription cancels the token and stops the coroutine.
        /// </summary>
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine)
        {
            return Rx.Create<T>(o =>
            {
                var cancel = new CancellationTokenSource();
                Coroutine running = null;
                FrameLoop.OnMainThread(() =>
                {
                    if (!cancel.IsCancellationRequested) running = MainThreadDispatcher.Instance.StartCoroutine(coroutine(o, cancel.Token));
                });
                return Disposable.Create(() =>
                {
                    cancel.Cancel();
                    FrameLoop.OnMainThread(() => { if (running != null) MainThreadDispatcher.Instance.StopCoroutine(running); });
                });
            });
        }
    }
}
