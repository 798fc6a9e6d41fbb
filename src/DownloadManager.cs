/*
 * Keeps a singleton queue of DownloadUnit tasks, runs at most two of them at a time in priority
 * order, and plays a sound and shows a toast when a tracked group of tasks has finished. The first
 * access to Instance creates the temp folder and a hidden host object. Unless the app version
 * changed, it also restores the list saved in download_list.bin. AddToDownloadList adds, resumes
 * or replaces a unit and starts a scheduling loop that sorts active units, subscribes to
 * Download() for the top ones and cancels the rest. Results from those subscriptions drive the
 * DingControl checks and the callbacks that Stop registered, and the list is written back to disk
 * on pause and on quit.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Net.Security;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Serialization.Formatters.Binary;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DownloadManager : MonoBehaviour
{
    /// <summary>
    /// 收藏字控制器
    /// </summary>
    public class DingControl
    {
        /// <summary>
        /// Text shown in the completion toast when CompleteDingIfShould rings for the group.
        /// </summary>
        public string mainName;
        /// <summary>
        /// IDs that must all be Finished before the group rings; IDs the manager no longer lists
        /// are dropped while ShouldDing checks them.
        /// </summary>
        private List<string> _tasks = new List<string>();
        
        /// <summary>
        /// 识别下载无先后顺序，掌握一个就能提醒
        /// </summary>
        private List<string> _recognitionTasks = new List<string>();
        /// <summary>
        /// Recognition IDs already announced; the gap between this count and
        /// _recognitionTasks.Count is how many are still unannounced.
        /// </summary>
        private List<string> _dingedRecognitionTasks = new List<string>();

        public DingControl(string name)
        {
            mainName = name;
        }

        /// <summary>
        /// Null and duplicate IDs are ignored, so each ID is checked only once per pass.
        /// </summary>
        public void AddTask(string taskID)
        {
            if (taskID == null)
            {
                return;
            }

            if (_tasks.Contains(taskID))
            {
                return;
            }
            
            _tasks.Add(taskID);
        }
        
        public void AddRecognitionTask(string taskID)
        {
            if (taskID == null)
            {
                return;
            }

            if (_recognitionTasks.Contains(taskID))
            {
                return;
            }
            
            _recognitionTasks.Add(taskID);
        }

        /// <summary>
        /// A recognition ID rings at once, and is recorded as announced, while more than one
        /// recognition task is unannounced. For example, with three registered and none announced,
        /// 3-0=2&gt;1 rings; after two rings 3-2=1 and the check fails. Any other ID rings only
        /// when every task in _tasks still known to the manager is Finished. An empty _tasks never
        /// rings.
        /// </summary>
        public bool ShouldDing(string taskID)
        {
            //识别文章，当前下载的加入已完成列表，仅一个任务时不提醒
            if (_recognitionTasks != null && _recognitionTasks.Contains(taskID) && _recognitionTasks.Count - _dingedRecognitionTasks.Count > 1)
            {
                _dingedRecognitionTasks.Add(taskID);
                return true;
            }
            //讲座和识字只判断自身
            if (_tasks == null || _tasks.Count == 0)
            {
                return false;
            }

            // Walks backwards so RemoveAt on an unknown ID does not skip the next entry.
            for (int i = _tasks.Count - 1; i >= 0; i --)
            {
                DownloadUnit unit = Instance.GetTask(_tasks[i]);
                if (unit == null)
                {
                    _tasks.RemoveAt(i);
                    continue;
                }

                if (unit.State != DownloadState.Finished)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Called by the scheduling loop when a unit finishes. After ringing, every unit in _tasks
        /// is unregistered from the manager's map, so later completions in the same group stay
        /// silent. GetTask gives null for an ID no longer listed, and RemoveDingControl ignores
        /// null.
        /// </summary>
        public void CompleteDingIfShould(DownloadUnit unit)
        {
            if (unit == null)
            {
                return;
            }
            
            //播放完成提示音
            if (ShouldDing(unit.TaskID))
            {
                DownloadManager.Instance.Ding(this.mainName);
                //避免重复提醒
                foreach (string taskID in _tasks)
                {
                    DownloadManager.Instance.RemoveDingControl(Instance.GetTask(taskID));
                }
            }
        }

        /// <summary>
        /// 补充提示完成，用于识字文章
        /// </summary>
        /// <param name="unitID"></param>
        /// <returns></returns>
        public DownloadUnit CheckSupplementDing(string unitID)
        {
            //识别文章
            if (_recognitionTasks.Count - _dingedRecognitionTasks.Count > 1)
            {
                // Takes the first recognition task other than unitID that is not yet announced,
                // marks it announced and returns its unit. That unit is null if the ID has left
                // the manager list. This runs only while more than one task is unannounced, so
                // nothing is returned once a single one remains.
                foreach (string recognitionID in _recognitionTasks)
                {
                    if (recognitionID == unitID || _dingedRecognitionTasks.Contains(recognitionID))
                    {
                        continue;
                    }

                    _dingedRecognitionTasks.Add(recognitionID);
                    return DownloadManager.Instance.GetTask(recognitionID);
                }
            }

            return null;
        }
        
        /// <summary>
        /// 补充提示完成，用于识字文章
        /// </summary>
        /// <param name="unit"></param>
        public void SupplementDingIfShould(DownloadUnit unit)
        {
            if (unit == null)
            {
                return;
            }

            DownloadUnit supplementUnit = CheckSupplementDing(unit.TaskID);
            if (supplementUnit != null)
            {
                // Rings with the supplemented unit's own TaskName rather than mainName.
                DownloadManager.Instance.Ding(supplementUnit.TaskName);
            }
        }
    }

    private static DownloadManager _instance;

    
    /// <summary>
    /// Builds the manager lazily on first access. The HTTPS callback added here accepts a
    /// certificate only when SslPolicyErrors is None.
    /// </summary>
    public static DownloadManager Instance
    {
        get
        {
            if (_instance == null)
            {
                if (!Directory.Exists(DefaultDownloadTempPath))
                {
                    Directory.CreateDirectory(DefaultDownloadTempPath);
                }

                //https检验
                ServicePointManager.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;
                // Reuses a DownloadManager already in a scene. Only when none exists is a hidden,
                // unsaved host created and the saved list loaded.
                _instance = FindObjectOfType(typeof(DownloadManager)) as DownloadManager;
                if (_instance == null)
                {
                    var go = new GameObject();
                    go.hideFlags = HideFlags.HideAndDontSave;
                    _instance = go.AddComponent<DownloadManager>();
                    // Inited turns true only on this path, not when an existing scene object was
                    // found.
                    Inited = true;
                    // After a version change the saved file is skipped and the queue starts empty.
                    if (!AppConfig.VersionChanged)
                    {
                        //读取文件
                        Observable.Create<List<DownloadUnit>>((o) =>
                        {
                            try
                            {
                                BinaryFormatter formatter = new BinaryFormatter();
                                string listPath = Path.Combine(AppConfig.DATA_PATH, "download_list.bin");
                                using Stream stream = new FileStream(listPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                                List<DownloadUnit> list = (List<DownloadUnit>) formatter.Deserialize(stream);
                                stream.Close();
                                o.OnNext(list);
                                o.OnCompleted();
                            }
                            catch (Exception e)
                            {
                                o.OnError(e);
                            }

                            return Disposable.Create(() => { });
                        }).Subscribe(list =>
                        {
                            Debug.Log("反序列化：" + list);
                            // Replaces the static list as a whole with the loaded one.
                            _downloadList = list;
                            //初始化下载状态为暂停
                            for (int i = _downloadList.Count - 1; i >= 0; i--)
                            {
                                DownloadUnit unit = _downloadList[i];
                                if (unit.State == DownloadState.Finished)
                                {
                                    _downloadList.Remove(unit);
                                }
                                else if(unit.State == DownloadState.Waiting || unit.State == DownloadState.Downloading)
                                {
                                    unit.State = DownloadState.Paused;
                                }
                            }
                        }, (e) =>
                        {
                            Debug.Log(e);
                        });
                    }
                }
                
            }

            return _instance;
        }
    }

    public static bool Inited;

    // ReSharper disable once InconsistentNaming
    private static int MAX_COUNT_SIMULTANEOUS_DOWNLOAD = 2;

    // ReSharper disable once InconsistentNaming
    private static int NO_NETWORK_TIPS_INTERVAL = 5;
    public static string DefaultDownloadPath = Path.Combine(AppConfig.DATA_PATH, "Downloads");
    public static string DefaultDownloadTempPath = Path.Combine(DefaultDownloadPath, "Temp");

    /// <summary>
    /// Static list of units in any state; the scheduler acts only on the Waiting and Downloading
    /// ones.
    /// </summary>
    private static List<DownloadUnit> _downloadList = new List<DownloadUnit>();
    /// <summary>
    /// Running subscription per unit. Its size decides whether the loop keeps going and whether
    /// IsDownloading is true.
    /// </summary>
    private Dictionary<DownloadUnit, IDisposable> _downloadingMap = new Dictionary<DownloadUnit, IDisposable>();
    private bool _downloading;
    /// <summary>
    /// Priority of the top active unit in the last pass. Cut-in-line units get one more so they
    /// sort first. It starts at 1, the value that Stop and completion reset a unit to.
    /// </summary>
    private int _shouldDownloadHighestPriority = 1;
    /// <summary>
    /// Maps a unit to the DingControl that watches it; several units may share one control to form
    /// a group.
    /// </summary>
    private Dictionary<DownloadUnit, DingControl> _dcs = new Dictionary<DownloadUnit, DingControl>();

    public bool IsDownloading
    {
        get { return _downloading; }
    }

    public List<DownloadUnit> DownloadList
    {
        get { return _downloadList; }
    }

    private IDisposable _checkUpdateDisposable;

    public event Action<bool> OnDownloadingStateChanged;

    /// <summary>
    /// Checks the current invocation list so the same delegate is not subscribed twice;
    /// Array.IndexOf uses delegate equality, so the same method on the same target counts as
    /// present.
    /// </summary>
    public void AddUniqueOnDownloadingStateChanged(Action<bool> action)
    {
        if (OnDownloadingStateChanged == null)
        {
            OnDownloadingStateChanged += action;
        }
        else
        {
            if (Array.IndexOf(OnDownloadingStateChanged.GetInvocationList(), action) < 0)
            {
                OnDownloadingStateChanged += action;
            }
        }
    }
    
    public void RemoveUniqueOnDownloadingStateChanged(Action<bool> action)
    {
        OnDownloadingStateChanged -= action;
    }

    public DingControl GetDingControl(DownloadUnit unit)
    {
        if (unit == null)
        {
            return null;
        }

        if (_dcs.ContainsKey(unit))
        {
            return _dcs[unit];
        }

        return null;
    }

    /// <summary>
    /// Replaces any control already stored for the unit.
    /// </summary>
    public void AddDingControl(DownloadUnit unit, DingControl dc)
    {
        if (unit == null)
        {
            return;
        }

        if (_dcs.ContainsKey(unit))
        {
            _dcs.Remove(unit);
        }
        _dcs.Add(unit, dc);
    }
    
    public void RemoveDingControl(DownloadUnit unit)
    {
        if (unit == null)
        {
            return;
        }
        if (_dcs.ContainsKey(unit))
        {
            _dcs.Remove(unit);
        }
    }

    /// <summary>
    /// Keeps the first instance and destroys any later duplicate, and DontDestroyOnLoad keeps the
    /// singleton across scene loads.
    /// </summary>
    void Awake()
    {
        DontDestroyOnLoad(this.gameObject);

        if (_instance == null)
            _instance = this;
        else
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Works under the lock and matches by TaskID, newest entry first. A new ID is appended. An
    /// equal existing unit is kept and its state adjusted. A different unit with the same ID takes
    /// the old one's slot after the old one is stopped. cutInLine sets priority one above the
    /// current top, so a top of 1 gives 2. Returns the unit now in the list, which may be
    /// existedUnit rather than the argument.
    /// </summary>
    public DownloadUnit AddToDownloadList(DownloadUnit unit, bool cutInLine = false)
    {
        lock (this)
        {
            //加入下载队列
            if (unit == null)
            {
                Debug.Log("空任务");
                return null;
            }
            DownloadUnit ret = unit;
            DownloadUnit existedUnit = null;
            for (int i = _downloadList.Count - 1; i >= 0; i--)
            {
                DownloadUnit u = _downloadList[i];
                if (u.TaskID == unit.TaskID)
                {
                    existedUnit = u;
                    break;
                }
            }

            if (existedUnit == null)
            {
                Debug.Log("无已存在书本下载任务，新增");
                _downloadList.Add(unit);
                if (cutInLine)
                {
                    unit.priority = _shouldDownloadHighestPriority + 1;
                }
            }
            else
            {
                // Equality is as DownloadUnit defines it; a unit that is not equal but has the
                // same TaskID replaces the old one below.
                if (existedUnit.Equals(unit))
                {
                    Debug.Log("已存在相同任务");
                    if (existedUnit.State == DownloadState.Downloading || existedUnit.State == DownloadState.Waiting)
                    {
                        Debug.Log("下载中....");
                    }
                    else if (existedUnit.State == DownloadState.Paused)
                    {
                        Debug.Log("下载任务已暂停，恢复下载...");
                        existedUnit.State = DownloadState.Waiting;
                    }
                    else if (existedUnit.State == DownloadState.Failed)
                    {
                        Debug.Log("下载失败了，重下...");
                        existedUnit.State = DownloadState.Waiting;
                    }
                    else if (existedUnit.State == DownloadState.Finished)
                    {
                        if (existedUnit.CheckDownloadedValid())
                        {
                            Debug.Log("下载任务已完成...");
                        }
                        else
                        {
                            Debug.Log("任务已完成，但资源不完整，重下");
                            existedUnit.Reset();
                        }
                    }

                    ret = existedUnit;
                    if (cutInLine)
                    {
                        // Only a unit that is now Waiting or Downloading is bumped ahead.
                        if (ret.State == DownloadState.Waiting || ret.State == DownloadState.Downloading)
                        {
                            ret.priority = _shouldDownloadHighestPriority + 1;
                            Debug.Log("插队下载已有任务:" + ret.TaskID);
                        }
                    }
                }
                else
                {
                    Debug.Log("存在不同任务");
                    // The index is read before removal so the replacement keeps the old unit's
                    // slot.
                    int position = _downloadList.IndexOf(existedUnit);
                    _downloadList.Remove(existedUnit);
                    //停止
                    StopInternal(existedUnit);
                    unit.State = DownloadState.Waiting;
                    _downloadList.Insert(position, unit);
                    if (cutInLine)
                    {
                        unit.priority = _shouldDownloadHighestPriority + 1;
                    }
                }
            }
            // Starts the loop if it is not already running; a running loop picks the change up on
            // its next pass.
            StartCheckDownloadListState();
            return ret;
        }
    }

    /// <summary>
    /// Linear search returning the first unit with that ID, or null when none matches.
    /// </summary>
    public DownloadUnit GetTask(string taskID)
    {
        foreach (DownloadUnit unit in DownloadList)
        {
            if (unit.TaskID == taskID)
            {
                return unit;
            }
        }

        return null;
    }

    /// <summary>
    /// onStopComplete runs at once when the unit is null, only Waiting, or has no running
    /// subscription. For a running unit it is stored, replacing any earlier callback, and runs once
    /// the download reports Paused in the scheduler.
    /// </summary>
    private void StopInternal(DownloadUnit unit, Action onStopComplete=null)
    {
        if (unit == null)
        {
            if (onStopComplete != null)
            {
                onStopComplete.Invoke();
            }
            return;
        }
        
        if (unit.State == DownloadState.Waiting)
        {
            // A Waiting unit has nothing to cancel; Paused simply keeps the scheduler from picking
            // it.
            unit.State = DownloadState.Paused;
            if (onStopComplete != null)
            {
                onStopComplete.Invoke();
            }
            return;
        }
        
        if (_downloadingMap.ContainsKey(unit))
        {
            if (onStopComplete != null)
            {
                if (_stopCompleteActions.ContainsKey(unit))
                {
                    _stopCompleteActions[unit] = onStopComplete;
                }
                else
                {
                    _stopCompleteActions.Add(unit, onStopComplete);
                }
            }
            unit.StopDownload();
        }
        else
        {
            if (onStopComplete != null)
            {
                onStopComplete.Invoke();
            }
        }
    }

    private Dictionary<DownloadUnit, Action> _stopCompleteActions = new Dictionary<DownloadUnit, Action>();

    /// <summary>
    /// Also resets priority to 1, so any cut-in-line bump is lost.
    /// </summary>
    public void Stop(DownloadUnit unit, Action onStopComplete=null)
    {
        StopInternal(unit, onStopComplete);
        if (unit != null)
        {
            unit.priority = 1;
        }
    }
    public void Stop(string taskID, Action onStopComplete = null)
    {
        Stop(GetTask(taskID), onStopComplete);
    }

    /// <summary>
    /// Removing the unit from the list before stopping it keeps the scheduler from picking it
    /// again.
    /// </summary>
    public void Delete(string taskID, Action onStopComplete=null)
    {
        DownloadUnit unit = GetTask(taskID);
        _downloadList.Remove(unit);
        Stop(unit, onStopComplete);
    }
    

    /// <summary>
    /// Starts at -10 so the first no-network tip is never held back by the 5-second interval.
    /// </summary>
    private float _lastNoNetworkTipsTime = -10;
    /// <summary>
    /// Created on the first Ding and reused afterwards.
    /// </summary>
    private MyAudioClip _ding;
    
    public void Ding(string name)
    {
        if (_ding == null)
        {
            _ding = new MyAudioClip("audio/download_completed_ding.mp3");
        }
        Util.PlayMyAudioClip(this.gameObject, _ding, 1f);
        FairyGUIUtil.Toast(name + " 下载完成", 2);
    }

    

    /// <summary>
    /// Only one loop exists at a time. It disposes itself once nothing is running, and the next
    /// AddToDownloadList starts it again.
    /// </summary>
    private void StartCheckDownloadListState()
    {
        if (_checkUpdateDisposable != null)
        {
            return;
        }

        // SampleFrame runs one pass every Application.targetFrameRate frames, about once a second
        // when that rate is met. Where skips passes while the list is empty and nothing is marked
        // as downloading.
        _checkUpdateDisposable = Observable.EveryUpdate().SampleFrame(Application.targetFrameRate, FrameCountType.Update).Where(_ => _downloadList.Count > 0 || _downloading).Subscribe(_ =>
        {
            lock (this)
            {
                //按优先级排序
                List<DownloadUnit> actualList = new List<DownloadUnit>();
                // Only Waiting and Downloading units compete for slots.
                foreach (DownloadUnit unit in _downloadList)
                {
                    if (unit.State == DownloadState.Waiting || unit.State == DownloadState.Downloading)
                    {
                        actualList.Add(unit);
                    }
                }

                //冒泡排序
                for (int i = 0; i < actualList.Count - 1; i ++)
                {
                    for (int j = 0; j < actualList.Count - 1 - i; j++)
                    {
                        // Swaps when the left priority is lower, so the list ends highest first.
                        // Equal priorities keep list order, so priorities 1,3,1 become 3,1,1.
                        if (actualList[j].priority < actualList[j + 1].priority)
                        {
                            DownloadUnit swapTemp = actualList[j];
                            actualList[j] = actualList[j + 1];
                            actualList[j + 1] = swapTemp;
                        }
                    }
                }
                
                int downloadingCount = 0;
                foreach (DownloadUnit item in actualList)
                {
                    // The first sorted item has the highest priority; cut-in-line requests bump
                    // one above it.
                    if (downloadingCount == 0)
                    {
                        _shouldDownloadHighestPriority = item.priority;
                    }
                    // The first MAX_COUNT_SIMULTANEOUS_DOWNLOAD units get slots, and ones already
                    // running just keep their slot.
                    if (downloadingCount < MAX_COUNT_SIMULTANEOUS_DOWNLOAD)
                    {
                        if (_downloadingMap.ContainsKey(item))
                        {
                            downloadingCount++;
                            continue;
                        }

                        Debug.Log("下载图书：" + item.TaskID);
                        // Every outcome (cancel, completion notice or error) removes the map
                        // entry, so the unit can be started again on a later pass.
                        _downloadingMap.Add(item, item.Download().DoOnCancel(() =>
                        {
                            Debug.Log("下载取消，移除下载监听者");
                            if (_downloadingMap.ContainsKey(item))
                            {
                                _downloadingMap.Remove(item);
                            }
                        }).Subscribe(state =>
                        {
                               Debug.Log("任务结束:" + state + " ，移除下载监听者");
                               if (_downloadingMap.ContainsKey(item))
                               {
                                   _downloadingMap.Remove(item);
                               }
                               // A finished unit drops back to priority 1 and may trigger its
                               // group's completion sound.
                               if (state == DownloadWorker.Finished)
                               {
                                   //重置优先级
                                   item.priority = 1;
                                   //成功了
                                   DingControl dc = GetDingControl(item);
                                   if (dc != null)
                                   {
                                       dc.CompleteDingIfShould(item);
                                   }
                               }
                               else if (state == DownloadWorker.Paused)
                               {
                                   // Runs the callback StopInternal stored for this unit once,
                                   // then forgets it.
                                   if (_stopCompleteActions.ContainsKey(item))
                                   {
                                       Action action = _stopCompleteActions[item];
                                       _stopCompleteActions.Remove(item);
                                       action.Invoke();
                                   }
                               }
                               else if (state == DownloadWorker.Failed && Application.internetReachability == NetworkReachability.NotReachable && Time.realtimeSinceStartup - _lastNoNetworkTipsTime > NO_NETWORK_TIPS_INTERVAL)
                               {
                                   // An offline failure shows at most one tip per
                                   // NO_NETWORK_TIPS_INTERVAL seconds: failures at 20 s and 23 s
                                   // give one tip, and one at 26 s gives another. The time is
                                   // stamped even on Splash, where nothing is shown.
                                   _lastNoNetworkTipsTime = Time.realtimeSinceStartup;
                                   if (SceneManager.GetActiveScene().name == "Splash")
                                   {
                                       Debug.Log("欢迎页不提示无网络");
                                   }
                                   else if (SceneManager.GetActiveScene().name == "Reading")
                                   {
                                       // The Reading scene shows the tip through its own
                                       // TipsController instead of a FairyGUI toast.
                                       TipsController tipsController = FindObjectOfType<TipsController>();
                                       tipsController.ShowTips(new NoInternetTips(tipsController.NoInternetClip));
                                   }
                                   else
                                   {
                                       FairyGUIUtil.NoInternetTips(2);
                                   }
                               }
                           },
                            (ex) =>
                            {
                                Debug.Log("任务出错");
                                // The same throttled offline tip as a Failed result; the map entry
                                // is then removed.
                                if (Application.internetReachability == NetworkReachability.NotReachable && Time.realtimeSinceStartup - _lastNoNetworkTipsTime > NO_NETWORK_TIPS_INTERVAL)
                                 {
                                    _lastNoNetworkTipsTime = Time.realtimeSinceStartup;
                                    if (SceneManager.GetActiveScene().name == "Splash")
                                    {
                                        Debug.Log("欢迎页不提示无网络");
                                    }
                                    else if (SceneManager.GetActiveScene().name == "Reading")
                                    {
                                        TipsController tipsController = FindObjectOfType<TipsController>();
                                        tipsController.ShowTips(new NoInternetTips(tipsController.NoInternetClip));
                                    }
                                    else
                                    {
                                        FairyGUIUtil.NoInternetTips(2);
                                    }
                                }

                                if (_downloadingMap.ContainsKey(item))
                                {
                                    _downloadingMap.Remove(item);
                                }
                            })
                        );


                        downloadingCount++;
                    }
                    else
                    {
                        //超过同时下载任务上限，在下载队列中的，变成Waiting状态
                        if (_downloadingMap.ContainsKey(item))
                        {
                            // Disposing fires DoOnCancel, which removes the entry, and Waiting
                            // lets the unit resume when a slot frees.
                            _downloadingMap[item].Dispose();
                            item.State = DownloadState.Waiting;
                        }
                    }
                }

                // Listeners hear only transitions: false once when nothing runs, then the loop
                // ends; true once when something starts.
                if (_downloadingMap.Count == 0)
                {
                    if (_downloading)
                    {
                        _downloading = false;
                        if (OnDownloadingStateChanged != null)
                        {
                            OnDownloadingStateChanged.Invoke(false);
                        }
                    }

                    _checkUpdateDisposable.Dispose();
                    _checkUpdateDisposable = null;
                }
                else
                {
                    if (!_downloading)
                    {
                        _downloading = true;
                        if (OnDownloadingStateChanged != null)
                        {
                            OnDownloadingStateChanged.Invoke(true);
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// Saves only when the app is paused, not when it resumes.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            SaveDownloadList();
        }
    }
    
    /// <summary>
    /// Serializes the whole list, Finished and Paused units included, to memory first. It then
    /// truncates or creates download_list.bin and writes it. Errors are only logged, and the work
    /// runs on the calling thread when Subscribe is called.
    /// </summary>
    private static void SaveDownloadList()
    {
        //保存下载列表
        Observable.Create<bool>((o) =>
        {
            try
            {
                BinaryFormatter formatter = new BinaryFormatter();
                MemoryStream ms = new MemoryStream(2048);
                formatter.Serialize(ms, Instance.DownloadList);
                byte[] bytes = ms.ToArray();
                FileStream fs;
                string listPath = Path.Combine(AppConfig.DATA_PATH, "download_list.bin");
                if (File.Exists(listPath))
                {
                    fs = new FileStream(listPath, FileMode.Truncate);
                }
                else
                {
                    fs = new FileStream(listPath, FileMode.OpenOrCreate);
                }
                try
                {
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Flush();
                }
                finally
                {
                    fs.Close();
                }
                o.OnNext(true);
                o.OnCompleted();
            }
            catch (Exception e)
            {
                o.OnError(e);
            }

            return Disposable.Create(() => { });
        }).Subscribe(state =>
        {
            Debug.Log("序列化：" + state);
        }, (e) =>
        {
            Debug.Log(e);
        });
    }

    /// <summary>
    /// Keeps the quit cleanup from running twice.
    /// </summary>
    private volatile bool _firstQuit = true;

    private void OnApplicationQuit()
    {
        lock (this)
        {
            if (!_firstQuit)
            {
                return;
            }

            _firstQuit = false;
            Debug.Log("OnApplicationQuit");
            if (_downloadingMap != null)
            {
                // Disposables are copied first because disposing fires DoOnCancel, which removes
                // entries from _downloadingMap and would break a foreach over it.
                List<IDisposable> content = new List<IDisposable>();
                foreach (KeyValuePair<DownloadUnit, IDisposable> entry in _downloadingMap)
                {
                    content.Add(entry.Value);
                }

                foreach (IDisposable disposable in content)
                {
                    disposable.Dispose();
                }

            }
            // Units saved while still Waiting or Downloading are turned into Paused by the next
            // load.
            SaveDownloadList();
        }
    }
}
