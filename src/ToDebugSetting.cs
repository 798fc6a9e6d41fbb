/*
 * Lets a button open a debug settings scene: a click stores the current scene name on DebugSetting
 * and then loads the DebugSetting scene. DisplayButton shows the button for one second.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ToDebugSetting : MonoBehaviour
{
    // Start is called before the first frame update

    public Button SettingButton;

    float time = -1.0f;
    void Start()
    {
        if (SettingButton == null)
        {
            Debug.Log("1!!");
        }
        SettingButton.onClick.AddListener(ToDebugSettingScene);
    }

    int padding = 0;
    int w = 0;
    int h = 0;
    int x = 0;
    int y = 0;

    IDisposable HideButton;
    public void DisplayButton()
    {
        SettingButton.gameObject.SetActive(true);
        // Disposing the earlier timer restarts the one-second countdown on each call, so an older
        // timer cannot hide the button early.
        if (HideButton != null)
        {
            HideButton.Dispose();
        }
        // AddTo ties the timer's lifetime to the button, so the timer is disposed if the button is
        // destroyed.
        HideButton = Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(_ =>
        {
            SettingButton.gameObject.SetActive(false);
        }).AddTo(SettingButton);
    }

    void ToDebugSettingScene()
    {
        DebugSetting.OriginScene = SceneManager.GetActiveScene().name;
        SceneManager.LoadScene("DebugSetting");
    }
}
