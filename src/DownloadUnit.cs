/*
 * Describes a resumable download task and implements it for the recognition resources of one book.
 * Download builds a UniRx pipeline. First the four description files are fetched together on the
 * main thread. On a thread pool they are then written to disk, local images and audio are hashed
 * against the listed versions, and only missing or changed files are fetched one at a time through
 * DownloadWorker. The progress counters and the shared version record are updated along the way,
 * and the final DownloadState is set back on the main thread. StopDownload, called directly or by
 * cancelling the subscription, stops the current worker and makes the loop report a pause.
 */
using System;
using APIFunctionModel;
using UnityEngine;
using UniRx;
using System.IO;
using System.Collections.Generic;


/// <summary>
/// Base for download tasks: the serializable fields hold a task's identity, target path and state,
/// and subclasses supply the download itself along with Equals, the validity check and Reset.
/// </summary>
[System.Serializable]
public abstract class DownloadUnit
{
    protected string _taskID;
    protected string _taskName;
    protected int _downloadStateInt;//需要反序列化，用int值对应状态码，反序列化时在以此为基础转化为DownloadState枚举值

    protected string _savePath;
    protected float _progress;

    public abstract IObservable<int> Download();
    public abstract void StopDownload();
    public abstract bool Equals(DownloadUnit unit);
    public abstract bool CheckDownloadedValid();
    public abstract void Reset();

    public int priority = 1;


    protected DownloadUnit() { }  //suitable for serialize
    public DownloadUnit(string taskID, string taskName, string savePath = null)
    {
        _taskID = taskID;
        _taskName = taskName;
        // Only null selects the default path; an empty string is kept as given.
        _savePath = (savePath != null) ? savePath : DownloadManager.DefaultDownloadPath;
    }


    public string TaskID { get { return _taskID; } }
    public string TaskName { get { return _taskName; } }
    public DownloadState State { get { return (DownloadState)_downloadStateInt; } set { _downloadStateInt = (int)value; } }
    public string SavePath { get { return _savePath; } }
    /// <summary>
    /// BookCheckResDownloadUnit overrides this and computes progress from its file counters, never
    /// reading _progress.
    /// </summary>
    public virtual float Progress { get { return _progress; } }

}

/// <summary>
/// 一本书（一个桥图）的识别资源
/// </summary>
[Serializable]
public class BookCheckResDownloadUnit : DownloadUnit
{
    /// <summary>
    /// 注意，每一种resPath都无一例外的对应着一个Path，详见ResourcesHelper.GetLocalResInfo
    /// </summary>
    string _resPath;    //用于存放桥图及ar资源
    #region links

    string _imageInfoLink;//后台存放的info
    string _imageInfoPath;
    string _audioInfoLink;
    string _audioInfoPath;
    string _relateInfoLink;
    string _relateInfoPath;
    string _contentInfoLink;
    string _contentInfoPath;
    string _version; //json的版本
    /// <summary>
    /// One object shared by Download and both download loops; each stage changes some of its fields
    /// and rewrites the whole record to _versionPath.
    /// </summary>
    ResVersion _resVersion; //对应某一服务器的json
    string _versionPath;
    /// <summary>
    /// Start a run at the number of files already valid on disk and grow by one per fetched file;
    /// Progress reads them.
    /// </summary>
    int _downloadedImageCount = 0;
    int _downloadedAudioCount = 0;
    /// <summary>
    /// -1 means the description has not been parsed yet; Download sets the real count once the list
    /// is read.
    /// </summary>
    int _imageCount = -1;
    int _audioCount = -1;
    /// <summary>
    /// Share of Progress given to images; audio gets the rest.
    /// </summary>
    float _imagePercent = 0.5f;
    /// <summary>
    /// Set by StopDownload and checked after each file; Download clears it when called.
    /// </summary>
    bool _stopFlag = false;
    /// <summary>
    /// A worker exists only while a download runs, so it is never serialized.
    /// </summary>
    [NonSerialized]
    DownloadWorker _currentWorker; //当前用于下载的worker
    #endregion

    public bool imageFirst = true;

    /// <summary>
    /// The task ID is the resource identity, and the save path is that identity plus .zip in the
    /// temporary download folder; the link and path strings are taken from rr once, here.
    /// </summary>
    public BookCheckResDownloadUnit(string taskName, RecognitionResources rr, bool imageFirst = true)
        : base(rr.Identity, taskName, Path.Combine(DownloadManager.DefaultDownloadTempPath, rr.Identity) + ".zip")
    {
        _resPath = rr.Path;

        _relateInfoLink = rr.RelateInfoLink;
        _relateInfoPath = rr.RelateInfoPath;
        _imageInfoLink = rr.ImageInfoLink;
        _imageInfoPath = rr.ImageInfoPath;
        _audioInfoLink = rr.AudioInfoLink;
        _audioInfoPath = rr.AudioInfoPath;
        _contentInfoLink = rr.ContentInfoLink;
        _contentInfoPath = rr.ContentInfoPath;

        _versionPath = rr.CurrentResVersionPath;
        _version = rr.ResInfoVersion;
        _resVersion = rr.CurrentResVersion;

        this.imageFirst = imageFirst;
    }

    /// <summary>
    /// Parameterless constructor used by deserialization and by Copy.
    /// </summary>
    BookCheckResDownloadUnit() { }

    #region property

    public string ResPath
    {
        get { return _resPath; }
    }

    public string ImageInfoLink
    {
        get { return _imageInfoLink; }
    }

    public string AudioInfoLink
    {
        get { return _audioInfoLink; }
    }
    /// <summary>
    /// Weighted sum of image and audio completion. With 10 images of which 4 are done and audio not
    /// yet counted (-1), the result is 0.5 × 0.4 + 0.5 × 0 = 0.2. An empty list counts as complete,
    /// so a book with no audio gets the full 0.5 for audio.
    /// </summary>
    public override float Progress
    {
        get
        {
            float imageP = 0;
            if (_imageCount == 0)  //没有图片
            {
                imageP = 1;
            }
            else if (_imageCount != 0)
            {
                imageP = (_downloadedImageCount * 1.0f / _imageCount);
            }
            float audioP = 0;
            if (_audioCount == 0)  //没有audio
            {
                audioP = 1;
            }
            else if (_audioCount != -1)
            {
                audioP = (_downloadedAudioCount * 1.0f / _audioCount);
            }
            return _imagePercent * imageP + audioP * (1 - _imagePercent);
        }
    }

    public string ImageInfoPath
    {
        get { return _imageInfoPath; }
    }

    public string AudioInfoPath
    {
        get { return _audioInfoPath; }
    }

    public string RelateInfoLink
    {
        get { return _relateInfoLink; }
    }

    public string RelateInfoPath
    {
        get { return _relateInfoPath; }
    }

    public string ContentInfoLink
    {
        get { return _contentInfoLink; }
    }

    public string ContentInfoPath
    {
        get { return _contentInfoPath; }
    }
    public string Version
    {
        get { return _version; }
    }
    public string VersionPath
    {
        get { return _versionPath; }
    }
    #endregion

    /// <summary>
    /// The copy gets the same identity, links, paths, version data, state and order; counters, stop
    /// flag, worker and priority are not copied, so it starts from the field defaults (counts -1,
    /// nothing downloaded).
    /// </summary>
    public BookCheckResDownloadUnit Copy()
    {
        return new BookCheckResDownloadUnit()
        {
            _taskID = this._taskID,  //可以复制除GUID外的所有信息
            _taskName = this._taskName,
            _savePath = this._savePath,
            _downloadStateInt = this._downloadStateInt,

            _resPath = this._resPath,
            _relateInfoLink = this._relateInfoLink,
            _relateInfoPath = this._relateInfoPath,
            _imageInfoLink = this._imageInfoLink,
            _imageInfoPath = this._imageInfoPath,
            _audioInfoLink = this._audioInfoLink,
            _audioInfoPath = this._audioInfoPath,
            _contentInfoLink = this._contentInfoLink,
            _contentInfoPath = this._contentInfoPath,
            _versionPath = this._versionPath,
            _version = this._version,
            _resVersion = this._resVersion,
            imageFirst = this.imageFirst
        };
    }

    public override IObservable<int> Download()
    {
        // State becomes Downloading and the stop flag clears when this method is called, not when
        // the result is subscribed; each subscription repeats the whole run and emits one result
        // code (1 finished, 0 failed, -1 paused).
        State = DownloadState.Downloading;
        _stopFlag = false;
        // Zip waits for all four responses and emits them as one list in this argument order,
        // which the indexes below rely on; if any request fails the pipeline errors before
        // anything is written.
        return Observable.Zip(
             ObservableWWW.Get(_relateInfoLink),  //即使该请求发送多次，也不会因为一次图片计数错误（json版本更新）而使所有图片上传，上传json的验证信息是在DownloadState中进行的，如果下载时发生了错误，则UploadState不会为Finished，此时再开始下载，不会影响已经检测为通过的图片和音频
            ObservableWWW.Get(_imageInfoLink),
            ObservableWWW.Get(_audioInfoLink),
             ObservableWWW.Get(_contentInfoLink))
            .SubscribeOnMainThread()
            .ObserveOn(Scheduler.ThreadPool)
            .Do((list) =>
            {

                // From here to ObserveOnMainThread everything runs on a thread-pool thread, so the
                // blocking worker downloads and file hashing do not hold the main thread.
                if (!Directory.Exists(_resPath))
                {
                    Directory.CreateDirectory(_resPath);
                }
                File.WriteAllText(_relateInfoPath, list[0]);
                File.WriteAllText(_imageInfoPath, list[1]);
                File.WriteAllText(_audioInfoPath, list[2]);
                File.WriteAllText(_contentInfoPath, list[3]);

                // Target and content versions are recorded as soon as the descriptions are saved,
                // but imageVersion and audioVersion are set only after their whole list succeeds,
                // so an interrupted run leaves those two at their old values.
                _resVersion.targetVersion = _version;  //写入资源版本json
                _resVersion.contentVersion = _version;  //写入资源版本json
                File.WriteAllText(_versionPath, JsonUtility.ToJson(_resVersion));
                Debug.Log("4个json文件下载完成");
            })
            .Select((list) =>
            {

                // A file is needed when it is missing or its hash differs from the listed version;
                // the same version is appended as ?v= to the download URL.
                List<ImageInfo.Part> imageList = JsonUtility.FromJson<ImageInfo>(list[1]).data;
                _imageCount = imageList.Count;
                List<ImageInfo.Part> neededImages = new List<ImageInfo.Part>();
                foreach (ImageInfo.Part part in imageList)
                {
                    string path = GetResFilePath(part.name);
                    if (File.Exists(path))
                    {
                        string hash = Util.getFileHash(path);
                        // The delete is required because the worker renames its finished temp file
                        // onto this path, and File.Move throws when the target already exists.
                        if (part.version != hash)
                        {
                            File.Delete(path); //删除并重新下载，会利用服务器上已存在的图片，服务器每次生成新的识别资源压缩包时需重新整理服务器上的图片
                            neededImages.Add(part);
                        }
                    }
                    else
                    {
                        neededImages.Add(part);
                    }
                }
                Debug.Log("需更新图片：" + neededImages.Count);
                // Valid files count as downloaded. With 20 images of which 3 are needed, the
                // counter starts at 17, so the image share of Progress resumes from 17/20.
                _downloadedImageCount = imageList.Count - neededImages.Count;

                // Audio is checked the same way, in the same resource folder.
                List<AudioInfo.Part> audioList = JsonUtility.FromJson<AudioInfo>(list[2]).data;
                _audioCount = audioList.Count;
                List<AudioInfo.Part> neededAudios = new List<AudioInfo.Part>();
                foreach (AudioInfo.Part part in audioList)
                {
                    string path = GetResFilePath(part.name);
                    if (File.Exists(path))
                    {
                        string hash = Util.getFileHash(path);
                        if (part.version != hash)
                        {
                            File.Delete(path); //删除并重新下载，会利用服务器上已存在的图片，服务器每次生成新的识别资源压缩包时需重新整理服务器上的图片
                            neededAudios.Add(part);
                        }
                    }
                    else
                    {
                        neededAudios.Add(part);
                    }
                }
                Debug.Log("需更新音频：" + neededAudios.Count);
                _downloadedAudioCount = audioList.Count - neededAudios.Count;
                return new Tuple<List<ImageInfo.Part>, List<AudioInfo.Part>>(neededImages, neededAudios);
            })
            .Select((tuple) =>
            {
                // The lists run in the chosen order; if the first list fails or pauses, its code
                // is returned at once and the second list is never started.
                if (imageFirst)
                {
                    int r = DownloadImage(tuple.Item1);
                    if (r != DownloadWorker.Finished)
                        return r;
                    return DownloadAudio(tuple.Item2);
                }
                else
                {
                    int r = DownloadAudio(tuple.Item2);
                    if (r != DownloadWorker.Finished)
                        return r;
                    return DownloadImage(tuple.Item1);
                }
            })
            .Do((state) =>
            {
                // Only a fully finished run clears unused resources. The first two dash-separated
                // parts of the task ID select the local resource record, and a task ID without a
                // dash skips the cleanup.
                if (state == DownloadWorker.Finished)
                {
                    string[] strs = TaskID.Split('-');  // taskid由resinfoIdentity与deviceGUID拼接
                    if (strs.Length >= 2)
                    {
                        RecognitionResources rr = RecognitionResources.Get(ResourcesHelper.GetLocalResInfo(strs[0], strs[1]));
                        if (rr != null)
                            rr.ClearUselessResources();
                    }
                }
            })
            .ObserveOnMainThread()
            .DoOnCancel(() =>
            {
                // Disposing the subscription lands here: the running worker is stopped and the
                // task is marked Paused.
                StopDownload();
                State = DownloadState.Paused;
                Debug.Log("任务：" + TaskName + "已暂停(cancel)");
            })
            .DoOnError((e) =>
            {
                // Any exception in the pipeline ends as Failed, including a failed description
                // request, a rejected file name or a failed write.
                Debug.LogWarning("下载出错：" + e);
                State = DownloadState.Failed;
            })
            .Do((state) =>
            {
                Debug.Log("unit 结束");
                // Maps the result codes to DownloadState; any value other than these three is
                // treated as a failure.
                if (state == DownloadWorker.Finished)
                {
                    Debug.Log("任务：" + TaskName + "已完成");
                    State = DownloadState.Finished;
                }
                else if (state == DownloadWorker.Paused)
                {
                    State = DownloadState.Paused;
                    Debug.Log("任务：" + TaskName + "已暂停");

                }
                else if (state == DownloadWorker.Failed)
                {
                    State = DownloadState.Failed;
                    Debug.Log("任务：" + TaskName + "失败");
                }
                else
                {
                    Debug.Log("任务：" + TaskName + "失败");
                    State = DownloadState.Failed;
                }
            });
    }

    /// <summary>
    /// Fetches each needed image in turn, blocking on the worker, and counts each one when it
    /// completes. A worker error returns Failed; a stop seen after a file returns Paused and keeps
    /// the finished files. Only a loop that runs to the end writes imageVersion to the version
    /// file, and an empty list writes it at once.
    /// </summary>
    private int DownloadImage(List<ImageInfo.Part> imageList)
    {
        int r = DownloadWorker.Finished;
        foreach (ImageInfo.Part part in imageList)
        {
            var path = GetResFilePath(part.name);
            // With total set, the worker writes to a .downloading file and renames it only when
            // complete. It keeps its default last length, so a leftover partial file that is not
            // empty is always restarted from zero rather than resumed.
            _currentWorker = new DownloadWorker(part.link + "?v=" + part.version, path, true); //不知道图片大小，暂时无法获取大小
            int workResult = _currentWorker.Work();
            // A stopped worker returns WorkPaused, which reaches the stop-flag check. A stop
            // arriving just after a file completes also reports Paused; that file is found valid
            // by hash on the next run.
            if (workResult == DownloadWorker.WorkFailed)   //发生了错误时，图片并不会全部下载
                return DownloadWorker.Failed;
            else if (_stopFlag)//DownloadWorker.Stop
                return DownloadWorker.Paused;

            _downloadedImageCount++;
        }

        if (r == DownloadWorker.Finished)
        {
            _resVersion.imageVersion = _version;
            File.WriteAllText(_versionPath, JsonUtility.ToJson(_resVersion));
            Debug.Log("images 下载完成");
        }
        return r;
    }

    /// <summary>
    /// Same steps as DownloadImage for the audio list, finishing by recording audioVersion.
    /// </summary>
    private int DownloadAudio(List<AudioInfo.Part> audioList)
    {
        int r = DownloadWorker.Finished;
        foreach (AudioInfo.Part part in audioList)
        {
            var path = GetResFilePath(part.name);
            _currentWorker = new DownloadWorker(part.link + "?v=" + part.version, path, true); //不知道图片大小，暂时无法获取大小
            int workResult = _currentWorker.Work();
            if (workResult == DownloadWorker.WorkFailed)   //发生了错误时，图片并不会全部下载
                return DownloadWorker.Failed;
            else if (_stopFlag)//DownloadWorker.Stop
                return DownloadWorker.Paused;
            _downloadedAudioCount++;
        }

        if (r == DownloadWorker.Finished)
        {
            _resVersion.audioVersion = _version;
            File.WriteAllText(_versionPath, JsonUtility.ToJson(_resVersion));
            Debug.Log("audios 下载完成");
        }

        return r;
    }

    /// <summary>
    /// Resolves a listed name inside the resource folder and throws for a name that escapes it,
    /// such as ../x or an absolute path, which Path.Combine returns unchanged. The trailing
    /// separator rejects sibling folders: with folder /data/res, the path /data/res2/a.png does not
    /// start with /data/res/.
    /// </summary>
    private string GetResFilePath(string name)
    {
        string path = Path.Combine(_resPath, name);
        string basePath = Path.GetFullPath(_resPath);
        string prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
        if (!Path.GetFullPath(path).StartsWith(prefix, StringComparison.Ordinal))
            throw new IOException("Resource file name outside resource folder: " + name);
        return path;
    }

    /// <summary>
    /// The worker checks its flag between 1 KB reads, so the current file stops soon; the unit flag
    /// makes the loop return Paused once that worker returns.
    /// </summary>
    public override void StopDownload()
    {
        if (_currentWorker != null)
        {
            _currentWorker.Stop();
        }
        this._stopFlag = true;
    }

    /// <summary>
    /// Units match when type, task ID, resource folder, every info link and path, version, version
    /// path and image order agree; save path, state, _resVersion and priority are not compared.
    /// </summary>
    public override bool Equals(DownloadUnit unit)
    {
        if (unit == null || GetType() != unit.GetType())
            return false;
        var _unit = unit as BookCheckResDownloadUnit;
        return TaskID == unit.TaskID && _resPath == _unit.ResPath
            && _imageInfoLink == _unit.ImageInfoLink && _imageInfoPath == _unit.ImageInfoPath
            && _relateInfoLink == _unit.RelateInfoLink && _relateInfoPath == _unit.RelateInfoPath
            && _audioInfoLink == _unit.AudioInfoLink && _contentInfoLink == _unit.ContentInfoLink && _contentInfoPath == _unit.ContentInfoPath
            && _audioInfoPath == _unit.AudioInfoPath && _version == _unit.Version && _versionPath == _unit.VersionPath
            && imageFirst == _unit.imageFirst;
    }

    /// <summary>
    /// Checks only that the four description files exist; images, audio and the version file are
    /// not checked.
    /// </summary>
    public override bool CheckDownloadedValid()
    {
        return File.Exists(_imageInfoPath) && File.Exists(_audioInfoPath) && File.Exists(_relateInfoPath) && File.Exists(_contentInfoPath);
    }

    /// <summary>
    /// Returns the task to Waiting. _progress is cleared, but this class's Progress reads the file
    /// counters, which keep their values until the next Download recomputes them.
    /// </summary>
    public override void Reset()
    {
        this.State = DownloadState.Waiting;
        this._progress = 0;
    }
}
