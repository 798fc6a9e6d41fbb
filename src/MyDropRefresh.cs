/*
 * Adds pull-to-refresh to a view's "list" child. Register must run before the header is created so
 * that it is built as a ScrollPaneHeader. After init, releasing a drag while the header is ready
 * shows status 2, locks the header open and calls onRefresh. The caller then calls
 * RefreshComplete, which shows status 3 and collapses the header after one second.
 */
using FairyGUI;
using System;
using UniRx;
using UnityEngine;

public class MyDropRefresh
{
    private GComponent refresh;
    private GComponent gList;
    private bool canRefresh;
    private bool loading;
    private Action onRefresh;
    private float refreshTime;

    private bool active = true;
    public static void Register()
    {
        UIObjectFactory.SetPackageItemExtension("ui://MainUI/PullToRefreshHeader", typeof(ScrollPaneHeader));
    }

    public void init(GComponent _mainView, Action onRefresh)
    {
        this.onRefresh = onRefresh;
        gList = _mainView.GetChild("list").asCom;
        gList.scrollPane.onPullDownRelease.Add(OnPullDownToRefresh);
    }


    private void OnPullDownToRefresh()
    {
        if(!active)
        {
            return;
        }
        ScrollPaneHeader header = (ScrollPaneHeader)gList.scrollPane.header;
        if (header.ReadyToRefresh)
        {
            refreshTime = Time.realtimeSinceStartup;

            header.SetRefreshStatus(2);
            gList.scrollPane.LockHeader(header.sourceHeight);

            try
            {
                onRefresh();

            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
        }
    }

    public void RefreshComplete()
    {
        // refreshTime is 0 when no refresh is pending, so repeated or unmatched calls do nothing.
        if (refreshTime == 0)
        {
            return;
        }
        refreshTime = 0;
        ScrollPaneHeader header = (ScrollPaneHeader)gList.scrollPane.header;
        header.SetRefreshStatus(3);
        gList.scrollPane.LockHeader(90);

        Timers.inst.Add(1f, 1, (timerParam) =>
         {
             header.SetRefreshStatus(0);
             gList.scrollPane.LockHeader(0);

         });
    }

    /// <summary>
    /// While inactive, pull releases are ignored and the header is hidden.
    /// </summary>
    public void setActive(bool a)
    {
        active = a;
        ScrollPaneHeader header = (ScrollPaneHeader)gList.scrollPane.header;
        header.visible = a;
    }

}
