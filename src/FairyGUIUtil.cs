/*
 * Static helpers that show toasts, tip popups and confirm dialogs on the FairyGUI root. Each popup
 * is created from the MainUI package on first use and added to GRoot, and kept in a static field;
 * later calls take it from there, show it and refill it. Each
 * timed popup keeps one UniRx subscription, disposed on the next call, that hides the popup when
 * the timeout elapses. The two dialog helpers share one DialogPage component and also install a
 * cancel function on the MainGUIScript above the calling page.
 */
using System;
using FairyGUI;
using UniRx;
using UnityEngine;

public class FairyGUIUtil
{
    /// <summary>
    /// Kept as a reference, like the other popups.
    /// </summary>
    static GComponent toastCollect;

    private const int TOAST_HIDE_TIMEOUT = 2;
    private static IDisposable toastHideDisposalbe;
    /// <summary>
    /// null means the toast has not been created yet; after creation this holds the toast itself,
    /// which stays right when other root children are removed, as a child index would not.
    /// </summary>
    private static GComponent GROOT_TOAST;

    private static GComponent GROOT_TOAST_CENTER;

    private static IDisposable toastCenterHideDisposalbe;
    private static IDisposable toastCollectHideDisposalbe;
    private static IDisposable tipstHideDisposalbe;
    private static GComponent GROOT_NO_INTERNET_TIPS;
    private static IDisposable NoInternetTipsHideDisposalbe;
    private static GComponent GROOT_NO_VOLUME_TIPS;
    /// <summary>
    /// Shared by DialogPage and Dialog3Page, which both reuse the same DialogPage component.
    /// </summary>
    private static GComponent GROOT_DIALOG;

    public static void Toast(string text, int timeout = TOAST_HIDE_TIMEOUT)
    {
        GComponent toast = null;
        // The toast made by an earlier call is used again.
        if (GROOT_TOAST != null)
        {
            toast = GROOT_TOAST;
            toast.visible = true;
        }
        else
        {
            toast = UIPackage.CreateObject("MainUI", "Toast").asCom;
            GRoot.inst.AddChild(toast);
            GROOT_TOAST = toast;
        }
        GTextField gtext = toast.GetChild("text").asTextField;
        // The text is laid out on one line first, so textWidth gives its unwrapped width.
        gtext.singleLine = true;
        gtext.text = text;
        // Text wider than 700 wraps at a fixed width of 700 and grows in height; shorter text is
        // sized to fit on one line.
        if (gtext.textWidth > 700)
        {
            gtext.singleLine = false;
            gtext.autoSize = AutoSizeType.Height;
            gtext.width = 700;
        }
        else
        {
            gtext.autoSize = AutoSizeType.Both;
            gtext.width = gtext.textWidth;
        }



        gtext.Center();
        // Adds 118 of padding in each direction around the text; for example, text 300 by 40 gives
        // a 418 by 158 toast.
        toast.SetSize(gtext.textWidth + 120 - 2, gtext.textHeight + 80 + 38);
        // Placed at the horizontal center of the root and at 90% of its height, minus half the
        // toast height. On a root 1920 high, a toast 158 high gets y = 1728 - 79 = 1649.
        toast.SetXY(GRoot.inst.size.x / 2f, GRoot.inst.size.y * 0.9f - toast.height / 2);
        if (toastHideDisposalbe!=null)
        {
            toastHideDisposalbe.Dispose();
        }
        // Interval fires every timeout seconds until the next call disposes it, and each firing
        // hides this toast.
        toastHideDisposalbe = Observable.Interval(TimeSpan.FromSeconds(timeout)).Subscribe(_ =>
        {
            toast.visible = false;
        });


    }

    public static void HideToast()
    {
        // Does nothing if the toast was never created.
        if (GROOT_TOAST != null)
        {
            GROOT_TOAST.visible = false;
        }
    }

    /// <summary>
    /// Follows the same reuse pattern as Toast, using the Toast_Center component placed at the
    /// root's middle; the text is set but not resized.
    /// </summary>
    public static void ToastCenter(string text, int timeout = TOAST_HIDE_TIMEOUT)
    {
        GComponent toast = null;
        if (GROOT_TOAST_CENTER != null)
        {
            toast = GROOT_TOAST_CENTER;
            toast.visible = true;
        }
        else
        {
            toast = UIPackage.CreateObject("MainUI", "Toast_Center").asCom;
            GRoot.inst.AddChild(toast);
            GROOT_TOAST_CENTER = toast;
        }
        Debug.Log("!!!!" + toast);
        GTextField gtext = toast.GetChild("text").asTextField;
        gtext.text = text;
        toast.SetXY(GRoot.inst.size.x / 2f, GRoot.inst.size.y / 2);
        if (toastCenterHideDisposalbe != null)
        {
            toastCenterHideDisposalbe.Dispose();
        }
        toastCenterHideDisposalbe = Observable.Interval(TimeSpan.FromSeconds(timeout)).Subscribe(_ =>
        {
            toast.visible = false;
        });
    }

    /// <summary>
    /// Shows the Toast_Collect popup at the root's center for timeout seconds; this popup has no
    /// text to set.
    /// </summary>
    public static void ToastCollect(int timeout = TOAST_HIDE_TIMEOUT)
    {
        if (toastCollect == null)
        {
            toastCollect = UIPackage.CreateObject("MainUI", "Toast_Collect").asCom;
            GRoot.inst.AddChild(toastCollect);
        }
        toastCollect.visible = true;
        toastCollect.SetXY(GRoot.inst.size.x / 2f, GRoot.inst.size.y / 2);
        if (toastCollectHideDisposalbe != null)
        {
            toastCollectHideDisposalbe.Dispose();
        }
        toastCollectHideDisposalbe = Observable.Interval(TimeSpan.FromSeconds(timeout)).Subscribe(_ =>
        {
            toastCollect.visible = false;
        });
    }

    /// <summary>
    /// Shows the pop_no_internet popup centered on the root; unlike the toasts, it sets no text.
    /// </summary>
    public static void NoInternetTips(int timeout = TOAST_HIDE_TIMEOUT)
    {
        GComponent toast = null;
        if (GROOT_NO_INTERNET_TIPS != null)
        {
            toast = GROOT_NO_INTERNET_TIPS;
            toast.visible = true;
        }
        else
        {
            toast = UIPackage.CreateObject("MainUI", "pop_no_internet").asCom;
            GRoot.inst.AddChild(toast);
            GROOT_NO_INTERNET_TIPS = toast;
        }
        toast.SetXY(GRoot.inst.size.x / 2f, GRoot.inst.size.y / 2);
        if (NoInternetTipsHideDisposalbe != null)
        {
            NoInternetTipsHideDisposalbe.Dispose();
        }
        NoInternetTipsHideDisposalbe = Observable.Interval(TimeSpan.FromSeconds(timeout)).Subscribe(_ =>
        {
            toast.visible = false;
        });
    }

    /// <summary>
    /// Shows or hides the pop_no_volume tip. When visible is false and the tip was never created,
    /// nothing is created and nothing happens.
    /// </summary>
    public static void VolumeTips(bool visible,string text = null)
    {
        GComponent toast = null;
        if (GROOT_NO_VOLUME_TIPS != null)
        {
            toast = GROOT_NO_VOLUME_TIPS;
            toast.visible = visible;
        }
        else if(visible)//不可见的话，先不创建
        {
            toast = UIPackage.CreateObject("MainUI", "pop_no_volume").asCom;
            GRoot.inst.AddChild(toast);
            GROOT_NO_VOLUME_TIPS = toast;
        }

        // Text and position are refreshed only while the tip is shown. toast stays null when a
        // hide call finds no tip to hide.
        if (toast != null && toast.visible)
        {
            GTextField gtext = toast.GetChild("text").asTextField;
            gtext.text = text;
            // Placed above the bottom edge by half its height plus 415 when the root is wider than
            // it is tall, and plus 472 otherwise. For a 1080 by 1920 root and a tip 100 high, y =
            // 1920 - 50 - 472 = 1398.
            toast.SetXY(GRoot.inst.size.x / 2f, GRoot.inst.size.y - toast.size.y / 2 - ((GRoot.inst.size.x > GRoot.inst.size.y) ? (415) : 472));
            
        }
    }

    /// <summary>
    /// Shows a two-button dialog (controller index 0, child "dialog") and returns the shared
    /// DialogPage component. Confirm runs sureCallback and then hides the page. If a cancel
    /// callback is given, cancel only runs it and leaves the page visible, so that callback must
    /// hide the page itself; with no callback, cancel simply hides the page.
    /// </summary>
    public static GComponent DialogPage(FairyGUIPage page, string title, string text, Action sureCallback, Action cancelCallback=null, string textSure = "确定", string textCancel = "取消")
    {
        GComponent dialogpage = null;
        if (GROOT_DIALOG != null)
        {
            dialogpage = GROOT_DIALOG;
            dialogpage.visible = true;
        }
        else
        {
            dialogpage = UIPackage.CreateObject("MainUI", "DialogPage").asCom;
            GRoot.inst.AddChild(dialogpage);
            GROOT_DIALOG = dialogpage;
        }
        // Sized to the whole root on every call, so the page still matches the root if the root's
        // size has changed.
        dialogpage.size = GRoot.inst.size;
        dialogpage.GetControllerAt(0).selectedIndex = 0;
        GComponent dialog = dialogpage.GetChild("dialog").asCom;
        GTextField gTitle = dialog.GetChild("title").asTextField;
        gTitle.text = title;
        GTextField gText = dialog.GetChild("text").asTextField;
        gText.text = text;
        GButton btnSure= dialog.GetChild("btn_sure").asButton;
        GButton btnCancel = dialog.GetChild("btn_cancel").asButton;
        btnSure.text = textSure;
        btnCancel.text = textCancel;
        // onClick.Set replaces any handler left from an earlier use of the shared page, so a
        // previous dialog's callbacks are not run here.
        btnSure.onClick.Set((context) =>
        {
            sureCallback();
            dialogpage.visible = false;
        });
        if (cancelCallback != null)
        {
          btnCancel.onClick.Set((context) =>
            {
                cancelCallback();
            });
        }
        else
        {
            btnCancel.onClick.Set((context) =>
            {
                dialogpage.visible = false;
            });
        }
        // Finds MainGUIScript among the page's parents. When the stored function is called and the
        // page is visible, it runs cancelCallback, hides the page and returns true; otherwise it
        // returns false.
        var mgS = page.GetComponentInParent<MainGUIScript>();
        mgS.CurDialogPageCancelAction = () => 
        {
            if (dialogpage.visible)
            {
                if (cancelCallback != null)
                {
                    cancelCallback();
                }
                dialogpage.visible = false;
                return true;
            }
            else
            {
                return false;
            }
        };
        return dialogpage;
    }
    /// <summary>
    /// A three-button variant that uses controller index 2 and child "dialog3" of the same shared
    /// page, and sets no title. Confirm, cancel and the extra btn_cancel2 button each run their
    /// callback if one is given and then hide the page, unlike DialogPage, where a cancel callback
    /// must hide the page itself.
    /// </summary>
    public static GComponent Dialog3Page(FairyGUIPage page, string title, string text, Action sureCallback, Action cancelCallback = null, Action closeCallBack=null, string textSure = "确定", string textCancel = "取消")
    {
        GComponent dialogpage = null;
        if (GROOT_DIALOG != null)
        {
            dialogpage = GROOT_DIALOG;
            dialogpage.visible = true;
        }
        else
        {
            dialogpage = UIPackage.CreateObject("MainUI", "DialogPage").asCom;
            GRoot.inst.AddChild(dialogpage);
            GROOT_DIALOG = dialogpage;
        }
        dialogpage.size = GRoot.inst.size;
        // Index 2 switches the shared page to its dialog3 layout; DialogPage switches it back to
        // 0.
        dialogpage.GetControllerAt(0).selectedIndex = 2;
        GComponent dialog = dialogpage.GetChild("dialog3").asCom;
        GTextField gText = dialog.GetChild("text").asTextField;
        gText.text = text;
        GButton btnSure = dialog.GetChild("btn_sure").asButton;
        GButton btnCancel = dialog.GetChild("btn_cancel").asButton;
        btnSure.text = textSure;
        btnCancel.text = textCancel;
        btnSure.onClick.Set((context) =>
        {
            sureCallback();
            dialogpage.visible = false;
        });
        if (cancelCallback != null)
        {
            btnCancel.onClick.Set((context) =>
            {
                cancelCallback();
                dialogpage.visible = false;
            });
        }
        else
        {
            btnCancel.onClick.Set((context) =>
            {
                dialogpage.visible = false;
            });
        }

        // btn_cancel2 runs closeCallBack, while the cancel function installed below still calls
        // cancelCallback.
        if (closeCallBack != null)
        {
            GButton btnCancel2 = dialog.GetChild("btn_cancel2").asButton;
            btnCancel2.onClick.Set((context) =>
            {
                closeCallBack();
                dialogpage.visible = false;
            });
        }
        else
        {
            GButton btnCancel2 = dialog.GetChild("btn_cancel2").asButton;
            btnCancel2.onClick.Set((context) =>
            {
                dialogpage.visible = false;
            });
        }

        // Replaces any cancel function installed by an earlier dialog call.
        var mgS = page.GetComponentInParent<MainGUIScript>();
        mgS.CurDialogPageCancelAction = () =>
        {
            if (dialogpage.visible)
            {
                if (cancelCallback != null)
                {
                    cancelCallback();
                }
                dialogpage.visible = false;
                return true;
            }
            else
            {
                return false;
            }
        };
        return dialogpage;
    }
}
