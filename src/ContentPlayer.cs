/*
 * Plays book audio inside Unity through an AudioSource added in Awake. Each ResourceContent is a
 * sequence of AudioParts, and each part is a StartTime–EndTime window of a clip loaded with WWW,
 * from the local file if it exists and otherwise from its URL. PlayContentAt starts a coroutine
 * made by CreateTask, which plays the parts in order, waits two seconds and calls OnContentEnd;
 * that handler picks the next item according to _playMode. Positions and durations are
 * milliseconds summed over the parts' windows, and SeekTo maps a position back to a part and an
 * offset and restarts the coroutine. The static InitPlayFloatingButton and
 * checkBeforePlayContentAt are shared with the other players.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UniRx;
using UnityEngine;

public class ContentPlayer : MonoBehaviour, PlayerInterface
{
    public enum PlayMode
    {
        Order,
        RepeatAll,
        RepeatOne
    }
    private AudioSource _audioSource;
    /// <summary>
    /// The coroutine currently playing; it is kept so that Stop and SeekTo can stop exactly this
    /// one.
    /// </summary>
    private IEnumerator _currentTask;
    /// <summary>
    /// Index of the AudioPart that CreateTask last loaded; GetCurrentPosition and its part offsets
    /// depend on it.
    /// </summary>
    private int _playingIndex;
    private Action<ResourceContent> OnContentEnd;
    private bool _isPlaying;
    private ResourceContent _currentContent;
    private PlayMode _playMode;
    private DetailData _detailData;
    IDisposable _playWhenReadyD;
    public Action<ResourceContent> OnPlayingContentChanged { get; set; }
    private FairyGUI.GComponent _floatingButton;

    private List<ResourceContent> _playList = new List<ResourceContent>();
    public bool IsPlaying
    {
        get
        {
            return _isPlaying;
        }
    }

    public ResourceContent CurrentContent
    {
        get
        {
            return _currentContent;
        }
    }

    public List<ResourceContent> PlayList
    {
        get
        {
            return _playList;
        }
    }

    // Use this for initialization
    void Awake()
    {
        // The listener and the audio source sit on this same GameObject.
        gameObject.AddComponent<AudioListener>();
        _audioSource = gameObject.AddComponent<AudioSource>();
        _audioSource.playOnAwake = false;
        // Runs when CreateTask finishes every part of an item. rc is looked up again with IndexOf,
        // so if the list was replaced meanwhile IndexOf gives -1. In Order mode the search then
        // starts from index 0, and in RepeatOne mode PlayContentAt(-1) returns without playing.
        OnContentEnd = new Action<ResourceContent>(
            (ResourceContent rc) =>
            {
                Debug.Log(rc.Name + "播放完成");
                switch (_playMode)
                {
                    case PlayMode.Order:
                        {
                            Debug.Log("顺序播放");
                            int curIndex = _playList.IndexOf(rc);
                            var nextIndex = GetNextPlayableIndex(curIndex);
                            if (nextIndex != -1)
                            {
                                PlayContentAt(nextIndex);
                                Debug.Log("播放下一个内容");
                                // PlayContentAt has already notified listeners with the new
                                // content, so they receive it a second time here.
                                if (OnPlayingContentChanged != null)
                                {
                                    OnPlayingContentChanged(_currentContent);
                                }
                            }
                            else
                            {
                                _currentContent = null;
                                _isPlaying = false;
                                Debug.Log("没有下一个内容");
                                if (OnPlayingContentChanged != null)
                                {
                                    OnPlayingContentChanged(null);
                                }
                            }
                            break;
                        }
                    case PlayMode.RepeatAll:
                        {
                            Debug.Log("列表循环");
                            int curIndex = _playList.IndexOf(rc);
                            // With wrap-around on, GetNextPlayableIndex returns the current index
                            // when no other item is complete, so the same item plays again.
                            var nextIndex = GetNextPlayableIndex(curIndex, true);
                            PlayContentAt(nextIndex);
                            Debug.Log("播放下一个内容" + (nextIndex == 0 ? "(回到列表第一个)" : string.Empty));
                            if (OnPlayingContentChanged != null)
                            {
                                OnPlayingContentChanged(_currentContent);
                            }
                            break;
                        }
                    case PlayMode.RepeatOne:
                        {
                            Debug.Log("单内容循环");
                            PlayContentAt(_playList.IndexOf(rc));
                            break;
                        }
                }
            });
    }

    //获取下一个完整下载的内容
    private int GetNextPlayableIndex(int currentIndex, bool repeat = false)
    {
        if (currentIndex + 1 < _playList.Count)
        {
            for (int i = currentIndex + 1; i < _playList.Count; i++)
            {
                if (_playList[i].IsIntegrity())
                {

                    return i;
                }
            }
        }
        if (!repeat)
        {
            return -1;
        }
        else
        {
            for (int i = 0; i < currentIndex; i++)
            {
                if (_playList[i].IsIntegrity())
                {
                    return i;
                }
            }
            return currentIndex;
        }
    }

    public DetailData BookItem
    {
        get
        {
            return _detailData;
        }
    }
    /// <summary>
    /// Stop runs first, so the old item ends and listeners get null. A non-null list is kept by
    /// reference, not copied.
    /// </summary>
    public void SetBook(DetailData bookItem, List<ResourceContent> contents)
    {
        _detailData = bookItem;
        _floatingButton = InitPlayFloatingButton(bookItem, _floatingButton);
        Stop();
        if (contents == null)
        {
            _playList.Clear();
            return;
        }
        _playList = contents;
    }

    /// <summary>
    /// Creates and places the button only on the first call and reuses it afterwards. It sits at x
    /// = root width − 232 and y = root height − 366, moved 48 higher on iPhone X series devices.
    /// onClick.Set replaces the previous handler, so a click always opens the audio page for the
    /// latest bookItem.
    /// </summary>
    public static FairyGUI.GComponent InitPlayFloatingButton(DetailData bookItem, FairyGUI.GComponent floatingButton)
    {
        if (floatingButton == null)
        {
            floatingButton = FairyGUI.UIPackage.CreateObject("MainUI", "FloatingAudioController").asCom;
            FairyGUI.GRoot.inst.AddChild(floatingButton);
            float offsetY = 0;
			if (PoetryBookVideo.Assets.Scripts.Util.Native.isIPhoneXSeries())
			{
				offsetY = 48;
			}
			floatingButton.SetXY(FairyGUI.GRoot.inst.width - 106f - 126f, FairyGUI.GRoot.inst.height - 240f - 126f - offsetY);
            floatingButton.visible = false;
        }
        Debug.Log("InitPlayFloatingButton" + bookItem.cover);
		floatingButton.GetChild("img").asCom.GetChild("icon").asLoader.url = null;
		floatingButton.GetChild("img").asCom.GetChild("icon").asLoader.url = bookItem.cover;
        floatingButton.onClick.Set(delegate (FairyGUI.EventContext e)
        {
			// Clicks rejected by ClickFilter do nothing.
			if (!ClickFilter.Instance.check())
			{
				return;
			}
            var page = GameObject.FindObjectOfType<MainSceneInit>().GetComponentInChildren<PageAudioPlayerScript>(true);
            page.CurItem = bookItem;
            GameObject.FindObjectOfType<MainGUIScript>().OpenNewPage(GameObject.FindObjectOfType<MainGUIScript>().GetCurTopPage(), "Page_AudioPlayer", true);
        });
        return floatingButton;
    }
    /// <summary>
    /// Every player in this document calls this before playing an item; it currently lets every
    /// item through.
    /// </summary>
    public static bool checkBeforePlayContentAt(ResourceContent rc)
    {
        return true;
    }
    public void SetFloatingButtonVisibility(bool visible)
    {
        if (_floatingButton == null)
        {
            return;
        }
        _floatingButton.visible = visible;
    }

    public void SetPlayMode(PlayMode mode)
    {
        _playMode = mode;
    }
    /// <summary>
    /// Stop runs first, so listeners see null and then the new content. The floating button is
    /// shown unless the audio player page is on top.
    /// </summary>
    public void PlayContentAt(int index)
    {
        Debug.Log("PlayContentAt:" + index);
        if (index < 0 || index >= _playList.Count)
        {
            return;
        }
        if (!checkBeforePlayContentAt(_playList[index]))
        {
            return;
        }
        Stop();
        _currentContent = _playList[index];
        _currentTask = CreateTask(_currentContent);
        StartCoroutine(_currentTask);
        _isPlaying = true;
        if (OnPlayingContentChanged != null)
        {
            OnPlayingContentChanged(_currentContent);
        }
        var curUI = FindObjectOfType<MainGUIScript>().GetCurTopPage().GetType();
        if (curUI != typeof(PageAudioPlayerScript))
        {
            SetFloatingButtonVisibility(true);
        }
    }

    /// <summary>
    /// Checks IsIntegrity every tenth frame on the thread pool and switches back to the main thread
    /// to play. The first successful check calls PlayContentAt, whose Stop disposes this
    /// subscription, so playback starts only once.
    /// </summary>
    public void PlayContentWhenReady(int index)
    {
        if (index < 0 || index >= _playList.Count)
        {
            return;
        }
        Stop();
        ResourceContent rc = _playList[index];
        _playWhenReadyD = Observable.EveryUpdate()
            .SampleFrame(10).ObserveOn(Scheduler.ThreadPool)
            .Where(_ => rc.IsIntegrity())
            .ObserveOnMainThread()
            .Subscribe(_ =>
            {
                PlayContentAt(index);
            });
    }
    /// <summary>
    /// Listeners get null even though _currentContent is kept, so they cannot tell a pause from a
    /// stop by the value alone.
    /// </summary>
    public void Pause()
    {
        if (_isPlaying)
        {
            Debug.Log("-------------暂停----------------");
            _audioSource.Pause();
            _isPlaying = false;
            if (OnPlayingContentChanged != null)
            {
                OnPlayingContentChanged(null);
            }
        }
    }
    public void Resume()
    {
        if (!_isPlaying)
        {
            Debug.Log("-------------恢复----------------");
            _audioSource.Play();
            _isPlaying = true;
            if (OnPlayingContentChanged != null)
            {
                OnPlayingContentChanged(_currentContent);
            }
        }
    }
    /// <summary>
    /// _isPlaying is cleared before the coroutine is stopped, and listeners are notified last.
    /// </summary>
    public void Stop()
    {
        Debug.Log("-------------停止----------------");
        _currentContent = null;
        _isPlaying = false;
        _audioSource.Stop();
        if (_playWhenReadyD != null)
        {
            _playWhenReadyD.Dispose();
            _playWhenReadyD = null;
        }
        if (_currentTask != null)
        {
            StopCoroutine(_currentTask);
            _currentTask = null;
        }
        SetFloatingButtonVisibility(false);
        if (OnPlayingContentChanged != null)
        {
            OnPlayingContentChanged(null);
        }
    }

    /// <summary>
    /// Also removes the listeners, so they must be attached again after Clear.
    /// </summary>
    public void Clear()
    {
        Stop();
        _playList.Clear();
        _currentContent = null;
        _detailData = null;
        OnPlayingContentChanged = null;
    }

    /// <summary>
    /// Plays rc.audios from audioIndex onward. indexStartPosition is a millisecond offset into the
    /// first part, and with play set to false the first clip is loaded but left paused. If audios
    /// is null or audioIndex is out of range, it does nothing and OnContentEnd never fires.
    /// </summary>
    IEnumerator CreateTask(ResourceContent rc, int audioIndex = 0, long indexStartPosition = 0, bool play = true)
    {
        Debug.Log(" create task " + audioIndex + " " + indexStartPosition + " " + play);
        if (rc != null && rc.audios != null && rc.audios.Count > audioIndex)
        {//音频内容
            Debug.Log(rc.Name + " 共" + rc.audios.Count + "段音频，时长" + rc.Duration);
            for (int i = audioIndex; i < rc.audios.Count; i++)
            {

                _playingIndex = i;
                ResourceContent.AudioPart audio = rc.audios[i];
                // A local file that exists is preferred; otherwise the part's remote Url is
                // loaded.
                string audioURL = FileUtil.GetLocalFileScheme() + audio.AudioFilePath;
                if (!File.Exists(audio.AudioFilePath))
                {
                    audioURL = audio.Url;
                }
                Debug.Log("音频URL:" + audioURL);
                WWW www = new WWW(audioURL);

                yield return www;
                if (www.error != null)
                {
                    Debug.Log("网络错误，加载音频失败：" + www.error);
                    // A load error stops everything, so no further parts play and OnContentEnd is
                    // not called.
                    Stop();
                    yield break;
                }
                Debug.Log("音频加载完成");
                AudioClip ac = www.GetAudioClip(false, true);
                _audioSource.clip = ac;
                // Playback ends at EndTime or at the clip's real length, whichever comes first.
                float end = Mathf.Min(audio.EndTime, _audioSource.clip.length);
                if (i == audioIndex)
                {
                    // Example: with StartTime 5 s and indexStartPosition 2500 ms, playback starts
                    // at 7.5 s. If that is past end, the part is skipped and the next one starts
                    // at its own StartTime.
                    if ((audio.StartTime + (indexStartPosition / 1000F)) > end)
                    {
                        continue;
                    }
                    else
                    {
                        _audioSource.time = audio.StartTime + (indexStartPosition / 1000f);
                    }
                }
                else
                {
                    _audioSource.time = audio.StartTime;
                }
                float duration = end - audio.StartTime;
                Debug.Log("本段音频时长：" + duration);
                if (play && _isPlaying)
                {
                    _audioSource.Play();
                }
                else
                {
                    // Playing and then pausing leaves the clip loaded and placed at its start
                    // time, ready for Resume.
                    _audioSource.Play();
                    _audioSource.Pause();
                }
                // The loop leaves 0.1 s before end, or when the source stops by itself while
                // _isPlaying is still true. A user pause keeps it waiting, because _isPlaying is
                // then false.
                while (_audioSource.time < end - 0.1f && (_audioSource.isPlaying || !_isPlaying))//出现误差，无法等到精确点再暂停与下一个切换；一帧来迟、音频已自行放完时也切换
                {
                    yield return new WaitForSeconds(0.05f);
                }
                _audioSource.Pause();
            }
            yield return new WaitForSeconds(2);//每个内容播放后
            if (OnContentEnd != null)
            {
                OnContentEnd(rc);
            }
        }
    }

    private void OnDestroy()
    {
        Stop();
        StopAllCoroutines();
    }

    /// <summary>
    /// Sums the windows of the parts before _playingIndex and adds the time played in the current
    /// part. For example, with parts [0,10] and [5,20], part 1 loaded and the source at 8 s, the
    /// result is 10000 + 3000 = 13000 ms.
    /// </summary>
    public long GetCurrentPosition()
    {
        if (_currentContent == null)
        {
            return 0;
        }
        long result = 0;
        for (int i = 0; i < _playingIndex; i++)
        {
            ResourceContent.AudioPart temAudio = _currentContent.audios[i];
            result += (long)((temAudio.EndTime - temAudio.StartTime) * 1000);
        }
        result += (long)((_audioSource.time - _currentContent.audios[_playingIndex].StartTime) * 1000);

        return result;
    }

    /// <summary>
    /// The sum of every part's EndTime − StartTime, in milliseconds; clip lengths are not taken
    /// into account.
    /// </summary>
    public long GetDuration()
    {
        if (_currentContent == null)
        {
            return 0;
        }
        long result = 0;
        foreach (ResourceContent.AudioPart temAudio in _currentContent.audios)
        {
            result += (long)((temAudio.EndTime - temAudio.StartTime) * 1000);
        }
        return result;
    }

    /// <summary>
    /// Subtracts part windows until the position fits inside one. With parts of 10 s and 15 s,
    /// 12000 becomes part 1 at 2000, and exactly 10000 stays in part 0. A position past the total
    /// finishes the loop with part 0 and the remaining value, so 30000 becomes part 0 at 5000.
    /// Passing _isPlaying keeps a paused player paused after the seek.
    /// </summary>
    public void SeekTo(long position)
    {
        Debug.Log("seek to " + position);
        if (_currentContent == null)
        {
            return;
        }
        int newPlayingIndex = 0;
        for (int i = 0; i < _currentContent.audios.Count; i++)
        {
            ResourceContent.AudioPart temAudio = _currentContent.audios[i];
            long tduration = (long)((temAudio.EndTime - temAudio.StartTime) * 1000);
            if (position > tduration)
            {
                position -= tduration;
            }
            else
            {
                newPlayingIndex = i;
                break;
            }
        }
        if (_currentTask != null)
        {
            StopCoroutine(_currentTask);
            _currentTask = null;
        }
        _currentTask = CreateTask(_currentContent, newPlayingIndex, position, _isPlaying);
        StartCoroutine(_currentTask);
    }

    /// <summary>
    /// This player keeps no cache of its own, so both cache calls return fixed values.
    /// </summary>
    public long GetCacheSize()
    {
        return 0;
    }

    public bool ClearCache()
    {
        return true;
    }

    public void OnPlayerError(string error)
    {
        Debug.Log(error);
    }
}
