/*
 * Stand-in for Unity's web access: WWW, WWWForm and UnityWebRequest with its download handler,
 * over HttpClient for http(s) URLs and the file system for file:// URLs and plain paths. A request
 * runs on the thread pool; the app polls isDone or yields the request in a coroutine, as in Unity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    /// <summary>What a request brought back.</summary>
    public sealed class WebResult
    {
        public byte[] data = new byte[0];
        public string error;
        public long code;
        public bool networkError;
        public Dictionary<string, string> headers = new Dictionary<string, string>();
    }

    public static class Web
    {
        static readonly HttpClient _http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(60) };

        /// <summary>A file path from a file:// URL or a plain path, else null.</summary>
        public static string LocalPath(string url)
        {
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                string p = Uri.UnescapeDataString(url.Substring(5));
                while (p.StartsWith("//")) p = p.Substring(1);
                return p;
            }
            return url.Contains("://") ? null : url;
        }

        public static Task<WebResult> Fetch(string url, string method = "GET", byte[] body = null, string contentType = null, Dictionary<string, string> headers = null)
        {
            return Task.Run(async () =>
            {
                var r = new WebResult();
                string local = LocalPath(url ?? string.Empty);
                if (local != null)
                {
                    if (File.Exists(local)) { r.data = File.ReadAllBytes(local); r.code = 200; }
                    else { r.error = "Couldn't open file " + local; r.networkError = true; }
                    return r;
                }
                try
                {
                    var req = new HttpRequestMessage(new HttpMethod(method), url);
                    if (body != null)
                    {
                        req.Content = new ByteArrayContent(body);
                        if (contentType != null) req.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
                    }
                    if (headers != null)
                        foreach (var h in headers) req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (HttpResponseMessage resp = await _http.SendAsync(req))
                    {
                        r.code = (long)resp.StatusCode;
                        r.data = await resp.Content.ReadAsByteArrayAsync();
                        foreach (var h in resp.Headers.Concat(resp.Content.Headers)) r.headers[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                        if (r.code >= 400) r.error = r.code + " " + resp.ReasonPhrase;
                    }
                }
                catch (Exception e)
                {
                    r.error = "Cannot connect to destination host (" + (e.InnerException ?? e).Message + ")";
                    r.networkError = true;
                }
                return r;
            });
        }
    }

    public class DownloadHandler : IDisposable
    {
        internal WebResult result;
        public byte[] data { get { return result?.data; } }
        public string text { get { return result == null ? null : Encoding.UTF8.GetString(result.data); } }
        public bool isDone { get { return result != null; } }
        public void Dispose() { }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }
    public class UploadHandler : IDisposable
    {
        public byte[] data;
        public string contentType;
        public void Dispose() { }
    }
    public class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { this.data = data; } }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public string url;
        public string method;
        /// <summary>
        /// The timeout field is never read, so requests use the fixed 60-second HttpClient timeout;
        /// Unity aborts a request after timeout seconds and treats 0 as no limit.
        /// </summary>
        public int timeout;
        public DownloadHandler downloadHandler = new DownloadHandlerBuffer();
        public UploadHandler uploadHandler;
        readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        WebResult _result;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET"); }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            return new UnityWebRequest(uri, "POST") { uploadHandler = new UploadHandlerRaw(formData.data) { contentType = formData.ContentType } };
        }
        public static UnityWebRequest Post(string uri, string postData)
        {
            // The string is sent as it is in UTF-8, whereas Unity escapes postData before encoding
            // it.
            return new UnityWebRequest(uri, "POST") { uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData)) { contentType = "application/x-www-form-urlencoded" } };
        }
        public void SetRequestHeader(string name, string value) { _headers[name] = value; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Web.Fetch(url, method, uploadHandler?.data, uploadHandler?.contentType, _headers).ContinueWith(t => Player.Post(() =>
            {
                _result = t.Result;
                downloadHandler.result = _result;
                op.Finish();
            }));
            return op;
        }
        public bool isDone { get { return _result != null; } }
        public bool isNetworkError { get { return _result != null && _result.networkError; } }
        public bool isHttpError { get { return _result != null && !_result.networkError && _result.code >= 400; } }
        public string error { get { return _result?.error; } }
        public long responseCode { get { return _result == null ? 0 : _result.code; } }
        public string GetResponseHeader(string name) { return _result != null && _result.headers.TryGetValue(name.ToUpperInvariant(), out string v) ? v : null; }
        /// <summary>
        /// Abort does nothing here and the request runs to its end, unlike Unity, where Abort stops
        /// the request.
        /// </summary>
        public void Abort() { }
        /// <summary>
        /// Dispose releases nothing here, while Unity frees the request's native resources.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", _fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); }
        }
        public string ContentType { get { return "application/x-www-form-urlencoded"; } }
        public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", ContentType } }; } }
    }

    /// <summary>The old request object: it starts at once; isDone, text, bytes, texture and the clip when done.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Task<WebResult> _task;
        public string url { get; }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.ContentType) { }
        public WWW(string url, byte[] postData) : this(url, postData, "application/x-www-form-urlencoded") { }
        WWW(string url, byte[] body, string contentType)
        {
            this.url = url;
            _task = Web.Fetch(url, body == null ? "GET" : "POST", body, contentType);
        }
        WebResult Result { get { return _task.IsCompleted ? _task.Result : null; } }

        public bool isDone { get { return _task.IsCompleted; } }
        public override bool keepWaiting { get { return !isDone; } }
        /// <summary>
        /// Progress jumps from 0 to 1 when the request completes, whereas Unity reports fractional
        /// progress during the download.
        /// </summary>
        public float progress { get { return isDone ? 1 : 0; } }
        public string error { get { return Result?.error; } }
        public byte[] bytes { get { return Result?.data ?? new byte[0]; } }
        public string text { get { return Result == null ? string.Empty : Encoding.UTF8.GetString(Result.data); } }
        public Dictionary<string, string> responseHeaders { get { return Result?.headers ?? new Dictionary<string, string>(); } }
        /// <summary>
        /// As in Unity, each read decodes a new texture; an HTTP error's body decodes too (to the
        /// placeholder when it is no picture), and only a network error gives null.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                if (Result == null || Result.networkError) return null;
                var texture = new Texture2D(2, 2);
                texture.LoadImage(Result.data);
                return texture;
            }
        }
        public AudioClip GetAudioClip() { return GetAudioClip(false, false); }
        public AudioClip GetAudioClip(bool threeD) { return GetAudioClip(threeD, false); }
        public AudioClip GetAudioClip(bool threeD, bool stream) { return GetAudioClip(threeD, stream, AudioType.UNKNOWN); }
        /// <summary>
        /// The threeD, stream and audioType arguments are ignored and the clip is built from the
        /// bytes alone, whereas Unity uses audioType to choose how to decode them.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            string clipName = Path.GetFileName(url.Split('?')[0]);
            return Result == null || Result.error != null ? null : AudioClip.FromBytes(clipName, Result.data);
        }
        public void Dispose() { }
    }
}
