/*
 * Recognises book covers: once its tracker is set, it loads the cover pack's targets into it
 * (waiting for the pack to be downloaded if it isn't yet) and tracks them, and reports each cover
 * found. While a page of a book is recognised, cover tracking pauses; it resumes after the
 * re-track time once no page is in view.
 */
using System;
using System.IO;
using BookReader.POJO;
using EasyAR;
using UniRx;
using UnityEngine;

public class CoverController : MonoBehaviour
{
    public event Action<TargetAbstractBehaviour, TargetPOJO.TargetInfo> OnTargetFound;

    private ImageTrackerBaseBehaviour _tracker;
    private IDisposable _waitForPack;
    private IDisposable _reTrack;
    private bool _loaded;

    public ImageTrackerBaseBehaviour Tracker
    {
        get { return _tracker; }
        set
        {
            _tracker = value;
            LoadWhenReady();
        }
    }

    private void LoadWhenReady()
    {
        if (_waitForPack != null)
        {
            _waitForPack.Dispose();
        }
        _waitForPack = Observable.Interval(TimeSpan.FromSeconds(1)).StartWith(0)
            .Select(_ => RecognitionResources.Get(ResourcesHelper.GetLocalCoverResInfo()))
            .Where(res => res != null && res.IsRelateReady() && res.IsImageReady())
            .First()
            .Subscribe(LoadCovers, e => Debug.LogWarning(e))
            .AddTo(this);
    }

    private void LoadCovers(RecognitionResources res)
    {
        if (_loaded || _tracker == null)
        {
            return;
        }
        _loaded = true;
        TargetPOJO targets = JsonUtility.FromJson<TargetPOJO>(File.ReadAllText(res.RelateInfoPath));
        Debug.Log("封面识别图：" + targets.images.Count);
        foreach (TargetPOJO.TargetInfo info in targets.images)
        {
            GameObject o = new GameObject(info.name);
            o.transform.SetParent(_tracker.transform);
            ImageTargetBehaviour target = o.AddComponent<ImageTargetBehaviour>();
            target.Name = info.name;
            target.Path = Path.Combine(res.Path, info.image);
            target.Storage = StorageType.Absolute;
            TargetPOJO.TargetInfo found = info;
            target.TargetFound += tar =>
            {
                if (OnTargetFound != null)
                {
                    OnTargetFound(tar, found);
                }
            };
            target.Bind(_tracker);
        }
        _tracker.StartTrack();
    }

    /// <summary>
    /// RECOGNITION pauses cover tracking at once; UNFOUND resumes it after DebugSetting.CoverReTrackTimeout seconds.
    /// </summary>
    public void CoverReTrackAt(READ_STATE state)
    {
        if (_reTrack != null)
        {
            _reTrack.Dispose();
            _reTrack = null;
        }
        if (_tracker == null || !_loaded)
        {
            return;
        }
        if (state == READ_STATE.RECOGNITION)
        {
            _tracker.StopTrack();
        }
        else
        {
            _reTrack = Observable.Timer(TimeSpan.FromSeconds(DebugSetting.CoverReTrackTimeout))
                .Subscribe(_ => _tracker.StartTrack())
                .AddTo(this);
        }
    }
}
