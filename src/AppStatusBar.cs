/*
 * Applies the inspector's status-bar settings on Android when the object wakes, and makes the bar
 * translucent once per process through a Java helper run on the Android UI thread. Five frames
 * after Start it sets the screen sleep timeout, and in test mode it adds an FPS display.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class AppStatusBar : MonoBehaviour
{
    [Tooltip("状态栏是否显示状态及通知")]
    public bool statusBar = false;
    [Tooltip("状态栏样式")]
    public AndroidStatusBar.States states = AndroidStatusBar.States.Visible;
    /// <summary>
    /// Static, so the translucent call is made only once per process even when several scenes hold
    /// this component.
    /// </summary>
    public static bool hasSetStatusBarTranslucent = false;

    void Awake()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            AndroidStatusBar.dimmed = !statusBar;
            AndroidStatusBar.statusBarState = states;
            if (states != AndroidStatusBar.States.Hidden && (!hasSetStatusBarTranslucent))
            {
                SetStatusBarTranslucent();
                hasSetStatusBarTranslucent = true;
            }
        }
    }

    static void SetStatusBarTranslucent()
    {
        AndroidJavaObject Activity = null;
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        Activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

        // Android views may only be changed on the UI thread, so the Java call is posted there
        // rather than run on Unity's thread.
        Activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
        {
            AndroidJavaClass clazz = new AndroidJavaClass("cn.talnonex.arstoryjar.StatusBarUtil");
            clazz.CallStatic("setStatusBarTranslucent", Activity);
        }));
    }

    void Start()
    {
        if (DebugSetting.Test_Mode)
        {
            gameObject.AddComponent<ShowFPS>();
        }

        // Of each pair of assignments the second one holds: the Reading scene ends with the screen
        // kept on, and every other scene ends with the system timeout.
        if (gameObject.scene.name.Equals("Reading"))
        {
            Observable.TimerFrame(5).Subscribe((e) =>
            {
                Screen.sleepTimeout = SleepTimeout.SystemSetting; //恢复系统设置
                Screen.sleepTimeout = SleepTimeout.NeverSleep; //强制屏幕常亮
            });
        }
        else
        {
            Observable.TimerFrame(5).Subscribe((e) =>
            {
                Screen.sleepTimeout = SleepTimeout.NeverSleep; //强制屏幕常亮
                Screen.sleepTimeout = SleepTimeout.SystemSetting; //恢复系统设置
            });
        }
    }
}
