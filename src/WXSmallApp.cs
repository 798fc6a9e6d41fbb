/*
 * Calls a static Java method on Android, passing it the current Unity activity.
 */
using UnityEngine;

public class WXSmallApp
{
    public static void ToWXSApp()
    {
        AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        // The Java call is posted to the activity's UI thread through a runnable instead of
        // running on Unity's thread.
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            AndroidJavaClass wxApp = new AndroidJavaClass("cn.talnonex.arstoryjar.wx.WXsapp");
            wxApp.CallStatic("toWXsapp", activity);
        }));
    }
}
