/*
 * One book in the reading scene: its page targets on a tracker of its own (on the book's
 * GameObject), loaded through a ResController once the book's pictures are downloaded, and tracked
 * once they are all in.
 */
using System;
using EasyAR;
using UniRx;
using UnityEngine;

public class BookController
{
    private readonly ImageTrackerBehaviour _tracker;
    private ResController _resController;
    private IDisposable _waitForImages;
    private IDisposable _trackWhenLoaded;

    public string BookID { get; private set; }

    /// <summary>
    /// True once the pages have been handed to the tracker.
    /// </summary>
    public bool ImageLoaded { get; private set; }

    public BookController(string bookID, GameObject go)
    {
        BookID = bookID;
        _tracker = go.AddComponent<ImageTrackerBehaviour>();
        _tracker.Mode = ImageTrackerBaseBehaviour.ImageTrackerMode.localization;
        _tracker.SimultaneousNum = 1;
    }

    private RecognitionResources Resources
    {
        get { return RecognitionResources.Get(ResourcesHelper.GetLocalResInfo(BookID, "0")); }
    }

    /// <summary>
    /// Loads the pages now when their pictures are ready, else as soon as the download brings them.
    /// </summary>
    public void LoadContent(bool imageReady)
    {
        Dispose();
        if (imageReady)
        {
            Load();
            return;
        }
        _waitForImages = Observable.Interval(TimeSpan.FromSeconds(1))
            .Select(_ => Resources)
            .Where(res => res != null && res.IsRelateReady() && res.IsImageReady())
            .First()
            .Subscribe(_ => Load(), e => Debug.LogWarning(e));
    }

    private void Load()
    {
        if (_resController == null)
        {
            _resController = new ResController(Resources, _tracker);
        }
        _resController.LoadContent();
        ImageLoaded = true;
        // ResController starts tracking by itself only after a full batch; a shorter book starts
        // here once all its pages are in.
        _trackWhenLoaded = Observable.EveryUpdate()
            .Where(_ => _resController.LoadFinished)
            .First()
            .Subscribe(_ => _resController.StartTrack());
    }

    public void StopBookTrack()
    {
        Dispose();
        if (_resController != null)
        {
            _resController.StopTrack();
        }
    }

    public void Unload()
    {
        StopBookTrack();
        if (_resController != null)
        {
            _resController.StopLoad();
            _resController.Unload();
        }
        ImageLoaded = false;
    }

    /// <summary>
    /// Stops the waits; the book stays loaded.
    /// </summary>
    public void Dispose()
    {
        if (_waitForImages != null)
        {
            _waitForImages.Dispose();
            _waitForImages = null;
        }
        if (_trackWhenLoaded != null)
        {
            _trackWhenLoaded.Dispose();
            _trackWhenLoaded = null;
        }
        if (_resController != null)
        {
            _resController.Dispose();
        }
    }
}
