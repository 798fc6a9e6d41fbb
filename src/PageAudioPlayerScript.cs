/*
 * Drives an audio playback page. Load either reuses the shared player's current book and playlist,
 * or stops the player and fetches a new content list through a LoadResTask; FlashUI then rebuilds
 * the story list and binds the buttons. InitPlayer takes the shared PlayerInterface, and its
 * OnPlayingContentChanged callback refreshes the list, the cover animation and the controller bar
 * on each track change. Play requests from the buttons, the rows and the load path go through
 * checkNetworkBeforePlay, which may first ask for permission to use mobile data. Slider drags are
 * held in progressBarChangeValue and applied as a seek in Update once no finger touches the
 * screen. OnClose tears down the timer, the pending load and the callbacks.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using UniRx;
using UnityEngine;

public class PageAudioPlayerScript : FairyGUIPage {
    private GComponent _detailPart;
    private DetailData curItem;

    private PlayerInterface _player;
    /// <summary>
    /// Either taken from the player's PlayList or the same list handed to SetBook, so its indexes
    /// are the ones passed to PlayContentAt.
    /// </summary>
    private List<ResourceContent> _playList = new List<ResourceContent>();
    private ContentPlayer.PlayMode _playMode;
    private IDisposable progressBarTimerDisposable;
    /// <summary>
    /// The single content-list request in flight. Load disposes the old one before creating a new
    /// one, so a late reply for the previous book is ignored.
    /// </summary>
    private LoadResTask curLoadResTask;

    public DetailData CurItem {
        get { return curItem; }
        set { curItem = value; }
    }

    /// <summary>
    /// Pending seek as a fraction from 0 to 1 taken from a slider drag, or -1 when none is pending.
    /// While it is not -1 the progress timer leaves the slider alone so it doesn't fight the user's
    /// finger.
    /// </summary>
    private double progressBarChangeValue = -1;

    /// <summary>
    /// Caches the detail part, which Start, Load and the update methods all read through
    /// _detailPart.
    /// </summary>
    public override void InitUIView() {
        base.InitUIView();
        _detailPart = _mainView.GetChild("detail_part").asCom;
        GComponent img = _detailPart.GetChild("img").asCom;
        GComponent btnDownload = _detailPart.GetChild("btn_download").asCom;


        img.alpha = 1f;
        btnDownload.visible = false;
    }

    protected override void Start() {
        base.Start();

        GComponent topBar = _mainView.GetChild("topBar").asCom;
        // Tapping the top bar scrolls the detail content back to its top.
        _mainView.GetChild("topBar").onClick.Set(x => {
            if (_detailPart != null) {
                _detailPart.scrollPane.posY = 0;
            }
        });
        topBar.GetChild("btn_back").onClick.Set(e => {
            // Back is ignored whenever ClickFilter.check returns false.
            if (!ClickFilter.Instance.check()) {
                return;
            }
            GetComponentInParent<MainGUIScript>().BackPage(this);
        });
        ShowLoading(false);


        GComponent player_control = _detailPart.GetChild("player_control").asCom;
        GButton btn_playAndPause = player_control.GetChild("btn_play").asButton;
        btn_playAndPause.onClick.Set(e => {
            // Controller index 0 means the button shows play: it resumes if the player already
            // holds a track, otherwise it starts the first item of the list. Index 1 means it
            // shows pause, and tapping pauses.
            if (btn_playAndPause.GetController("c1").selectedIndex == 0) {
                if (_player.CurrentContent != null) {
                    _player.Resume();
                }
                else {
                    checkNetworkBeforePlay(0);
                }
                Debug.Log("btn_play clicked, _player.CurrentContent:" + _player.CurrentContent);
            }
            else {
                _player.Pause();
            }
        });

        // Previous and next wrap around the ends of the playlist through GetPreviousContentIndex
        // and GetNextContentIndex.
        player_control.GetChild("btn_previous").asButton.onClick.Set(e => {
            checkNetworkBeforePlay(GetPreviousContentIndex());
        });
        player_control.GetChild("btn_next").asButton.onClick.Set(e => {
            checkNetworkBeforePlay(GetNextContentIndex());
        });
        // Only previews the drag: the grip label shows the target time, and the actual seek waits
        // for Update. Example: value 25 on a 200000 ms track gives fraction 0.25 and position
        // 50000, shown as 00:50.
        player_control.GetChild("slider_bar").asSlider.onChanged.Add(e => {
            GSlider sliderBar = e.sender as GSlider;
            progressBarChangeValue = sliderBar.value / 100f;

            long duration = _player.GetDuration();
            long position = (long) (progressBarChangeValue * duration);

            GTextField grip = player_control.GetChild("slider_bar").asCom.GetChild("grip").asCom.GetChild("text")
                .asTextField;
            grip.text = formatLongToTimeStr(position);
        });
    }

    public void Update() {
        // Applies the held seek only when no touches remain, meaning the finger has lifted. The
        // fraction is multiplied by the current duration, and the marker then returns to -1 so the
        // timer drives the slider again.
        if (progressBarChangeValue != -1 && Input.touchCount == 0) {
            long position = (long) (progressBarChangeValue * _player.GetDuration());
            Debug.Log("SeekTo > " + position + " :" + progressBarChangeValue + " : " + _player.GetDuration());
            _player.SeekTo(position);
            progressBarChangeValue = -1;
        }
    }

    /// <summary>
    /// Assigns the content-changed callback with =, so this page replaces any earlier handler
    /// rather than adding to it. The floating button is hidden while the page is shown.
    /// </summary>
    void InitPlayer() {
        _player = GameObject.FindObjectOfType<ContentPlayerCreator>().Player;
        _player.OnPlayingContentChanged = content => {
            Debug.Log("_player.OnPlayingContentChanged :" + content);
            UpdateUIStoryList();
            UpdateUIBigPic();
            updatePlayerController(content);
        };
        _player.SetFloatingButtonVisibility(false);
    }

    public override void Load() {
        base.Load();
        // Must come before everything below, since every following step dereferences _player.
        InitPlayer();
        applyPlayMode();
        GComponent player_control = _detailPart.GetChild("player_control").asCom;
        GSlider sliderBar = player_control.GetChild("slider_bar").asSlider;
        // Resets the slider and both time labels so the previous book's progress isn't shown
        // before the timer ticks.
        sliderBar.value = 0;
        sliderBar.GetChild("t1").text = "00:00";
        sliderBar.GetChild("t2").text = "00:00";
        // The player already holds this book: reuse its playlist and skip the network request.
        if (CurItem.Equals(_player.BookItem)) {
            _playList = _player.PlayList;
            FlashUI();
            Resources.UnloadUnusedAssets();
            // A value other than -1 names a track to jump to; only items of type 1 are matched, by
            // comparing BookId strings. If that track is already playing, nothing restarts and the
            // ID is left set.
            if (CurItem.CurShouldPlayAudioID != -1) {
                if (CurItem.type == 1) {
                    for (int i = 0; i < _playList.Count; i++) {
                        if (_playList[i].BookId == CurItem.CurShouldPlayAudioID + string.Empty) {
                            if (_playList[i] == _player.CurrentContent && _player.IsPlaying) {
                                break;
                            }
                            checkNetworkBeforePlay(i);
                            CurItem.CurShouldPlayAudioID = -1;
                            break;
                        }
                    }
                }
            }
            else {
                // No requested track: start from the first item only when nothing is playing, so
                // coming back to the page keeps current playback going.
                if (!_player.IsPlaying) {
                    checkNetworkBeforePlay(0);
                }
            }

            ShowLoading(false);
        }
        else {
            // Different book: clear the list, dispose any older request and stop playback before
            // fetching the new content list.
            _playList.Clear();
            ShowLoading(true);
            if (curLoadResTask != null) {
                curLoadResTask.Dispose();
            }
            _player.Stop();
            curLoadResTask = new LoadResTask();
            curLoadResTask.curGetResTaskDisposable = CurItem.GetContentList().Subscribe(tuple => {
                    curLoadResTask.OnSubscribeSuccess(tuple, this);
                },
                e => {
                    // On failure the page reports no network and hides loading; the list stays
                    // empty.
                    Debug.Log(e);
                    PageCheckIsNoNetWork();
                    ShowLoading(false);
                });
        }
    }

    /// <summary>
    /// With no network the index is played at once, and on Wi-Fi it is played at once too. On
    /// mobile data, unless either permission flag is set, a dialog asks first. Its first choice
    /// sets the lasting flag and its second only the ThisTime flag; both then play the track.
    /// </summary>
    public void checkNetworkBeforePlay(int index) {
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            _player.PlayContentAt(index);
            return;
        }
        if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork
            && !UserSetting.DownLoadAudioInReachableViaCarrierDataNetworkThisTime
            && !UserSetting.DownLoadAudioInReachableViaCarrierDataNetwork) {
            FairyGUIUtil.Dialog3Page(this, string.Empty, "当前无WiFi，是否允许用流量播放？",
                () => {
                    UserSetting.DownLoadAudioInReachableViaCarrierDataNetwork = true;
                    _player.PlayContentAt(index);
                },
                () => {
                    UserSetting.DownLoadAudioInReachableViaCarrierDataNetworkThisTime = true;
                    _player.PlayContentAt(index);
                }, null, "总是允许", "允许本次");
            return;
        }
        _player.PlayContentAt(index);
    }


    /// <summary>
    /// Runs on each content change and from FlashUI. Any running progress timer is disposed first,
    /// so at most one timer ever updates the slider.
    /// </summary>
    void updatePlayerController(ResourceContent content) {
        Debug.Log("updatePlayerController");
        GComponent player_control = _detailPart.GetChild("player_control").asCom;
        player_control.enabled = true;
        GButton btn_playAndPause = player_control.GetChild("btn_play").asButton;
        GSlider sliderBar = player_control.GetChild("slider_bar").asSlider;
        double interval = 1.0;
        if (progressBarTimerDisposable != null) {
            progressBarTimerDisposable.Dispose();
            progressBarTimerDisposable = null;
        }
        if (content != null) {
            // The timer runs only while playing; paused content leaves the bar where it was.
            if (_player.IsPlaying) {
                btn_playAndPause.GetController("c1").selectedIndex = 1;
                // Tracks shorter than 50000 ms tick every 0.064 s instead of every second, so the
                // slider moves smoothly on short clips.
                if (_player.GetDuration() < 50000) {
                    interval = 0.064;
                }
                progressBarTimerDisposable = Observable.Interval(TimeSpan.FromSeconds(interval)).Subscribe(_ => {
                        long allDuration = _player.GetDuration();
                        long currentPosition = _player.GetCurrentPosition();
                        Debug.Log("progressBarTimerDisposable " + currentPosition + "/" + allDuration);
                        sliderBar.GetChild("t1").text = formatLongToTimeStr(currentPosition);
                        sliderBar.GetChild("t2").text = formatLongToTimeStr(allDuration);
                        // Skips moving the slider during a pending seek, and skips it when the
                        // duration is 0 to avoid dividing by zero. Example: 30000 of 120000 ms
                        // sets the value to 25.
                        if (progressBarChangeValue == -1 && allDuration > 0) {
                            sliderBar.value = ((float) currentPosition / (float) allDuration) * 100;
                        }
                    },
                    e => {
                        Debug.Log(e);
                    });
            }
            else {
                btn_playAndPause.GetController("c1").selectedIndex = 0;
            }
        }
        else {
            // No content: zero both labels and the slider, and show the play state.
            sliderBar.GetChild("t1").text = formatLongToTimeStr(0);
            sliderBar.GetChild("t2").text = formatLongToTimeStr(0);
            sliderBar.value = 0;
            btn_playAndPause.GetController("c1").selectedIndex = 0;
        }
    }


    /// <summary>
    /// Wraps past the last item to 0. If the current content isn't in the list, IndexOf gives -1
    /// and the result is 0; an empty list also yields 0.
    /// </summary>
    int GetNextContentIndex() {
        int index = _playList.IndexOf(_player.CurrentContent);

        if (index + 1 < _playList.Count) {
            index++;
        }
        else {
            index = 0;
        }
        return index;
    }

    /// <summary>
    /// Wraps before the first item to the last. A missing current content (-1) also gives the last
    /// index, and an empty list gives -1.
    /// </summary>
    int GetPreviousContentIndex() {
        int index = _playList.IndexOf(_player.CurrentContent);

        if (index - 1 < 0) {
            index = _playList.Count - 1;
        }
        else {
            index--;
        }
        return index;
    }

    /// <summary>
    /// Formats milliseconds as mm:ss, dropping partial seconds. Minutes aren't capped and can
    /// exceed two digits: 3725000 ms is 3725 s, which gives 62:05. Under 60 s the minutes stay 00,
    /// so 9500 ms gives 00:09.
    /// </summary>
    public static string formatLongToTimeStr(long milliseconds) {
        string minute = "00";
        string second = "00";
        long totalSeconds = 0;
        totalSeconds = milliseconds / 1000;
        Int32 seconds = 0;

        if (totalSeconds >= 60) {
            long minutes = (totalSeconds / 60);
            seconds = (Int32) (totalSeconds % 60);
            minute = minutes < 10 ? "0" + minutes : string.Empty + minutes;
        }
        else {
            seconds = (Int32) (totalSeconds % 60);
        }
        second = seconds < 10 ? "0" + seconds : string.Empty + seconds;
        return minute + ":" + second;
    }

    #region update UI

    /// <summary>
    /// Sets each row's sound button to state 1 for the row that is playing and state 2 for all
    /// others, and refreshes the names. It returns early when the list view's row count differs
    /// from _playList, as happens before FlashUI has rebuilt the rows.
    /// </summary>
    void UpdateUIStoryList() {
        int currentPlayIndex = -1;
        if (_playList.Count > 0 && _player.CurrentContent != null) {
            currentPlayIndex = _playList.IndexOf(_player.CurrentContent);
        }
        Debug.Log("更新故事列表状态!!!!!" + currentPlayIndex);
        GComponent component = _mainView.GetChild("detail_part").asCom;
        GList gList = component.GetChild("list").asList;
        if (gList.numChildren != _playList.Count) {
            Debug.Log("glist 与 _playList 不对应:" + gList.numChildren + " " + _playList.Count);
            return;
        }
        for (int i = 0; i < _playList.Count; i++) {
            GComponent item = gList.GetChildAt(i).asCom;
            Controller playControl = item.GetChild("btn_sound").asCom.GetController("c1");
            if (i == currentPlayIndex && _player.IsPlaying) {
                playControl.selectedIndex = 1;
            }
            else {
                playControl.selectedIndex = 2;
            }

            ResourceContent content = _playList[i];
            item.GetChild("text1").asTextField.text = content.Name;
        }
    }

    /// <summary>
    /// With control set, it starts or stops the cover's play transition directly. Otherwise it
    /// follows the player: while playing it runs the transition, starting it if needed. When not
    /// playing it freezes the transition with timeScale 0, so it resumes from the same frame
    /// instead of restarting.
    /// </summary>
    void UpdateUIBigPic(bool control = false, bool start = false) {
        var img = _detailPart.GetChild("img").asCom;
        Transition t = img.GetTransition("play");
        if (control) {
            if (start) {
                t.timeScale = 1;
                t.Play();
            }
            else {
                t.Stop();
            }
        }
        else if (_player != null && _player.IsPlaying) {
            t.timeScale = 1;
            if (!t.playing) {
                t.Play();
            }
        }
        else {
            t.timeScale = 0;
        }
    }

    /// <summary>
    /// Rebuilds the whole detail view from CurItem and _playList. Load calls it for a book the
    /// player already holds, and LoadResTask calls it after a fetch.
    /// </summary>
    private void FlashUI() {
        GComponent img = _detailPart.GetChild("img").asCom;
        img.GetChild("icon").asLoader.url = CurItem.cover;
        updatePlayerController(_player.CurrentContent);
        GTextField detailTopText = _mainView.GetChild("topBar").asCom.GetChild("title").asTextField;
        detailTopText.text = CurItem.name + string.Empty;
        GComUtil.CutTopBarTitle(detailTopText);

        _detailPart.GetChild("title_list").visible = true;
        _detailPart.GetChild("list").visible = true;

        _detailPart.GetChild("title_list").asTextField.text = "故事（" + _playList.Count + "）";
        // 更新 gList
        GList gList = _detailPart.GetChild("list").asList;
        // Rows go back to the pool and the pool is then cleared, so every row below is created
        // fresh.
        gList.RemoveChildrenToPool();
        gList.itemPool.Clear();
        for (int i = 0; i < _playList.Count; i++) {
            GComponent item = gList.AddItemFromPool("ui://MainUI/ListItem5").asCom;

            item.GetChild("text_num").asTextField.text = (i + 1) + string.Empty;
            // Width 0 collapses the per-row picture.
            item.GetChild("img").asCom.width = 0;
            
            ResourceContent resourceContent = _playList[i];
            // A copy of i, so each click closure keeps its own row index.
            int index = i;
            item.GetChild("btn_sound").onClick.Set(e => {
                Controller playControl = item.GetChild("btn_sound").asCom.GetController("c1");
                // State 1 (playing) pauses. State 2 resumes if this row is the loaded track, and
                // otherwise plays it by index. Other states do nothing.
                switch (playControl.selectedIndex) {
                    case 1:
                        _player.Pause();
                        break;
                    case 2:
                        if (_player.CurrentContent == resourceContent) {
                            _player.Resume();
                        }
                        else {
                            checkNetworkBeforePlay(index);
                        }
                        break;
                }
            });
        }
        // Runs after the rows exist, so the row-count check in UpdateUIStoryList passes.
        UpdateUIStoryList();
        // Grows the list to fit all of its rows, up to 100000, so the outer scroll pane does the
        // scrolling.
        gList.ResizeToFit(100000);

        _detailPart.GetChild("btn_buy").onClick.Set(e => {
            if (Application.internetReachability == NetworkReachability.NotReachable) {
                FairyGUIUtil.NoInternetTips(2);
                return;
            }
            if (!ClickFilter.Instance.check()) {
                return;
            }
            PageDetailScript.GoToBrowserShop(CurItem.purchase);
        });

        _detailPart.GetChild("btn_playmode").onClick.Set(e => {
            // Cycles through the three play modes, 0 to 1 to 2 and back to 0, saves the choice and
            // mirrors it on the button.
            changePlayMode((ContentPlayer.PlayMode) (((int) _playMode + 1) % 3));
            _detailPart.GetChild("btn_playmode").asCom.GetController("c1").selectedIndex = (int) this._playMode;
        });
    }

    /// <summary>
    /// Each click adds CurItem to the bookshelf or removes it, then calls this method again to swap
    /// both the button state and its handler.
    /// </summary>
    void UpdateCollectBtn(GButton btnCollect) {
        if (MyDataStore.Instance.CheckAlreadyExistBookShelf(CurItem.id + string.Empty, this.CurItem.type)) {
            btnCollect.GetController("c1").selectedIndex = 1;
            btnCollect.onClick.Set(e => {
                {
                    MyDataStore.Instance.RemoveBookShelf(CurItem.id + string.Empty, this.CurItem.type);
                    UpdateCollectBtn(btnCollect);
                }
            });
        }
        else {
            btnCollect.GetController("c1").selectedIndex = 0;
            btnCollect.onClick.Set(e => {
                {
                    MyDataStore.Instance.AddBookShelf(CurItem.id + string.Empty, this.CurItem.type, false);
                    UpdateCollectBtn(btnCollect);
                }
            });
        }
    }

    #endregion


    public class AduioItem {
        public string name;
    }

    /// <summary>
    /// Saved in PlayerPrefs under a fixed key, so applyPlayMode restores it on the next Load.
    /// </summary>
    public void changePlayMode(ContentPlayer.PlayMode playMode) {
        _playMode = playMode;
        _player.SetPlayMode(_playMode);
        PlayerPrefs.SetInt("PageAudioPlayerScript.playMode", (int) _playMode);
    }

    public void applyPlayMode() {
        // Falls back to mode 0 when nothing has been saved.
        _playMode = (ContentPlayer.PlayMode) PlayerPrefs.GetInt("PageAudioPlayerScript.playMode", 0);
        _detailPart.GetChild("btn_playmode").asCom.GetController("c1").selectedIndex = (int) this._playMode;
        _player.SetPlayMode(_playMode);
    }

    public override void OnClose() {
        base.OnClose();
        // Cancels the cover image load, detaches CurItem's download callbacks and clears the view.
        GComponent component = base.GetComponent<UIPanel>().ui;

        object icon = component.GetChild("detail_part").asCom.GetChild("img").asCom.GetChild("icon").asLoader;
        if (icon is MyGLoader) {
            (icon as MyGLoader).Cancel();
        }
        CurItem.StopDownloadStateCheck();
        CurItem.OnResDownloadProgressChanged = null;
        ClearUI();
        // Still playing: playback continues behind the floating button and this page drops its
        // content-changed handler. When stopped, the handler stays attached.
        if (_player.IsPlaying) {
            _player.SetFloatingButtonVisibility(true);
            _player.OnPlayingContentChanged = null;
        }
        CurItem.OnResDownloadStateChanged = null;
        if (progressBarTimerDisposable != null) {
            progressBarTimerDisposable.Dispose();
            progressBarTimerDisposable = null;
        }
        // Disposing also marks the task useless, so a reply that arrives later cannot touch the
        // closed page.
        if (curLoadResTask != null) {
            curLoadResTask.Dispose();
        }
    }


    /// <summary>
    /// Scrolls to the top, removes scroll listeners, resets the download progress and the cover,
    /// and empties the pooled list rows.
    /// </summary>
    public void ClearUI() {
        GComponent detailPart = _mainView.GetChild("detail_part").asCom;
        detailPart.scrollPane.SetPosY(0, false);
        detailPart.scrollPane.onScroll.Clear();
        detailPart.GetChild("btn_download").asCom.GetChild("process").asProgress.value = 0;
        detailPart.GetChild("img").asCom.GetChild("icon").asLoader.url = null;
        // 清除 gList
        GList gList = detailPart.GetChild("list").asList;
        gList.RemoveChildrenToPool();
        gList.itemPool.Clear();
    }


    /// <summary>
    /// Wraps one content-list subscription. Dispose both unsubscribes and sets useless, so
    /// OnSubscribeSuccess ignores any result that still arrives.
    /// </summary>
    private class LoadResTask {
        public IDisposable curGetResTaskDisposable;
        private bool useless = false;

        public void Dispose() {
            if (curGetResTaskDisposable != null) {
                curGetResTaskDisposable.Dispose();
            }
            useless = true;
        }

        /// <summary>
        /// Item1 is the content list and Item2 the item to start with. The list reaches the player
        /// through SetBook before FlashUI runs and playback begins. Errors inside are logged, and
        /// loading is hidden and unused assets are released either way.
        /// </summary>
        public void OnSubscribeSuccess(
            Tuple<List<ResourceContent>, ResourceContent> tuple,
            PageAudioPlayerScript page) {
            if (useless) {
                return;
            }
            try {
                Debug.Log("成功获取到内容列表：" + tuple.Item1.Count);
                page._playList = tuple.Item1;
                page._player.SetBook(page.CurItem, page._playList);
                ResourceContent first = tuple.Item2;
                if (page._playList.Count <= 0) {
                    Debug.LogWarning("没有内容");
                }
                page.FlashUI();
                if (first != null) {
                    // Plays the start item by its position in the new list.
                    page.checkNetworkBeforePlay(page._playList.IndexOf(first));
                }
            }
            catch (Exception e) {
                Debug.LogWarning("存在异常：" + e);
            }
            page.ShowLoading(false);

            Resources.UnloadUnusedAssets();
        }
    }
}
