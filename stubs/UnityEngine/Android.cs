/*
 * Plain stand-ins for the Java bridge (AndroidJavaObject, AndroidJavaClass) and for Unity
 * Analytics: no Java and no analytics service here, so each call is logged by the host and answers
 * the default value (Analytics answers Ok).
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();

    public class AndroidJavaObject : System.IDisposable
    {
        protected readonly string className;
        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            Player.Host("java new " + className + Args(args));
        }
        protected static string Args(object[] args)
        {
            return "(" + string.Join(", ", (args ?? new object[0]).Select(a => a is string s ? "\"" + s + "\"" : a is AndroidJavaObject j ? j.className : a is AndroidJavaRunnable ? "runnable" : a + "")) + ")";
        }
        T Answer<T>(string what, string method, object[] args)
        {
            Player.Host("java " + what + " " + className + "." + method + Args(args));
            if (method == "runOnUiThread")
                foreach (object a in args ?? new object[0]) if (a is AndroidJavaRunnable r) r();
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className + "." + method);
            return default(T);
        }
        public void Call(string methodName, params object[] args) { Answer<object>("call", methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return Answer<T>("call", methodName, args); }
        public void CallStatic(string methodName, params object[] args) { Answer<object>("call static", methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>("call static", methodName, args); }
        public T Get<T>(string fieldName) { return Answer<T>("get", fieldName, null); }
        public T GetStatic<T>(string fieldName) { return Answer<T>("get static", fieldName, null); }
        public void Set<T>(string fieldName, T value) { Answer<object>("set", fieldName, new object[] { value }); }
        public void SetStatic<T>(string fieldName, T value) { Answer<object>("set static", fieldName, new object[] { value }); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName) { return CustomEvent(customEventName, null); }
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Player.Host("analytics " + customEventName + " {" +
                string.Join(", ", (eventData ?? new Dictionary<string, object>()).Select(kv => kv.Key + ": " + kv.Value)) + "}");
            return AnalyticsResult.Ok;
        }
    }
}
