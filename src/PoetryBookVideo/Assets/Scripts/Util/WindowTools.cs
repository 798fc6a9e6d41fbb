/*
 * Screen brightness and media volume. On Android they go to the phone through the app's Java
 * helper; elsewhere the tools keep them themselves, so dimming, recovery, the volume steps and the
 * mute check answer from the values set here.
 */
using UnityEngine;

namespace PoetryBookVideo.Assets.Scripts.Util
{
    public class WindowTools
    {
        private const string JAVA_CLASS = "cn.talnonex.arstoryjar.WindowTools";
        private const float DARK_BRIGHTNESS = 0.01f;

        private static WindowTools _instance;

        private float _systemBrightness = 1f;
        private float _userDefaultBrightness = 1f;
        private float _brightness = 1f;
        /// <summary>
        /// Media volume from 0 to 1, as last read or set.
        /// </summary>
        private float _volume = 0.5f;

        private WindowTools()
        {
        }

        public static WindowTools GetInstance()
        {
            if (_instance == null)
            {
                _instance = new WindowTools();
            }
            return _instance;
        }

        private static bool IsAndroid
        {
            get { return Application.platform == RuntimePlatform.Android; }
        }

        private static AndroidJavaObject Activity()
        {
            return new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        }

        private void SetBrightness(float brightness)
        {
            _brightness = brightness;
            if (IsAndroid)
            {
                AndroidJavaObject activity = Activity();
                activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                {
                    new AndroidJavaClass(JAVA_CLASS).CallStatic("setBrightness", activity, brightness);
                }));
            }
            Debug.Log("brightness " + _brightness);
        }

        public float Brightness
        {
            get { return _brightness; }
        }

        public void ToDark()
        {
            SetBrightness(DARK_BRIGHTNESS);
        }

        public void Recovery()
        {
            SetBrightness(_userDefaultBrightness);
        }

        /// <summary>
        /// Takes the system's brightness as the one that Recovery goes back to.
        /// </summary>
        public void ResetUserDefaultBrightness()
        {
            if (IsAndroid)
            {
                _systemBrightness = new AndroidJavaClass(JAVA_CLASS).CallStatic<float>("getSystemBrightness", Activity());
            }
            _userDefaultBrightness = _systemBrightness;
        }

        public void Exit()
        {
            if (IsAndroid)
            {
                Activity().Call("moveTaskToBack", true);
            }
            Application.Quit();
        }

        public float GetVolume()
        {
            return _volume;
        }

        /// <summary>
        /// Reads the phone's media volume again; elsewhere the kept volume is the system's.
        /// </summary>
        public float GetSystemVolume()
        {
            if (IsAndroid)
            {
                _volume = new AndroidJavaClass(JAVA_CLASS).CallStatic<float>("getVolume", Activity());
            }
            return _volume;
        }

        public bool CheckIsSilent()
        {
            return _volume <= 0f;
        }

        public void IncreaseVolume(float delta)
        {
            SetVolume(_volume + delta);
        }

        public void DescreaseVolume(float delta)
        {
            SetVolume(_volume - delta);
        }

        private void SetVolume(float volume)
        {
            _volume = Mathf.Clamp01(volume);
            if (IsAndroid)
            {
                new AndroidJavaClass(JAVA_CLASS).CallStatic("setVolume", Activity(), _volume);
            }
            Debug.Log("volume " + _volume);
        }

        public void debug()
        {
            Debug.Log("WindowTools brightness " + _brightness + " (user default " + _userDefaultBrightness + "), volume " + _volume);
        }
    }
}
