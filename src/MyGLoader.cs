/*
 * Routes external image URLs for a FairyGUI loader through an on-device cache. Local file-scheme
 * URLs are read on the thread pool and decoded on the main thread. For http URLs the loader uses a
 * thumbnail file for its current width if one exists, otherwise builds one from a cached original,
 * otherwise queues a download. One static queue starts at most one download every 10 frames; the
 * download shows the image and then saves original and thumbnail bytes. All loaders share a
 * JSON-lines index and per-file ".t" last-use stamps, and successful loads step a persisted cursor
 * that deletes entries older than three days.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using FairyGUI;

internal class MyGLoader : GLoader
{
    /// <summary>
    /// Result of one download: the URL, its raw bytes and thumbnail bytes. The thumbnail is the raw
    /// bytes when the image is no wider than the loader, otherwise a JPG of the shrunk texture.
    /// </summary>
    private class LoadFromWWW_TempData
    {
        public byte[] wwwsrc;
        public byte[] thumb;
        public string url;
    }

    /// <summary>
    /// Queue entry pairing a cold download observable with its loader. A Queue cannot drop items
    /// from the middle, so a superseded job is flagged through isDisable and skipped when dequeued.
    /// </summary>
    private class LoadFromWWW_QueneWork
    {
        public IObservable<LoadFromWWW_TempData> observable;
        public bool isDisable = false;
        public MyGLoader myGLoader;
        public LoadFromWWW_QueneWork(IObservable<LoadFromWWW_TempData> _observable, MyGLoader _myGloader)
        {
            observable = _observable;
            myGLoader = _myGloader;
        }
    }
/// <summary>
/// Cache folder under DATA_PATH/img/Cache, set by the first constructor and shared by every loader.
/// </summary>
public static string ImgCachePath;

    /// <summary>
    /// This loader's active load subscription. Disposing it stops a pending local read or cancels a
    /// running download coroutine through its cancellation token.
    /// </summary>
    private IDisposable CurDisposable = null;

    /// <summary>
    /// Index keyed by cache file name, holding both plain hash names and "hash_width" thumbnail
    /// names; read from CacheDataPath once per process.
    /// </summary>
    private static Dictionary<string, FileCacheData> MyCacheList;
    private static string CacheDataPath;

    private static Dictionary<string, WeakReference> MemoryCacheTextureList = new Dictionary<string, WeakReference>();
    private static LinkedList<string> MemoryCacheTextureUsed = new LinkedList<string>();
    /// <summary>
    /// Index position that CheckAndRemoveCache inspects next, stored in PlayerPrefs so the sweep
    /// resumes after a restart.
    /// </summary>
    private static int _Corsor;

    private const bool USE_MEMORECACHE = false;


    /// <summary>
    /// The job this loader last enqueued, kept so a newer load, Cancel or Dispose can flag it as
    /// skipped.
    /// </summary>
    private MyGLoader.LoadFromWWW_QueneWork curSelfQueenWork;

    private static Queue<MyGLoader.LoadFromWWW_QueneWork> LoadFromWWWQueue;

    /// <summary>
    /// Static setup runs lazily. Each static is guarded by a null check, so only the first loader
    /// builds the cache folder path, the index and the download queue.
    /// </summary>
    public MyGLoader()
    {

        if (ImgCachePath == null)
            ImgCachePath = Path.Combine(Path.Combine(AppConfig.DATA_PATH, "img"), "Cache");
        if (!Directory.Exists(ImgCachePath))
        {
            Directory.CreateDirectory(ImgCachePath);
        }

        if (MyCacheList == null)
        {
            _Corsor = PlayerPrefs.GetInt("MyGloader._Corsor", 0);
            MyCacheList = new Dictionary<string, FileCacheData>();
            CacheDataPath = Path.Combine(ImgCachePath, "cacheData");

            if (File.Exists(CacheDataPath))//加载缓存数据
            {
                StreamReader sr = new FileInfo(CacheDataPath).OpenText();
                string s;
                while ((s = sr.ReadLine()) != null)
                {
                    // Index lines are unique by save_name because AddToCacheList appends only
                    // unseen keys; Dictionary.Add would throw on a repeat. Null parse results are
                    // skipped, and so is a line that an interrupted write cut short.
                    FileCacheData data = null;
                    try { data = JsonUtility.FromJson<FileCacheData>(s); } catch (ArgumentException) { }
                    if (data != null)
                    {
                        MyCacheList.Add(data.save_name, data);
                    }
                }
                sr.Close();
                sr.Dispose();
            }
        }

        if (LoadFromWWWQueue == null)
        {
            initLoadFromWWWQueue();
        }
    }//END

    private void AddToMemoryCacheTextureList(string name, Texture texture)
    {
    }
    //轮流检测一个缓存，超过3天未使用则移除
    private void CheckAndRemoveCache() {

        // Each call advances the cursor by one and examines the entry at that position in
        // dictionary enumeration order. Example with 5 entries: cursor 2 becomes 3 and the fourth
        // entry is examined; a cursor of 5 or more resets to 0 and the first entry is examined.
        if (_Corsor >= MyCacheList.Count)
        {
            _Corsor = 0;
        }
        else
        {
            ++_Corsor;
            PlayerPrefs.SetInt("MyGloader._Corsor", _Corsor);
        }
        

        int index = 0;

        string removeFileKey = null;
        foreach (KeyValuePair<string, FileCacheData> item in MyCacheList)
        {
            if (index == _Corsor)
            {
                string stampPath = Path.Combine(ImgCachePath, item.Key + ".t");
                if (File.Exists(stampPath))
                {
                    string tempStr = File.ReadAllText(stampPath);
                    // The .t file holds a Windows file time written by UpdateCacheList.
                    // TimeSpan.Days counts whole days, so an age of 3 days 23 hours gives 3 and
                    // the entry is kept; at 4 days it is deleted.
                    if ((DateTime.Now - DateTime.FromFileTime(Int64.Parse(tempStr))).Days > 3)
                    {
                        removeFileKey = item.Key;
                        File.Delete(Path.Combine(ImgCachePath, item.Key + ".t"));
                        File.Delete(Path.Combine(ImgCachePath, item.Key));

                        Debug.Log("删除文件" + item.Key);
                    }
                }
                else
                {
                    // An entry with no .t stamp leaves the index, but its image file is not
                    // deleted here.
                    removeFileKey = item.Key;
                }

                break;
            }
            ++index;
        }

        if (removeFileKey != null)
        {
            // After a removal the whole index file is rewritten from the dictionary, one JSON line
            // per entry; additions only append.
            MyCacheList.Remove(removeFileKey);

            StringBuilder myStringBuild = new StringBuilder();
            foreach (KeyValuePair<string, FileCacheData> item in MyCacheList)
            {
                myStringBuild.Append(JsonUtility.ToJson(item.Value) + "\n");
            }

            StreamWriter _w = new StreamWriter(CacheDataPath, false);
            _w.Write(myStringBuild);
            _w.Close();
            _w.Dispose();

        }

    }//END

    private void UpdateCacheList(string file_name)
    {
        // Writes a last-use stamp as "<name>.t" holding the current file time. It writes only if
        // the cached file exists, so a deleted image gets no stamp.
        if (File.Exists(Path.Combine(ImgCachePath, file_name)))
        {
            StreamWriter w;
            w = new StreamWriter(Path.Combine(ImgCachePath, file_name + ".t"), false);
            w.WriteLine(DateTime.Now.ToFileTime());
            w.Close();
            w.Dispose();
        }

    }

    private void AddToCacheList(string url, string file_name)
    {
        // Registers a cache file name in the index. A known name only gets a fresh .t stamp; a new
        // name is added to the dictionary, appended to the index file as one JSON line and stamped
        // too, so the sweep finds its age and deletes the file rather than only its entry.
        FileCacheData _item = new FileCacheData();
        _item.save_name = file_name;
        _item.time = DateTime.Now.ToFileTime() + string.Empty;

        if (MyCacheList.ContainsKey(file_name))
        {
            Debug.Log("该条目已经下载过了，只需要更新即可，不用再写入文件");
            UpdateCacheList(file_name);
            return;
        }

        Debug.Log("新下载的图片，写入文件");
        MyCacheList.Add(file_name, _item);

        StreamWriter _w = new FileInfo(CacheDataPath).AppendText();
        _w.WriteLine(JsonUtility.ToJson(_item));
        _w.Close();
        _w.Dispose();
        UpdateCacheList(file_name);
    }//END

    protected override void LoadExternal()
    {
        string url = this.url;
        // Whatever route the new URL takes, a download still queued for an earlier one is skipped.
        if (curSelfQueenWork != null)
            curSelfQueenWork.isDisable = true;



        //检测是否是本地图片
        //file://xxxx/v1464600473922interior/file_example_JPG_1MB.jpg
        if (url.StartsWith(FileUtil.GetLocalFileScheme()))
        {
            // Local route: any earlier subscription is disposed first, so a late result from a
            // previous URL cannot replace this one.
            if (CurDisposable != null)
            {
                CurDisposable.Dispose();
                CurDisposable = null;
            }

            // The file is read on the thread pool and decoded on the main thread, because Unity
            // textures must be created there. A successful load also runs one cache-sweep step.
            string filepath = url.Substring(FileUtil.GetLocalFileScheme().Length);
            CurDisposable = Observable
                    .Create<byte[]>(o =>
                    {
                        try
                        {
                            FileStream f = new FileStream(filepath, FileMode.Open, FileAccess.Read);
                            f.Seek(0, SeekOrigin.Begin);
                            byte[] data = new byte[f.Length];
                            f.Read(data, 0, data.Length);
                            f.Close();
                            f.Dispose();
                            f = null;
                            o.OnNext(data);
                        }
                        catch (Exception e)
                        {
                            o.OnError(e);
                        }
                        o.OnCompleted();
                        return Disposable.Empty;
                    })
                    .SubscribeOn(Scheduler.ThreadPool)
                    .ObserveOn(Scheduler.MainThread)
                    .Subscribe(bytes =>
                    {
                        Debug.Log("success");
                        // The 2x2 size is a placeholder; LoadImage resizes the texture to the
                        // decoded image.
                        Texture2D t = new Texture2D(2, 2);
                        t.LoadImage(bytes);
                        this.onExternalLoadSuccess(new NTexture(t));
                        this.complete();
                        CheckAndRemoveCache();

                    }, (Exception e) =>
                    {
                        Debug.Log("fail" + e);
                        this.onExternalLoadFailed();
                        this.url = null;
                    });

            return;
        }
        else
        if (!url.StartsWith("http"))
        {
            // URLs that are neither file-scheme nor http fall back to GLoader's own handling.
            base.LoadExternal();
            return;
        }



        if (CurDisposable != null)
        {
            CurDisposable.Dispose();
            CurDisposable = null;
        }

        //使用网络图片逻辑处理
        if (!File.Exists(Path.Combine(ImgCachePath, GetThumbFileName(url))))//没有缩略图存在
        {
            // Decision order: a thumbnail for the current width loads directly; otherwise a cached
            // original is shrunk; otherwise the image is downloaded. The "passage" indicator shows
            // during the two slower routes.
            if (!File.Exists(Path.Combine(ImgCachePath, GetImageFileName(url))))
            {
                SetPassage(true);

                Debug.Log(GetImageFileName(url) + "，不存在，从网上下载");
                LoadFromWWW(url);
            }
            else
            {
                Debug.Log(GetImageFileName(url) + "，不存在，从图源下载下载");
                SetPassage(true);
                LoadFromSource(url);
            }
        }
        else
        {
            Debug.Log(GetImageFileName(url) + "，直接加载缩略图");
            SetPassage(false);
            LoadFromLocal(url);
        }

    }//END

    private string GetThumbFileName(string url)
    {

        // The thumbnail name joins the URL's hash with the truncated width. Widths 200 and 200.7
        // share "hash_200", while width 300 gets its own file.
        return GetImageFileName(url) + "_" + (int)this.width;
    }
    public static string GetImageFileName(string url)
    {
        // The URL's MD5, so a later run finds the file under the same name.
        using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", string.Empty).ToLowerInvariant();
    }

    public void Cancel()
    {
        // Flags any queued job so the queue skips it, stops the running load, and clears the URL.
        if (curSelfQueenWork != null)
        {
            curSelfQueenWork.isDisable = true;
            curSelfQueenWork = null;
        }

        if (CurDisposable != null)
        {
            CurDisposable.Dispose();
            CurDisposable = null;
        }
        this.url = string.Empty;
    }

    private void initLoadFromWWWQueue()
    {
        // Every 10 Update frames the drain takes one job, discarding flagged jobs until it finds a
        // live one or the queue empties. The subscription is stored on the job's own loader, so
        // that loader's Cancel or next load stops it.
        if (LoadFromWWWQueue == null)
        {
            LoadFromWWWQueue = new Queue<LoadFromWWW_QueneWork>();

            Observable
                .IntervalFrame(10, FrameCountType.Update)
                .Subscribe(f =>
                {
                    if (LoadFromWWWQueue.Count > 0)
                    {
                        LoadFromWWW_QueneWork tempQueueWork = null;
                        do
                        {
                            //跳过已经被取消的任务
                            if (LoadFromWWWQueue.Count <= 0)
                            {
                                tempQueueWork = null;
                                break;
                            }
                            else
                            {
                                tempQueueWork = LoadFromWWWQueue.Dequeue();
                                if (tempQueueWork.isDisable == false)
                                {
                                    break;
                                }
                            }

                        }
                        while (true);

                        if (tempQueueWork != null)
                        {
                            tempQueueWork.myGLoader.CurDisposable = tempQueueWork.observable
                                .Subscribe(t =>
                                {
                                    // Here "this" is the loader that created the queue. The
                                    // helpers it calls use only static state, but the thumbnail
                                    // name needs the requesting loader's width, so it is built
                                    // through myGLoader.
                                    string file_name = tempQueueWork.myGLoader.GetThumbFileName(t.url);
                                    if (t.thumb != null)
                                    {
                                        this.SaveBytesToFile(t.thumb, Path.Combine(ImgCachePath, file_name));//WWW下载好图片数据
                                        this.AddToCacheList(t.url, file_name);
                                    }

                                    file_name = GetImageFileName(t.url);
                                    if (t.wwwsrc != null)
                                    {
                                        this.SaveBytesToFile(t.wwwsrc, Path.Combine(ImgCachePath, file_name));//WWW下载好图片数据

                                        this.AddToCacheList(t.url, file_name);
                                    }

                                }, e =>
                                {
                                    Debug.LogWarning(e);
                    //从Observable链接过来的
                    tempQueueWork.myGLoader.onExternalLoadFailed();
                                    tempQueueWork.myGLoader.url = null;
                                });
                        }
                    }
                }, e => {
                    Debug.LogError(e);
                });


        }
    }
    private void LoadFromWWW(string url)
    {
        // Cold observable: nothing is downloaded until the queue subscribes. ObserveOn(MainThread)
        // delivers the result, and so the file writes and the shared index, on the main thread,
        // where the loader and the cache sweep touch them too.
        IObservable<LoadFromWWW_TempData> downloadObservable = Observable
        .FromCoroutine<LoadFromWWW_TempData>((observer, cancellationToken) => LoadFromWWW_Enumerator(url, observer, cancellationToken))
        .ObserveOn(Scheduler.MainThread);

        // At most one pending job per loader: any earlier one is flagged before the new one is
        // enqueued.
        if (curSelfQueenWork != null)
        {
            curSelfQueenWork.isDisable = true;
            curSelfQueenWork = null;
        }

        curSelfQueenWork = new LoadFromWWW_QueneWork(downloadObservable, this);
        LoadFromWWWQueue.Enqueue(curSelfQueenWork);
    }

    private IEnumerator LoadFromWWW_Enumerator(string tempUrl,IObserver<LoadFromWWW_TempData> observer, System.Threading.CancellationToken cancellationToken)
    {
        // Runs as a main-thread coroutine that polls once per frame until the request finishes or
        // the subscription is disposed.
        WWW www = new WWW(tempUrl);
        while (!www.isDone && !cancellationToken.IsCancellationRequested)
        {
            yield return null;
        }
        if (cancellationToken.IsCancellationRequested)
        {
            yield break;
        }

        if (www.error != null)
        {
            observer.OnError(new Exception(www.error));
        }
        // Each read of www.texture decodes a new texture, so it is read once; after an error there
        // is no picture to show, only the placeholder, so it is not read at all.
        Texture2D wwwTexture = www.error == null ? www.texture : null;
        if (www == null || wwwTexture == null || CurDisposable == null)
        {
            complete();
            onExternalLoadFailed();
            tempUrl = null;

            observer.OnError(new Exception("www_texture == null"));
        }
        else
        {
            if (cancellationToken.IsCancellationRequested)
            {
                yield break;
            }

            LoadFromWWW_TempData temp = new LoadFromWWW_TempData();
            temp.url = tempUrl;
            temp.wwwsrc = www.bytes;
            // Example with loader width 300: a 1200x800 image is shrunk to 300x200 and JPG-encoded
            // as the thumbnail, while a 250-wide image reuses its raw bytes. The texture is shown
            // before the bytes are emitted for saving.
            if (this.width >= wwwTexture.width)
            {
                temp.thumb = www.bytes;
                this.onExternalLoadSuccess(new NTexture(wwwTexture));
                complete();
                AddToMemoryCacheTextureList(tempUrl, wwwTexture);
            }
            else
            {
                Texture2D resizedTexture = ResizeTexture(wwwTexture, this.width);
                UnityEngine.Object.Destroy(wwwTexture);
                this.onExternalLoadSuccess(new NTexture(resizedTexture));
                complete();
                AddToMemoryCacheTextureList(tempUrl, resizedTexture);

                temp.thumb = resizedTexture.EncodeToJPG();
            }

            // Emission waits one fixed update after the texture is shown.
            yield return new UnityEngine.WaitForFixedUpdate();
            observer.OnNext(temp);
        }
    }

    //从源文件生成
    private void LoadFromSource(string url)
    {
        // Rebuilds this width's thumbnail from the cached original. The file read and .t stamp run
        // on the thread pool; decoding and thumbnail writing run on the main thread.
        CurDisposable = Observable
            .Create<ImageData>(o =>
            {
                try {
                    ImageData imageData = new ImageData();
                    FileStream f = new FileStream(Path.Combine(ImgCachePath, GetImageFileName(url)), FileMode.Open, FileAccess.Read);
                    f.Seek(0, SeekOrigin.Begin);
                    imageData.bytes = new byte[f.Length];
                    f.Read(imageData.bytes, 0, imageData.bytes.Length);
                    f.Close();
                    f.Dispose();
                    f = null;

                    UpdateCacheList(GetImageFileName(url));

                    o.OnNext(imageData);
                } catch (Exception e) {
                    Debug.LogWarning("注意：加载过程中被清除导致不存在情况未即使处理");
                    o.OnError(e);
                }

                o.OnCompleted();
                return Disposable.Empty;
            })
            .SubscribeOn(Scheduler.ThreadPool)
            .ObserveOn(Scheduler.MainThread)
            .Subscribe(imageData =>
            {
                Texture2D source = new Texture2D(2, 2);
                source.LoadImage(imageData.bytes);
                Texture2D tempTarge = source;

                // An original no wider than the loader is copied as the thumbnail; a wider one is
                // shrunk and saved as JPG. Either way an existing thumbnail file is left
                // untouched.
                if (this.width >= source.width)
                {
                    //这样修改为满足文件没有的时候再进行复制
                    if (!File.Exists(Path.Combine(ImgCachePath, GetThumbFileName(url))))
                        File.Copy(Path.Combine(ImgCachePath, GetImageFileName(url)), Path.Combine(ImgCachePath, GetThumbFileName(url)));

                    AddToCacheList(url, GetThumbFileName(url));

                }
                else
                {
                    if (!File.Exists(Path.Combine(ImgCachePath, GetThumbFileName(url))))
                    {
                        tempTarge = ResizeTexture(source, this.width);
                        // Only the shrunk copy is shown; the full-size original is released.
                        UnityEngine.Object.Destroy(source);
                        string file_name = GetThumbFileName(url);
                        SaveBytesToFile(tempTarge.EncodeToJPG(), Path.Combine(ImgCachePath, file_name));//WWW下载好图片数据
                        AddToCacheList(url, file_name);
                    }
                }

                this.onExternalLoadSuccess(new NTexture(tempTarge));
                complete();
                AddToMemoryCacheTextureList(url, tempTarge);

                }, e =>
                {
                    Debug.LogWarning(e);
                    this.onExternalLoadFailed();
                    this.url = null;
                });
    }

    //从本地文件生成
    private void LoadFromLocal(string url)
    {
        // Loads an existing thumbnail. One ImageData object is filled by the thread-pool read and
        // then passed through three coroutines, which UniRx's SelectMany runs in sequence, each
        // after the previous one yields.
        string filePath = Path.Combine(ImgCachePath, GetThumbFileName(url));//请求的url是原始jpg图片地址
        ImageData imageData = new ImageData();

        CurDisposable = Observable
            .Create<ImageData>(o =>
            {
                try {
                    FileStream f = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                    f.Seek(0, SeekOrigin.Begin);
                    imageData.bytes = new byte[f.Length];
                    f.Read(imageData.bytes, 0, imageData.bytes.Length);
                    f.Close();
                    f.Dispose();
                    f = null;

                    UpdateCacheList(GetThumbFileName(url));

                    o.OnNext(imageData);
                } catch (Exception e) {
                    o.OnError(e);
                }
                o.OnCompleted();
                return Disposable.Empty;
            })
            .SubscribeOn(Scheduler.ThreadPool)
            .ObserveOn(Scheduler.MainThread)
            .SelectMany(LoadImageSource(imageData))
            .SelectMany(LoadImageTarget(imageData))
            .SelectMany(AsyncResizeTexture(imageData))
            .Subscribe(str =>
            {
            }, e =>
            {
                Debug.LogWarning(e);
                this.onExternalLoadFailed();
            });
    }
    private IEnumerator LoadImageSource(ImageData imageData)
    {
        imageData.source = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        imageData.source.LoadImage(imageData.bytes);
        imageData.width = (int)this.width;
        // imageData.width is this.width truncated, so for width 300.0 the ratio is 300/300 = 1 and
        // the height equals this.height.
        imageData.height = (int)(this.width / imageData.width * this.height);
        yield return null;
    }

    private IEnumerator LoadImageTarget(ImageData imageData)
    {
        imageData.target = imageData.source;
        yield return null;
    }

    private IEnumerator AsyncResizeTexture(ImageData imageData)
    {
        // Final step: shows the texture, hides "passage", refreshes the thumbnail's .t stamp, and
        // runs one cache-sweep step.
        imageData.target.Apply();

        if (imageData.target != null)
            this.onExternalLoadSuccess(new NTexture(imageData.target));
        this.complete();

        //加载完成刷新缓存
        UpdateCacheList(GetThumbFileName(url));

        //新加入的要检试一下
        CheckAndRemoveCache();

        AddToMemoryCacheTextureList(url, imageData.target);

        yield return null;
    }

    private void complete()
    {
        // Hides the "passage" indicator once a load has produced its texture.
        SetPassage(false);
    }

    private void SetPassage(bool show)
    {
        // Shows or hides a sibling child named "passage" if the parent has one; a loader with no
        // parent does nothing.
        if (this.parent == null)
            return;

        GObject p = this.parent.GetChild("passage");
        if (p != null)
        {
            this.parent.GetChild("passage").visible = show;
        }
    }

    protected override void FreeExternal(NTexture texture)
    {
        // Releases a texture when GLoader lets go of it.
        texture.Dispose();

        texture = null;
    }

    /// <summary>
    /// 按比例缩放图片
    /// </summary>
    private Texture2D ResizeTexture(Texture2D texture, float w)
    {
        // Keeps the aspect ratio: shrinking 1200x800 to width 300 gives h = 300 / 1200 * 800 =
        // 200. Each target pixel samples the source bilinearly at (x/width, y/height).
        int h = (int)(w / texture.width * texture.height);

        Texture2D tempTexture = new Texture2D((int)w, (int)(w / texture.width * texture.height), texture.format, false);

        float inv_x = 1.0f / w;
        float inv_y = 1.0f / (float)h;
        for (int y = 0; y < tempTexture.height; y++)
        {
            for (int x = 0; x < tempTexture.width; x++)
            {
                Color newColor = texture.GetPixelBilinear((float)x / (float)tempTexture.width, (float)y / (float)tempTexture.height);
                tempTexture.SetPixel(x, y, newColor);
            }
        }
        tempTexture.Apply();
        return tempTexture;
    }

    //保存
    private bool SaveBytesToFile(Byte[] bytes, string des)
    {
        // Replaces any existing file at des with the given bytes. I/O errors propagate, so a
        // completed call always returns true.
        if (File.Exists(des))
        {
            File.Delete(des);
        }
        FileStream file = File.Create(des);
        file.Write(bytes, 0, bytes.Length);
        file.Flush();

        file.Close();
        file.Dispose();

        return true;
    }

		public override void Dispose()
		{
      // Performs the same cancellation as Cancel, then GLoader's own disposal; the URL is left as
      // it is.
      if (curSelfQueenWork != null)
      {
        curSelfQueenWork.isDisable = true;
        curSelfQueenWork = null;
      }

      if (CurDisposable != null)
      {
        CurDisposable.Dispose();
        CurDisposable = null;
      }

      base.Dispose();
		}
}

/// <summary>
/// One line of the cache index. time is the file time at registration as a string, but age checks
/// read the .t stamps instead.
/// </summary>
[Serializable]
class FileCacheData
{
    public string save_name;
    public string time;
}

/// <summary>
/// Carries bytes and textures through the LoadFromLocal coroutine chain; source and target refer to
/// the same texture.
/// </summary>
class ImageData
{
    public int width;
    public int height;
    public byte[] bytes;
    public Texture2D source;
    public Texture2D target;
}
