/*
 * Calls into the phone's own side: on Android through the app's Java helper class, run on the
 * activity's UI thread; on other platforms through the platform's URL handling where there is one.
 */
using UnityEngine;

namespace PoetryBookVideo.Assets.Scripts.Util
{
    public static class Native
    {
        private const string JAVA_CLASS = "cn.talnonex.arstoryjar.Native";

        /// <summary>
        /// Device models of the iPhone X family, whose screens need the taller top bar.
        /// </summary>
        private static readonly string[] IPHONE_X_MODELS = new string[] { "iPhone10,3", "iPhone10,6", "iPhone11," };

        private static void CallAndroid(string method, params object[] args)
        {
            AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
            {
                object[] all = new object[args.Length + 1];
                all[0] = activity;
                args.CopyTo(all, 1);
                new AndroidJavaClass(JAVA_CLASS).CallStatic(method, all);
            }));
        }

        public static bool isIPhoneXSeries()
        {
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                return false;
            }
            foreach (string model in IPHONE_X_MODELS)
            {
                if (SystemInfo.deviceModel.StartsWith(model))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the system to show its rating prompt for the app.
        /// </summary>
        public static void GuidedEvaluation()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                CallAndroid("guidedEvaluation");
            }
        }

        /// <summary>
        /// Tells the phone that the AR reader opens, so it applies the reader's screen settings.
        /// </summary>
        public static void GoToARReaderSetting()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                CallAndroid("goToARReaderSetting");
            }
        }

        public static void JoinQQGroup(string key)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                CallAndroid("joinQQGroup", key);
            }
            else
            {
                Application.OpenURL("mqqapi://card/show_pslcard?src_type=internal&version=1&card_type=group&source=qrcode&uin=" + key);
            }
        }

        public static void jumpToEmail(string address)
        {
            Application.OpenURL("mailto:" + address);
        }
    }
}
