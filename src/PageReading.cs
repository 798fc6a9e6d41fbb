/*
 * Runs the reading screen in landscape and manages its overlays through controller "c1": 0 shows
 * none, 1 shows tips and 2 shows the download list. Awake queues a delayed orientation change.
 * Start wires the top-bar buttons and shows tips on first use. It also starts a sampled update
 * loop that mirrors DownloadManager's state onto the download icon and, while the list is open,
 * rebuilds the list. OnDestroy empties the list and disposes the loop.
 */
using FairyGUI;
using System.Collections;
using PoetryBookVideo.Assets.Scripts.Util;
using UniRx;
using UnityEngine;

public class PageReading : FairyGUIPage
{
    /// <summary>
    /// Remembers the icon state last applied, so the icon's controller is switched only when the
    /// downloading flag changes.
    /// </summary>
    bool _iconIsDownloading = false;
    /// <summary>
    /// Set only by the download button, and read by the update loop to decide whether to refresh
    /// the list.
    /// </summary>
    bool _downloadListShowing = false;
    /// <summary>
    /// Holds the update-loop subscription; it is cleared in OnDestroy.
    /// </summary>
    private CompositeDisposable _composite = new CompositeDisposable();
    public VolumeAdjust VolumeAdjust;
    /// <summary>
    /// After one second, allows rotation between the two landscape orientations only, then lets the
    /// device rotate within them.
    /// </summary>
    IEnumerator DelaySetOrientation()
    {
        yield return new WaitForSeconds(1);
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.orientation = ScreenOrientation.AutoRotation;
    }
    protected override void Awake()
    {
        StartCoroutine(DelaySetOrientation());
        // The frame-rate cap and the native call apply only when this page is in the "Reading"
        // scene. Awake runs before Start, so the sampling loop there sees this rate.
        if (gameObject.scene.name.Equals("Reading"))
        {
            Application.targetFrameRate = 30;
            Native.GoToARReaderSetting();
        }
    }
    
    protected override void Start()
	{
        base.Start();
        // Must run before any button handler below calls ClickFilter.check.
        ClickFilter.Instance.Init(this.GetComponentInParent<MainGUIScript>());
        GComponent topBar = _mainView.GetChild("topBar").asCom;
        topBar.GetChild("btn_back").onClick.Set(e =>
        {
            if (!ClickFilter.Instance.check())
            {
                return;
            }
            Screen.orientation = ScreenOrientation.Portrait;
            this.GetComponentInParent<MainGUIScript>().OpenScene("Main");
        });
        // Toggles tips: state 1 goes to 0, and any other state, including 2, goes to 1.
        topBar.GetChild("btn_tips").onClick.Set(e =>
        {
            var c = _mainView.GetController("c1");
            if (c.selectedIndex == 1)
            {
                c.selectedIndex = 0;
            }
            else
            {
                c.selectedIndex = 1;
            }
        });
        // From state 0 the list is rebuilt before it is shown, so it opens with current entries.
        // From state 1 or 2 this press returns to 0, so while tips are showing it closes them
        // instead of opening the list.
        topBar.GetChild("btn_download").onClick.Set(e =>
        {
            var c = _mainView.GetController("c1");
            if (c.selectedIndex == 0)
            {
                UpdateDownloadList(_mainView);
                c.selectedIndex = 2;
                _downloadListShowing = true;
            }
            else
            {
                c.selectedIndex = 0;
                _downloadListShowing = false;
            }

        });
        _mainView.GetChild("tips_cancel").onTouchBegin.Add(e =>
        {
            var c = _mainView.GetController("c1");
            c.selectedIndex = 0;
            // An unset key reads as 1, so the first dismissal of the tips records that they have
            // been seen.
            if (PlayerPrefs.GetInt("usage_first_reading", 1) == 1)
            {
                //第一次进入
                PlayerPrefs.SetInt("usage_first_reading", 0);
            }
        });
        _mainView.GetChild("btn_video_help").onClick.Set(e =>
        {
            if (!ClickFilter.Instance.check())
            {
                return;
            }
            var c = _mainView.GetController("c1");
            c.selectedIndex = 0;
            // Closes the overlays, opens the video page and hands it to DynamicLoadData to start
            // the help video.
            PageVideo pageVideo = this.GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Video", true) as PageVideo;
            GameObject.FindObjectOfType<DynamicLoadData>().OnTipsVideoPressed(pageVideo);
        });
        // On first use, the tips open without any press.
        if(PlayerPrefs.GetInt("usage_first_reading", 1) == 1)
        {
            var c = _mainView.GetController("c1");
            c.selectedIndex = 1;
        }
        // SampleFrame emits once every targetFrameRate frames, e.g. every 30 frames when Awake has
        // set the rate to 30.
        var disposableUpdateDownloadProgress = Observable.EveryUpdate().SampleFrame(Application.targetFrameRate).Subscribe(_ =>
        {
            if(DownloadManager.Instance.IsDownloading && !_iconIsDownloading)
            {
                _iconIsDownloading = true;
                GComponent com = topBar.GetChild("btn_download").asCom;
                com.GetController("c1").SetSelectedIndex(1);
            }
            else if(!DownloadManager.Instance.IsDownloading && _iconIsDownloading)
            {
                _iconIsDownloading = false;
                GComponent com = topBar.GetChild("btn_download").asCom;
                com.GetController("c1").SetSelectedIndex(0);
            }

            if (_downloadListShowing)
            {
                UpdateDownloadList(_mainView);
            }
        });
        _composite.Add(disposableUpdateDownloadProgress);

        GComponent download_popup = _mainView.GetChild("download_popup").asCom;
        var list = download_popup.GetChild("list").asList;
        // Scrolling the download list sets VolumeAdjust.cancelOnce.
        list.scrollPane.onScroll.Add(e => {
            VolumeAdjust.cancelOnce = true;
        });
    }

	public void SetClickable(bool b)
	{
		// If the main view is not set yet, nothing is changed.
		if (_mainView != null)
		{
			_mainView.enabled = b;
		}
	}
    /// <summary>
    /// Rebuilds every row on each call: items go back to the pool and the pool is then emptied, so
    /// each row is a new item. Clearing onClick before setting it leaves one handler per button.
    /// </summary>
    void UpdateDownloadList(GComponent ui)
    {
        GComponent download_popup = ui.GetChild("download_popup").asCom;
        var list = download_popup.GetChild("list").asList;
        list.RemoveChildrenToPool();
        list.itemPool.Clear();
        foreach (var downloadUnit in DownloadManager.Instance.DownloadList)
        {
            var com = list.AddItemFromPool("ui://MainUI/DownloadItem").asCom;
            com.GetChild("title").asTextField.text = downloadUnit.TaskName;
            GTextField state = com.GetChild("state").asTextField;
            GTextField progress = com.GetChild("progress").asTextField;
            GButton btnController = com.GetChild("btn_controller").asButton;
            switch (downloadUnit.State)
            {
                case DownloadState.Waiting:
                    state.text = "等待下载...";
                    progress.visible = true;
                    // Progress is a fraction scaled and truncated, e.g. 0.456 shows "45%".
                    progress.text = (int)(downloadUnit.Progress * 100) + "%";
                    btnController.GetChild("icon").asLoader.url = "ui://MainUI/btn_download_stop";
                    btnController.visible = true;
                    btnController.onClick.Clear();
                    btnController.onClick.Set(e =>
                    {
                        // Waiting and downloading rows offer stop; paused and failed rows re-add
                        // the unit to resume it, and finished rows hide the progress and the
                        // button.
                        DownloadManager.Instance.Stop(downloadUnit);
                    });
                    break;
                case DownloadState.Downloading:
                    state.text = "下载中...";
                    progress.visible = true;
                    progress.text = (int)(downloadUnit.Progress * 100) + "%";
                    btnController.GetChild("icon").asLoader.url = "ui://MainUI/btn_download_stop";
                    btnController.visible = true;
                    btnController.onClick.Clear();
                    btnController.onClick.Set(e =>
                    {
                        DownloadManager.Instance.Stop(downloadUnit);
                    });
                    break;
                case DownloadState.Paused:
                    state.text = "已暂停";
                    progress.visible = true;
                    progress.text = (int)(downloadUnit.Progress * 100) + "%";
                    btnController.GetChild("icon").asLoader.url = "ui://MainUI/btn_download_start";
                    btnController.visible = true;
                    btnController.onClick.Clear();
                    btnController.onClick.Set(e =>
                    {
                        DownloadManager.Instance.AddToDownloadList(downloadUnit);
                    });
                    break;
                case DownloadState.Finished:
                    state.text = "下载完成";
                    progress.visible = false;
                    btnController.visible = false;
                    break;
                case DownloadState.Failed:
                    state.text = "下载失败";
                    progress.visible = true;
                    progress.text = (int)(downloadUnit.Progress * 100) + "%";
                    btnController.GetChild("icon").asLoader.url = "ui://MainUI/btn_download_start";
                    btnController.visible = true;
                    btnController.onClick.Clear();
                    btnController.onClick.Set(e =>
                    {
                        DownloadManager.Instance.AddToDownloadList(downloadUnit);
                    });
                    break;
            }
        }
    }
    private void OnDestroy()
    {
        GComponent download_popup = _mainView.GetChild("download_popup").asCom;
        var list = download_popup.GetChild("list").asList;
        list.RemoveChildrenToPool();
        list.itemPool.Clear();
        // Clearing the composite disposes the update loop, so it stops touching UI that is being
        // destroyed.
        _composite.Clear();
    }
}
