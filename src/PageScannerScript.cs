/*
 * Runs an in-app camera barcode scanner that adds scanned books to the shelf. Load fetches the
 * barcode dictionary, then Init asks for camera permission and creates the scanner. Update pumps
 * the scanner each frame and uses RestartTime to start a scan once the camera is ready, and again
 * one second after each decode. A decode goes through ScannerCall, which accepts only
 * one-dimensional symbologies, looks up the trimmed value, updates the shelf and reports each
 * distinct barcode to Analytics once. OnClose destroys the scanner before restoring the camera
 * clear mode, sleep mode and subscriptions.
 */
using BarcodeScanner;
using BarcodeScanner.Scanner;
using FairyGUI;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityEngine.Profiling;
public class PageScannerScript : FairyGUIPage
{
    CompositeDisposable _composite = new CompositeDisposable();
    private IScanner BarcodeScanner;
    public RawImage Image;
    public AspectRatioFitter fit;
    public AudioSource Audio;
    /// <summary>
    /// Real time after which Update starts a scan; 0 means no scan is pending.
    /// </summary>
    private float RestartTime;
    public Camera stageCamera;
    public GameObject scannerObj;
    public Camera CanvasCamera;
    GLoader gloader;
    /// <summary>
    /// CheckIs1Dcode matches these by substring, not by equality.
    /// </summary>
    string[] _1DcodeStrings = { "UPC_A", "UPC_E", "EAN_13", "EAN_8", "CODABAR", "CODE_39", "CODE_93", "CODE_128", "ITF", "RSS_14", "RSS_EXPANDED" };
    /// <summary>
    /// Set in Init once the scanner exists and cleared in OnClose; Update does nothing while it is
    /// false.
    /// </summary>
    bool isScan = false;
    Dictionary<string, APIFunctionModel.Barcode.ListItem> barcodeDictionary;
    /// <summary>
    /// Barcodes already reported to Analytics by this instance; this class never clears it, so a
    /// repeated scan is reported only once.
    /// </summary>
    List<string> sendBarcode = new List<string>();

    /// <summary>
    /// iPhone and Android get the native scanner page; every other platform gets this camera page.
    /// </summary>
    public static void GotoScanner(FairyGUIPage page)
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            page.GetComponentInParent<MainGUIScript>().OpenNewPage(page, "Page_Scanner_Native");
        else
            page.GetComponentInParent<MainGUIScript>().OpenNewPage(page, "Page_Scanner");
    }

    protected override void Start()
    {
        base.Start();
        gloader = _mainView.GetChild("scanner").asLoader;
        _mainView.GetChild("btn_back").onClick.Set(e => {
            if (!ClickFilter.Instance.check())
                return;
            GetComponentInParent<MainGUIScript>().BackPage(this);
        });
    }

    public override void Load()
    {
        base.Load();
        GetComponentInParent<MainGUIScript>().ChangeSleepMode(MainGUIScript.SleepMode.NeverSleep);
        ShowLoading(true);
        // Scanning waits for the dictionary, so ScannerCall never looks up a null map.
        _composite.Add(APIFunction.Instance.GetBarcodeDict().Subscribe(
            dic =>
            {
                barcodeDictionary = dic;
                scannerObj.gameObject.SetActive(true);
                // With depth-only clearing, the stage camera stops painting a solid background
                // over what is rendered beneath it; OnClose sets SolidColor back.
                stageCamera.clearFlags = CameraClearFlags.Depth;
                ShowLoading(false);
                // StartCoroutine cannot run on an inactive GameObject, so if the page was hidden
                // before the dictionary arrived, no scanner is created.
                if (this.gameObject.activeSelf)
                    StartCoroutine(Init());
            }, e => Debug.LogWarning(e)
            )
        );
    }
    IEnumerator Init()
    {
        // Waits for the user's answer; on refusal the coroutine ends with isScan still false, so
        // Update never touches a scanner.
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        if (!Application.HasUserAuthorization(UserAuthorization.WebCam)) { yield break; }

        BarcodeScanner = new Scanner();
        BarcodeScanner.Camera.Play();
        // OnReady fires after the camera starts, during later scanner updates; stamping
        // RestartTime with the current time makes the next Update start the first scan.
        BarcodeScanner.OnReady += (sender, arg) =>
        {
            Image.transform.localEulerAngles = BarcodeScanner.Camera.GetEulerAngles();
            Image.transform.localScale = BarcodeScanner.Camera.GetScale();
            Image.texture = BarcodeScanner.Camera.Texture;
            var aspect = BarcodeScanner.Camera.Width / (float)BarcodeScanner.Camera.Height;
            fit.aspectRatio = aspect;
            RectTransform rt = Image.GetComponent<RectTransform>();
            // Height follows the camera aspect: with a width of 720 and a 1280x720 camera, 720 *
            // 720 / 1280 gives 405.
            float height = rt.sizeDelta.x * BarcodeScanner.Camera.Height / BarcodeScanner.Camera.Width;
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);
            RestartTime = Time.realtimeSinceStartup;
        };
        // RestartTime is zeroed before scanning is enabled, so no scan starts until OnReady stamps
        // it.
        RestartTime = 0; isScan = true;
    }
    public override void OnClose()
    {
        // The scanner is destroyed and 0.1 s passes before the page finishes closing and the
        // scanner object is hidden. Close has already hidden this page, so the coroutine runs on
        // the active MainGUI.
        GetComponentInParent<MainGUIScript>().StartCoroutine(StopCamera(() =>
        {
            base.OnClose();
            scannerObj.gameObject.SetActive(false);
            isScan = false;
            stageCamera.clearFlags = CameraClearFlags.SolidColor;
            _composite.Clear();
            GetComponentInParent<MainGUIScript>().ChangeSleepMode(MainGUIScript.SleepMode.Setting);
        }));
    }
    public IEnumerator StopCamera(Action callback)
    {
        // The null check lets OnClose run even when Init never created a scanner, for example
        // after a refused permission.
        if (BarcodeScanner != null)
        {
            BarcodeScanner.Destroy();
            BarcodeScanner = null;
        }
        yield return new WaitForSeconds(0.1f);
        callback();
    }
    void Update()
    {
        if (isScan && BarcodeScanner != null)
        {
            if (BarcodeScanner != null)
                BarcodeScanner.Update();

            // Check if the Scanner need to be started or restarted
            if (RestartTime != 0 && RestartTime < Time.realtimeSinceStartup)
            {
                Debug.Log(isScan + "!!!!" + BarcodeScanner);
                StartScanner();
                RestartTime = 0;
            }
        }
    }
    private void StartScanner()
    {
        BarcodeScanner.Scan((barCodeType, barCodeValue) =>
        {
            BarcodeScanner.Stop();
            // RestartTime is 0 here because Update zeroed it right after starting this scan, so +=
            // gives now plus one second. A decode at 10.0 s restarts scanning on the first frame
            // after 11.0 s.
            RestartTime += Time.realtimeSinceStartup + 1f;
            ScannerCall(barCodeType, barCodeValue);
            // Feedback
            Handheld.Vibrate();
        });
    }
    void ScannerCall(string type, string value)
    {
        Debug.Log("结果 " + type + " " + value);
        // Other types, such as a QR code, only get a hint toast and are neither looked up nor
        // reported.
        bool isSuccess = CheckIs1Dcode(type);

        if (isSuccess)
        {
            Debug.Log("扫描成功" + value);
            var trimedValue = value.Trim();
            // Keys are barcode strings; surrounding whitespace from the decoder is trimmed before
            // the lookup and the report.
            if (barcodeDictionary.ContainsKey(trimedValue))
            {
                var barcode = barcodeDictionary[trimedValue];
                MyDataStore.Instance.AddBookShelf(barcode.id + string.Empty, barcode.type);
                FairyGUIUtil.ToastCenter("已加入书架：" + barcode.name);
                CheckAndSendBarcodeToAnalytics(trimedValue, true);
            }
            else
            {
                FairyGUIUtil.ToastCenter("该书尚未收录");
                CheckAndSendBarcodeToAnalytics(trimedValue, false);
            }
        }
        else
        {
            FairyGUIUtil.Toast("请扫描书本条形码");
        }
       
    }
    bool CheckIs1Dcode(string type)
    {
        for (int i = 0; i < _1DcodeStrings.Length; i++)
        {
            // A type name that contains any listed entry counts as one-dimensional.
            if (type.Contains(_1DcodeStrings[i]))
            {
                return true;
            }
        }
        return false;
    }

    public void CheckAndSendBarcodeToAnalytics(string barcode, bool contains)
    {
        // The barcode is recorded before sending, so one whose send failed is not retried.
        if (sendBarcode.Contains(barcode))
            return;
        sendBarcode.Add(barcode);
        string eventName = "BarcodeScan";
        AnalyticsResult ret = Analytics.CustomEvent(eventName, new Dictionary<string, object> {
            { "device_id",SystemInfo.deviceUniqueIdentifier },
            { "barcode", barcode },
            { "app_contains", contains }
        });
        // Only a send that returns Ok is logged.
        if (ret == AnalyticsResult.Ok)
            Debug.Log("发送条形码统计:{\"device_id\":\"" + SystemInfo.deviceUniqueIdentifier + "\", \"barcode\":\"" + barcode + "\", \"app_contains:\"" + contains + "}");
    }
}
