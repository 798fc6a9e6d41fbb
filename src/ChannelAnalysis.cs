/*
 * Sends install-channel analytics when the scene starts: one event per app version, and a
 * main-scene event on every start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class ChannelAnalysis : MonoBehaviour {
    public const string CHANNEL_TEXT = "Xiaomi";

    // Use this for initialization
    void Start () {
        // The stored value is the last version reported. It is only saved when the send returns
        // Ok, so a failed send is retried on the next start.
        if (!PlayerPrefs.GetString("ChannelAnalysis", "null").Equals(Application.version)) {
            var result = Analytics.CustomEvent("ChannelAnalysis", new Dictionary<string, object>
                {
                    { "version", Application.version},
                    { "channel", CHANNEL_TEXT},
                    { "platform", Application.platform}
                });
            if (result == AnalyticsResult.Ok) {
                Debug.Log("成功发送统计" + Application.version + "," + CHANNEL_TEXT);
                PlayerPrefs.SetString("ChannelAnalysis", Application.version);
            }
        }

        // This event is sent on every start, with no stored guard.
        var showMainSceneResult = Analytics.CustomEvent("ShowMainScene", new Dictionary<string, object>
                {
                    { "version", Application.version},
                    { "channel", CHANNEL_TEXT},
                    { "platform", Application.platform}
                });
        if (showMainSceneResult == AnalyticsResult.Ok) {
            Debug.Log("成功发送统计" + Application.version + "," + CHANNEL_TEXT);
        }
    }
}
