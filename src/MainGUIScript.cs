/*
 * Holds the scene's page stack and runs every page transition: NavigationTo replaces the stack
 * with one page, OpenNewPage pushes a page, BackPage pops to the page beneath, and OpenScene
 * closes the stacked pages and hands over to the scene-switch page. IsSwitching is true while a
 * transition runs, and ClickFilter reads it to reject clicks. Update handles the Android back key
 * and, in AutoDark sleep mode, dims the screen after 20 s without touches. In the Main scene the
 * sleep mode follows DownloadManager's downloading state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FairyGUI;
using UniRx;
using PoetryBookVideo.Assets.Scripts.Util;
public class MainGUIScript : MonoBehaviour
{
    public FairyGUIPage IndexPage;
    public Func<bool> CurDialogPageCancelAction;
    public Func<bool> CurEditPageCancelAction;
    /// <summary>
    /// The bottom entry is IndexPage, pushed in Awake; the top entry is the visible page.
    /// </summary>
    Stack<FairyGUIPage> _pageStack = new Stack<FairyGUIPage>();
    private bool _IsSwitching;
    public bool IsSwitching
    {
        get
        {
            return _IsSwitching;
        }
    }


    void Awake()
    {
        _IsSwitching = false;
        _pageStack.Push(IndexPage);
    }


    void Start()
    {
        ToActivity();
        DownloadManager.Instance.AddUniqueOnDownloadingStateChanged(OnDownloadingStateChanged);
        // Only in the Main scene is sleep mode tied to downloads: AutoDark while downloading, the
        // system setting otherwise.
        if (gameObject.scene.name.Equals("Main"))
        {
            if (DownloadManager.Instance.IsDownloading)
            {
                ChangeSleepMode(SleepMode.AutoDark);
            } else
            {
                ChangeSleepMode(SleepMode.Setting);
            }
        }
    }

    public void OnDownloadingStateChanged(bool downloading)
    {
        if (gameObject!=null)
        {
            if (gameObject.scene.name.Equals("Main"))
            {
                if (downloading)
                {
                    ChangeSleepMode(SleepMode.AutoDark);
                }
                else
                {
                    ChangeSleepMode(SleepMode.Setting);
                }
            }
        }
    }

    /// <summary>
    ///  重置page栈，加载目标page
    /// </summary>
    /// <param name="selfpage"></param>
    /// <param name="page"></param>
    /// <returns></returns>
    public FairyGUIPage NavigationTo(FairyGUIPage selfpage,string page)
    {
        // Input on selfpage stays off, and selfpage stays shown, until the new page has finished
        // opening.
        _IsSwitching = true;
        selfpage.GetComponent<UIPanel>().ui.touchable = false;
        Transform pageTrans = transform.Find(page);
        FairyGUIPage newPage = pageTrans.GetComponent<FairyGUIPage>();
        newPage.Open(() =>
        {
            selfpage.Hide();
            _IsSwitching = false;
            selfpage.GetComponent<UIPanel>().ui.touchable = true;
        });
        // Load starts right after Open without waiting for the show transition, and the stack then
        // holds only the new page.
        newPage.Load();
        _pageStack.Clear();
        _pageStack.Push(newPage);
        return newPage;
    }

    /// <summary>
    /// 获取当前可见的page
    /// </summary>
    /// <returns></returns>
    public FairyGUIPage GetCurTopPage()
    {
        return _pageStack.Peek();    
    }

    /// <summary>
    /// 打开新的页面
    /// </summary>
    /// <param name="selfpage"></param>
    /// <param name="page"></param>
    /// <returns></returns>
    public FairyGUIPage OpenNewPage(FairyGUIPage selfpage, string page , bool hideSelf = true)
    {
        _IsSwitching = true;
        selfpage.GetComponent<UIPanel>().ui.touchable = false;
        Transform pageTrans = transform.Find(page);
        FairyGUIPage newPage = pageTrans.GetComponent<FairyGUIPage>();

        // Places the new panel's sorting order just above the opener's.
        newPage.Order = selfpage.Order+1;

        // A page already on the stack is popped together with everything above it and pushed again
        // at the end, so it appears only once: [Index, A, B] opening A becomes [Index, A].
        if (_pageStack.Contains(newPage))
        {
            while (true) {
                FairyGUIPage p = _pageStack.Pop();
                if (p == newPage)
                {
                    break;
                }

            }
        }
        // An opener that stays visible is dimmed; a later Open on it fades the mask away.
        if (!hideSelf)
        {
            selfpage.overlapToDark();
        }

        newPage.Open(() =>
        {
            if (hideSelf)
            {
                selfpage.Hide();
            }
            _IsSwitching = false;
            // With a show transition, Load waits for it to end plus two frames; the branch below
            // covers pages without one.
            if (newPage.HasShowAnimation())
            {
                Observable.Return(1).DelayFrame(2).Subscribe((x) =>
                {
                    newPage.Load();
                });
            }
            selfpage.GetComponent<UIPanel>().ui.touchable = true;
        });

        if (!newPage.HasShowAnimation())
        {
            Observable.Return(1).DelayFrame(2).Subscribe((x) =>
            {
                newPage.Load();
            });
        }

        _pageStack.Push(newPage);
        return newPage;
    }

    /// <summary>
    /// 回到上一页
    /// </summary>
    /// <param name="selfpage"></param>
    public void BackPage(FairyGUIPage selfpage)
    {
        // The page beneath reopens without a transition and its OnBack runs at once; IsSwitching
        // clears and input returns only when the popped page's close finishes.
        selfpage.GetComponent<UIPanel>().ui.touchable = false;

        _IsSwitching = true;
        
        FairyGUIPage page = _pageStack.Pop();
        // Peek throws when the pop empties the stack; Update calls this only with two or more
        // pages stacked.
        FairyGUIPage curpage = _pageStack.Peek();
        curpage.Open(null);

        page.Close(() =>
        {
            _IsSwitching = false;
            selfpage.GetComponent<UIPanel>().ui.touchable = true;
        });

        curpage.OnBack();


    }

    /// <summary>
    /// 重置为某一场景
    /// </summary>
    /// <param name="scene"></param>
    public void OpenScene(string scene)
    {
        _IsSwitching = true;
        try
        {
            // Each page closes without a callback; a failing close is logged and the loop goes on.
            foreach (FairyGUIPage page in _pageStack)
            {
                try
                {
                    page.Close(null);
                } catch (Exception e)
                {
                    Debug.LogWarning(e);
                }
                Debug.Log(page.gameObject);
            }
            PageSwitchScene switchScene = GetComponentInChildren<PageSwitchScene>(true);
            switchScene.DelayShowLoading = true;
            switchScene.Open(null);
            switchScene.SwitchTo(scene);
        }
        catch (Exception e)
        {
            // IsSwitching is reset only here; after a successful hand-over it stays true.
            _IsSwitching = false;
            Debug.LogWarning("无法Open Scene：" + e);
        }
    }

    public enum SleepMode
    {
        /// <summary>
        /// 永不黑屏
        /// </summary>
        NeverSleep = 0,
        /// <summary>
        /// 系统设置
        /// </summary>
        Setting = 1,
        /// <summary>
        /// 自动判定黑屏
        /// </summary>
        AutoDark = 2
    }

    /// <summary>
    /// Time of the last touch; it is -1 while the app is out of focus, which keeps the 20 s dimming
    /// from firing.
    /// </summary>
    private float lastActivityTime;
    private bool isActivityMode = false;


    private float backTime = 0;


    private void Update()
    {


        // Android 返回键监听 
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // The first handler that exists and returns true consumes the key, checking the
                // dialog first, then the edit page, then page navigation. That handler is then
                // cleared.
                if (CurDialogPageCancelAction != null && CurDialogPageCancelAction.Invoke())
                {
                    CurDialogPageCancelAction = null;
                    return;
                }
                if (CurEditPageCancelAction != null && CurEditPageCancelAction.Invoke())
                {
                    CurEditPageCancelAction = null;
                    return;
                }
                // With one page left, Main exits on a second press within 2 s and shows a toast on
                // the first; other scenes return to Main in portrait on a second press within 1.5
                // s. E.g. presses at 10.0 and 11.2 exit Main, while presses at 10.0 and 12.5 only
                // re-arm the timer.
                if (_pageStack.Count <= 1)
                {
                    if (gameObject.scene.name.Equals("Main"))
                    {
                        if ((Time.realtimeSinceStartup - backTime) < 2)
                        {
                            FairyGUIUtil.HideToast();
                            WindowTools.GetInstance().Exit();
                            return;
                        }
                        else
                        {
                            backTime = Time.realtimeSinceStartup;
                            FairyGUIUtil.Toast("再点一次回到桌面", 2);
                        }
                    }
                    else
                    {
                        if ((Time.realtimeSinceStartup - backTime) < 1.5)
                        {
                            Screen.orientation = ScreenOrientation.Portrait;
                            OpenScene("Main");
                        }
                        else
                        {
                            backTime = Time.realtimeSinceStartup;
                        }
                    }
                    return;
                }
                else
                {
                    // Back goes through the click filter, so it is ignored during transitions and
                    // within 0.25 s of another click.
                    if (!ClickFilter.Instance.check())
                    {
                        return;
                    }
                    BackPage(GetCurTopPage());
                }
            }
        }

        // 自动休眠逻辑
        if (curSleepMode == SleepMode.AutoDark)
        {
            if (Input.touchCount > 0 || Input.GetMouseButton(0))
            {
                if (!isActivityMode)
                {
                    ToActivity();
                }
                lastActivityTime = Time.realtimeSinceStartup;
            }

            // Dims once more than 20 s pass idle, e.g. a last touch at 100.0 dims after 120.0;
            // ToSilent clears isActivityMode so it does not repeat.
            if (isActivityMode && lastActivityTime != -1f && (Time.realtimeSinceStartup - lastActivityTime) > 20f)
            {
                ToSilent();
            }
        }
    }

    private void OnApplicationFocus(bool focusStatus)
    {
        // Regaining focus restores the user's brightness and restarts the idle timer; losing it
        // brightens the screen and parks the timer at -1.
        if (focusStatus)
        {
            WindowTools.GetInstance().ResetUserDefaultBrightness();
            lastActivityTime = Time.realtimeSinceStartup;
        }
        else
        {
            ToActivity();
            lastActivityTime = -1f;
        }
    }

    private SleepMode curSleepMode;

    /// <summary>
    /// 改变睡眠模式
    /// </summary>
    /// <param name="mode"></param>
    public void ChangeSleepMode(SleepMode mode)
    {
        switch (mode)
        {
            case SleepMode.NeverSleep:
                // 常亮
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                ToActivity();
                break;
            case SleepMode.Setting:
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                ToActivity();
                break;
            case SleepMode.AutoDark:
                // 自动模式
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                // AutoDark keeps the device awake and leaves dimming to Update; the idle timer
                // restarts only when entering the mode, not on repeated calls.
                if (curSleepMode != SleepMode.AutoDark)
                {
                    lastActivityTime = Time.realtimeSinceStartup;
                }
                break;
        }
        curSleepMode = mode;
    }

    /// <summary>
    /// 立即变暗
    /// </summary>
    private void ToSilent()
    {
        isActivityMode = false;
        WindowTools.GetInstance().ToDark();
    }

    /// <summary>
    /// 立即变亮
    /// </summary>
    private void ToActivity()
    {
        isActivityMode = true;
        lastActivityTime = Time.realtimeSinceStartup;
        WindowTools.GetInstance().Recovery();
    }

    private void OnDestroy()
    {
        // Unsubscribes and restores brightness, so leaving the scene does not leave the screen
        // dimmed.
        DownloadManager.Instance.RemoveUniqueOnDownloadingStateChanged(OnDownloadingStateChanged);
        ToActivity();
    }
}
