/*
 * Plays reading tips, each a spoken clip plus an on-screen notice, one at a time from a queue.
 * TipsController polls the queue every 500 ms. The head tip is started if it is still valid or
 * dropped if not, stays at the head while playing, and is removed once finished. Polling stops
 * when the queue empties, and ShowTips restarts it. Each ReadingTips subclass decides its
 * validity, what Act shows and when it is over. DownloadTips throttles repeated downloading
 * notices for the same book.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UniRx;
using FairyGUI;

public class TipsController : MonoBehaviour
{
    /// <summary>
    /// The clips below are created on first access and then reused.
    /// </summary>
    private MyAudioClip _clipDownloading;
    private MyAudioClip _clipNoInternet;
    private MyAudioClip _pleaseRecognitionBookCover;

    public MyAudioClip DownloadingClip
    {
        get
        {
            if (_clipDownloading == null)
            {
                _clipDownloading = new MyAudioClip("audio/book_downloading_hint.mp3");
            }
            return _clipDownloading;
        }
    }

    public MyAudioClip NoInternetClip
    {
        get
        {
            if (_clipNoInternet == null)
            {
                _clipNoInternet = new MyAudioClip("audio/no_internet_hint.mp3");
            }
            return _clipNoInternet;
        }
    }
    public MyAudioClip PleaseRecognitionBookCoverClip
    {
        get
        {
            if (_pleaseRecognitionBookCover == null)
            {
                _pleaseRecognitionBookCover = new MyAudioClip("audio/please_recognition_book_cover.mp3");
            }
            return _pleaseRecognitionBookCover;
        }
    }

    private AudioSource _audioSource;
    private Queue<ReadingTips> _tipsQueue = new Queue<ReadingTips>();

    private void Awake()
    {
        // This AudioSource is created here and passed to every tip's Act.
        _audioSource = gameObject.AddComponent<AudioSource>();
    }

    public void ShowTips(ReadingTips tips)
    {
        Debug.Log(tips);
        _tipsQueue.Enqueue(tips);
        StartCheckQueue();
    }

    IDisposable _checkQueueDisposable;
    private void StartCheckQueue()
    {
        // Restarting replaces any running poll, so only one poll drains the queue.
        if (_checkQueueDisposable != null)
            _checkQueueDisposable.Dispose();
        _checkQueueDisposable = Observable.Interval(TimeSpan.FromMilliseconds(500))
            .Subscribe(_ =>
            {
                ReadingTips headTips = _tipsQueue.Peek();
                // A tip is started only once. A started tip that has not finished blocks the tips
                // behind it.
                if (!headTips.Started)
                {
                    if (headTips.CheckValid())
                    {
                        headTips.Act(_audioSource);
                    }
                    else
                    {
                        _tipsQueue.Dequeue();
                    }
                }
                else if (headTips.IsFinish())
                {
                    _tipsQueue.Dequeue();
                }
                if (_tipsQueue.Count <= 0)
                {
                    _checkQueueDisposable.Dispose();
                }
            });
    }
}

public abstract class ReadingTips
{
    public bool Started
    {
        get
        {
            return _started;
        }
    }

    /// <summary>
    /// Subclasses set this in Act so the queue does not start the tip again.
    /// </summary>
    protected bool _started = false;

    public abstract bool CheckValid();
    public abstract void Act(AudioSource source);
    public abstract bool IsFinish();
}

public class DownloadingTips : ReadingTips
{
    BookController _bookController;
    MyAudioClip _clip;
    float _shouldEndTime = -1;

    public DownloadingTips(BookController bc, MyAudioClip clip)
    {
        _bookController = bc;
        _clip = clip;
    }

    public override void Act(AudioSource source)
    {
        _started = true;
        if (_clip != null)
        {
            // The finish time is the clip length plus half a second, so a 3 s clip finishes 3.5 s
            // after Act. With no clip, the tip is finished at once.
            _shouldEndTime = Time.realtimeSinceStartup + _clip.Duration + 0.5f;
        }
        else
        {
            _shouldEndTime = Time.realtimeSinceStartup;
        }
        DownloadTips.Show(source, _bookController.BookID, _clip, "该图书资源正在下载中...");
    }

    public override bool CheckValid()
    {
        // The tip is worth showing only while the book's images have not loaded. Once they have,
        // the queue drops it without starting it.
        return !_bookController.ImageLoaded;
    }

    public override bool IsFinish()
    {
        return _shouldEndTime > 0 && Time.realtimeSinceStartup >= _shouldEndTime;
    }
}

public class NoInternetTips : ReadingTips
{
    MyAudioClip _clip;
    float _shouldEndTime = -1;
    public NoInternetTips(MyAudioClip clip)
    {
        _clip = clip;
    }

    public override void Act(AudioSource source)
    {
        _started = true;
        if (_clip != null)
        {
            _shouldEndTime = Time.realtimeSinceStartup + _clip.Duration + 0.5f;
        }
        else
        {
            _shouldEndTime = Time.realtimeSinceStartup;
        }
        Util.PlayMyAudioClip(source, _clip, 1.0f);
        FairyGUIUtil.NoInternetTips(2);
    }

    public override bool CheckValid()
    {
        // Valid only while the device reports no network reachability.
        return Application.internetReachability == NetworkReachability.NotReachable;
    }

    public override bool IsFinish()
    {
        return _shouldEndTime > 0 && Time.realtimeSinceStartup >= _shouldEndTime;
    }
}

public class DownloadTips
{
    static string lastBook;
    static float lastShowTime;
    static int sameBookInterval = 10;
    static IDisposable toastHideDisposalbe;
    public static void Show(AudioSource source, string book, MyAudioClip clip = null, string text = null)
    {
        // Suppresses the notice for the same book within 10 seconds of the last one shown. For
        // example, if it was shown at 100 s, a call at 105 s returns early and one at 111 s shows
        // it again.
        if (lastBook == book && Time.realtimeSinceStartup - lastShowTime < sameBookInterval)
        {
            Debug.Log("相同书" + sameBookInterval + "秒内不再提示");
            return;
        }
        lastBook = book;
        lastShowTime = Time.realtimeSinceStartup;
        Util.PlayMyAudioClip(source, clip, 1.0f);
        UIPanel uipanel = MonoBehaviour.FindObjectOfType<UIPanel>();
        var comp = uipanel.ui.GetChild("downloading_tips");
        comp.visible = true;
        if (toastHideDisposalbe != null)
        {
            // Disposing the previous timer gives each new notice its own full 3 seconds before it
            // is hidden.
            toastHideDisposalbe.Dispose();
        }
        toastHideDisposalbe = Observable.Interval(TimeSpan.FromSeconds(3))
            .Subscribe(_ =>
            {
                try
                {
                    comp.visible = false;
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e);
                }
            });
    }
}
