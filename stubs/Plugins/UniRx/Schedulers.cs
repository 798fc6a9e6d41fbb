/*
 * Stand-in for UniRx's schedulers, Subscribe overloads and disposables: Scheduler.MainThread queues
 * work onto the player's frame loop (Player.Post, Player.After), Scheduler.ThreadPool is System.Reactive's
 * thread pool; Subscribe logs an unhandled error or a throwing callback through Debug.LogException
 * on the frame loop instead of crashing the player; AddTo disposes when a GameObject is destroyed.
 */
extern alias rx;
using System;
using System.Threading;
using UnityEngine;
using IScheduler = rx::System.Reactive.Concurrency.IScheduler;
using RxDisposables = rx::System.Reactive.Disposables;

namespace UniRx
{
    public static class Scheduler
    {
        /// <summary>The frame loop: work runs on the main thread at the next frame, or once its time has come.</summary>
        public static readonly IScheduler MainThread = new MainThreadScheduler();
        /// <summary>The thread pool (without long-running threads, so each ObserveOn borrows a pool thread).</summary>
        public static readonly IScheduler ThreadPool = rx::System.Reactive.Concurrency.Scheduler.DisableOptimizations(rx::System.Reactive.Concurrency.ThreadPoolScheduler.Instance);

        sealed class MainThreadScheduler : IScheduler
        {
            public DateTimeOffset Now { get { return DateTimeOffset.UtcNow; } }
            public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) { return Schedule(state, TimeSpan.Zero, action); }
            public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) { return Schedule(state, dueTime - Now, action); }
            public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                var work = new RxDisposables.SingleAssignmentDisposable();
                Action run = () => { if (!work.IsDisposed) work.Disposable = action(this, state); };
                IDisposable timer = null;
                if (dueTime > TimeSpan.Zero) timer = Player.After(dueTime.TotalSeconds, run);
                else Player.Post(run);
                return Disposable.Create(() => { if (timer != null) timer.Dispose(); work.Dispose(); });
            }
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source) { return Subscribe(source, null, null, null); }
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) { return Subscribe(source, onNext, null, null); }
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) { return Subscribe(source, onNext, onError, null); }
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) { return Subscribe(source, onNext, null, onCompleted); }
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            var observer = new Subscriber<T>(onNext, onError, onCompleted);
            observer.Upstream.Disposable = source.Subscribe(observer);
            return observer;
        }

        /// <summary>
        /// The end of a chain. An error with no handler, or an exception thrown by a callback, is
        /// logged on the frame loop as Unity would log it, and ends the subscription.
        /// </summary>
        sealed class Subscriber<T> : IObserver<T>, IDisposable
        {
            readonly Action<T> _onNext;
            readonly Action<Exception> _onError;
            readonly Action _onCompleted;
            internal readonly RxDisposables.SingleAssignmentDisposable Upstream = new RxDisposables.SingleAssignmentDisposable();
            int _stopped;

            public Subscriber(Action<T> onNext, Action<Exception> onError, Action onCompleted)
            {
                _onNext = onNext;
                _onError = onError;
                _onCompleted = onCompleted;
            }
            public void OnNext(T value)
            {
                if (Volatile.Read(ref _stopped) != 0 || _onNext == null) return;
                try { _onNext(value); }
                catch (Exception e) { Log(e); Dispose(); }
            }
            public void OnError(Exception error)
            {
                if (Interlocked.Exchange(ref _stopped, 1) != 0) return;
                try { if (_onError != null) _onError(error); else Log(error); }
                catch (Exception e) { Log(e); }
                Upstream.Dispose();
            }
            public void OnCompleted()
            {
                if (Interlocked.Exchange(ref _stopped, 1) != 0) return;
                try { if (_onCompleted != null) _onCompleted(); }
                catch (Exception e) { Log(e); }
                Upstream.Dispose();
            }
            public void Dispose()
            {
                Volatile.Write(ref _stopped, 1);
                Upstream.Dispose();
            }
            static void Log(Exception e) { FrameLoop.OnMainThread(() => Debug.LogException(e)); }
        }
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = RxDisposables.Disposable.Empty;
        /// <summary>Calls the action on the first Dispose.</summary>
        public static IDisposable Create(Action dispose) { return RxDisposables.Disposable.Create(dispose); }
    }

    /// <summary>Disposables disposed together; Clear disposes and removes them and keeps the group usable.</summary>
    public sealed class CompositeDisposable : IDisposable
    {
        readonly RxDisposables.CompositeDisposable _items = new RxDisposables.CompositeDisposable();
        public int Count { get { return _items.Count; } }
        public void Add(IDisposable item) { _items.Add(item); }
        public bool Remove(IDisposable item) { return _items.Remove(item); }
        public void Clear() { _items.Clear(); }
        public void Dispose() { _items.Dispose(); }
    }

    public static class DisposableExtensions
    {
        /// <summary>Disposes the subscription when the game object is destroyed.</summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null) { disposable.Dispose(); return disposable; }
            var trigger = gameObject.GetComponent<ObservableDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<ObservableDestroyTrigger>();
            trigger.Add(disposable);
            return disposable;
        }
        /// <summary>Disposes the subscription when the component's game object is destroyed.</summary>
        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            if (component == null) { disposable.Dispose(); return disposable; }
            return AddTo(disposable, component.gameObject);
        }
    }

    /// <summary>Added by AddTo: disposes what it holds when its object is destroyed, even one never activated.</summary>
    public sealed class ObservableDestroyTrigger : MonoBehaviour
    {
        readonly CompositeDisposable _held = new CompositeDisposable();
        IDisposable _watch;

        internal void Add(IDisposable d)
        {
            _held.Add(d);
            // An object destroyed before it was ever active gets no OnDestroy: the frame loop notices it.
            if (_watch == null) _watch = FrameLoop.Add(() => { if (this == null) OnDestroy(); });
        }
        void OnDestroy()
        {
            if (_watch != null) _watch.Dispose();
            _held.Dispose();
        }
    }
}
