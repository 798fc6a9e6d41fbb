/*
 * Drives book reading from cover recognition: Awake sets the EasyAR license key from the app
 * identifier, schedules a voice prompt for five seconds later, and builds a one-target cover
 * tracker whose found-cover handler does the rest. On each found cover, ResetState moves the book
 * to the end of a recency queue, stops tracking the previous book and unloads the oldest queued
 * book once more than two are queued. CheckAndLoad then either loads the book straight from ready
 * local resources or fetches the server resource list on the thread pool and finishes loading and
 * download queueing on the main thread. For books in a set, DownloadSet queues the set's other
 * books under one shared DingControl.
 */
using EasyAR;
using FairyGUI;
using System;
using System.Collections.Generic;
using System.Threading;
using UniRx;
using UnityEngine;

public class DynamicLoadData : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Holds the cover-prompt timer and the resource-fetch subscriptions made in CheckAndLoad so
    /// OnDestroy can clear them together.
    /// </summary>
    private CompositeDisposable composite = new CompositeDisposable();

    // dynamic object
    private Dictionary<string, GameObject> bookObjectDict = new Dictionary<string, GameObject>();
    /// <summary>
    /// Shares its keys with bookObjectDict: GetBookController adds to both and ResetState removes
    /// from both, so each controller's GameObject can be found by the same book ID.
    /// </summary>
    private Dictionary<string, BookController> bookControllerDict = new Dictionary<string, BookController>();

    /// <summary>
    /// Awake indexes this map with Application.identifier directly, so an identifier with no entry
    /// here throws KeyNotFoundException at startup.
    /// </summary>
    private Dictionary<string, string> _easyARKeyDict =
            new Dictionary<string, string>()
            {
                   // 正式
                   {"cn.talnonex.reader","YOUR_EASYAR_LICENSE_KEY" },
                   // 测试组
                   {"cn.talnonex.reader.test","YOUR_EASYAR_TEST_LICENSE_KEY"}
            };

    /// <summary>
    /// Book IDs ordered from least to most recently found cover, without duplicates; after each
    /// ResetState at most two remain, and only those books keep their GameObjects and controllers.
    /// </summary>
    private List<string> _readQueue = new List<string>();
    /// <summary>
    /// ID of the book whose content is loaded and tracked; it is null between ResetState leaving a
    /// book and CheckAndLoad or its fetch callback setting the new one.
    /// </summary>
    private string _readingBook = null;

    public PageReadingBlack PageReadingBlack;
    private IDisposable readCoverTipsDisposable;

    // hint which is about recognising cover, the hint speeches "Please tracking to the cover of the book!"
    private AudioClip _coverHint;

    #endregion Fields

    #region Unity

    private void Awake()
    {
        Debug.Log("包名：" + Application.identifier);
        this.GetComponent<EasyARBehaviour>().Key = _easyARKeyDict[Application.identifier];

        // Emits once after five seconds to ask by voice for a book cover; a found cover or a
        // pressed tips video disposes and nulls this subscription first, which cancels the prompt.
        readCoverTipsDisposable = Observable.Return(true).Delay(TimeSpan.FromSeconds(5f)).Subscribe(
            b =>
            {
                if (readCoverTipsDisposable != null)
                {
                    Debug.Log("!语音提示识别封面");
                    TipsController t = FindObjectOfType<TipsController>();
                    t.gameObject.PlayMyAudioClip(t.PleaseRecognitionBookCoverClip);
                }
            }
        );
        composite.Add(readCoverTipsDisposable);

        GameObject coverTracker = new GameObject("CoverTracker");
        CoverController coverController = coverTracker.AddComponent<CoverController>();
        // ResetState must run before CheckAndLoad: it appends the ID to _readQueue, which the
        // fetch callback checks, and clears _readingBook, which CheckAndLoad then sets to this
        // book.
        coverController.OnTargetFound += (tar, info) =>
      {
          Debug.Log("识别到《" + info.id + "》封面");
          ResetState(info);
          CheckAndLoad(info);

          // Passing false shows the content image and hides the cover image on the reading page.
          ToggleContentState(false);

          PageReadingBlack.SetImage(((ImageTargetBehaviour)tar).Path);

          // Only the first found cover cancels the prompt; later finds see null and skip it.
          if (readCoverTipsDisposable != null)
          {
              readCoverTipsDisposable.Dispose();
              readCoverTipsDisposable = null;
          }
      };
        ImageTrackerBehaviour imageTrackerBehaviour = coverTracker.AddComponent<ImageTrackerBehaviour>();
        // Localization mode with SimultaneousNum 1 tracks a single cover at a time.
        imageTrackerBehaviour.Mode = ImageTrackerBaseBehaviour.ImageTrackerMode.localization;
        imageTrackerBehaviour.SimultaneousNum = 1;
        coverController.Tracker = imageTrackerBehaviour;
    }

    #endregion Unity

    /// <summary>
    /// Opening the tips video cancels the pending cover prompt and pauses narration; the page's
    /// back callback resumes it, and assigning it replaces any callback set earlier.
    /// </summary>
    public void OnTipsVideoPressed(PageVideo pageVideo)
    {
        if (readCoverTipsDisposable != null)
        {
            readCoverTipsDisposable.Dispose();
            readCoverTipsDisposable = null;
        }
        FindObjectOfType<AudioPlayerControllerCreator>().GetComponent<AudioPlayerController>().Pause();
        pageVideo.OnPageBack = () =>
        {
            FindObjectOfType<AudioPlayerControllerCreator>().GetComponent<AudioPlayerController>().Resume();
        };
    }

    #region Method

    // 切换封面/内容 UI
    // hint: cover ui is full covered by content, cover ui is not visible after find
    private void ToggleContentState(bool cover)
    {
        // Exactly one of the two images is visible after each call: false shows img_book, true
        // shows img_book_cover.
        var pageContent = FindObjectOfType<PageReading>().GetComponent<UIPanel>().ui;
        pageContent.GetChild("img_book").visible = !cover;
        pageContent.GetChild("img_book_cover").visible = cover;
    }

    private void Start()
    {
    }

    // 跟踪到其他书页，应移除原有图片和音频
    private void ResetState(BookReader.POJO.TargetPOJO.TargetInfo info)
    {
        Resources.UnloadUnusedAssets();

        // This string ID keys both dictionaries and the queue; re-finding the book already being
        // read returns below before the queue, tracking or audio are touched.
        string bookID = (info.id).ToString() + "";
        // 正在阅读的书不处理
        if (_readingBook == bookID)
        {
            return;
        }

        if (bookID != null)
        {
            // Removing before re-adding moves a returning book to the end, so no ID appears twice;
            // for example, queue [A, B] with A found again becomes [B, A].
            if (_readQueue.Contains(bookID))
            {
                _readQueue.Remove(bookID);
            }
            _readQueue.Add(bookID);
        }

        if (_readingBook != null)
        {
            // Stops tracking the previous book but keeps its objects; they stay loaded until the
            // book is trimmed from the queue.
            bookControllerDict[_readingBook].StopBookTrack();
            _readingBook = null;
        }
        // Each call adds at most one ID, so removing one keeps the queue at two; for example, [A,
        // B] plus C gives [A, B, C], and A is dropped, leaving [B, C].
        if (_readQueue.Count > 2)
        {
            string oldestBookID = _readQueue[0];
            _readQueue.Remove(oldestBookID);

            // A book whose resource fetch failed, found no entry or was left before it ended was
            // queued without a controller.
            BookController b;
            if (bookControllerDict.TryGetValue(oldestBookID, out b))
            {
                bookControllerDict.Remove(oldestBookID);

                GameObject g = bookObjectDict[oldestBookID];
                bookObjectDict.Remove(oldestBookID);

                b.Unload();
                Destroy(g);
            }
        }

        // Narration stops on every cover change except re-finding the current book, which returned
        // earlier.
        FindObjectOfType<AudioPlayerControllerCreator>().GetComponent<AudioPlayerController>().StopPlay();
    }

    /// <summary>
    /// Returns the cached controller for the ID, or creates one with a new GameObject named after
    /// the ID and registers both, so callers never get null.
    /// </summary>
    private BookController GetBookController(string bookID)
    {

        BookController bookController = null;
        if (bookControllerDict.ContainsKey(bookID))
        {
            Debug.Log("已有book:" + bookID);
            bookController = bookControllerDict[bookID];
        }
        else
        {
            Debug.Log("新book:" + bookID);

            GameObject g = new GameObject(bookID);
            bookController = new BookController(bookID, g);

            bookObjectDict.Add(bookID, g);
            bookControllerDict.Add(bookID, bookController);
        }
        return bookController;
    }

    /// <summary>
    /// Ready local resources load at once; otherwise the server resource list is fetched and
    /// loading continues asynchronously on the main thread.
    /// </summary>
    private void CheckAndLoad(BookReader.POJO.TargetPOJO.TargetInfo info)
    {
        string bookID = info.id.ToString() + "";
        // 目前本地fix文件与sd卡完全一致（包括路径一样），跨平台可能会导致sd卡资源路径不一样，所以不建议在fix.xml内写路径，而是采用FileUtil.GetAbsolutePath()获取绝对路径
        RecognitionResources recRes = RecognitionResources.Get(ResourcesHelper.GetLocalResInfo(bookID, "0"));
        // Local resources are used only when they exist and are not mid-download.
        if (recRes != null && recRes.ResourcesExists() && !recRes.IsDownloading())
        {
            Debug.Log("资源可直接用于识别");

            BookController bookController = GetBookController(bookID);

            // True is passed because the resources were just checked as ready, unlike the fetch
            // path, which passes the image readiness result.
            bookController.LoadContent(true);

            _readingBook = bookID;

            // Marks the existing download task as a recognition task through its DingControl; if
            // the task has no DingControl this step is skipped.
            var dTask = DownloadManager.Instance.GetTask(recRes.Identity);
            var dc = DownloadManager.Instance.GetDingControl(dTask);

            // 更新资源使用时间
            if (dc != null)
            {
                dc.AddRecognitionTask(dTask.TaskID);
                dc.SupplementDingIfShould(dTask);
            }

            // 书籍合集
            if (info.set_id != -1)
            {
                // Any set_id other than -1 also queues the set's other books.
                DownloadSet(info, dc);
            }
        }
        else
        {
            // The lookup and resource-info write run on the thread pool; controller, tips and
            // download work run on the main thread after the switch below.
            var query = APIFunction.Instance.GetResourcesDict()

                        .ObserveOn(Scheduler.ThreadPool)
                        .Select((dict) =>
                        {
                            Debug.Log("resources loaded");
                            if (dict.ContainsKey(info.id))
                            {
                                Debug.Log("找到对应ID:" + bookID);
                                // Only the first res_list entry is used, recorded as resource ID
                                // "0", the same ID the local lookup above asks for.
                                var res = dict[info.id].res_list[0];

                                ResInfo resInfo = new ResInfo()
                                {
                                    bookID = bookID,
                                    bookName = info.name,
                                    resID = "0",

                                    version = res.version,
                                    name = res.name,
                                    urlPath = res.path,
                                };

                                recRes = RecognitionResources.Get(resInfo);
                                recRes.WriteResInfo();

                                return recRes;
                            }
                            else
                            {
                                // IDs missing from the list yield null, which the Where drops, so
                                // nothing more happens for that cover.
                                return null;
                            }
                        }).Where((rr) => rr != null)
                        .ObserveOn(Scheduler.MainThread)
                        .Do((rr) =>
                        {
                            // A cover found since the fetch began is the one being read now.
                            if (_readQueue[_readQueue.Count - 1] != bookID)
                            {
                                // Example: cover A starts a fetch and cover B is found before it
                                // returns; the queue then ends with B, so A's result is ignored.
                                return;
                            }
                            // When the image is not ready, content loads in its not-ready state
                            // and a downloading tip bound to this controller is shown.
                            bool ret = rr.IsImageReady(true);
                            Debug.Log("图片资源可用？" + ret);

                            // 是否可以直接阅读
                            BookController bookController = GetBookController(bookID);
                            bookController.LoadContent(ret);
                            if (!ret)
                            {
                                // tips show downloading
                                TipsController t = FindObjectOfType<TipsController>();
                                t.ShowTips(new DownloadingTips(bookController, t.DownloadingClip));
                            }

                            _readingBook = bookID;

                            var dTask = DownloadManager.Instance.AddToDownloadList(new BookCheckResDownloadUnit(rr.BookName, rr, true), true);

                            // If the new task has no DingControl, one named after the book is
                            // created, registered and given the task; either way the task is then
                            // marked as a recognition task.
                            var dc = DownloadManager.Instance.GetDingControl(dTask);
                            if (dc == null)
                            {
                                dc = new DownloadManager.DingControl(rr.BookName);
                                DownloadManager.Instance.AddDingControl(dTask, dc);
                                dc.AddTask(dTask.TaskID);
                            }
                            dc.AddRecognitionTask(dTask.TaskID);

                            dc.SupplementDingIfShould(dTask);
                            // 书籍合集
                            if (info.set_id != -1)
                            {
                                DownloadSet(info, dc);
                            }
                        });
            // Subscribing starts the fetch; errors are only logged, and the subscription is kept
            // in composite for OnDestroy.
            composite.Add(query.Subscribe((rr) =>
            {
            }, (e) =>
            {
                Debug.Log(e);
            }));
        }
    }

    /// <summary>
    /// Fetches the set's book list, then the resource list on the thread pool, and writes resource
    /// info for each other set book lacking ready local resources; on the main thread each one is
    /// queued for download under one DingControl carrying the set's name.
    /// </summary>
    private static void DownloadSet(BookReader.POJO.TargetPOJO.TargetInfo info, DownloadManager.DingControl dc)
    {
        Debug.Log("下载合辑");
        var set_push = APIFunction.Instance.GetBookSetData((info.set_id).ToString() + "")
              .Subscribe((setData) =>
              {
                  List<int> setIdList = new List<int>();
                  Dictionary<int, string> bookNameDict = new Dictionary<int, string>();
                  foreach (var item in setData.list)
                  {
                      setIdList.Add(item.id);
                      bookNameDict.Add(item.id, item.name);
                  }

                  var bookId_rrq = Observable.Create<RecognitionResources>((o) =>
                  {
                      APIFunction.Instance.GetResourcesDict().ObserveOn(Scheduler.ThreadPool)
                        .Subscribe((dict) =>
                        {
                            Debug.Log("resources loaded");
                            foreach (var id in setIdList)
                            {
                                string bookID = id + "";
                                RecognitionResources recRes = RecognitionResources.Get(ResourcesHelper.GetLocalResInfo(bookID, "0"));
                                // Books whose local resources exist and are not downloading are
                                // skipped.
                                if (recRes == null || !(recRes.ResourcesExists() && !recRes.IsDownloading()))
                                {
                                    // The book just found is excluded because CheckAndLoad already
                                    // handles it; IDs missing from the list are skipped too.
                                    if (dict.ContainsKey(id) && id != info.id)
                                    {
                                        var res = dict[id].res_list[0];
                                        Debug.Log("找到对应ID:" + bookID);

                                        ResInfo resInfo = new ResInfo()
                                        {
                                            bookID = bookID,
                                            bookName = bookNameDict[id],
                                            resID = "0",

                                            version = res.version,
                                            name = res.name,
                                            urlPath = res.path,
                                        };

                                        recRes = RecognitionResources.Get(resInfo);
                                        recRes.WriteResInfo();

                                        o.OnNext(recRes);
                                    }
                                }
                            }

                            // 集中在一起完成，最后alert提示
                            o.OnCompleted();
                        });
                      return Disposable.Empty;
                  });

                  // 正式流程
                  var ret = bookId_rrq.ObserveOnMainThread()
                      .Subscribe(
                      (rr) =>
                      {
                          // Unlike CheckAndLoad, false is passed as the second argument for these
                          // set downloads.
                          var dTask = DownloadManager.Instance.AddToDownloadList(new BookCheckResDownloadUnit(rr.BookName, rr, true), false);

                          // dc is a captured parameter, so once a control is found or created for
                          // the first book, later books reuse it; a control passed in is renamed
                          // after the set instead.
                          if (dc == null)
                          {
                              dc = DownloadManager.Instance.GetDingControl(dTask);
                              if (dc == null)
                              {
                                  dc = new DownloadManager.DingControl(setData.name);
                              }
                          }
                          else
                          {
                              dc.mainName = setData.name;
                          }
                          dc.AddTask(dTask.TaskID);

                          DownloadManager.Instance.AddDingControl(dTask, dc);
                      }
                      );
              }
              );
    }

    private void OnDestroy()
    {
        // Ends the cover prompt and any pending resource fetches before the controllers are
        // disposed.
        composite.Clear();

        foreach (var b in bookControllerDict)
        {
            b.Value.Dispose();
        }

        FairyGUIUtil.VolumeTips(false);
    }

    #endregion Method
}
