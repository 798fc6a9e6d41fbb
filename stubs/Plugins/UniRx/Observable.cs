/*
 * Stand-in for UniRx's Observable: the factories and operators that the app calls, handed on to
 * System.Reactive (referenced under the alias rx). As in Unity's UniRx, the time-based ones
 * (Interval, Timer, Delay, Timeout) run on Scheduler.MainThread, the frame loop, unless told
 * otherwise. The frame operators and FromCoroutine are in Frames.cs.
 */
extern alias rx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Rx = rx::System.Reactive.Linq.Observable;
using IScheduler = rx::System.Reactive.Concurrency.IScheduler;

namespace UniRx
{
    public static partial class Observable
    {
        // ---- factories -------------------------------------------------------------------------
        public static IObservable<T> Return<T>(T value) { return Rx.Return(value); }
        public static IObservable<T> Throw<T>(Exception error) { return Rx.Throw<T>(error); }
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) { return Rx.Create(subscribe); }
        public static IObservable<long> Interval(TimeSpan period) { return Rx.Interval(NotNegative(period), Scheduler.MainThread); }
        public static IObservable<long> Timer(TimeSpan dueTime) { return Rx.Timer(NotNegative(dueTime), Scheduler.MainThread); }
        /// <summary>Waits for every source's next value and sends them together, in the sources' order.</summary>
        public static IObservable<IList<T>> Zip<T>(params IObservable<T>[] sources) { return Rx.Zip(sources); }

        static TimeSpan NotNegative(TimeSpan t) { return t < TimeSpan.Zero ? TimeSpan.Zero : t; }

        // ---- operators -------------------------------------------------------------------------
        public static IObservable<R> Select<T, R>(this IObservable<T> source, Func<T, R> selector) { return Rx.Select(source, selector); }
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.Where(source, predicate); }
        public static IObservable<T> First<T>(this IObservable<T> source) { return Rx.FirstAsync(source); }
        public static IObservable<T> StartWith<T>(this IObservable<T> source, T value) { return Rx.StartWith(source, value); }
        public static IObservable<R> SelectMany<T, R>(this IObservable<T> source, Func<T, IObservable<R>> selector) { return Rx.SelectMany(source, selector); }
        /// <summary>For each value, runs the coroutine on the frame loop and sends one value when it ends.</summary>
        public static IObservable<rx::System.Reactive.Unit> SelectMany<T>(this IObservable<T> source, IEnumerator coroutine)
        {
            return Rx.SelectMany(source, _ => FromCoroutine(() => coroutine));
        }
        public static IObservable<IList<T>> ToList<T>(this IObservable<T> source) { return Rx.ToList(source); }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) { return Rx.Do(source, onNext); }
        public static IObservable<T> DoOnError<T>(this IObservable<T> source, Action<Exception> onError) { return Rx.Do(source, _ => { }, onError); }
        /// <summary>Calls onCancel when the subscription is disposed before the source has ended.</summary>
        public static IObservable<T> DoOnCancel<T>(this IObservable<T> source, Action onCancel)
        {
            return Rx.Create<T>(o =>
            {
                var ended = new int[1];
                IDisposable inner = Rx.Do(source, _ => { }, e => ended[0] = 1, () => ended[0] = 1).Subscribe(o);
                return Disposable.Create(() =>
                {
                    inner.Dispose();
                    if (Interlocked.Exchange(ref ended[0], 1) == 0) onCancel();
                });
            });
        }
        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler) where TException : Exception
        {
            return Rx.Catch(source, errorHandler);
        }

        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.Delay(source, NotNegative(dueTime), Scheduler.MainThread); }
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.Timeout(source, NotNegative(dueTime), Scheduler.MainThread); }

        public static IObservable<T> ObserveOn<T>(this IObservable<T> source, IScheduler scheduler) { return Rx.ObserveOn(source, scheduler); }
        public static IObservable<T> SubscribeOn<T>(this IObservable<T> source, IScheduler scheduler) { return Rx.SubscribeOn(source, scheduler); }
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) { return Rx.ObserveOn(source, Scheduler.MainThread); }
        public static IObservable<T> SubscribeOnMainThread<T>(this IObservable<T> source) { return Rx.SubscribeOn(source, Scheduler.MainThread); }
    }
}
