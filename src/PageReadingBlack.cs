/*
 * Shows a full-screen overlay that can fade to black or to transparent, with a scanned image whose
 * "play" animation slows when the image is lost. Start hides the overlay. ToBlack shows it and
 * plays a fade, and ToTransparent hides it again after its fade. Each of the two runs onCompleted
 * once and then clears it.
 */
using FairyGUI;
using System;
using UniRx;
using UnityEngine;

public class PageReadingBlack : MonoBehaviour
{
    private GComponent _mainView;
    private GObject icon;
    IDisposable RxDisposable;
    public Action onCompleted;
	void Awake()
	{
		_mainView = GetComponent<UIPanel>().ui;
		icon = _mainView.GetChild("img").asCom.GetChild("icon");
		
	}
    void Start()
    {
        gameObject.SetActive(false);
    }
    #region 接收qrReader数据
    public void SetImage(string path)
    {
        Debug.Log("local Path "+path);
        icon.asLoader.url = FileUtil.GetLocalFileScheme() + path;
        icon.visible = true;
    }
    public void OnFoundShow()
    {
        if(RxDisposable != null)
        {
            RxDisposable.Dispose();
        }
        icon.parent.asCom.GetTransition("play").timeScale = 1;
    }
    public void OnLostHide()
    {
        // The slowdown waits one second, and OnFoundShow disposes the pending delay if the image
        // is found again within that second. A time scale of 0.001 nearly freezes the animation.
        RxDisposable = Observable.Delay(Observable.Return(true), TimeSpan.FromSeconds(1)).Subscribe(
            b => icon.parent.asCom.GetTransition("play").timeScale = 0.001f
            ).AddTo(this);
    }
    #endregion
    #region UseFull
    public void ToBlack()
    {
        gameObject.SetActive(true);
        _mainView.GetTransition("toBlack").Play(new PlayCompleteCallback(()=> {
            if (onCompleted != null)
            {
                onCompleted();
                // Clearing the callback after it runs keeps a later transition from calling it a
                // second time.
                onCompleted = null;
            }
        }));
    }
    public void ToTransparent()
    {
        _mainView.GetTransition("toTransparent").Play(new PlayCompleteCallback(() => {
            if (onCompleted != null)
            {
                onCompleted();
                onCompleted = null;
            }
            gameObject.SetActive(false);
        }));
    }
    #endregion
}
