/*
 * Base behaviour for a FairyGUI page on a UIPanel: it caches the panel's root view, adjusts bar
 * heights on iPhone X-series devices, and plays the optional "show" and "close" transitions.
 * MainGUIScript calls Open, Load, Close and Hide as pages are stacked. Open runs its callback
 * after the show transition, or at once when there is none. Close hides the page and calls OnClose
 * before the callback. The class also keeps a loading indicator up for a minimum time, drives a
 * reload panel, and dims the page with a mask while another page covers it.
 */
using DG.Tweening;
using FairyGUI;
using PoetryBookVideo.Assets.Scripts.Util;
using System;
using UniRx;
using UnityEngine;
public class FairyGUIPage : MonoBehaviour
{



    protected GComponent _mainView;
    private GGraph overlapMask;

    private string[] iphoneXScreen_code = new string[] { "iPhone10,3", "iPhone10,6", "iPhone11," };

    private bool _HasShowAnimation = false;
    private bool _HasCloseAnimation = false;
    private Transition showTransition = null;
    private Transition closeTransition = null;

    /// <summary>
    /// Caches the "show" transition on the first call; when the panel has none, the lookup repeats
    /// on each call and keeps returning false.
    /// </summary>
    public bool HasShowAnimation()
    {
        if (showTransition == null)
        {
            showTransition = GetComponent<UIPanel>().ui.GetTransition("show");
            _HasShowAnimation = !(showTransition == null);
        }
        return _HasShowAnimation;
    }

    public bool HasCloseAnimation()
    {
        if (closeTransition==null)
        {
            closeTransition = GetComponent<UIPanel>().ui.GetTransition("close");
            _HasCloseAnimation = !(closeTransition == null);
        }
        return _HasCloseAnimation;
    }

    public int Order
    {
        get
        {
            return GetComponent<UIPanel>().sortingOrder;
        }
        set
        {
            GetComponent<UIPanel>().sortingOrder = value;
        }
    }

    protected virtual void Awake()
    {
    }

    /// <summary>
    /// Skips InitUIView when Load already ran it; screen adaptation runs either way.
    /// </summary>
    protected virtual void Start()
    {
        if (_mainView == null)
        {
            InitUIView();
        }

        ScreenAdapt();
    }

    private void ScreenAdapt()
    {
        // On devices Native reports as iPhone X-series, the optional "top" and "bottom_adaptX"
        // children get fixed heights of 240 and 48.
        if (Native.isIPhoneXSeries())
        {
            GComponent view = GetComponent<UIPanel>().ui;
            GObject top = view.GetChild("top");
            if (top != null)
                top.height = 240;

            GObject bottom = view.GetChild("bottom_adaptX");
            if (bottom != null)
                bottom.height = 48;
        }
    }

    public virtual void InitUIView()
    {
        _mainView = GetComponent<UIPanel>().ui;
        GComponent view = GetComponent<UIPanel>().ui;

        GObject loading = view.GetChild("loading");
        if (loading != null)
        {
            // The optional loading and reload overlays are snapped to x = 0 whatever their layout
            // position.
            if (loading.x!=0)
            {
                loading.x = 0;
            }
        }

        GObject reload = view.GetChild("reload");
        if (reload != null)
        {

            if (reload.x != 0)
            {
                reload.x = 0;
            }
        }
    }

    private const float sMinLoadingShowTime= 0.5f;
    private float showLoadingStart;
    private IDisposable showLoadingDisposable = null;
    /// <summary>
    /// Showing is immediate and restarts the timer. Hiding is immediate only after more than 0.5 s
    /// on screen; otherwise it waits out the rest, e.g. shown at 10.0 and hidden at 10.2 hides at
    /// 10.5. A pending delayed hide is cancelled first, so a later show is not undone by it.
    /// </summary>
    public void ShowLoading(bool b)
    {
        if (showLoadingDisposable != null)
        {
            showLoadingDisposable.Dispose();
            showLoadingDisposable = null;
        }
        if (b || (Time.realtimeSinceStartup - showLoadingStart) > sMinLoadingShowTime)
        {
            showLoadingStart = Time.realtimeSinceStartup;
            SetLoading(b);
        }
        else
        {
            // The delayed hide also runs on error, and AddTo drops it if this component is
            // destroyed.
            showLoadingDisposable = Observable.Return(b).Delay(TimeSpan.FromSeconds(sMinLoadingShowTime - (Time.realtimeSinceStartup - showLoadingStart)))
                .Subscribe((e) => { SetLoading(false); }, (ex) => { SetLoading(false); }).AddTo(this);
        }
    }

    private void SetLoading(bool b)
    {
        GComponent view = GetComponent<UIPanel>().ui;
        GObject loading = view.GetChild("loading");
        if (loading != null)
        {
            if (loading.x != 0)
            {
                loading.x = 0;
            }

            loading.visible = b;
        }
    }

    public void ShowReload(bool b, int controlIndex)
    {
        GComponent view = GetComponent<UIPanel>().ui;
        GObject reload = view.GetChild("reload");
        if (reload != null)
        {
            if (reload.x != 0)
            {
                reload.x = 0;
            }

            // controlIndex picks the "c1" state; onClick.Set replaces the handler, so repeated
            // calls leave a single handler that reruns Load.
            reload.asCom.GetController("c1").selectedIndex = controlIndex;
            reload.visible = b;
            reload.asCom.GetChild("btn_reload").onClick.Set(e =>
            {
                Load();
                return;
            });  
        }
    }

    public bool PageCheckIsNoNetWork()
    {
        // Always shows the reload panel, with state 0 when offline and 1 otherwise, and returns
        // true.
        bool b = Application.internetReachability == NetworkReachability.NotReachable;
        ShowReload(true, b ? 0 : 1);
        return true;
    }

    public virtual void Load()
    {
        if (_mainView == null)
        {
            InitUIView();
        }
        ShowReload(false, 0);
    }

    public virtual void OnBack()
    {

    }

    /// <summary>
    /// With a null callback the page is shown without its show transition.
    /// </summary>
    public virtual void Open(PlayCompleteCallback onComplete)
    {
        gameObject.SetActive(true);
        overlapToBright();
        if (onComplete != null)
        {
            if (HasShowAnimation())
            {
                GComponent view = GetComponent<UIPanel>().ui;
                Transition tran = view.GetTransition("show");
                tran.Play(onComplete);
            }
            else
            {
                onComplete();
            }
        }
    }

    public virtual void Hide()
    {
        Debug.Log("Hide");
        gameObject.SetActive(false);
    }


    public void overlapToDark()
    {
        if (_mainView == null)
            return;
        // The mask is built once at the view's size at that moment, re-added on top, and faded to
        // alpha 0.6 over 0.4 s independently of Time.timeScale.
        if (overlapMask == null)
        {
            overlapMask = new GGraph();
            overlapMask.SetSize(_mainView.width, _mainView.height);
            overlapMask.DrawRect(overlapMask.width, overlapMask.height, 0, Color.black, Color.black);
            overlapMask.alpha = 0;
        }

        _mainView.AddChild(overlapMask);

        DOTween.To(() => overlapMask.alpha, xx => overlapMask.alpha = xx, 0.6f, 0.4f)
            .SetUpdate(true).SetTarget(overlapMask).OnComplete(() =>
        {

        });
    }

    public void overlapToBright()
    {
        // Fades only a mask attached to this view, then removes it so overlapToDark can reuse it.
        if (overlapMask != null && overlapMask.parent == _mainView)
        {
            DOTween.To(() => overlapMask.alpha, xx => overlapMask.alpha = xx, 0f, 0.4f)
            .SetUpdate(true).SetTarget(overlapMask).OnComplete(() =>
            {
                _mainView.RemoveChild(overlapMask);

            });
        }

    }

    public void Close(PlayCompleteCallback onComplete)
    {
        Debug.Log("Close");
        // The close transition plays only when a callback is given; Hide and OnClose run in every
        // branch.
        if (onComplete != null)
        {
            if (HasCloseAnimation())
            {
                GComponent view = GetComponent<UIPanel>().ui;
                Transition tran = view.GetTransition("close");
                tran.Play(() =>
                 {
                     Hide();
                     OnClose();
                     onComplete();
                 });
            }
            else
            {
                Hide();
                OnClose();
                onComplete();
            }
        }
        else
        {
            Hide();
            OnClose();
        }
    }    
    
    public virtual void OnClose()
    {
        Resources.UnloadUnusedAssets();
    }

}
