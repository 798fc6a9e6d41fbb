/*
 * Plays a video full screen over the AR view and returns to the previous page when the user goes
 * back. Load pauses camera capture and the colour tips, then wires both back buttons. It renders
 * the VideoPlayer into a temporary screen-sized RenderTexture and shows it in the "video" loader.
 * ButtonClick undoes each of those steps before asking MainGUIScript to pop this page, then raises
 * OnPageBack. Load must run before ButtonClick, because ButtonClick releases the texture that Load
 * allocated.
 */
using EasyAR;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class PageVideo : FairyGUIPage
{ 
    public System.Action OnPageBack;
    public VideoPlayer mVideoPlayer;
    public ColorQuadTips mColorQuadTips;
    public CameraDeviceBaseBehaviour mCameraDeviceBaseBehaviour;
  
    /// <summary>
    /// Static, so one setting governs every PageVideo, and it is read each time Load runs.
    /// </summary>
    public static bool backable = true;

    /// <summary>
    /// Allocated in Load with RenderTexture.GetTemporary and returned in ButtonClick with
    /// ReleaseTemporary, so each Load needs one matching back click.
    /// </summary>
    RenderTexture rt;
    protected override void Start()
    { 
        base.Start();
        FairyGUI.GComponent ui = GetComponent<FairyGUI.UIPanel>().ui;
    
    }
    
    
    public override void Load()
    {
        base.Load();
        if (null != mCameraDeviceBaseBehaviour)
        {
            mCameraDeviceBaseBehaviour.StopCapture();
        }
        if (null != mColorQuadTips)
        {
            mColorQuadTips.CanRun = false;
        }
     
        FairyGUI.GComponent ui = GetComponent<FairyGUI.UIPanel>().ui;
        ui.GetChild("bg").visible = true;
        FairyGUI.GButton btn_back = ui.GetChild("btn_back").asButton;
        btn_back.visible = backable;
        // Clearing first leaves ButtonClick as the only handler, even when Load runs again on the
        // same page.
        btn_back.onClick.Clear();
        btn_back.onClick.Set(ButtonClick);
        FairyGUI.GButton btn_back2 = ui.GetChild("btn_back2").asButton;
        btn_back2.visible = backable;
        btn_back2.onClick.Clear();
        btn_back2.onClick.Set(ButtonClick);
        // Portrait screens use btn_back2 and all other orientations use btn_back, so at most one
        // back button shows, and only when backable is true.
        if (Screen.orientation == ScreenOrientation.Portrait)
        {
            btn_back.visible = false;
            btn_back2.visible = backable;
        }
        else
        {
            btn_back.visible = backable;
            btn_back2.visible = false;
        }
        // Width and height follow the current screen with a 16-bit depth buffer.
        rt = RenderTexture.GetTemporary(Screen.width, Screen.height, 16);
        mVideoPlayer.targetTexture = rt;
        ui.GetChild("video").asLoader.texture = new FairyGUI.NTexture(mVideoPlayer.targetTexture);
        ui.GetChild("video").xy = Vector2.zero;
        ui.GetChild("video").scale = Vector2.one;
        mVideoPlayer.Play();
    }

    public void ButtonClick()
    {
        //防止在触发UI上的按钮的同时，天空盒控制脚本也控制相机
        if (!ClickFilter.Instance.check())
        {
            return;
        }
        if (null != mCameraDeviceBaseBehaviour)
        {
            mCameraDeviceBaseBehaviour.StartCapture();
        }
        if (null != mColorQuadTips)
        {
            mColorQuadTips.CanRun = true;
        }
        mVideoPlayer.Stop();
        // The player is detached before the texture is released, so it stops writing into a
        // texture that has been handed back to the pool.
        mVideoPlayer.targetTexture = null;
        RenderTexture.ReleaseTemporary(rt);
        rt = null;

        GetComponentInParent<MainGUIScript>().BackPage(this);
        if (OnPageBack != null)
            OnPageBack();
    }

    void Update()
    {
    }
}
