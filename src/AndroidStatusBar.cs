/*
 * The Android status bar's state and dimming. Setting either applies it to the activity's window
 * through the app's Java helper on the UI thread; other platforms only keep the values.
 */
using UnityEngine;

public static class AndroidStatusBar
{
    public enum States
    {
        Unknown,
        Visible,
        VisibleOverContent,
        TranslucentOverContent,
        Hidden
    }

    private static States _statusBarState = States.Visible;
    private static bool _dimmed = false;

    public static States statusBarState
    {
        get { return _statusBarState; }
        set
        {
            _statusBarState = value;
            Apply();
        }
    }

    public static bool dimmed
    {
        get { return _dimmed; }
        set
        {
            _dimmed = value;
            Apply();
        }
    }

    private static void Apply()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            return;
        }
        AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        string state = _statusBarState.ToString();
        bool dim = _dimmed;
        activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            new AndroidJavaClass("cn.talnonex.arstoryjar.StatusBarUtil").CallStatic("setStatusBarState", activity, state, dim);
        }));
    }
}
