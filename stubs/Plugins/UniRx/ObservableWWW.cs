/*
 * Stand-in for UniRx's ObservableWWW: a UnityEngine.WWW request polled once a frame by a coroutine
 * on the frame loop, sending its result and completing, or failing with a WWWErrorException when
 * the request reports an error (HTTP status or network). Disposing the subscription stops the poll.
 * Also the UniRx.Diagnostics namespace, which one file imports and nothing uses.
 */
using System;
using System.Collections;
using System.Net;
using System.Threading;
using UnityEngine;

namespace UniRx
{
    public static class ObservableWWW
    {
        public static IObservable<string> Get(string url) { return Fetch(() => new WWW(url), w => w.text); }
        public static IObservable<byte[]> GetAndGetBytes(string url) { return Fetch(() => new WWW(url), w => w.bytes); }
        public static IObservable<WWW> GetWWW(string url) { return Fetch(() => new WWW(url), w => w); }
        public static IObservable<WWW> PostWWW(string url, WWWForm content) { return Fetch(() => new WWW(url, content), w => w); }

        /// <summary>The request starts when subscribed, on the main thread.</summary>
        static IObservable<T> Fetch<T>(Func<WWW> request, Func<WWW, T> result)
        {
            return Observable.FromCoroutine<T>((o, token) => Poll(request, result, o, token));
        }
        static IEnumerator Poll<T>(Func<WWW> request, Func<WWW, T> result, IObserver<T> o, CancellationToken token)
        {
            WWW www = request();
            while (!www.isDone)
            {
                if (token.IsCancellationRequested) yield break;
                yield return null;
            }
            if (token.IsCancellationRequested) yield break;
            if (!string.IsNullOrEmpty(www.error)) { o.OnError(new WWWErrorException(www)); yield break; }
            T value;
            try { value = result(www); }
            catch (Exception e) { o.OnError(e); yield break; }
            o.OnNext(value);
            o.OnCompleted();
        }
    }

    /// <summary>A request's error: its message, the HTTP status (0 for a network error) and the response text.</summary>
    public class WWWErrorException : Exception
    {
        public string RawErrorMessage { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }
        public bool HasResponse { get; private set; }
        public string Text { get; private set; }
        public WWW WWW { get; private set; }

        public WWWErrorException(WWW www) : base(www.error)
        {
            WWW = www;
            RawErrorMessage = www.error;
            Text = www.text;
            // The error reads "<status> <reason>" for an HTTP error, anything else for a network one.
            string first = www.error.Split(' ')[0];
            int code;
            HasResponse = int.TryParse(first, out code);
            StatusCode = (HttpStatusCode)(HasResponse ? code : 0);
        }

        public override string ToString()
        {
            return HasResponse && !string.IsNullOrEmpty(Text) ? RawErrorMessage + " " + Text : RawErrorMessage;
        }
    }
}

namespace UniRx.Diagnostics
{
    /// <summary>Nothing of UniRx's logging is called; this keeps the namespace that NewBehaviourScript1 imports.</summary>
    static class Unused { }
}
