/*
 * Wraps one recognition resource pack described by a ResInfo and maps it to a folder under
 * AppConfig.DATA_PATH, keyed by book id and resource id, plus four remote JSON links built from
 * the pack's urlPath and version. A res.version file in that folder records the version on disk of
 * each of four parts: targets, images, audios and contents. The readiness and integrity checks
 * compare those entries with the ResInfo version, and the integrity checks also hash every listed
 * image and audio file against its manifest entry. GetContents loads the contents manifest from
 * disk or network, ClearUselessResources deletes stale or unlisted media, and ClearResources
 * removes the folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UniRx;
using UnityEngine;

/// <summary>
/// Instances come from Get, which returns null for a null ResInfo; an instance holds nothing beyond
/// that ResInfo and the cached folder path.
/// </summary>
public class RecognitionResources
{
    /// <summary>
    /// Source of every id, name, version and link below; assigned only in the constructor.
    /// </summary>
    private ResInfo _resInfo;

    private RecognitionResources(ResInfo resInfo)
    {
        _resInfo = resInfo;
    }

    public string BookId
    {
        get { return _resInfo.bookID; }
    }

    public string BookName
    {
        get { return _resInfo.bookName; }
    }

    public string ResId
    {
        get { return _resInfo.resID; }
    }

    public string ResInfoVersion
    {
        get { return _resInfo.version; }
    }

    public string Name
    {
        get { return _resInfo.name; }
    }

    public string ImageInfoLink
    {
        get
        {
            // Null when the pack has no urlPath. The version goes into the query string, so a new
            // version gives a new URL; e.g. urlPath "base" with version "3" gives
            // "base/images.json?v=3".
            return _resInfo.urlPath != null ? _resInfo.urlPath + "/images.json?v=" + _resInfo.version : null;
        }
    }

    public string AudioInfoLink
    {
        get
        {
            return _resInfo.urlPath != null ? _resInfo.urlPath + "/audios.json?v=" + _resInfo.version : null;
        }
    }

    public string RelateInfoLink
    {
        get
        {
            // targets.json is the remote counterpart of the file at RelateInfoPath.
            return _resInfo.urlPath != null ? _resInfo.urlPath + "/targets.json?v=" + _resInfo.version : null;
        }
    }

    public string ContentInfoLink
    {
        get
        {
            return _resInfo.urlPath != null ? _resInfo.urlPath + "/contents.json?v=" + _resInfo.version : null;
        }
    }

    public string CurrentResVersionPath
    {
        get
        {
            return System.IO.Path.Combine(Path, "res.version");
        }
    }

    /// <summary>
    /// Read from disk on every access, so each check sees the latest written state. A missing or
    /// empty file yields a fresh ResVersion, so no check compares equal to a real version.
    /// </summary>
    public ResVersion CurrentResVersion
    {
        get
        {
            if (File.Exists(CurrentResVersionPath))
            {
                string data = File.ReadAllText(CurrentResVersionPath);
                // Nothing here catches parse errors, so any exception from reading or parsing
                // reaches whichever check read the property.
                ResVersion version = JsonUtility.FromJson<ResVersion>(data);
                return version ?? new ResVersion();
            }
            return new ResVersion();
        }
    }

    private string _path;
    /// <summary>
    /// Computed once and cached until ClearResources; the first access also creates the folder,
    /// so any path or exists check can create an empty directory as a side effect.
    /// </summary>
    public string Path
    {
        get
        {
            if(_path == null)
            {
                // The layout is DATA_PATH/Recogition/BookId/ResId, the same folder
                // ResourcesHelper.GetLocalResInfo reads res.info from.
                string parentPath = System.IO.Path.Combine(AppConfig.DATA_PATH, "Recogition");
                string bookPath = System.IO.Path.Combine(parentPath, BookId);
                _path = System.IO.Path.Combine(bookPath, ResId);
                if (!Directory.Exists(_path))
                {
                    Directory.CreateDirectory(_path);
                }
            }
            return _path;
        }
    }

    public bool IsVersionConsistency()
    {
        // Reads res.version once and tests all four parts against that one snapshot; e.g. all four
        // recorded as "3" with ResInfoVersion "3" gives true, and a single part at "2" gives
        // false.
        ResVersion current = CurrentResVersion;
        return current.targetVersion == ResInfoVersion
            && current.imageVersion == ResInfoVersion
            && current.audioVersion == ResInfoVersion
            && current.contentVersion == ResInfoVersion;
    }

    public bool IsDownloading()
    {
        // True whenever the four recorded versions are not all equal, e.g. targets "3" with images
        // "2". ResInfoVersion is never consulted, so four matching older versions give false.
        ResVersion current = CurrentResVersion;
        return !(
            current.targetVersion == current.imageVersion &&
            current.imageVersion == current.audioVersion &&
            current.audioVersion == current.contentVersion);
    }

    public bool ResourcesExists()
    {
        // Only the four manifest files are tested; recorded versions and media files are ignored.
        return File.Exists(RelateInfoPath)
            && File.Exists(ImageInfoPath)
            && File.Exists(AudioInfoPath)
            && File.Exists(ContentInfoPath);
    }

    public bool IsIntegrity()
    {
        // The cheap version-and-file checks come first, and && short-circuits, so image hashing
        // runs only when targets and contents are ready, and audio hashing only when images also
        // pass.
        return IsRelateReady() && IsContentReady() && IsImageIntegrity() && IsAudioIntegrity();
    }

    public string RelateInfoPath
    {
        get
        {
            return System.IO.Path.Combine(Path, "targets.json");
        }
    }

    public bool IsRelateReady()
    {
        ResVersion current = CurrentResVersion;
        // Both conditions must hold, so a targets.json left from an older version fails.
        return current.targetVersion == ResInfoVersion
            && File.Exists(RelateInfoPath);
    }

    public string ImageInfoPath
    {
        get
        {
            return System.IO.Path.Combine(Path, "images.json");
        }
    }

    public bool IsImageReady(bool checkLatest = false)
    {
        ResVersion current = CurrentResVersion;
        // Images count as ready when their recorded version equals the targets version and is not
        // the literal "none". With checkLatest false, an older but matching pair still passes,
        // e.g. both at "2" while ResInfoVersion is "3".
        var isEqualTarget = current.imageVersion == current.targetVersion && current.imageVersion != "none";
        return isEqualTarget && (checkLatest ? current.imageVersion == ResInfoVersion : true);
    }

    //验证图片资源是否完整
    public bool IsImageIntegrity()
    {
        ResVersion current = CurrentResVersion;
        // The version test comes first, so CheckImageInfo's hashing runs only for the current
        // version; its -1 error result and its 0 incomplete result both give false.
        return current.imageVersion == ResInfoVersion && CheckImageInfo() == 1;
    }

    public string AudioInfoPath
    {
        get
        {
            return System.IO.Path.Combine(Path, "audios.json");
        }
    }

    //验证音频资源是否完整
    public bool IsAudioIntegrity()
    {
        ResVersion current = CurrentResVersion;
        // Same rule as IsImageIntegrity, applied to the audio manifest.
        return current.audioVersion == ResInfoVersion && CheckAudioInfo() == 1;
    }

    public string ContentInfoPath
    {
        get
        {
            return System.IO.Path.Combine(Path, "contents.json");
        }
    }

    public bool IsContentReady()
    {
        ResVersion current = CurrentResVersion;
        return current.contentVersion == ResInfoVersion
            && File.Exists(ContentInfoPath);
    }

    public static RecognitionResources Get(ResInfo resInfo)
    {
        if (resInfo == null)
        {
            return null;
        }
        return new RecognitionResources(resInfo);
    }

    public void WriteResInfo()
    {
        // Stores the whole ResInfo as JSON so ResourcesHelper.GetLocalResInfo can rebuild it from
        // disk; File.WriteAllText replaces any earlier copy.
        var resInfoPath = System.IO.Path.Combine(Path, "res.info");
        var content = JsonUtility.ToJson(_resInfo);
        File.WriteAllText(resInfoPath, content);
    }

    private bool IsInsideResourceFolder(string file)
    {
        // Normalises both paths with GetFullPath and requires the pack folder plus one trailing
        // separator as an ordinal prefix. A manifest name like "../x.mp3" fails, an absolute name
        // fails because Path.Combine returns it unchanged, and a sibling folder ".../123" doesn't
        // match ".../12".
        var basePath = System.IO.Path.GetFullPath(Path).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
        return System.IO.Path.GetFullPath(file).StartsWith(basePath, System.StringComparison.Ordinal);
    }

    //检查图片资源是否完整
    int CheckImageInfo()
    {
        // Returns 1 when every manifest entry names a file inside the pack folder whose hash
        // equals the entry's version, and an empty list also gives 1. It returns 0 on a missing
        // manifest or on the first missing, outside or mismatched file, and -1 when reading or
        // parsing throws.
        Debug.Log("检查图片资源中...");
        // Ticks are 100 ns units, so dividing by TicksPerMillisecond logs whole milliseconds; e.g.
        // 25,000,000 elapsed ticks logs 2500.
        var time = System.DateTime.Now.Ticks;
        if (!File.Exists(ImageInfoPath))
        {
            Debug.Log("检查结束：无图片list info 耗时：" + (System.DateTime.Now.Ticks - time) / System.TimeSpan.TicksPerMillisecond + "毫秒");
            return 0; // 不存在 info 文件
        }
        try
        {
            var json = File.ReadAllText(ImageInfoPath);
            var data = JsonUtility.FromJson<APIFunctionModel.ImageInfo>(json);
            foreach (var item in data.data)
            {
                var file = System.IO.Path.Combine(Path, item.name);
                if (IsInsideResourceFolder(file) && File.Exists(file))
                {
                    // The manifest's version field must equal Util.getFileHash of the file; any
                    // difference counts as incomplete.
                    if (item.version != Util.getFileHash(file))
                    {
                        Debug.Log("检查结束：存在版本不一致的 耗时：" + (System.DateTime.Now.Ticks - time) / System.TimeSpan.TicksPerMillisecond + "毫秒");
                        return 0;
                    }
                }
                else
                {
                    Debug.Log("检查结束：缺少文件 耗时：" + (System.DateTime.Now.Ticks - time) / System.TimeSpan.TicksPerMillisecond + "毫秒");
                    return 0;
                }
            }
            Debug.Log("检查结束：图片资源完整 耗时：" + (System.DateTime.Now.Ticks - time) / System.TimeSpan.TicksPerMillisecond + "毫秒");
            return 1;
        }
        catch (System.Exception e)
        {
            Debug.Log("检查结束：检查出错 耗时：" + (System.DateTime.Now.Ticks - time) / System.TimeSpan.TicksPerMillisecond + "毫秒");
            Debug.Log(e);
            return -1;
        }
    }

    //检查音频资源是否完整
    int CheckAudioInfo()
    {
        // Mirrors CheckImageInfo over audios.json, with the same 1, 0 and -1 results.
        Debug.Log("检查音频资源中...");
        var time = System.DateTime.Now.Ticks;
        if (!File.Exists(AudioInfoPath))
        {
            Debug.Log("检查结束：无音频list info 耗时：" + (System.DateTime.Now.Ticks - time) / System.TimeSpan.TicksPerMillisecond + "毫秒");
            return 0; // 不存在 info 文件
        }
        try
        {
            var json = File.ReadAllText(AudioInfoPath);
            var data = JsonUtility.FromJson<APIFunctionModel.AudioInfo>(json);
            foreach (var item in data.data)
            {
                var file = System.IO.Path.Combine(Path, item.name);
                if (IsInsideResourceFolder(file) && File.Exists(file))
                {
                    if (item.version != Util.getFileHash(file))
                    {
                        Debug.Log("检查结束：存在版本不一致的 耗时：" + (System.DateTime.Now.Ticks - time) / System.TimeSpan.TicksPerMillisecond + "毫秒");
                        return 0;
                    }
                }
                else
                {
                    Debug.Log("检查结束：缺少文件 耗时：" + (System.DateTime.Now.Ticks - time) / System.TimeSpan.TicksPerMillisecond + "毫秒");
                    return 0;
                }
            }
            Debug.Log("检查结束：音频资源完整 耗时：" + (System.DateTime.Now.Ticks - time) / System.TimeSpan.TicksPerMillisecond + "毫秒");
            return 1;
        }
        catch (System.Exception e)
        {
            Debug.Log("检查结束：检查出错 耗时：" + (System.DateTime.Now.Ticks - time) / System.TimeSpan.TicksPerMillisecond + "毫秒");
            Debug.Log(e);
            return -1;
        }
    }

    public System.IObservable<List<ResourceContent>> GetContents(bool current = true)
    {
        // Builds two sources and picks one. With current true and a saved contents.json, only the
        // local file is used; otherwise the network is tried first, and any error falls back to
        // the local file, which errors in turn if it is absent or unreadable.
        System.IObservable<APIFunctionModel.ContentInfo> ret = null;
        var net = ObservableWWW.Get(ContentInfoLink).Select(text =>
        {
            Debug.Log(Identity + " 网络下载");
            var contentInfo = JsonUtility.FromJson<APIFunctionModel.ContentInfo>(text);
            // Saved after parsing, so a response that fails to parse leaves the local file as it
            // was.
            File.WriteAllText(ContentInfoPath, text);
            return contentInfo;
        });
        // The body runs on each subscription and finishes synchronously; any exception while
        // reading or parsing reports the same error as a missing file.
        var local = UniRx.Observable.Create<APIFunctionModel.ContentInfo>(o =>
        {
            try
            {
                if (File.Exists(ContentInfoPath))
                {
                    Debug.Log(Identity + " 使用本地");
                    var json = File.ReadAllText(ContentInfoPath);
                    var data = JsonUtility.FromJson<APIFunctionModel.ContentInfo>(json);
                    o.OnNext(data);
                    o.OnCompleted();
                }
                else
                {
                    o.OnError(new System.Exception("获取本地失败"));
                }

            }
            catch
            {
                o.OnError(new System.Exception("获取本地失败"));
            }
            // There is nothing to cancel, since all work completes before the body returns.
            return Disposable.Empty;
        });
        if (current && File.Exists(ContentInfoPath))
        {
            ret = local;
        }
        else
        {
            // The handler takes System.Exception, so every error from the download or the parse
            // step is caught and a bad response still yields local data when the file exists.
            ret = net.Catch((System.Exception e) =>
            {
                Debug.Log("获取网络的contents错误，试用本地");
                return local;
            });
        }
        // Produces one ResourceContent per manifest entry, in manifest order, each tagged with
        // BookId.
        return ret.Select(x =>
        {
            var contents = new List<ResourceContent>();
            var i = 0;
            foreach (var item in x.contents)
            {
                var content = new ResourceContent(BookId, item.content, item.length);
                var list = new List<ResourceContent.AudioPart>();
                foreach (var item2 in item.list)
                {
                    // Entries whose path resolves outside the pack folder are logged and dropped,
                    // so a content can end up with fewer audio parts than its manifest lists, or
                    // none at all.
                    var audioPath = System.IO.Path.Combine(Path, item2.audio);
                    if (!IsInsideResourceFolder(audioPath))
                    {
                        Debug.Log("音频路径无效：" + item2.audio);
                        continue;
                    }
                    list.Add(new ResourceContent.AudioPart(item2.url, audioPath, item2.version, item2.start, item2.end, item2.total));
                }
                content.audios = list;
                contents.Add(content);
                i++;
            }
            return contents;
        });
    }

    /// <summary>
    /// Removes the whole pack folder, including res.version and res.info; reading Path first
    /// recreates it if it was missing, and the next use of Path after creates it again.
    /// </summary>
    public void ClearResources()
    {
        if (Directory.Exists(Path))
        {
            Directory.Delete(Path, true);
            _path = null;
        }
    }

    public string Identity
    {
        // Used as the log prefix in GetContents; e.g. BookId "b1" with ResId "7" gives "b1-7".
        get { return BookId + "-" + ResId; }
    }

    //移除无用资源文件
    public int ClearUselessResources()
    {
        // Runs an image pass and then an audio pass, each only when that part's recorded version
        // equals ResInfoVersion and its manifest exists. Each pass first deletes listed files
        // whose hash no longer matches, then deletes files of its extension that the manifest
        // doesn't name. It returns 0 whatever was removed.
        Debug.Log("清理无用资源中...");
        var time = System.DateTime.Now.Ticks;

        // GetFiles with a pattern searches only the top level of this folder, so the sweeps never
        // touch subfolders.
        DirectoryInfo root = new DirectoryInfo(Path);
        var current = CurrentResVersion;
        int imageCount = 0;

        //处理图片资源
        if (current.imageVersion == ResInfoVersion && File.Exists(ImageInfoPath))
        {
            // An exception in this pass is logged and ends only this pass; files already deleted
            // stay deleted, and the audio pass still runs.
            try
            {
                var text = File.ReadAllText(ImageInfoPath);
                var info = JsonUtility.FromJson<APIFunctionModel.ImageInfo>(text);
                var allNames = new List<string>();
                foreach (var item in info.data)
                {
                    allNames.Add(item.name);
                    var path = System.IO.Path.Combine(Path, item.name);
                    if (IsInsideResourceFolder(path) && File.Exists(path) && item.version != Util.getFileHash(path))
                    {
                        Debug.Log("旧版本图片：" + item.name);
                        File.Delete(path);
                        imageCount++;
                    }
                }
                // "*.jp*g" matches both .jpg and .jpeg. Names are compared with exact,
                // case-sensitive List.Contains, so a manifest name with a folder part never
                // matches a bare file name.
                var images = root.GetFiles("*.jp*g");
                foreach (var file in images)
                {
                    if (!allNames.Contains(file.Name))
                    {
                        Debug.Log("无用图片：" + file.Name);
                        file.Delete();
                        imageCount++;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }
        }
        Debug.Log("移除无用图片数：" + imageCount);
        //处理音频资源
        int audioCount = 0;
        if (current.audioVersion == ResInfoVersion && File.Exists(AudioInfoPath))
        {
            try
            {
                var text = File.ReadAllText(AudioInfoPath);
                var info = JsonUtility.FromJson<APIFunctionModel.AudioInfo>(text);
                var allNames = new List<string>();
                foreach (var item in info.data)
                {
                    allNames.Add(item.name);
                    var path = System.IO.Path.Combine(Path, item.name);
                    if (IsInsideResourceFolder(path) && File.Exists(path) && item.version != Util.getFileHash(path))
                    {
                        Debug.Log("旧版本音频：" + item.name);
                        File.Delete(path);
                        audioCount++;
                    }
                }
                // Only .mp3 files are swept, so unlisted audio with any other extension stays.
                var audios = root.GetFiles("*.mp3");
                foreach (var file in audios)
                {
                    if (!allNames.Contains(file.Name))
                    {
                        Debug.Log("无用音频：" + file.Name);
                        file.Delete();
                        audioCount++;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
            }
        }
        Debug.Log("移除无用音频数：" + audioCount);
        Debug.Log("移除无用资源文件结束 耗时：" + (System.DateTime.Now.Ticks - time) / System.TimeSpan.TicksPerMillisecond + "毫秒");
        return 0;
    }


}
