/*
 * Builds the detail model for one book or one book set from API data and tracks the local state of
 * its recognition resources. `Get` is the only way to create an instance. `GetDownloadState`
 * (online) or `GetOffLineDownloadState` (local only) then rebuild the per-book lookups through
 * `UpdateContentsInfo`, sort each resource, fill `undownloadUnitList` and set `_resStatus`.
 * `StartDownload` hands those units to `DownloadManager` and records them in `_tasks`, which
 * `CheckDownloadingTask`, `RefreshTasks`, `ContinueDownLoad`, `StopDownLoad`, `GetProgress` and
 * the polling started by `StartDownloadStateCheck` all share. `DeleteRes` and the static `Detele`
 * remove local resources, but keep those that other shelf entries still need.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using APIFunctionModel;
 
 
 
/// <summary>
/// 点读详情，主要处理资源状态
/// </summary>
public class DetailData{
 
    public int id;

    public string name;

    public string cover;

    public string introduction;

    public string info;

    public string thumb;

    public string copyright;

    public int type;

    /// <summary>
    /// Left null when the API gives no score. For a book it is also left null when the score value
    /// is empty.
    /// </summary>
    public Score score;

    public string network_audio;

    public string purchase;

    public List<Tag> TagList;

    /// <summary>
    /// Filled only for a set, one entry per book in the set. `Get` gives a book an empty list, so
    /// code that iterates it for a book sees nothing.
    /// </summary>
    public List<BookItem> list = new List<BookItem>();

    /// <summary>
    /// Invoked by either state check when every book of this detail has the latest resource
    /// version.
    /// </summary>
    public Action onDownloadComplete;

    /// <summary>
    /// Never assigned at construction, so it starts at the enum's zero member, `CHECKING`, until a
    /// state check, download or delete changes it.
    /// </summary>
    private AudioResStatus _resStatus;

    public AudioResStatus ResStatus{
        get
        {
            return _resStatus;
        }
    }

    // 未下载的合辑资源
    public List<DownloadUnit> undownloadUnitList;

    //记录当前点读播放的url
    public string CurShouldPlayAudioUrl;

    //记录当前点读播放的书id
    public int CurShouldPlayAudioID;

    /// <summary>
    /// Book ids in list order: every book of a set, or just `id` for a book. It is rebuilt by
    /// `UpdateContentsInfo` and is the denominator for the all-complete test.
    /// </summary>
    private List<int> _idList;

    /// <summary>
    /// Local resource per book id. Values can be null when nothing local is found, which is why
    /// readers check for null before use.
    /// </summary>
    private Dictionary<int, RecognitionResources> _rrDict;

    /// <summary>
    /// Book id to display name. `GetDownloadState` reads it when it writes fresh resource info.
    /// </summary>
    private Dictionary<int, String> _bookNameDict;



    /// <summary>
    /// Private, so instances only come from `Get`, which fills every API field.
    /// </summary>
    private DetailData() { }

    /// <summary>
    /// The first argument picks the endpoint and the second is the id, sent as a string. A type
    /// that is neither book nor set logs and returns an observable that fails at once, with no
    /// request made. Instance state such as `_resStatus` and `_tasks` starts empty on every result.
    /// </summary>
    public static IObservable<DetailData> Get(int _loadType , int _loadID)
    {
        if (_loadType == Common.TYPE_BOOK)
        {
            return APIFunction.Instance.GetBook(_loadID +"")
                .Select(data =>
                    {
                        DetailData dataModel = new DetailData();
                        dataModel.id = data.id;
                        dataModel.type = _loadType;
                        dataModel.copyright = data.copyright;
                        dataModel.name = data.name;
                        dataModel.cover = data.cover;
                        dataModel.introduction = data.introduction;
                        dataModel.info = data.info;
                        // A book keeps its score only when the value is non-empty. The set branch
                        // below only checks for null, so a set can carry an empty score value.
                        if (data.score != null && !StringUtils.IsEmpty(data.score.value))
                        {
                            dataModel.score = new Score();
                            dataModel.score.name = data.score.name;
                            dataModel.score.value = data.score.value;
                        }
                        dataModel.network_audio = data.network_audio;
                        dataModel.purchase = data.purchase;

                        // A book has no sub-items, but it still gets an empty list so later loops
                        // over `list` are safe.
                        dataModel.list = new List<BookItem>();

                        dataModel.TagList = new List<Tag>();

                        if (data.tags != null)
                        {
                            foreach (var tag in data.tags)
                            {
                                Tag dstag = new Tag();
                                dstag.id = tag.id;
                                dstag.name = tag.name;

                                dataModel.TagList.Add(dstag);
                            }
                        }

                        return dataModel;
                    });
        }
        else if (_loadType == Common.TYPE_SET)
        {

            return APIFunction.Instance.GetBookSetData(_loadID + "")
                .Select(data =>
                    {
                        DetailData dataModel = new DetailData();
                        dataModel.id = data.id;
                        dataModel.type = _loadType;
                        dataModel.copyright = data.copyright;
                        dataModel.name = data.name;
                        dataModel.cover = data.cover;
                        dataModel.introduction = data.introduction;
                        dataModel.info = data.info;
                        if (data.score != null)
                        {
                            dataModel.score = new Score();
                            dataModel.score.name = data.score.name;
                            dataModel.score.value = data.score.value;
                        }
                        dataModel.network_audio = data.network_audio;
                        dataModel.purchase = data.purchase;
                        dataModel.list = new List<BookItem>();
                        // Copies each set entry into a `BookItem`. The order here sets the book
                        // order later used for ids, progress and the content list.
                        for (int i = 0; i < data.list.Count; i++)
                        {
                            BookItem bookItem = new BookItem();
                            bookItem.id = data.list[i].id;
                            bookItem.name = data.list[i].name;
                            bookItem.thumb = data.list[i].thumb;
                            bookItem.network_audio = data.list[i].network_audio;
                            dataModel.list.Add(bookItem);
                        }

                        dataModel.TagList = new List<Tag>();

                        if (data.tags != null)
                        {
                            foreach (var tag in data.tags)
                            {
                                Tag dstag = new Tag();
                                dstag.id = tag.id;
                                dstag.name = tag.name;

                                dataModel.TagList.Add(dstag);
                            }
                        }

                        return dataModel;
                    });
        }
        Debug.Log("不能处理");
        return Observable.Throw<DetailData>(new Exception("不支持此类型"));
    }



    public class Tag
    {
        public int id;

        public string name;
    }

    public class Score
    {
        public string name;

        public string value;
    }

    public class BookItem
    {
        public int id;

        public string thumb;

        public string name;

        public string network_audio;
    }

    public enum AudioResStatus
    {
        //检查中
        CHECKING,
        //未下载
        NODOWNLOAD,
        //下载中
        DOWNLOADING,
        //下载完成
        COMPLETE,
        //可更新
        CAN_UPDATE,
        //删除中
        DELETING
    };


    /// <summary>
    /// Download units this detail is watching. `StartDownload` appends to it,
    /// `CheckDownloadingTask` rebuilds it, and polling removes units as they finish. `GetProgress`
    /// reads only this list.
    /// </summary>
    public List<DownloadUnit> _tasks = new List<DownloadUnit>();


    /// <summary>
    /// Needs `undownloadUnitList` from an earlier state check. It only runs from `NODOWNLOAD` or
    /// `CAN_UPDATE`, so a second call while `DOWNLOADING` is refused. `_tasks` is not cleared here,
    /// so new units are appended to any already present.
    /// </summary>
    public void StartDownload()
    {
        Debug.Log("开始下载资源");
        if (ResStatus != AudioResStatus.NODOWNLOAD && ResStatus != AudioResStatus.CAN_UPDATE)
        {
            Debug.LogWarning("该状态有误，不能下载");
            return;
        }
        _resStatus = AudioResStatus.DOWNLOADING;

        // One control object is shared by every task of this detail. It is given each task id and
        // registered against each task, which ties the whole set's downloads together under the
        // detail's name.
        DownloadManager.DingControl dingControl = new DownloadManager.DingControl(name);

        foreach (var dlUnit in undownloadUnitList)
        {
            // The unit the manager returns is what gets stored and tracked, not necessarily the
            // `dlUnit` passed in.
            DownloadUnit task = DownloadManager.Instance.AddToDownloadList(dlUnit , false);
            dingControl.AddTask(task.TaskID);
            _tasks.Add(task);
            DownloadManager.Instance.AddDingControl(task , dingControl);

        }
    }


    /// <summary>
    /// Resets all three lookups, then fills them from `list` for a set or from the detail's own id
    /// and name for a book. Local info is looked up with resource id "0". Any other type leaves all
    /// three empty. A repeated book id in `list` would make `Dictionary.Add` throw.
    /// </summary>
    private void UpdateContentsInfo()
    {
        _idList = new List<int>();
        _rrDict = new Dictionary<int, RecognitionResources>();
        _bookNameDict = new Dictionary<int, string>();

        if (type == Common.TYPE_SET)//set_list
        {
            foreach (var bi in list)
            {
                RecognitionResources rr = RecognitionResources.Get(ResourcesHelper.GetLocalResInfo(bi.id+"","0"));
                _idList.Add(bi.id);
                _rrDict.Add(bi.id, rr);
                _bookNameDict.Add(bi.id, bi.name);
            }
        }
        else if (type == Common.TYPE_BOOK)
        {
			RecognitionResources rr = RecognitionResources.Get(ResourcesHelper.GetLocalResInfo(id+"","0"));
            _idList.Add(id);
            _rrDict.Add(id, rr);
            _bookNameDict.Add(id, name);
        }
    }

    /// <summary>
    /// 检测当前详情数据是否有下载中的任务
    /// </summary>
    /// <returns></returns>
    public bool CheckDownloadingTask()
    {
        // Cleared first so the result reflects only tasks the manager holds now. Stale units from
        // an earlier `StartDownload` are dropped.
        _tasks.Clear();
        UpdateContentsInfo();
        foreach (var id in _idList)
        {
            if (_rrDict[id] != null)
            {
                DownloadUnit task = DownloadManager.Instance.GetTask(_rrDict[id].Identity);
                if (task != null)
                {
                    // Finished tasks are not collected, and neither are tasks in any state not
                    // listed here. So a fully finished set returns false.
                    if (task.State == DownloadState.Downloading || task.State == DownloadState.Waiting || task.State == DownloadState.Paused || task.State == DownloadState.Failed)
                    {
                        Debug.Log("有下载中资源:" + task.TaskName  + " "+ task.State);
                        _tasks.Add(task);
                    }
                }
            }
        }
        // Only raises the status to `DOWNLOADING`. A false result leaves `_resStatus` as it was.
        if(_tasks.Count > 0)
        {
            _resStatus = AudioResStatus.DOWNLOADING;
        }
        return _tasks.Count > 0;
    }


    /// <summary>
    /// 重新将当前下载任务加入到下载队列
    /// </summary>
    public void RefreshTasks()
    {
        // Each unit is cast to `BookCheckResDownloadUnit`, so `_tasks` must hold only that type
        // here.
        for(int i = 0; i< _tasks.Count; i++)
        {
            if (((BookCheckResDownloadUnit)_tasks[i]).imageFirst)
            {
                // A unit flagged `imageFirst` is replaced by a copy with the flag cleared. The
                // copy takes its slot in `_tasks`, so polling and progress follow the re-queued
                // unit.
                BookCheckResDownloadUnit bookTask = ((BookCheckResDownloadUnit)_tasks[i]).Copy();
                bookTask.imageFirst = false;
                _tasks[i] = bookTask;
            }
            DownloadManager.Instance.AddToDownloadList(_tasks[i] , false);
        }
        
    }

    /// <summary>
    /// 获取离线状态下的资源状态
    /// </summary>
    /// <returns></returns>
    public IObservable<AudioResStatus> GetOffLineDownloadState()
    {
        // Works from local info only. The lookups are rebuilt, and each non-null local resource is
        // emitted at once. The main-thread hop and `ToList` collect them for one pass that sets
        // `undownloadUnitList` and `_resStatus`.
        UpdateContentsInfo();
        return Observable.Create<RecognitionResources>(o =>
        {
            
            foreach (var id in _idList)
            {
                RecognitionResources localRr = _rrDict[id];
                if (localRr != null)
                { 
                   o.OnNext(localRr);
                    
                }
            }
            o.OnCompleted();
            return Disposable.Empty;
        })
        .ObserveOnMainThread()
        .ToList()
        .Select(rrList =>
        {
            Debug.Log("资源个数：" + rrList.Count);
            // The first counter counts books with nothing complete locally (downloading or
            // absent). The second counts every book that is not at the latest version. The third
            // counts books that are up to date.
            int unDownloadedCount = 0; //未下载完的资源个数
            int unDownloadCount = 0; //未下载的资源个数
            int downloadedCount = 0;

            // Replaced on each check, so `StartDownload` queues only what this check found
            // missing.
            undownloadUnitList = new List<DownloadUnit>();

            foreach (RecognitionResources rr in rrList)
            {
                if (rr.IsVersionConsistency()) //最新资源
                {
                    Debug.Log(rr.BookName + " " + "最新资源");
                    downloadedCount++;
                    
                }
                else if (rr.IsDownloading()) //下载中
                {
                    Debug.Log(rr.BookName + " " + "资源下载中的");
                    unDownloadCount++;
                    unDownloadedCount++;

                    undownloadUnitList.Add(new BookCheckResDownloadUnit(rr.BookName, rr, false));
                }
                else if (rr.ResourcesExists()) //非最新资源，又存在资源包
                {
                    Debug.Log(rr.BookName + " " + "有完整旧资源");
                    unDownloadCount++;
                    undownloadUnitList.Add(new BookCheckResDownloadUnit(rr.BookName, rr, false));
                }
                else
                {
                    Debug.Log(rr.BookName + " " + "无完整旧资源");
                    unDownloadCount++;
                    unDownloadedCount++;

                    undownloadUnitList.Add(new BookCheckResDownloadUnit(rr.BookName, rr, false));
                }
            }

            // Compared with all ids, including ones whose local resource was null and never
            // emitted. For a set of 3 with 2 up to date and 1 null: downloaded is 2, which is not
            // 3, and the second counter is 0. So neither branch runs and the status is left
            // unchanged.
            if (downloadedCount == _idList.Count) //全部资源已下载完成
            {
                _resStatus = AudioResStatus.COMPLETE;
                if (onDownloadComplete != null)
                {
                    onDownloadComplete();
                }
            }
            else if (unDownloadCount > 0)
            {
                Debug.Log("需下载资源：" + unDownloadCount);

                // Set of 3 with 1 up to date and 2 having complete old packages: the first counter
                // is 0, so the result is `CAN_UPDATE`. With 1 up to date, 1 old and 1 missing, the
                // first counter is 1, so the result is `NODOWNLOAD`.
                if (unDownloadedCount <= 0) //显示可更新
                {
                    _resStatus = AudioResStatus.CAN_UPDATE;
                }
                else if (unDownloadedCount == _idList.Count)
                {
                    _resStatus = AudioResStatus.NODOWNLOAD;
                }
                else //显示继续下载
                {
                    _resStatus = AudioResStatus.NODOWNLOAD;
                }
            }

            return ResStatus;
        });

    }

    /// <summary>
    /// 获取下载状态
    /// </summary>
    public IObservable<AudioResStatus> GetDownloadState()
    {

       
        // Online check. It fetches the server resource dictionary and, on the thread pool,
        // compares each book's local info version with the first entry of its `res_list`. The
        // classification pass runs back on the main thread.
        UpdateContentsInfo();
        return
            APIFunction.Instance.GetResourcesDict().ObserveOn(Scheduler.ThreadPool)
            .SelectMany(dict =>
            {
                Debug.Log("resources loaded");
                return Observable.Create<RecognitionResources>(o =>
                {
                    
                    foreach (int id in _idList)
                    {
                        // A book missing from the dictionary sets `NODOWNLOAD` and errors the
                        // sequence. `ToList` and the classification below are then never reached
                        // for this call.
                        if (dict.ContainsKey(id))
                        {
                            RecognitionResources localRr = _rrDict[id];
                            // Only the first listed resource per book is compared and written.
                            var res_item = dict[id].res_list[0];
                            if (localRr != null && localRr.ResInfoVersion == res_item.version)
                            {
                                o.OnNext(localRr);
                              
                                continue;
                            }
                            Debug.Log(id + " " + "更新信息文件");
                                // A missing or outdated local record is replaced by info built
                                // from the server entry, with resource id "0". It is written to
                                // disk so later offline checks and downloads see the server
                                // version and path.
                                localRr = RecognitionResources.Get(new ResInfo()
                                    {
                                        bookID = id + "",
                                        bookName = _bookNameDict[id],
                                        resID = "0",
                                        version = res_item.version,
                                        name = res_item.name,
                                        urlPath = res_item.path,
                                    });
                                localRr.WriteResInfo();
                                o.OnNext(localRr);
                        }
                        else
                        {
                            _resStatus = AudioResStatus.NODOWNLOAD;
                            Debug.LogWarning("资源中无此书");
                            o.OnError(new Exception("资源中无此书"));
                            
                        }
                    }
                    o.OnCompleted();
                    return Disposable.Empty;
                });
            })
            .ObserveOnMainThread()
            .ToList()
            .Select(rrList =>
            {
                Debug.Log("资源个数：" + rrList.Count);
                int unDownloadedCount = 0; //未下载完的资源个数
                int unDownloadCount = 0; //未下载的资源个数
                int downloadedCount = 0;

                // Rebuilt here just as in the offline check. It holds one download unit per book
                // that is not at the latest version.
                undownloadUnitList = new List<DownloadUnit>();
                

                foreach (RecognitionResources rr in rrList)
                {
                    if (rr.IsVersionConsistency()) //最新资源
                    {
                        Debug.Log(rr.BookName + " " + "最新资源");
                        downloadedCount++;
                    }
                    else if (rr.IsDownloading()) //下载中
                    {
                        Debug.Log(rr.BookName + " " + "资源下载中的");
                        unDownloadCount++;
                        unDownloadedCount++;
                        
                        undownloadUnitList.Add(new BookCheckResDownloadUnit(rr.BookName, rr, false));
                    }
                    else if (rr.ResourcesExists()) //非最新资源，又存在资源包
                    {
                        Debug.Log(rr.BookName + " " + "有完整旧资源");
                        unDownloadCount++;
                        undownloadUnitList.Add(new BookCheckResDownloadUnit(rr.BookName, rr, false));
                    }
                    else
                    {
                        Debug.Log(rr.BookName + " " + "无完整旧资源");
                        unDownloadCount++;
                        unDownloadedCount++;

                        undownloadUnitList.Add(new BookCheckResDownloadUnit(rr.BookName, rr, false));
                    }
                }

                // Here every id in the dictionary emits a resource, so the count matches `_idList`
                // whenever all books are current.
                if (downloadedCount == _idList.Count) //全部资源已下载完成
                {
                    _resStatus = AudioResStatus.COMPLETE;
                    if(onDownloadComplete != null)
                    {
                        onDownloadComplete();
                    }
                }
                else if (unDownloadCount > 0)
                {
                    Debug.Log("需下载资源：" + unDownloadCount);

                    if (unDownloadedCount <= 0) //显示可更新
                    {
                        _resStatus = AudioResStatus.CAN_UPDATE;
                    }
                    else if (unDownloadedCount == _idList.Count)
                    {
                        _resStatus = AudioResStatus.NODOWNLOAD;
                    }
                    else //显示继续下载
                    {
                        _resStatus = AudioResStatus.NODOWNLOAD;
                    }
                }
                
                return ResStatus;
            });
        
    }

 
    /// <summary>
    /// 删除
    /// </summary>
    public IObservable<DetailData> DeleteRes()
    {
		// The shelf is read once, up front, and decides which resources the filter below keeps.
		List<LocalDBBook> books = MyDataStore.Instance.GetBookShelf();
		List<RecognitionResources> rrList = new List<RecognitionResources> ();
        // Only non-null local resources are collected. Any other type fails at once without
        // touching anything.
        if (type == Common.TYPE_SET)//set_list
        {
            foreach (var bi in list)
            {
                RecognitionResources rr = RecognitionResources.Get(ResourcesHelper.GetLocalResInfo(bi.id+"","0"));
				if(rr!=null){
					rrList.Add (rr);
				}
            }
        }
        else if (type == Common.TYPE_BOOK)
        {
			RecognitionResources rr = RecognitionResources.Get(ResourcesHelper.GetLocalResInfo(id+"","0"));
			if(rr!=null){
				rrList.Add (rr);
			}
        }else{
            return Observable.Throw<DetailData>(new Exception("类型错误"));
        }


        Debug.Log(name+ " 需删除资源：" + rrList.Count + "个");
		// Each collected resource is emitted in turn. For each one, the resource dictionary is
		// fetched and paired with `set_included`, the ids of sets that contain that book. The pair
		// is null when the book is absent from the dictionary.
		return Observable.Create<RecognitionResources>(o => {
			rrList.ForEach(r => {
				o.OnNext(r);
			});
			o.OnCompleted();
			return Disposable.Empty;
			})
			.SelectMany(rr => {
				return
				APIFunction.Instance.GetResourcesDict()
					.Select(dict => {
						if(dict.ContainsKey(int.Parse(rr.BookId))){
							return new Tuple<RecognitionResources,List<int>>(rr, dict[int.Parse(rr.BookId)].set_included);
						}else{
							return new Tuple<RecognitionResources,List<int>>(rr, null);
						}
					});
			})
			.Where(tuple => {
				// Keeps the resource for deletion unless the shelf still needs it. A book unknown
				// to the dictionary is always deleted.
				RecognitionResources rr = tuple.Item1;
				if(tuple.Item2 == null){
					return true;
				}else{
					///当前要删除的资源到合辑类型的话，那么如果本地包含当前传进来的数据ID，那么不能删除
					///如果当前需要删除的资源是单本类型的话，那么这本书如果被某一个合辑类型的书包含了，那么不能删除
					if(type == Common.TYPE_SET){
						// Example: deleting set 10, which contains book 5. If set 20 is on the
						// shelf and 20 is in book 5's `set_included`, book 5's resource is kept. A
						// shelf entry for book 5 itself also keeps it.
						foreach(var book in books){
							if(book.type == Common.TYPE_BOOK){
								if(book.bookID == rr.BookId){
									Debug.Log(rr.BookName+"--- 删除合辑，单本被收藏，不删除该资源");
									return false;
								}
							}else if(book.type == Common.TYPE_SET){
								// The set being deleted is skipped, so its own shelf entry does
								// not block removal of its books.
								if(book.bookID != id+""){
									if(tuple.Item2.Contains(int.Parse(book.bookID))){
										Debug.Log(rr.BookName+"--- 删除合辑，被其他合辑收藏，不删除该资源"+" ---"+book.bookID);
										return false;
									}
								}
							}
						}
					}else if(type == Common.TYPE_BOOK){
						foreach(var book in books){
							if(book.type == Common.TYPE_SET){
								if(tuple.Item2.Contains(int.Parse(book.bookID))){
									Debug.Log(rr.BookName+"--- 删除单本，被合辑收藏，不删除该资源"+" ---"+book.bookID);
									return false;
								}
							}
						}
					}
						
					return true;
				}
				
		})
			.Select(tuple => {

			return tuple.Item1;

		})
			.Do(rr => {
					// Stays `DELETING` while each resource is handled, then is set back to
					// `NODOWNLOAD` once its files are cleared.
					_resStatus = AudioResStatus.DELETING;
					Debug.Log("开始删除--"+rr.Identity);
					bool taskDeleted = false;
					// When the manager has never been initialised there is no task to stop, so
					// waiting is skipped.
					if(DownloadManager.Inited)
                    {
                        DownloadManager.Instance.Delete(rr.Identity, () => {
                            Debug.Log("下载任务停止完成--" + rr.Identity);
                            taskDeleted = true;
                        });
                    }else{
						taskDeleted = true;
					}

					// Blocks the current thread in 200 ms steps until the stop callback fires, for
					// at most 20000 ms (100 sleeps). The files are cleared either way.
					int times = 0;
					while (!taskDeleted && times < 20000)
					{
						times += 200;
						System.Threading.Thread.Sleep(200);
					}
					Debug.Log("循环等待的时间:"+times);

					rr.ClearResources();

                    Debug.Log("删除完成--" + rr.Identity);

				_resStatus = AudioResStatus.NODOWNLOAD;
			})
			.ToList()
			.Select(x => {
				// `ToList` waits for every kept resource to be handled, then emits this detail
				// once. With nothing to delete, it still emits once.
				return this;
			});
        
    }


    public enum ResDownloadingState
    {
        None,
        Waiting,
        Downloading,
        Paused,
        Complete
    }

    /// <summary>
    /// 下载状态发生变化时回调
    /// </summary>
	public Action<ResDownloadingState> _onResDownloadStateChanged;
    /// <summary>
    /// Setting null resets the tracked state to `None`. A later listener then gets a fresh change
    /// event, because polling only fires the callback when the state differs.
    /// </summary>
    public Action<ResDownloadingState> OnResDownloadStateChanged
    {
        get
        {
            return _onResDownloadStateChanged;
        }
        set
        {
            _onResDownloadStateChanged = value;
            if (value == null)
            {
                _resDownloadingState = ResDownloadingState.None;
            }
        }
    }

    /// <summary>
    /// Last progress reported to listeners. It only changes inside the polling callback.
    /// </summary>
    private float _progress;

    public Action<float> OnResDownloadProgressChanged;

    public float Progress
    {
        get
        {
            return _progress ;
        }
    }



    private ResDownloadingState _resDownloadingState = ResDownloadingState.None;

    public ResDownloadingState GetResDownloadingState()
    {
        return _resDownloadingState;
    }

    private IDisposable _downloadStateCheck;

    /// <summary>
    /// 开启下载状态检查
    /// </summary>
	public void StartDownloadStateCheck()
    {
        // Any earlier poll is disposed first, so only one runs at a time.
        if (_downloadStateCheck != null)
        {
            _downloadStateCheck.Dispose();
        }

        // `EveryUpdate` emits the frame count. With a target of 60, the body runs every 60th
        // frame. A target of -1 makes the modulo 0, so it runs every frame.
        _downloadStateCheck = Observable.EveryUpdate()
            .Where(x => 
                { 
                    return x % Application.targetFrameRate == 0;
                })
           .Subscribe(_ => {
               bool isWaiting = false;
               bool isDownLoading = false;
               int pausedCount = 0;
               int failedCount = 0;
               int finishedCount = 0;
               // Walks backwards so that removing a finished unit does not shift the units still
               // to be visited.
               for (int i = _tasks.Count - 1; i >= 0; i--)
               {
                   DownloadUnit task = _tasks[i];

                   switch (task.State)
                   {

                       case DownloadState.Waiting:
                           isWaiting = true;
                           break;
                       case DownloadState.Downloading:
                           // A downloading task also sets the waiting flag, so the outer branch
                           // below covers both active states and "downloading" takes precedence.
                           isWaiting = true;
                           isDownLoading = true;
                           break;
                       case DownloadState.Paused:
                           pausedCount++;
                           break;
                       case DownloadState.Finished:
                           _tasks.Remove(task);
                           finishedCount++;
                           break;
					case DownloadState.Failed:
						failedCount++;
						break;
                   }
               }
               
               // Polled every run but reported only when it changes, so listeners are not flooded
               // with identical values.
               float progress = GetProgress();
               Debug.Log("下载进度：" + progress);

               if (_progress != progress)
               {
                   _progress = progress;
                   if (OnResDownloadProgressChanged != null)
                       OnResDownloadProgressChanged(progress);
               }

                if (isWaiting)
                {
                    if (isDownLoading)
                    {
                    Debug.Log("下载中");
                    if (_resDownloadingState != ResDownloadingState.Downloading)
                        {
                            _resDownloadingState = ResDownloadingState.Downloading;
                            if (OnResDownloadStateChanged != null)
                                OnResDownloadStateChanged(_resDownloadingState);
                        }
                    }
                    else
                    {
                    Debug.Log("等待中");
                    if (_resDownloadingState != ResDownloadingState.Waiting)
                        {
                            _resDownloadingState = ResDownloadingState.Waiting;
                            if (OnResDownloadStateChanged != null)
                                OnResDownloadStateChanged(_resDownloadingState);
                        }
                    }
                }
				else
				{
				// These counts are compared with _tasks.Count after finished tasks were removed.
				// "All failed" and "paused or failed" both appear as Paused and end the polling. The last
				// tasks finishing in this round gives Complete; any other idle mix, including an
				// empty list, resets the state to None. Both also stop polling.
				if (failedCount != 0 && failedCount == _tasks.Count)
						{
							// The status stays `DOWNLOADING`, so `StartDownload` refuses. Resuming
							// goes through `ContinueDownLoad` and then a new
							// `StartDownloadStateCheck`, because polling stops here.
							_resStatus = AudioResStatus.DOWNLOADING;
							Debug.Log("剩余任务都是失败的："+failedCount);
							if (_resDownloadingState != ResDownloadingState.Paused)
							{
								_resDownloadingState = ResDownloadingState.Paused;
								if (OnResDownloadStateChanged != null)
									OnResDownloadStateChanged(_resDownloadingState);
							}
							_downloadStateCheck.Dispose();
						}
					else if (pausedCount != 0 && pausedCount + failedCount == _tasks.Count)
                    {
                        // Same handling as the all-failed case. Pausing any task while the others
                        // have failed also ends polling in `Paused`.
                        _resStatus = AudioResStatus.DOWNLOADING;
                        Debug.Log("已暂停");
                        if (_resDownloadingState != ResDownloadingState.Paused)
                        {
                            _resDownloadingState = ResDownloadingState.Paused;
                            if (OnResDownloadStateChanged != null)
                                OnResDownloadStateChanged(_resDownloadingState);
                        }
                        _downloadStateCheck.Dispose();
                    }
                    else
                    {
                        // `Complete` needs at least one task to finish in this very run and none
                        // to be left. A list already emptied by earlier runs yields `None`.
                        ResDownloadingState idle = finishedCount != 0 && _tasks.Count == 0 ? ResDownloadingState.Complete : ResDownloadingState.None;
                        if (_resDownloadingState != idle)
                        {
                            _resDownloadingState = idle;
                            if (OnResDownloadStateChanged != null)
                                OnResDownloadStateChanged(_resDownloadingState);
                        }
                        _downloadStateCheck.Dispose();
                    }
                }
            });
    }


    /// <summary>
    /// 继续下载
    /// </summary>
    public void ContinueDownLoad()
    {
        // Re-queues every watched unit, including finished ones not yet pruned by polling. Polling
        // has to be restarted to report the new states.
        foreach (DownloadUnit unit in _tasks)
        {
            DownloadManager.Instance.AddToDownloadList(unit , false);
        }
    }

    /// <summary>
    /// 暂停下载
    /// </summary>
    public void StopDownLoad()
    {
        foreach (DownloadUnit unit in _tasks)
        {
            // Stops each watched unit with no completion callback. Polling, if still running, will
            // see them as paused and stop itself.
            DownloadManager.Instance.Stop(unit , null);
        }
    }

    /// <summary>
    /// 关闭下载状态检查
    /// </summary>
    public void StopDownloadStateCheck()
    {
        // Disposes the active poll. The field keeps the disposed handle, which the next
        // `StartDownloadStateCheck` disposes again before replacing it.
        if (_downloadStateCheck != null)
        {
            _downloadStateCheck.Dispose();
        }
    }

    /// <summary>
    /// 获取下载进度
    /// </summary>
    /// <returns></returns>
    private float GetProgress()
    {
        // No watched tasks counts as fully done.
        if (_tasks == null || _tasks.Count <= 0) return 1f;

        switch (type)
        {
            // A book has a single resource, so the first task's progress stands for the whole.
            case Common.TYPE_BOOK: return _tasks[0].Progress;

            case Common.TYPE_SET:
                // Each book is worth `1/count`. Books with no task left count as complete. Set of
                // 4, tasks left at 0.5 and 0: (4-2)*0.25 + 0.5*0.25 + 0 = 0.625.
                int totalbooks = list.Count;
                float avgProgress = 1f / totalbooks;
                float progress = (totalbooks - _tasks.Count) * avgProgress;
                foreach (DownloadUnit du in _tasks)
                {
                    progress += du.Progress * avgProgress;
                }
                return progress;

            default: return 1f;
        }
    }


    /// <summary>
    /// 获取内容列表
    /// </summary>
    /// <returns>List[Tuple(内容列表，默认选择项)]</returns>
    public IObservable<Tuple<List<ResourceContent>,ResourceContent>> GetContentList()
    {
        // One content observable per book, in list order. A single book without local resources
        // fails the whole call.
        if (type == Common.TYPE_SET)
        {
            IObservable<List<ResourceContent>>[] obArray = new IObservable<List<ResourceContent>>[list.Count];
            int index = 0;

            int selectedIndex = -1;

            foreach (var bi in list)
            {
                var rr = RecognitionResources.Get(ResourcesHelper.GetLocalResInfo(bi.id + "", "0"));

                if (rr == null)
                {
                    return Observable.Throw<Tuple<List<ResourceContent>, ResourceContent>>(new Exception("RecognitionResources == null"));
                }

                obArray[index] = rr.GetContents(false);
                // The book matching `CurShouldPlayAudioID` becomes the preferred one, and the id
                // is reset to -1 right away, at call time, so the preference applies to one call
                // only.
                if (bi.id == CurShouldPlayAudioID)
                {
                    selectedIndex = index;
                    CurShouldPlayAudioID = -1;
                }
                index++;
            }
            // `Zip` waits for the first content list from every book, then joins them in order.
            // Books 7 and 9 with contents [a,b] and [c], and preferred book 9, give [a,b,c] with
            // default c. With no preference, the default is a; with no content at all, it is null.
            return Observable.Zip(obArray).Select(x =>
            {
                List<ResourceContent> contentList = new List<ResourceContent>();

                ResourceContent defaultCt = null;
                for (int i = 0; i < x.Count; i++)
                {
                    contentList.AddRange(x[i]);
                    if (i == selectedIndex && x[i].Count > 0)
                    {
                        defaultCt = x[i][0];
                    }
                }
                if (defaultCt == null && contentList.Count > 0)
                {
                    defaultCt = contentList[0];
                }
                return new Tuple<List<ResourceContent>,ResourceContent>(contentList, defaultCt);
            });
        }
        else if (type == Common.TYPE_BOOK)
        {
            var rr = RecognitionResources.Get(ResourcesHelper.GetLocalResInfo(id+"","0"));

            if (rr == null)
            {
                return Observable.Throw<Tuple<List<ResourceContent>, ResourceContent>>(new Exception("资源获取异常"));
            }
            
            // For a book the default is its first content item, or null when it has none.
            return rr.GetContents(false)
                .Select(x =>
                {
                    return new Tuple<List<ResourceContent>,ResourceContent>(x,x.Count > 0 ? x[0]:null);
                });
        }

        return Observable.Throw<Tuple<List<ResourceContent>, ResourceContent>>(new Exception("错误类型或无网络未缓存"));
    }


    /// <summary>
    /// Matches on type and id only. It is an overload taking `DetailData`, so `Equals(object)` and
    /// `GetHashCode` keep their default behaviour.
    /// </summary>
    public bool Equals(DetailData other)
    {
        if (other == null) return false;
        return type == other.type && id == other.id;
    }

    /// <summary>
    /// Each pair is (id, type). Its detail is fetched, and the stream completes once as many
    /// details have arrived as there are pairs, so an empty list never completes. Any fetch error
    /// is forwarded. Each detail's `DeleteRes` is then started from a thread-pool thread, and the
    /// deletions merge into one stream.
    /// </summary>
    public static IObservable<DetailData> Detele(List<Tuple<int, int>> idTypeArray)
    {
        return Observable.Create<DetailData>(o =>
            {
                int count = 0;
                foreach (var idtype in idTypeArray)
                {
                    Get(idtype.Item2, idtype.Item1).Subscribe(dd =>
                        {
                            o.OnNext(dd);

                            count++;
                            if (count >= idTypeArray.Count)
                            {
                                o.OnCompleted();
                            }
                        }
                        ,
                        ex =>
                        {
                            Debug.Log(ex);
                            o.OnError(ex);
                        });
                }
                return Disposable.Empty;
            }).ObserveOn(Scheduler.ThreadPool)
            .SelectMany(item => { return item.DeleteRes(); });
       
    }

}
