/*
 * Base for pages with the bottom navigation bar and top action bar. Start wires each bar button
 * through ClickFilter to a page switch. Nav buttons replace the stack via NavigationTo, settings
 * and search open over this page, scan goes to the scanner, and play goes to the reading scene.
 * Subclasses set NavigationNum to the index of their own nav button, which is marked selected and
 * made untouchable.
 */
using APIFunctionModel;
using FairyGUI;
using PoetryBookVideo.Assets.Scripts.Util;
using System;
using UniRx;
using UnityEngine;

public class NavigationPage : FairyGUIPage
{
    /// <summary>
    /// Read in Start as "btn" + NavigationNum, so it must be set before Start runs.
    /// </summary>
    protected int NavigationNum = 0;

    /// <summary>
    /// Pending version request from GoToDiscovery; a new request disposes the old one, so only the
    /// latest one opens a browser.
    /// </summary>
    IDisposable _versionDisposable = null;

    /// <summary>
    /// Stops any content the scene's ContentPlayerCreator is playing before the shelf request; that
    /// object must exist in the scene.
    /// </summary>
    public static void GotoReadingScene(FairyGUIPage page)
    {
        page.ShowLoading(true);
        ContentPlayerCreator player = GameObject.FindObjectOfType<ContentPlayerCreator>();
        if (player.Player != null)
        {
            player.Player.Stop();
        }

        // Enters the landscape reading scene only when the shelf has books. The loading overlay is
        // hidden once the shelf is read, or when reading it fails.
        APIFunction.Instance.GetBooksOfShelf().Subscribe(
        books =>
        {
            if (books.Count > 0)
            {
                //横屏
                Screen.orientation = ScreenOrientation.LandscapeLeft;
                page.GetComponentInParent<MainGUIScript>().OpenScene("Reading");
            } else
            {
                FairyGUIUtil.Toast("请先添加书进书架", 2);
            }
            page.ShowLoading(false);
        }, e =>
        {
            Debug.LogWarning(e);
            page.ShowLoading(false);
        });
    }

    protected override void Start()
    {
        base.Start();
        _mainView.GetChild("nav_bar").asCom.GetChild("btn_play").onClick.Set(e =>
        {
            if (ClickFilter.Instance.check())
            {
                GotoReadingScene(this);
            }
        });

        _mainView.GetChild("nav_bar").asCom.GetChild("btn1").onClick.Set(e =>
        {
            if (ClickFilter.Instance.check())
            {
                GetComponentInParent<MainGUIScript>().NavigationTo(this, "Page_Index");
            }
        });

        _mainView.GetChild("nav_bar").asCom.GetChild("btn2").onClick.Set(e =>
        {
            if (ClickFilter.Instance.check())
            {
                GetComponentInParent<MainGUIScript>().NavigationTo(this, "Page_Store");
            }
        });

        _mainView.GetChild("nav_bar").asCom.GetChild("btn3").onClick.Set(e =>
        {
            if (ClickFilter.Instance.check())
            {
                GoToDiscovery();
            }
        });

        _mainView.GetChild("nav_bar").asCom.GetChild("btn4").onClick.Set(e =>
        {
            if (ClickFilter.Instance.check())
            {
                GetComponentInParent<MainGUIScript>().NavigationTo(this, "Page_Classification");
            }
        });

        // Marks this page's own button as selected (controller state 1) and untouchable, so
        // tapping it does nothing.
        GButton btn = _mainView.GetChild("nav_bar").asCom.GetChild("btn" + NavigationNum).asButton;

        btn.touchable = false;
        btn.GetController("button").selectedIndex = 1;

        GObject btnMine = _mainView.GetChild("action_bar").asCom.GetChild("btn_mine");
        // btn_mine is optional; the settings page opens without hiding this page, which is dimmed
        // instead.
        if (btnMine != null)
        {
            btnMine.onClick.Set(e =>
            {
                if (ClickFilter.Instance.check())
                {
                    GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Setting", false);
                }
            });
        }

        GButton btnScan = _mainView.GetChild("action_bar").asCom.GetChild("btn_scan").asButton;
        btnScan.visible = true;
        btnScan.onClick.Set(e =>
        {
            if (ClickFilter.Instance.check())
            {
                PageScannerScript.GotoScanner(this);
            }
        });

        _mainView.GetChild("action_bar").asCom.GetChild("btn_search").onClick.Set(e =>
        {
            if (ClickFilter.Instance.check())
            {
                // The search page is set to local book search before it is opened.
                transform.parent.Find("Page_Search").GetComponent<PageSearchScript>().SetSearchType(PageSearchScript.SearchType.LOCAL_DB_BOOK);
                GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Search");
            }
        });
    }

    private void GoToDiscovery()
    {
        if (_versionDisposable != null)
        {
            _versionDisposable.Dispose();
            _versionDisposable = null;
        }
        // The browser opens at the discovery path from the version response; errors are only
        // logged, and AddTo ends the subscription when this page is destroyed.
        _versionDisposable = APIFunction.Instance.GetVersion().Subscribe(v =>
        {
            WebBrowser.Open(v.discovery.path,"发现");
        },e=>
        {
            Debug.LogWarning(e);
        }).AddTo(this);
    }


}
