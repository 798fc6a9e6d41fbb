/*
 * Runs an idle timer that darkens the screen after 20 seconds without a tap and brightens it again
 * on a tap or when focus returns. iTime holds the timer's start in real seconds, and -1 means the
 * timer is stopped. Tips reports, the property setters and brightening restart or stop it. The
 * per-frame check runs only while both _CanRun and _AlreadyCover are true.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;

public class ColorQuadTips : MonoBehaviour {

	public enum TIPS
    {
        Oversize,   // X 识别图片 越大
        Undersize,    // 缩小
        Deviate,      // 偏离中心 
        OK,           // 一切正常
    }

    private Text tips;
    private bool isOK = false;
    // 新加的 2019年6月7日 10:30:50
    public GradientBlackScreen gradientBlackScreen;
    public PageReading _pageReading;
    
    private float iTime = -1f;
    private Camera[] curCamera = new Camera[2];

    // 新加功能  2019年6月18日 17:07:10
    bool _AlreadyCover = false;
    public bool AlreadyCover
    {
        set
        {
            // Restarts the timer only when the flag actually changes, so setting the same value
            // again doesn't delay darkening.
            if (_AlreadyCover != value)
            {
                iTime = Time.realtimeSinceStartup;
            }
            _AlreadyCover = value;
        }
    }
    [SerializeField]
    bool _CanRun = false;
    public bool CanRun { set { _CanRun = value; iTime = Time.realtimeSinceStartup; } }
    const float TIME_THRESHOLD = 20.0f;
    
    public void SetTips(TIPS t)
    {
        switch (t)
        {
            case TIPS.OK:
                // OK starts the timer only if it is stopped, so OK reports arriving every frame
                // don't keep pushing darkening back; any other tip stops the timer.
                if (iTime == -1f)
                {
                    tips.text = " ";
                    iTime = Time.realtimeSinceStartup;
                    isOK = true;
                }
                break;
            case TIPS.Undersize:
                iTime = -1f;
                isOK = false;
                break;
            case TIPS.Oversize:
                iTime = -1f;
                isOK = false;
                break;
            case TIPS.Deviate:
                iTime = -1f;
                isOK = false;
                break;
        }
    }
    private void Awake()
    {
        tips = GetComponent<Text>();
        curCamera[0] = FindObjectOfType<EasyAR.RenderCameraBehaviour>().GetComponent<Camera>();
        curCamera[1] = FindObjectOfType<FairyGUI.StageCamera>().GetComponent<Camera>();
        // Overrides the serialized value, so in test mode nothing runs until CanRun is set.
        _CanRun = !DebugSetting.Test_Mode;
        Observable.EveryUpdate().Subscribe(_ =>
        {
            if(_CanRun==false|| _AlreadyCover == false) return;
            if (Input.GetMouseButtonDown(0) || (Input.touchCount>0 && Input.GetTouch(0).phase == TouchPhase.Began))
            {
                iTime = Time.realtimeSinceStartup;
                Debug.Log("click");
                toBright();
            }
            if (iTime != -1f && Time.realtimeSinceStartup - iTime > TIME_THRESHOLD)
            {
                Debug.Log("暗屏");
                // Stopping the timer makes darkening fire once; only a tap, an OK report or a
                // setter restarts it.
                iTime = -1f;
                if (tips && gradientBlackScreen != null)
                {
                    gradientBlackScreen.gameObject.SetActive(true);
                    gradientBlackScreen.ToBlack(() =>
                    {
                        Debug.Log("update2");
                        if(GradientBlackScreen.USE_FairyGUI==false)
                        {
                            // Only the RawImage path turns the cameras off; with FairyGUI they
                            // stay on.
                            curCamera[0].enabled = false;
                            curCamera[1].enabled = false;
                        }
                        _pageReading.SetClickable(false);
                        PoetryBookVideo.Assets.Scripts.Util.WindowTools.GetInstance().ToDark();
                    });
                }
            }
        }).AddTo(this);

    }
    void toBright()
    {
        // Acts only while the black screen is showing, so a tap on a bright screen just restarts
        // the timer.
        if (gradientBlackScreen != null && gradientBlackScreen.gameObject.activeSelf)
        {
            Debug.Log("亮屏");
            gradientBlackScreen.gameObject.SetActive(true);
            if (GradientBlackScreen.USE_FairyGUI == false)
            {
                curCamera[0].enabled = true;
                curCamera[1].enabled = true;
            }
            iTime = Time.realtimeSinceStartup;
            PoetryBookVideo.Assets.Scripts.Util.WindowTools.GetInstance().Recovery();
            gradientBlackScreen.ToTransparent(() =>
            {
                // Hiding the black screen here is what makes later taps skip the brightening
                // steps.
                gradientBlackScreen.gameObject.SetActive(false);
                _pageReading.SetClickable(true);
            });
        }
    }
    private void OnApplicationFocus(bool focusStatus)
    {
        if (focusStatus)
        {
            Recovery();
        }
        else
        {
            // Losing focus restores the window without touching the timer.
            PoetryBookVideo.Assets.Scripts.Util.WindowTools.GetInstance().Recovery();
        }
    }
    public void Recovery()
    {
        toBright();
        iTime = Time.realtimeSinceStartup;
    }
}
