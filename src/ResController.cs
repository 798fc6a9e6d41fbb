/*
 * Loads a book's recognition targets from a JSON description into an EasyAR image tracker in
 * batches of ten, starts tracking once the first batch has loaded, and reacts when targets are
 * found or lost. A UniRx per-frame stream paces the batches: it binds the next batch only after
 * the tracker has reported loading every target bound so far, that is, once _loadedCount catches
 * up to _turnTarget. When a target is found, the code shows debug visuals and runs the target's
 * meta action, which plays page audio from local files or from the network. If local audio is
 * missing, the code starts a download and a 500 ms poll that plays the audio once the files exist.
 * The target whose name starts with "cover1" is read as soon as it is bound.
 */
using System.Collections.Generic;
using EasyAR;
using System.IO;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using UnityEngine.UI;
using UniRx;
using DG.Tweening;
using UnityEngine.EventSystems;
using BookReader.POJO;
using System;

public class ResController
{
    /// <summary>
    /// Debug preview image. ShowImage finds or creates it on first use, and ResetImage hides it.
    /// </summary>
    private RawImage _image;
    /// <summary>
    /// The constructor overwrites this from DebugSetting.Test_Mode, so the preview of the
    /// recognized image appears only in test mode.
    /// </summary>
    private bool SHOW_IMAGE = true;
    private bool SHOW_GREEN = true;
    private bool SHOW_TARGET_LOAD_UNLOAD_LOG = false;
    /// <summary>
    /// Sets the batch size for progressive loading. It is also the number of loaded targets needed
    /// before tracking starts.
    /// </summary>
    static int TARGET_COUNT_EACH_LOAD = 10;
    RecognitionResources _resources;
    ImageTrackerBaseBehaviour _tracker;
    IDisposable progressiveLoadDisposable = null;
    bool _tracking = false;
    /// <summary>
    /// Stays -1 until LoadTargetProgressive runs, which keeps LoadFinished false before any load
    /// has begun.
    /// </summary>
    int _total = -1;
    /// <summary>
    /// Each target's TargetLoad event increments this count, and the loader compares it with
    /// _turnTarget to pace the batches.
    /// </summary>
    int _loadedCount = 0;
    /// <summary>
    /// Index of the next target to bind, which equals the number of targets bound so far.
    /// </summary>
    int _turnTarget = 0;
    /// <summary>
    /// Parsed from RelateInfoPath on the first LoadContent call and reused by later calls.
    /// </summary>
    TargetPOJO _targetPOJO;
    /// <summary>
    /// Holds the target currently in view. It is set on found, cleared on lost, and read by the
    /// audio-wait poll.
    /// </summary>
    TargetAbstractBehaviour _trackingTarget;
    /// <summary>
    /// Holds the first bound target whose name starts with "cover1". Its meta string is kept in
    /// _coverMeta.
    /// </summary>
    TargetAbstractBehaviour _coverTarget;
    string _coverMeta;
    public ResController(RecognitionResources resources, ImageTrackerBaseBehaviour tracker)
    {
        SHOW_IMAGE = DebugSetting.Test_Mode;
        _resources = resources;
        _tracker = tracker;
    }

    public bool Tracking
    {
        get
        {
            return _tracking;
        }
    }

    public bool LoadFinished
    {
        get
        {
            // For example, with 25 targets this becomes true once all 25 have loaded, or once all
            // 25 have been bound (_turnTarget is 25) even while some loads are still pending.
            return _total >= 0 && (_total == _loadedCount || _total == _turnTarget);
        }
    }

    /// <summary>
    /// Reads the target list only on the first call, then restarts progressive loading. If the
    /// cover was bound by an earlier load, its action is replayed at once.
    /// </summary>
    public void LoadContent()
    {
        Debug.Log("数据已存在");
        if (_targetPOJO == null)
        {
            Debug.Log("Load Target文件");
            string json = File.ReadAllText(_resources.RelateInfoPath);
            _targetPOJO = JsonUtility.FromJson<TargetPOJO>(json);
        }
        LoadTargetProgressive(_targetPOJO.images, _tracker);
        if (_coverTarget != null)
        {
            Debug.Log("识别到封面，已经加载，直接读封面");
            ActPageAction(_coverTarget, _resources.Path, _coverMeta);
        }
    }

    void LoadTargetProgressive(List<TargetPOJO.TargetInfo> infos, ImageTrackerBaseBehaviour contentTracker)
    {
        Debug.Log("progressive load:" + _resources.Identity);
        _total = infos.Count;
        // Disposing any earlier loader first keeps a single stream binding targets. The counters
        // are not reset, so a repeat call continues from _turnTarget.
        if (progressiveLoadDisposable != null)
        {
            progressiveLoadDisposable.Dispose();
        }
        // Samples once every targetFrameRate/6 frames, which is every 10 frames at 60 fps, about
        // six times a second. Ticks are skipped until every bound target has reported loaded.
        progressiveLoadDisposable = Observable.EveryUpdate()
            .SampleFrame(Application.targetFrameRate / 6, FrameCountType.Update)
            .Where(_ => _loadedCount >= _turnTarget)
            .Subscribe(_ =>
            {
                // Tracking starts on the first tick with at least ten targets loaded. If there are
                // fewer targets in total, this callback does not start tracking.
                if (!_tracking && _loadedCount >= TARGET_COUNT_EACH_LOAD)
                {
                    Debug.Log("start track");
                    StartTrack();
                }
                Debug.Log(_resources.Identity + "=> last target reach:" + _loadedCount + "-" + _turnTarget);
                // This check is reached only after all bound targets have loaded, so disposing
                // here means every batch is done.
                if (LoadFinished)
                {
                    progressiveLoadDisposable.Dispose();
                    return;
                }

                // Binds at most one batch per tick. For example, 25 targets give ticks binding
                // 0-9, 10-19, then 20-24. The first tick after all 25 have loaded disposes the
                // stream.
                int start = _turnTarget;
                for (int i = start; i < start + TARGET_COUNT_EACH_LOAD && i < infos.Count; i++)
                {
                    InitContentTarget(infos[i], contentTracker);
                    ++_turnTarget;
                }
            });
    }

    public void StopLoad()
    {
        Debug.Log("stop load " + _resources.Identity);
        if (progressiveLoadDisposable != null)
        {
            progressiveLoadDisposable.Dispose();
        }
    }

    public void StartTrack()
    {
        if (_tracking)
        {
            return;
        }
        Debug.Log("track " + _resources.Identity);
        _tracker.StartTrack();
        _tracking = true;
    }

    public void StopTrack()
    {
        Debug.Log("stop track " + _resources.Identity);
        _tracker.StopTrack();
        _tracking = false;
        // Also cancels any pending wait-for-download playback, so no page audio starts after
        // tracking stops.
        if (_playAudioWhenDownloaded != null)
        {
            _playAudioWhenDownloaded.Dispose();
        }
    }

    public void Unload()
    {
        Debug.Log("unload " + _resources.Identity);
        // Unloads from the last index down, which keeps the remaining indices valid if unloading
        // removes entries from this list.
        List<ImageTargetBaseBehaviour> list = _tracker.LoadedTargetBehaviours;
        for (int i = list.Count - 1; i >= 0; i--)
            _tracker.UnloadImageTargetBehaviour(list[i]);
    }

    /// <summary>
    /// Creates a child GameObject of the tracker with an ImageTargetBehaviour for one image file
    /// and wires its events. TargetLoad feeds _loadedCount, which drives the progressive loader.
    /// </summary>
    void InitContentTarget(TargetPOJO.TargetInfo info, ImageTrackerBaseBehaviour contentTracker)
    {
        string imagesDirectory = _resources.Path;
        GameObject o = new GameObject(info.name);
        o.transform.localPosition = Vector3.zero;
        o.transform.SetParent(contentTracker.transform);

        ImageTargetBehaviour imgtb = o.AddComponent<ImageTargetBehaviour>();
        imgtb.Name = info.name;
        imgtb.Path = Path.Combine(imagesDirectory, info.image);
        // Path is the resource directory joined with the image file name and is read as an
        // absolute location.
        imgtb.Storage = StorageType.Absolute;
        imgtb.TargetFound += tar =>
        {
            // Recorded so the audio-wait poll in CheckActionLocalAudio can tell whether this page
            // is still in view.
            _trackingTarget = tar;
            ImageTargetBehaviour itb = (ImageTargetBehaviour)tar;
            Debug.Log("Found: " + itb.Target.Name + "(" + itb.Target.Id + ")");
            UnityEngine.Object.FindObjectOfType<CoverController>().CoverReTrackAt(READ_STATE.RECOGNITION);
            ShowGreenMask(o, itb);
            ShowImage(itb);
            ActPageAction(tar, imagesDirectory, info.meta);
            UnityEngine.Object.FindObjectOfType<ColorQuadTips>().AlreadyCover = true;
            var pb = UnityEngine.Object.FindObjectOfType<MainGUIScript>().GetComponentInChildren<PageReadingBlack>(true);
            if (pb != null)
            {
                pb.OnFoundShow();
            }
            var es = UnityEngine.Object.FindObjectOfType<EnergySaving>();
            if (es != null)
            {
                es.OnFoundSomething();
            }
        };
        // TargetLost Action
        imgtb.TargetLost += (tar) =>
        {
            _trackingTarget = null;
            UnityEngine.Object.FindObjectOfType<CoverController>().CoverReTrackAt(READ_STATE.UNFOUND);
            Debug.Log("Lost: " + ((ImageTargetBehaviour)tar).Target.Name + "(" + ((ImageTargetBehaviour)tar).Target.Id + ")");
            ResetImage();
            var pb = UnityEngine.Object.FindObjectOfType<MainGUIScript>().GetComponentInChildren<PageReadingBlack>(true);
            if (pb != null)
            {
                pb.OnLostHide();
            }
        };
        imgtb.TargetLoad += (tar, tracker, status) =>
        {
            if (SHOW_TARGET_LOAD_UNLOAD_LOG)
            {
                Debug.Log("Load: " + ((ImageTargetBehaviour)tar).Target.Name + "(" + ((ImageTargetBehaviour)tar).Target.Id + ") " + status);
            }
            // Counted for every bound target. LoadTargetProgressive waits for this count to reach
            // _turnTarget before binding the next batch.
            _loadedCount++;
        };

        imgtb.TargetUnload += (tar, tracker, status) =>
        {
            if (SHOW_TARGET_LOAD_UNLOAD_LOG)
            {
                Debug.Log("Unload: " + ((ImageTargetBehaviour)tar).Target.Name + "(" + ((ImageTargetBehaviour)tar).Target.Id + ") " + status);
            }
        };

        imgtb.Bind(contentTracker);

        // Only the first matching target becomes the cover. Its action runs at bind time, before
        // the camera has seen it.
        if (_coverTarget == null)
        {
            if (info.name.StartsWith("cover1"))
            {
                _coverTarget = imgtb;
                _coverMeta = info.meta;
                Debug.Log("识别到封面，加载封面了，直接读封面");
                ActPageAction(_coverTarget, imagesDirectory, info.meta);
            }
        }
    }

    /// <summary>
    /// In test mode, shows the matched target's source image in a debug RawImage. It reuses one
    /// named Debug-RecogitionImage, or instantiates the RawImage prefab under the first Canvas at
    /// offset (-200, -200).
    /// </summary>
    void ShowImage(ImageTargetBehaviour imgtb)
    {
        if (SHOW_IMAGE)
        {
            if (_image == null)
            {
                RawImage[] images = UnityEngine.Object.FindObjectsOfType<RawImage>();
                if (images != null || images.Length >= 0)
                {
                    foreach (RawImage img in images)
                    {
                        if (img.gameObject.name == "Debug-RecogitionImage")
                        {
                            _image = img;
                            break;
                        }
                    }
                }
                if (_image == null)
                {
                    GameObject imageObject = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("RawImage"));
                    imageObject.name = "Debug-RecogitionImage";
                    imageObject.transform.SetParent(UnityEngine.Object.FindObjectOfType<Canvas>().transform);
                    RectTransform imageTransform = imageObject.GetComponent<RectTransform>();
                    imageTransform.anchoredPosition = new Vector3(-200, -200);
                    imageTransform.localScale = Vector3.one;
                    _image = imageTransform.GetComponent<RawImage>();
                }
            }

            _image.enabled = true;
            // Loads the image file asynchronously through a local-file URL. The texture is
            // replaced when the request completes, then unused assets are released so earlier
            // textures can be freed.
            ObservableWWW.GetWWW(FileUtil.GetLocalFileScheme() + imgtb.Path)
                .Subscribe(ww =>
                {
                    _image.texture = ww.texture;
                    Resources.UnloadUnusedAssets();
                }
                );
        }
    }

    void ResetImage()
    {
        if (_image)
        {
            _image.enabled = false;
            _image.texture = null;
        }
    }

    /// <summary>
    /// Adds at most one copy of the scene object named Quad to each target. Instantiate names the
    /// copy Quad(Clone), and the Find check relies on that name.
    /// </summary>
    void ShowGreenMask(GameObject o, ImageTargetBehaviour imgtb)
    {
        if (SHOW_GREEN)
        {
            if (!o.transform.Find("Quad(Clone)"))
            {
                GameObject greenMask = GameObject.Instantiate(GameObject.Find("Quad"));
                greenMask.GetComponent<Renderer>().enabled = true;
                greenMask.transform.SetParent(o.transform);
                greenMask.transform.localPosition = Vector3.zero;
                // The 90 degree rotation about X lays the quad on the target plane. The X scale
                // keeps the target's aspect ratio: a 2 x 1 target gives scale (2, 1, 1).
                greenMask.transform.localEulerAngles = new Vector3(90, 0, 0);
                greenMask.transform.localScale = new Vector3((imgtb.Size.x / imgtb.Size.y), 1, 1);
                greenMask.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Parses the target's meta string into a TargetAction and acts on it; only the audio_all_local
    /// and audio_all_network kinds play anything. Local audio plays only when every file is
    /// present. Otherwise CheckActionLocalAudio starts a download and waits.
    /// </summary>
    void ActPageAction(TargetAbstractBehaviour tar, string path, string action)
    {
        if (String.IsNullOrEmpty(action))
        {
            Debug.Log("这个故事没有音视频？");
            return;
        }
        BookReader.TargetAction ta = new BookReader.TargetAction(action);
        BookReader.TargetAction.ActionDetail[] details = ta.Details;
        switch (ta.Type)
        {
            case BookReader.TargetAction.ActionType.none:
                Debug.Log("这个故事没有音视频？");
                break;
            case BookReader.TargetAction.ActionType.audio:
                break;
            case BookReader.TargetAction.ActionType.audio_all_local:
                if (CheckActionLocalAudio(tar, path, ta))
                {
                    UnityEngine.Object.FindObjectOfType<AudioPlayerControllerCreator>().GetComponent<AudioPlayerController>().PlayAudioList(path, ta, true);
                }
                break;
            case BookReader.TargetAction.ActionType.audio_all_network:
                UnityEngine.Object.FindObjectOfType<AudioPlayerControllerCreator>().GetComponent<AudioPlayerController>().PlayAudioList(path, ta);
                break;
            case BookReader.TargetAction.ActionType.video:
                break;
        }
    }

    IDisposable _playAudioWhenDownloaded = null;

    MyAudioClip _tipsAudioDownloading;
    /// <summary>
    /// Returns true only when every detail has a valid time range and its file exists under path.
    /// On the first missing file, it queues the whole resource for download, optionally plays a
    /// downloading tip, and starts a 500 ms poll that plays the list once the files exist. It then
    /// returns false right away.
    /// </summary>
    bool CheckActionLocalAudio(TargetAbstractBehaviour tar, string path, BookReader.TargetAction action, bool playAudioTips = true)
    {
        foreach (var detail in action.Details)
        {
            // A -1 start or end makes the whole list unplayable, and no download is attempted.
            if (detail.Start == -1 || detail.End == -1)
            {
                Debug.Log("时间段错误");
                return false;
            }
            string p = System.IO.Path.Combine(path, detail.Path);
            if (!System.IO.File.Exists(p))
            {
                Debug.Log("音频未下载");
                DownloadUnit du = new BookCheckResDownloadUnit(_resources.BookName + " " + _resources.Name, _resources, true);
                DownloadManager.Instance.AddToDownloadList(du, playAudioTips);
                if (_playAudioWhenDownloaded != null)
                {
                    _playAudioWhenDownloaded.Dispose();
                }
                // Disposing first keeps one poll at a time. While a file is still missing, the
                // nested check inside the poll queues the download again and replaces this
                // subscription with a new one. Polling therefore continues until the files exist
                // or the page is gone.
                _playAudioWhenDownloaded = Observable.Interval(TimeSpan.FromMilliseconds(500))
                    .Subscribe(_ =>
                    {
                        // Stops waiting once the page leaves view or another page is found; the
                        // cover, read as its book loads, waits until a page is found.
                        if (_trackingTarget != tar && (_trackingTarget != null || tar != _coverTarget))
                        {
                            _playAudioWhenDownloaded.Dispose();
                            return;
                        }
                        // Passing false keeps the nested check from repeating the downloading tip.
                        if (CheckActionLocalAudio(tar, path, action, false))
                        {
                            _playAudioWhenDownloaded.Dispose();
                            UnityEngine.Object.FindObjectOfType<AudioPlayerControllerCreator>().GetComponent<AudioPlayerController>().PlayAudioList(path, action, true);
                        }
                    });
                if (playAudioTips)
                {
                    if (_tipsAudioDownloading == null)
                    {
                        _tipsAudioDownloading = new MyAudioClip("audio/tips_audio_downloading.mp3");
                    }
                    UnityEngine.Object.FindObjectOfType<AudioPlayerControllerCreator>().GetComponent<AudioPlayerController>().PlayAudioClip(_tipsAudioDownloading);
                }
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Ends the loader and any audio-wait poll. Tracking and bound targets are left as they are.
    /// </summary>
    public void Dispose()
    {
        if (progressiveLoadDisposable != null)
        {
			progressiveLoadDisposable.Dispose();
        }
        if(_playAudioWhenDownloaded!=null)
        {
            _playAudioWhenDownloaded.Dispose();
        }
    }
}
