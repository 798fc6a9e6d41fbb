/*
 * Drives a native Android barcode scanner and handles its results in Unity. Each double-underscore
 * helper fetches the current Android activity and queues a call on its UI thread to a static
 * method of a Java scanner class. Start passes this GameObject's name to the native side. Load
 * fetches the barcode list as a JSON string, builds a lookup from it, and hands the database path,
 * the raw list and a timestamp to the scanner. InAppReceived takes the native replies, adds
 * scanned books through ScannerCall and then leaves the page, and each distinct barcode is
 * reported to Analytics once.
 */
using FairyGUI;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.Analytics;

public class PageScannerScript_Native : FairyGUIPage {
    CompositeDisposable _composite = new CompositeDisposable();
    Dictionary<string, APIFunctionModel.Barcode.ListItem> barcodeDictionary;
    List<string> sendBarcode = new List<string>();
    /// <summary>
    /// Unity scripts do not run on the Android UI thread, so the Java call is wrapped in
    /// runOnUiThread; the three helpers below repeat this pattern with a different static method
    /// and argument.
    /// </summary>
    void __NativeScanner_startScanner(string dic) {
        AndroidJavaObject Activity = null;
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        Activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        Activity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
            AndroidJavaClass myJava = new AndroidJavaClass("cn.talnonex.arstoryjar.Scanner");
            myJava.CallStatic("startScanner", Activity, dic);
        }));
    }

    void __NativeScanner_setSendMessageObjName(string name) {
        AndroidJavaObject Activity = null;
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        Activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        Activity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
            AndroidJavaClass myJava = new AndroidJavaClass("cn.talnonex.arstoryjar.Scanner");
            myJava.CallStatic("setSendMessageObjName", Activity, name);
        }));
    }
    void __setDBPath(string path) {
        AndroidJavaObject Activity = null;
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        Activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        Activity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
            AndroidJavaClass myJava = new AndroidJavaClass("cn.talnonex.arstoryjar.Scanner");
            myJava.CallStatic("setDBPath", Activity, path);
        }));
    }
    void __setDBTimeStamp(string time) {
        AndroidJavaObject Activity = null;
        AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        Activity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        Activity.Call("runOnUiThread", new AndroidJavaRunnable(() => {
            AndroidJavaClass myJava = new AndroidJavaClass("cn.talnonex.arstoryjar.Scanner");
            myJava.CallStatic("setDBTimeStamp", Activity, time);
        }));
    }

    /*
    input:
    update：书架需要更新
    back：返回
    */
    public void InAppReceived(string e) {
        // Replies are acted on only while a scanner page is on top. Any message, whether
        // recognised or not, then ends with leaving the page.
        if (GetComponentInParent<MainGUIScript>().GetCurTopPage().name.StartsWith("Page_Scanner")) {
            if (e.Equals("update")) {
                MyDataStore.Instance.BookShelfChangeTime = Time.realtimeSinceStartup;
            }
            else if (e.StartsWith("code:")) {
                // Strips the five-character prefix, so "code:12345" becomes "12345".
                ScannerCall(e.Substring(5));
            }
            else if (e.Equals("back")) {
            }
            GetComponentInParent<MainGUIScript>().BackPage(this);
        }
        Debug.LogWarning(" 未进行统计");
    }
    protected override void Start() {
        base.Start();
        // _mainView is read from this object's UIPanel before the back button is wired to it.
        _mainView = GetComponent<UIPanel>().ui;
        _mainView.GetChild("btn_back").onClick.Set(e => {
            if (!ClickFilter.Instance.check())
                return;
            GetComponentInParent<MainGUIScript>().BackPage(this);
        });
        // Hands the native scanner this GameObject's name each time Start runs.
        __NativeScanner_setSendMessageObjName(gameObject.name);
    }

    public override void Load() {
        base.Load();
        // The permission request is sent without waiting for its answer; the native scanner starts
        // when the list arrives, not when permission is granted.
        Application.RequestUserAuthorization(UserAuthorization.WebCam);
        GetComponentInParent<MainGUIScript>().ChangeSleepMode(MainGUIScript.SleepMode.NeverSleep);
        ShowLoading(true);
        _composite.Add(APIFunction.Instance.GetBarcodeDictString().Subscribe(
            dic =>
            {
                string path = MyDataStore.Instance.iOSDataBasePath;
                // Dictionary.Add throws on a repeated barcode, so the JSON list must hold each
                // barcode only once.
                var data = JsonUtility.FromJson<APIFunctionModel.Barcode>(dic);
                var dict = new Dictionary<string, APIFunctionModel.Barcode.ListItem>();
                foreach (var item in data.list) {
                    dict.Add(item.barcode, item);
                }
                barcodeDictionary = dict;
                // Path first, then the raw JSON list, then the current time as a decimal file
                // time: 100-nanosecond ticks since 1601 UTC.
                __setDBPath(path);
                __NativeScanner_startScanner(dic);
                __setDBTimeStamp(DateTime.Now.ToFileTime() + string.Empty);
            }, e => Debug.LogWarning(e)
            )
        );
    }
    public override void OnClose() {
        // Disposing the subscription drops a list that has not arrived yet, so no native scan
        // starts after the page closes.
        _composite.Clear();
        GetComponentInParent<MainGUIScript>().ChangeSleepMode(MainGUIScript.SleepMode.Setting);
    }

    /// <summary>
    /// No symbology check here: the native reply carries only the value, already stripped of its
    /// prefix.
    /// </summary>
    void ScannerCall(string value) {
        Debug.Log("结果  " + value);
        Debug.Log("扫描成功" + value);
        var trimedValue = value.Trim();
        if (barcodeDictionary.ContainsKey(trimedValue)) {
            var barcode = barcodeDictionary[trimedValue];
            MyDataStore.Instance.AddBookShelf(barcode.id + string.Empty, barcode.type);
            FairyGUIUtil.ToastCenter("已加入书架：" + barcode.name);
            CheckAndSendBarcodeToAnalytics(trimedValue, true);
        } else {
            FairyGUIUtil.ToastCenter("该书尚未收录");
            CheckAndSendBarcodeToAnalytics(trimedValue, false);
        }
    }

    public void CheckAndSendBarcodeToAnalytics(string barcode, bool contains) {
        // The barcode is recorded before sending, so a failed send is not retried; the list is
        // never cleared here.
        if (sendBarcode.Contains(barcode))
            return;
        sendBarcode.Add(barcode);
        string eventName = "BarcodeScan";
        AnalyticsResult ret = Analytics.CustomEvent(eventName, new Dictionary<string, object> {
            { "device_id",SystemInfo.deviceUniqueIdentifier },
            { "barcode", barcode },
            { "app_contains", contains }
        });
        if (ret == AnalyticsResult.Ok)
            Debug.Log("发送条形码统计:{\"device_id\":\"" + SystemInfo.deviceUniqueIdentifier + "\", \"barcode\":\"" + barcode + "\", \"app_contains:\"" + contains + "}");
    }


}
