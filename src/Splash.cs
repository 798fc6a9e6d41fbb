/*
 * Boots the app and shows a timed splash before loading the "Main" scene. Awake registers the
 * FairyGUI loader extension and the MainUI package, and turns logging on only in debug builds.
 * Start shows the splash for 1.5 s, fades it out over 1.3 s, then loads Main. The skip button
 * cancels that sequence and loads Main at once.
 */
using FairyGUI;
using System;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Splash : MonoBehaviour
{
    private static float DURATION_TOTAL = 2.8f;
    private static float DURATION_HIDE = 1.3f;

    private void Awake()
    {
        UIObjectFactory.SetLoaderExtension(typeof(MyGLoader));
        UIPackage.AddPackage("FairyGUI/MainUI");
        MyDropRefresh.Register();

        FileUtil.GetStreamingPathForWWW();
        Debug.unityLogger.logEnabled = Debug.isDebugBuild;
    }

    private void Start()
    {
        GComponent ui = GetComponent<FairyGUI.UIPanel>().ui;
        // Selects the controller page by aspect ratio: 1080x1920 gives 0.5625 and index 0, while
        // 1536x2048 gives 0.75 and index 1.
        if ((Screen.width * 1f / Screen.height) > 0.725f)
        {
            ui.GetController("c1").SetSelectedIndex(1);
        }
        else
        {
            ui.GetController("c1").SetSelectedIndex(0);
        }
        var transition = ui.GetTransition("t0");
        var hideTimer = Observable.Return("a").Delay(TimeSpan.FromSeconds(DURATION_TOTAL - DURATION_HIDE)).Subscribe(_ =>
        {
            transition.SetDuration("image_alpha", DURATION_HIDE);
            transition.Play(() =>
            {
                Debug.Log("transition complete");
                SceneManager.LoadSceneAsync("Main");
            });             
        });

        ui.GetChild("btn_jump").onClick.Set((EventContext _) =>
        {
            // Disposing the subscription keeps the delayed fade from starting after the skip has
            // already begun loading the scene.
            hideTimer.Dispose();
            if (transition.playing)
            {
                transition.Stop();
            }
            SceneManager.LoadSceneAsync("Main");
        });     
    }
}
