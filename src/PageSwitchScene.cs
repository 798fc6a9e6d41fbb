/*
 * Shows a loading screen while a scene loads asynchronously. Open picks a layout for the screen
 * shape and resets the progress bar. SwitchTo then runs LoadScene, which fills the bar and
 * activates the new scene after at least one second.
 */
using FairyGUI;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PageSwitchScene : FairyGUIPage {
    GProgressBar _progressBar;
    float _openTime = -1;
    public bool DelayShowLoading { get; set; }
    public PageSwitchScene() {
    }

    protected override void Start() {
        base.Start();
        gameObject.SetActive(false);
        _progressBar = _mainView.GetChild("progress").asProgress;
    }

    private void OnGUI() {
    }

    /// <summary>
    /// Hides the screen and re-enables the first AR camera device, if one exists.
    /// </summary>
    private void Inactive() {
        gameObject.SetActive(false);
        //打开AR相机
        if (EasyAR.ARBuilder.Instance.CameraDeviceBehaviours.Count > 0) {
            var cameraDeviceBehaviour = EasyAR.ARBuilder.Instance.CameraDeviceBehaviours[0];
            if (cameraDeviceBehaviour != null) {
                cameraDeviceBehaviour.enabled = true;
            }
        }
    }

    public override void Open(PlayCompleteCallback onComplete) {
        _openTime = Time.realtimeSinceStartup;
        // The c1 page depends on orientation and aspect. A portrait 750x1000 screen (0.75) gets
        // page 3, and other portrait shapes page 1. A landscape 1024x768 screen (about 1.333) gets
        // page 2, and other landscape shapes page 0. Other orientations keep the current page.
        if (Screen.orientation == ScreenOrientation.Portrait) {
            if (Screen.width * 1f / Screen.height > 0.725f && Screen.width * 1f / Screen.height < 0.775f) {
                _mainView.GetController("c1").SetSelectedIndex(3);
            } else {
                _mainView.GetController("c1").SetSelectedIndex(1);
            }
        } else if (Screen.orientation == ScreenOrientation.LandscapeLeft) {
            if (Screen.width * 1f / Screen.height > 1.3f && Screen.width * 1f / Screen.height < 1.3666667f) {
                _mainView.GetController("c1").SetSelectedIndex(2);
            } else {
                _mainView.GetController("c1").SetSelectedIndex(0);
            }
        } else {
            Debug.Log("xxxxxxxxxxxxxxxxxxx");
        }

        _progressBar.value = 0;
        base.Open(onComplete);
    }

    public void SwitchTo(string scene) {
        StartCoroutine(LoadScene(scene));
    }

    IEnumerator LoadScene(string scene) {
        yield return null;
        float start = Time.realtimeSinceStartup;

        AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(scene);//异步加载场景
        // While activation is blocked, Unity holds progress at 0.9 and isDone stays false. The
        // loop therefore breaks at 0.9, and the bar tops out at 90.
        asyncOperation.allowSceneActivation = false;//阻止自动切换场景
        Debug.Log("Pro :" + asyncOperation.progress);
        //当异步加载的场景没有加载完成，继续循环，更新进度条
        while (!asyncOperation.isDone) {
            Debug.Log("Loading progress: " + (asyncOperation.progress * 100) + "%");
            _progressBar.value = asyncOperation.progress * 100;
            if (asyncOperation.progress >= 0.9f) {
                break;
            }
            yield return null;
        }
        //跳转页面延迟
        float end = Time.realtimeSinceStartup;
        // Keeps the screen up for at least one second: a load taking 0.3 seconds waits 0.7 more.
        if (end - start < 1) {
            yield return new WaitForSeconds(1 - (end - start));
        }
        asyncOperation.allowSceneActivation = true;//回复场景切换
    }
}
