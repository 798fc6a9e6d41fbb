/*
 * Loads the app's JSON configuration and content data from the server first, then from a copy
 * saved under the local DB folder, then from the copy shipped in streaming assets. GetVersion
 * fetches a version manifest first. For each config file and each content kind, it gives a remote
 * path and a version string. GetConfigData compares that string with one saved in PlayerPrefs to
 * decide whether to download again, while the per-item getters build URLs from the manifest paths
 * plus an id. Parsed results stay in memory on one shared instance until ClearConfigData drops
 * them, and every result is delivered as a UniRx observable.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using UniRx;
using System;
using APIFunctionModel;
using Version = APIFunctionModel.Version;
using Resources = APIFunctionModel.Resources;

public class APIFunction
{

    /// <summary>
    /// Timeout limit in milliseconds for every server request here. A request that takes longer
    /// than 2.5 s fails, and the caller falls back to the saved local copy.
    /// </summary>
    private const int NETWORK_TIMEOUT = 2500;

    /// <summary>
    /// Created lazily by Instance; all state below lives on this one object.
    /// </summary>
    private static APIFunction _instance;

    /// <summary>
    /// Per-file record for one config file: where its local copy lives, which PlayerPrefs key holds
    /// the version of that copy, and the parsed object once loaded.
    /// </summary>
    private class MemoryConfigData
    {
        /// <summary>
        /// Null means not loaded yet. GetVersion and GetConfigData fill it, and ClearConfigData
        /// sets it back to null so the next call loads again.
        /// </summary>
        public object APIFunctionModelObj;
        public string LocalJsonPath;
        public string FileName;
        /// <summary>
        /// Key under which the version string of the saved local copy is kept. It is null for the
        /// version manifest, which is never compared against a stored version.
        /// </summary>
        public string PlayerPrefsManagerKey;

        public MemoryConfigData(string filename, string playerPrefsManagerKey)
        {
            FileName = filename;
            // For example, "books.json" becomes <DATA_PATH>/DB/books.json. LOCAL_DB_PATH is a
            // static field set before any instance exists, so it is ready here.
            LocalJsonPath = Path.Combine(LOCAL_DB_PATH, filename);
            PlayerPrefsManagerKey = playerPrefsManagerKey;
        }
    }

    /// <summary>
    /// Keyed by the file-name constants below. GetConfigData indexes it directly, so a name missing
    /// from it throws KeyNotFoundException.
    /// </summary>
    private Dictionary<string, MemoryConfigData> ConfigDictionary;

    public const string VERSION_JSON = "version.json";
    public const string RESOURCES_JSON = "resources.json";
    public const string BOOKS_JSON = "books.json";
    public const string SHOP_JSON = "shop.json";
    public const string MIXBOOKS_JSON = "mix_books.json";
    public const string STORE_JSON = "store.json";
    public const string RECOMMEND_JSON = "recommend.json";
    public const string STORE_SEARCH_LIST_JSON = "store_search_list.json";
    public const string CLASSIFICATION_JSON = "classification.json";
    public const string BARCODE_JSON = "barcode.json";

    /// <summary>
    /// The file on disk and on the server is volumes.json; GetVersionItem maps it to the manifest's
    /// volume entry.
    /// </summary>
    public const string PART_OF_SET_JSON = "volumes.json";

    /// <summary>
    /// cos本地存储路径
    /// </summary>
    private static string LOCAL_DB_PATH = Path.Combine(AppConfig.DATA_PATH, "DB");
    /// <summary>
    /// Static fields initialize in text order, so LOCAL_DB_PATH is already set when these folder
    /// paths are combined. Each folder holds one saved JSON file per item id, written by the
    /// matching per-item getter.
    /// </summary>
    public static string BOOK_SET_PATH = Path.Combine(LOCAL_DB_PATH, "book_set");
    public static string GOODS_PATH = Path.Combine(LOCAL_DB_PATH, "goods");
    public static string BOOK_PATH = Path.Combine(LOCAL_DB_PATH, "book");
    public static string CATEGORY_PATH = Path.Combine(LOCAL_DB_PATH, "category");
    public static string TAG_PATH = Path.Combine(LOCAL_DB_PATH, "tag");
    public static string THEME_PATH = Path.Combine(LOCAL_DB_PATH, "section");

    /// <summary>
    /// Private, so the only way to get an object is through Instance.
    /// </summary>
    private APIFunction()
    {
        // One entry per config file, paired with the PlayerPrefs key that records which server
        // version its local copy holds. GetVersion's reset loop walks this table, so a file added
        // here is also cleared when the app version changes.
        ConfigDictionary = new Dictionary<string, MemoryConfigData>(){
            {VERSION_JSON, new MemoryConfigData(VERSION_JSON,null)},
            {RESOURCES_JSON, new MemoryConfigData(RESOURCES_JSON,"config_resources_version")},
            {BOOKS_JSON, new MemoryConfigData(BOOKS_JSON,"data_books_version")},
            {SHOP_JSON, new MemoryConfigData(SHOP_JSON,"config_shop_version")},
            {MIXBOOKS_JSON, new MemoryConfigData(MIXBOOKS_JSON,"data_mixbooks_version")},
            {STORE_JSON, new MemoryConfigData(STORE_JSON,"data_store_version")},
		    {STORE_SEARCH_LIST_JSON, new MemoryConfigData(STORE_SEARCH_LIST_JSON,"data_store_search_list_version")},
		    {CLASSIFICATION_JSON, new MemoryConfigData(CLASSIFICATION_JSON,"data_classify_version")},
		    {RECOMMEND_JSON, new MemoryConfigData(RECOMMEND_JSON,"data_recommend_version")},
            {BARCODE_JSON, new MemoryConfigData(BARCODE_JSON,"data_barcode_version")},
            { PART_OF_SET_JSON,new MemoryConfigData(PART_OF_SET_JSON,"data_part_of_set_version")}
        };
        _bookSetDataCache = new Dictionary<string, BookSetData>();
        _bookSetDataOrder = new List<string>();

        // The folders are created once, on first access to Instance. The getters later call
        // File.WriteAllText into them, and that would throw if a folder were missing.
        if (!Directory.Exists(LOCAL_DB_PATH))
            Directory.CreateDirectory(LOCAL_DB_PATH);

        if (!Directory.Exists(BOOK_SET_PATH))
            Directory.CreateDirectory(BOOK_SET_PATH);

        if (!Directory.Exists(GOODS_PATH))
            Directory.CreateDirectory(GOODS_PATH);

        if (!Directory.Exists(BOOK_PATH))
            Directory.CreateDirectory(BOOK_PATH);

        if (!Directory.Exists(CATEGORY_PATH))
            Directory.CreateDirectory(CATEGORY_PATH);

        if (!Directory.Exists(TAG_PATH))
            Directory.CreateDirectory(TAG_PATH);

        if (!Directory.Exists(THEME_PATH))
            Directory.CreateDirectory(THEME_PATH);
    }

    /// <summary>
    /// The first read constructs the object, which also creates the local folders.
    /// </summary>
    public static APIFunction Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new APIFunction();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Drops only in-memory data: the files on disk and the PlayerPrefs version keys stay, so the
    /// next calls reload from the server or the disk. The book-set cache and its order list are
    /// cleared together so they stay in step.
    /// </summary>
    public void ClearConfigData()
    {
        foreach (var item in ConfigDictionary)
        {
            item.Value.APIFunctionModelObj = null;
        }
        _resourcesCacheDict = null;
	    _barcodeCacheDict = null;
	    _barcodeCacheString = null;
	    _bookSetDataCache.Clear();
	    _bookSetDataOrder.Clear();
    }

    /// <summary>
    /// True while a manifest load started by GetVersion has not yet stored a result or failed.
    /// Other calls to GetVersion wait on it instead of starting a second load.
    /// </summary>
    private bool versionLoading = false;

    /// <summary>
    /// Returns the version manifest. It uses the in-memory copy if there is one, waits if a load is
    /// already running, and otherwise tries the server, then the saved file, then the shipped file.
    /// </summary>
    public IObservable<Version> GetVersion()
    {
        // Once the manifest is stored it is reused for the rest of the session, unless
        // ClearConfigData runs.
        if (ConfigDictionary[VERSION_JSON].APIFunctionModelObj != null)
        {

            return Observable.Return(ConfigDictionary[VERSION_JSON].APIFunctionModelObj as Version);

        }
        else
        {
            // A second caller arriving during a load gets an observable that polls the shared flag
            // and result. It does not issue its own requests.
            if (versionLoading)
            {
                return Observable.Create<Version>(
                    o =>
                    {
                        // Until another call stores the manifest, this poll checks every 500 ms on
                        // a pool thread, so the main thread is never blocked. The result is then
                        // delivered back on the main thread; if that call fails on every source,
                        // the wait ends with an error.
                        while (ConfigDictionary[VERSION_JSON].APIFunctionModelObj == null && versionLoading)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                        if (ConfigDictionary[VERSION_JSON].APIFunctionModelObj == null)
                        {
                            o.OnError(new Exception("version not loaded"));
                            return Disposable.Empty;
                        }
                        o.OnNext(ConfigDictionary[VERSION_JSON].APIFunctionModelObj as Version);
                        o.OnCompleted();
                        return Disposable.Empty;
                    }
                ).SubscribeOn(Scheduler.ThreadPool).ObserveOnMainThread();
            }
            // The flag is set when GetVersion is called, before anything is subscribed, so callers
            // that follow wait on this load.
            versionLoading = true;
            // When the app version changed, every saved config file and its version key are
            // removed. Each file then counts as out of date and is downloaded again. The manifest
            // URL is also reset to the configured default.
            if (AppConfig.VersionChanged)
            {
                Debug.Log("版本不同了，移除旧版本json数据");
                PlayerPrefs.SetString("config_version_url", AppConfig.CONFIT_VERSION_URL);
                foreach (var item in ConfigDictionary)
                {
                    PlayerPrefs.DeleteKey(item.Value.PlayerPrefsManagerKey);
                    if (File.Exists(item.Value.LocalJsonPath))
                        File.Delete(item.Value.LocalJsonPath);
                }
                PlayerPrefs.SetString("app_version", Application.version);
            }
            // Later runs may use a URL taken from the last manifest (see the network step), with
            // the configured default used until one has been stored.
            string versionUrl = PlayerPrefs.GetString("config_version_url", AppConfig.CONFIT_VERSION_URL);
            Debug.Log(versionUrl);
            
            // The server manifest is parsed here, then written to disk on a pool thread. It is
            // handed back on the main thread, where the cache and flag are set.
            IObservable<Version> fromNetwork = ObservableWWW.Get(versionUrl)
                .Timeout(TimeSpan.FromMilliseconds(NETWORK_TIMEOUT))
                .Select(
                    text =>
                    {
                        Debug.Log("version from network");
                        APIFunctionModel<Version> model = JsonUtility.FromJson<APIFunctionModel<Version>>(text);
                        Version version = model.data;
                        // When the manifest's own address version differs from the stored one,
                        // both the version and the path are saved. The next manifest request then
                        // goes to that path.
                        if (PlayerPrefs.GetString("config_version_version", string.Empty) != version.address.version)
                        {
                            PlayerPrefs.SetString("config_version_version", version.address.version);
                            PlayerPrefs.SetString("config_version_url", version.address.path);
                        }
                        return model;
                    }
                )
                .ObserveOn(Scheduler.ThreadPool)
                .Select(
                    (model) =>
                    {
                        // The parsed model is serialized again and saved. The local fallback reads
                        // this file back in the same wrapper format.
                        File.WriteAllText(ConfigDictionary[VERSION_JSON].LocalJsonPath, JsonUtility.ToJson(model));
                        return model.data;
                    }
                )
                .ObserveOnMainThread();

            // The copy saved by the previous successful server load, read through a file URL so it
            // goes through the same WWW pipeline.
            IObservable<Version> fromLocal = ObservableWWW.Get(
                FileUtil.GetLocalFileScheme()
                + ConfigDictionary[VERSION_JSON].LocalJsonPath
            )
            .Select(
                text =>
                {
                    Debug.Log("version use local");
                    return JsonUtility.FromJson<APIFunctionModel<Version>>(text).data;
                }
            );

            // The manifest bundled with the app in streaming assets, used only if both the server
            // and the saved file fail.
            IObservable<Version> fromDefault = ObservableWWW.Get(
                FileUtil.GetStreamingPathForWWW() + VERSION_JSON
            )
            .Select(
                text =>
                {
                    Debug.Log("version use default");
                    return JsonUtility.FromJson<APIFunctionModel<Version>>(text).data;
                }
            );

            // Fallback order is server, then saved file, then bundled file. Each success stores
            // the manifest and clears the flag. If all three fail, only the flag is cleared, so
            // waiting callers end with "version not loaded" and the last error reaches this
            // subscriber.
            return fromNetwork
                .Do(version =>
                    {
                        ConfigDictionary[VERSION_JSON].APIFunctionModelObj = version;
                        versionLoading = false;
                    }
                )
                .Catch((Exception e)=> {
                    Debug.Log(e);
                    return fromLocal.Do(version =>
                        {
                            ConfigDictionary[VERSION_JSON].APIFunctionModelObj = version;
                            versionLoading = false;
                        }
                    ).Catch((Exception e1) =>
                    {
                        return fromDefault.Do(version =>
                            {
                                ConfigDictionary[VERSION_JSON].APIFunctionModelObj = version;
                                versionLoading = false;
                            }
                        ).DoOnError(e2 =>
                        {
                            versionLoading = false;
                        }
                        );
                    });
                });
        }
    }

    /// <summary>
    /// Returns one parsed config file by name. When the manifest's version for it differs from the
    /// version stored for the local copy, it downloads a new copy; otherwise it reads the local
    /// copy, then the bundled one. fileName must be one of the registered constants other than the
    /// version file.
    /// </summary>
    public IObservable<T> GetConfigData<T>(string fileName)
    {
        // Unknown names throw here, when the method is called, rather than inside the observable.
        MemoryConfigData memoryConfigData = ConfigDictionary[fileName];
        if (memoryConfigData.APIFunctionModelObj != null)
        {
            // The cached object is cast to T, so the same fileName must always be asked for with
            // the same T.
            return Observable.Return<T>((T)memoryConfigData.APIFunctionModelObj);
        }
        else
        {
            // Nothing is requested until subscription. The manifest is needed first because it
            // holds the remote path and the current version of this file.
            return Observable.Create<T>(o =>
              {
                  GetVersion().Subscribe(version =>
                   {
                       // For example, BOOKS_JSON resolves to version.books, whose path is
                       // downloaded and whose version is compared with the "data_books_version"
                       // key.
                       var versionItem = GetVersionItem(version,fileName);
                       
                       //使用本地的数据
                       
                       IObservable<T> fromLocal = ObservableWWW.Get(
                           FileUtil.GetLocalFileScheme()
                           + memoryConfigData.LocalJsonPath
                           )
                           .Select(
                           text =>
                           {
                               Debug.Log(fileName + " use local");
                               return JsonUtility.FromJson<APIFunctionModel<T>>(text).data;
                           });
                       
                       //使用.apk包里面的数据
                       IObservable<T> fromDefault = ObservableWWW.Get(
                          FileUtil.GetStreamingPathForWWW() + fileName)
                           .Select(
                           text =>
                           {
                               Debug.Log(fileName + " use default");
                               return JsonUtility.FromJson<APIFunctionModel<T>>(text).data;
                           });

                       // An empty or missing stored version never matches, so a first run or a
                       // reset after an app-version change always takes the download branch.
                       if (PlayerPrefs.GetString(memoryConfigData.PlayerPrefsManagerKey, string.Empty) != versionItem.version)
                       {
                           Debug.Log(fileName + " new version");
                           //更新本地的数据
                           IObservable<T> network = ObservableWWW.Get(versionItem.path)
                               .Timeout(TimeSpan.FromMilliseconds(NETWORK_TIMEOUT))
                               .ObserveOn(Scheduler.ThreadPool)
                               .Select(
                               text =>
                               {
                                   T data = JsonUtility.FromJson<APIFunctionModel<T>>(text).data;
                                   // Unlike the manifest, the raw response text is saved as
                                   // received. It is only saved after it parsed without error, so
                                   // an unreadable response never replaces the old copy.
                                   File.WriteAllText(memoryConfigData.LocalJsonPath, text);
                                   Debug.Log(fileName + " use network");
                                   return data;
                               }
                               )
                                .ObserveOnMainThread()
                                .Select(data =>
                                {
                                    // The version key is updated only after the parse and the file
                                    // write succeeded, and on the main thread where PlayerPrefs is
                                    // used. If the download fails, the key keeps its old value and
                                    // the next load tries the server again.
                                    PlayerPrefs.SetString(memoryConfigData.PlayerPrefsManagerKey, versionItem.version);
                                    return data;
                                })
                                .Do(data =>
                                {
                                    memoryConfigData.APIFunctionModelObj = data;
                                });
                           
                           // If the download fails or times out, the saved copy is used even
                           // though it is older. If that also fails, the bundled copy is used.
                           network.Catch(
                               (Exception e) => 
                               {
                                   Debug.LogWarning(e);
                                   return fromLocal.Do(data =>
                                   {
                                       memoryConfigData.APIFunctionModelObj = data;
                                   }).Catch(
                                       (Exception e1) =>
                                       {
                                           Debug.LogWarning(e1);
                                           // Data from the bundled copy is returned but not stored
                                           // in memory, so the next call goes through the lookup
                                           // again.
                                           return fromDefault;
                                       }
                                       );
                               }
                               )
                               .Subscribe(data =>
                               {
                                   o.OnNext(data);
                                   o.OnCompleted();
                               }
                               , o.OnError);
                       }
                       else
                       {
                           //使用本地或者.apk包里面的数据
                           Debug.Log(fileName + " old version"+ PlayerPrefs.GetString(memoryConfigData.PlayerPrefsManagerKey, string.Empty) + "|" + versionItem.version);
                           
                               
                               // The versions match, so the saved copy is current. The bundled
                               // copy is used only when the saved file cannot be read, for
                               // instance after it was deleted.
                               fromLocal.Do(data =>
                               {
                                   memoryConfigData.APIFunctionModelObj = data;
                               }).Catch(
                                   (Exception e1) =>
                                   {
                                       Debug.LogWarning(e1);
                                       return fromDefault;
                                   }
                                   )
                           
                               .Subscribe(data =>
                           {
                               o.OnNext(data);
                               o.OnCompleted();
                           }
                               , o.OnError);
                       }

                   }, o.OnError); 
                  // The returned disposable does nothing, so unsubscribing does not cancel
                  // requests already started.
                  return Disposable.Create(()=> { });
              });
        }
    }

    /// <summary>
    /// Up to ten recently used book sets. The order list holds ids with the most recent first, and
    /// the dictionary and list always hold the same ids.
    /// </summary>
    private Dictionary<string, BookSetData> _bookSetDataCache;
    private List<string> _bookSetDataOrder;

    /// <summary>
    /// Returns one book set by id. It comes from memory when cached; otherwise it is downloaded
    /// using the manifest's book_set path and saved under BOOK_SET_PATH, with the saved file as the
    /// fallback.
    /// </summary>
    public IObservable<BookSetData> GetBookSetData(string bookSetID)
    {
        // A hit moves the id to the front of the order list, so it becomes the last to be evicted.
        if (_bookSetDataCache.ContainsKey(bookSetID))
        {
            _bookSetDataOrder.Remove(bookSetID);
            _bookSetDataOrder.Insert(0, bookSetID);
            return Observable.Return(_bookSetDataCache[bookSetID]);
        }

        // The URL is the manifest's book_set path plus "/<id>.json". The response is parsed and
        // saved on a pool thread, then cached on the main thread.
        IObservable<BookSetData> fromNetwork = GetVersion()
            .Select(version => version.book_set)
            .SelectMany(book_set =>
                ObservableWWW.Get(book_set.path + "/" + bookSetID + ".json")
                .Timeout(TimeSpan.FromMilliseconds(NETWORK_TIMEOUT))
                .ObserveOn(Scheduler.ThreadPool)
                .Select(text =>
                {
                    BookSetData books = JsonUtility.FromJson<APIFunctionModel<BookSetData>>(text).data;
                    File.WriteAllText(Path.Combine(BOOK_SET_PATH, bookSetID + ".json"), text);
                    Debug.Log("book_set " + bookSetID + " use network");
                    return books;
                })
                .ObserveOnMainThread()
                .Do(books =>
                {
                    // The cache is changed on the main thread, where it is read and cleared; a
                    // request that overlapped another for the same id replaces its entry.
                    _bookSetDataCache[bookSetID] = books;
                    _bookSetDataOrder.Remove(bookSetID);
                    _bookSetDataOrder.Insert(0, bookSetID);
                    // The list grows to at most eleven after the insert, so index 10 is the least
                    // recently used id. For example, after ten ids are cached, adding an eleventh
                    // drops the one used longest ago and leaves ten.
                    if (_bookSetDataOrder.Count > 10)
                    {
                        string key = _bookSetDataOrder[10];
                        _bookSetDataCache.Remove(key);
                        _bookSetDataOrder.Remove(key);
                    }
                })
            )
            ;

        // A book set read from the saved file is returned but not put in the memory cache, so only
        // server results enter the ten-entry cache.
        return fromNetwork.Catch((Exception e) =>
        {
            Debug.Log(e);
            return ObservableWWW.Get(
                FileUtil.GetLocalFileScheme()
                + Path.Combine(BOOK_SET_PATH, bookSetID + ".json")
                )
                .Select(
                text =>
                {
                    Debug.Log("book_set " + bookSetID + " use local");
                    return JsonUtility.FromJson<APIFunctionModel<BookSetData>>(text).data;
                }
                );
        }
        );
    }

    /// <summary>
    /// Goods data is not kept in memory, so each call asks the server again. The saved file is used
    /// only when that request fails or times out.
    /// </summary>
    public IObservable<GoodsData> GetGoodsData(string goodsID)
    {
        IObservable<GoodsData> fromNetwork = GetVersion()
            .Select(version => version.goods)
            .SelectMany(goods =>
            {
                Debug.Log(goods.path + "/" + goodsID + ".json");
                return ObservableWWW.Get(goods.path + "/" + goodsID + ".json")
            .Timeout(TimeSpan.FromMilliseconds(NETWORK_TIMEOUT))
            .ObserveOn(Scheduler.ThreadPool)
        .Select(text =>
        {
            Debug.Log(text + "！！！！！！！！！！！！！！"); 
            GoodsData goodsData = JsonUtility.FromJson<APIFunctionModel<GoodsData>>(text).data;
            // The response is saved only after it parsed, so a bad response leaves the previous
            // file in place for the fallback below.
            File.WriteAllText(Path.Combine(GOODS_PATH, goodsID + ".json"), text);
            Debug.Log("goods " + goodsID + " use network");
            return goodsData;
        })
        .ObserveOnMainThread();
        });

        // The fallback reads the copy saved by an earlier successful request. If no such file
        // exists, the error reaches the subscriber.
        return fromNetwork.Catch((Exception e) =>
        {
            Debug.Log(e);
            Debug.Log(FileUtil.GetLocalFileScheme()
                       + Path.Combine(GOODS_PATH, goodsID + ".json"));
            return ObservableWWW.Get(
                FileUtil.GetLocalFileScheme()
                + Path.Combine(GOODS_PATH, goodsID + ".json")
                )
                .Select(
                text =>
                {
                    Debug.Log("goods " + goodsID + " use local");
                    return JsonUtility.FromJson<APIFunctionModel<GoodsData>>(text).data;
                }
                );
        }
        );
    }

    /// <summary>
    /// Same pattern as GetGoodsData, using the manifest's book path and the BOOK_PATH folder.
    /// </summary>
    public IObservable<BookData> GetBook(string bookID)
    {
        IObservable<BookData> fromNetwork = GetVersion()
            .Select(version => version.book)
            .SelectMany(book =>
            {
                Debug.Log(book.path + "/" + bookID + ".json");
                return ObservableWWW.Get(book.path + "/" + bookID + ".json")
            .Timeout(TimeSpan.FromMilliseconds(NETWORK_TIMEOUT))
            .ObserveOn(Scheduler.ThreadPool)
        .Select(text =>
        {
            Debug.Log(text + "！！！！！！！！！！！！！！");
            BookData book = JsonUtility.FromJson<APIFunctionModel<BookData>>(text).data;
            File.WriteAllText(Path.Combine(BOOK_PATH, bookID + ".json"), text);
            Debug.Log("book  " + bookID + " use network");
            return book;
        })
        .ObserveOnMainThread();
            });

        return fromNetwork.Catch((Exception e) =>
        {
            Debug.Log(e);
            Debug.Log(FileUtil.GetLocalFileScheme()
                       + Path.Combine(BOOK_PATH, bookID + ".json"));
            return ObservableWWW.Get(
                FileUtil.GetLocalFileScheme()
                + Path.Combine(BOOK_PATH, bookID + ".json")
                )
                .Select(
                text =>
                {
                    Debug.Log("book " + bookID + " use local");
                    return JsonUtility.FromJson<APIFunctionModel<BookData>>(text).data;
                }
                );
        }
        );
    }
    /// <summary>
    /// Same pattern as GetGoodsData, using the manifest's category path and CATEGORY_PATH.
    /// </summary>
    public IObservable<Category> GetCategory(string id)
    {
        IObservable<Category> fromNetwork = GetVersion()
            .Select(version => version.category)
            .SelectMany(category =>
            {
                Debug.Log(category.path + "/" + id + ".json");
                return ObservableWWW.Get(category.path + "/" + id + ".json")
            .Timeout(TimeSpan.FromMilliseconds(NETWORK_TIMEOUT))
            .ObserveOn(Scheduler.ThreadPool)
        .Select(text =>
        {
            Debug.Log(text + "！！！！！！！！！！！！！！");
            Category data = JsonUtility.FromJson<APIFunctionModel<Category>>(text).data;
            File.WriteAllText(Path.Combine(CATEGORY_PATH, id + ".json"), text);
            Debug.Log("category  " + id + " use network");
            return data;
        })
        .ObserveOnMainThread();
            });

        return fromNetwork.Catch((Exception e) =>
        {
            Debug.Log(e);
            Debug.Log(FileUtil.GetLocalFileScheme()
                       + Path.Combine(CATEGORY_PATH, id + ".json"));
            return ObservableWWW.Get(
                FileUtil.GetLocalFileScheme()
                + Path.Combine(CATEGORY_PATH, id + ".json")
                )
                .Select(
                text =>
                {
                    Debug.Log("category " + id + " use local");
                    return JsonUtility.FromJson<APIFunctionModel<Category>>(text).data;
                }
                );
        }
        );
    }



    /// <summary>
    /// Reads the manifest's section entry and saves under THEME_PATH, while parsing into the same
    /// Category type that GetCategory uses.
    /// </summary>
    public IObservable<Category> GetThemeData(string id)
    {
        IObservable<Category> fromNetwork = GetVersion()
            .Select(version => version.section)
            .SelectMany(category =>
            {
                Debug.Log(category.path + "/" + id + ".json");
                return ObservableWWW.Get(category.path + "/" + id + ".json")
            .Timeout(TimeSpan.FromMilliseconds(NETWORK_TIMEOUT))
            .ObserveOn(Scheduler.ThreadPool)
        .Select(text =>
        {
            Debug.Log(text + "！！！！！！！！！！！！！！");
            Category data = JsonUtility.FromJson<APIFunctionModel<Category>>(text).data;
            File.WriteAllText(Path.Combine(THEME_PATH, id + ".json"), text);
            Debug.Log("category  " + id + " use network");
            return data;
        })
        .ObserveOnMainThread();
            });

        return fromNetwork.Catch((Exception e) =>
        {
            Debug.Log(e);
            Debug.Log(FileUtil.GetLocalFileScheme()
                       + Path.Combine(THEME_PATH, id + ".json"));
            return ObservableWWW.Get(
                FileUtil.GetLocalFileScheme()
                + Path.Combine(THEME_PATH, id + ".json")
                )
                .Select(
                text =>
                {
                    Debug.Log("category " + id + " use local");
                    return JsonUtility.FromJson<APIFunctionModel<Category>>(text).data;
                }
                );
        }
        );
    }
    /// <summary>
    /// Same pattern as GetGoodsData, using the manifest's tag path and TAG_PATH.
    /// </summary>
    public IObservable<TagData> GetTagData(string id)
    {
        IObservable<TagData> fromNetwork = GetVersion()
            .Select(version => version.tag)
            .SelectMany(tag =>
            {
                Debug.Log(tag.path + "/" + id + ".json");
                return ObservableWWW.Get(tag.path + "/" + id + ".json")
            .Timeout(TimeSpan.FromMilliseconds(NETWORK_TIMEOUT))
            .ObserveOn(Scheduler.ThreadPool)
        .Select(text =>
        {
            Debug.Log(text + "！！！！！！！！！！！！！！");
            TagData tagData = JsonUtility.FromJson<APIFunctionModel<TagData>>(text).data;
            File.WriteAllText(Path.Combine(TAG_PATH, id + ".json"), text);
            Debug.Log("tag  " + id + " use network");
            return tagData;
        })
        .ObserveOnMainThread();
            });

        return fromNetwork.Catch((Exception e) =>
        {
            Debug.Log(e);
            Debug.Log(FileUtil.GetLocalFileScheme()
                       + Path.Combine(TAG_PATH, id + ".json"));
            return ObservableWWW.Get(
                FileUtil.GetLocalFileScheme()
                + Path.Combine(TAG_PATH, id + ".json")
                )
                .Select(
                text =>
                {
                    Debug.Log("tag " + id + " use local");
                    return JsonUtility.FromJson<APIFunctionModel<TagData>>(text).data;
                }
                );
        }
        );
    }


    /// <summary>
    /// Cached config file, loaded through GetConfigData.
    /// </summary>
    public IObservable<Books> GetBooks()
    {
        return GetConfigData<Books>(BOOKS_JSON);
    }

    public IObservable<MixBooks> GetMixBooks()
    {
        return GetConfigData<MixBooks>(MIXBOOKS_JSON);
    }

    /// <summary>
    /// Joins the entries stored on the user's shelf with the mixed book list. Only shelf entries
    /// that have a matching book are returned, in shelf order.
    /// </summary>
    public IObservable<List<LocalDBBook>> GetBooksOfShelf()
    {

        return Instance.GetMixBooks().Select(
            (books) =>
            {
                List<LocalDBBook> result = new List<LocalDBBook>();

                // The shelf entries come from MyDataStore, and matches are changed in place below.
                List<LocalDBBook> bookshelf = MyDataStore.Instance.GetBookShelf();

                for (int i1 = 0; i1 < bookshelf.Count; i1++)
                {
                    for (int i2 = 0; i2 < books.list.Count; i2++)
                    {
                        // A match needs equal type and the book's id written as a string. For
                        // example, a shelf bookID of "42" matches a list item with id 42 and the
                        // same type. Each match is added, so an entry matching two list items
                        // appears twice.
                        if (bookshelf[i1].bookID == (string.Empty + books.list[i2].id) && bookshelf[i1].type == books.list[i2].type)
                        {
                            // The matched book object is attached to the shelf entry itself, so
                            // callers that hold that entry also see it.
                            bookshelf[i1].data = books.list[i2];
                            result.Add(bookshelf[i1]);
                        }
                    }
                }
                return result;
            }
            );
    }

    public IObservable<Store> GetStore()
    {
        return GetConfigData<Store>(STORE_JSON);
    }

    public IObservable<Recomend> GetRecommend()
    {
        return GetConfigData<Recomend>(RECOMMEND_JSON);
    }

    public IObservable<Resources> GetResources()
    {
        return GetConfigData<Resources>(RESOURCES_JSON);
    }

    /// <summary>
    /// Resources list indexed by id, built on first request and reset by ClearConfigData.
    /// </summary>
    private Dictionary<int, Resources.ListItem> _resourcesCacheDict;

    /// <summary>
    /// Builds and caches an id-to-item lookup from the resources config.
    /// </summary>
    public IObservable<Dictionary<int, Resources.ListItem>> GetResourcesDict()
    {
        if (_resourcesCacheDict != null)
        {
            return Observable.Return(_resourcesCacheDict);
        }
        return GetResources().Select(resources =>
         {
             Dictionary<int, Resources.ListItem> dict = new Dictionary<int, Resources.ListItem>();
             foreach (var item in resources.list)
             {
                 // Add throws on a repeated id. The observable then ends with that error and
                 // nothing is cached.
                 dict.Add(item.id, item);
             }
             return dict;
         }).Do(dict => {
             _resourcesCacheDict = dict;
         });
    }

    public IObservable<Shop> GetShop()
    {
        return GetConfigData<Shop>(SHOP_JSON);
    }

    public IObservable<StoreSearchList> GetStoreSearchList()
    {
        return GetConfigData<StoreSearchList>(STORE_SEARCH_LIST_JSON);
    }

    public IObservable<PartOfSetList> GetPartOfSetList()
    {
        return GetConfigData<PartOfSetList>(PART_OF_SET_JSON);
    }

    public IObservable<ClassificationData> GetClassification()
    {
        return GetConfigData<ClassificationData>(CLASSIFICATION_JSON);
    }

    public IObservable<Barcode> GetBarcode()
    {
        return GetConfigData<Barcode>(BARCODE_JSON);
    }

    /// <summary>
    /// Barcode lookup keyed by barcode string, reset by ClearConfigData.
    /// </summary>
    private Dictionary<string, Barcode.ListItem> _barcodeCacheDict;
    /// <summary>
    /// JSON text of the whole barcode config, kept separately from the dictionary so each is built
    /// only when asked for.
    /// </summary>
    private string _barcodeCacheString;

    /// <summary>
    /// Builds and caches a barcode-to-item lookup. A repeated barcode makes Add throw, and the
    /// stream ends with that error.
    /// </summary>
    public IObservable<Dictionary<string, Barcode.ListItem>> GetBarcodeDict()
    {
        if (_barcodeCacheDict != null)
        {
            return Observable.Return(_barcodeCacheDict);
        }
        return GetBarcode().Select(barcode =>
        {
            Dictionary<string, Barcode.ListItem> dict = new Dictionary<string, Barcode.ListItem>();
            foreach (var item in barcode.list)
            {
                dict.Add(item.barcode, item);
            }
            return dict;
        }).Do(dict =>
        {
            _barcodeCacheDict = dict;
        });
    }

    public IObservable<string> GetBarcodeDictString()
    {
        if (_barcodeCacheString != null)
        {
            return Observable.Return(_barcodeCacheString);
        }
        return GetBarcode().Select(barcode =>
        {
            // The barcode config is serialized once and the text is reused on later calls, until
            // ClearConfigData.
            _barcodeCacheString = JsonUtility.ToJson(barcode);
            return _barcodeCacheString;
        });
    }

    /// <summary>
    /// The cover entry is taken straight from the manifest; nothing is downloaded for it here.
    /// </summary>
    public IObservable<Version.Item> GetCover()
    {
        return GetVersion().Select(version => version.cover);
    }

    /// <summary>
    /// Downloads the data at the manifest's update path each time it is called. This request has no
    /// timeout, no saved copy and no memory cache.
    /// </summary>
    public IObservable<UpdateData> GetUpdateData()
    {
        return GetVersion().SelectMany(version =>
       {
           if (version == null)
           {
               Debug.LogWarning("version = null");
               return null;
           }
           return ObservableWWW.Get(version.update.path).Select(text =>
           {
               if (text == null)
               {
                   return null;
               }
               return JsonUtility.FromJson<APIFunctionModel<UpdateData>>(text).data;
           });
       });
    }

    /// <summary>
    /// Maps a config file name to its manifest entry. The version file and any unknown name fall
    /// through to null.
    /// </summary>
    private Version.Item GetVersionItem(Version version, string fileName)
    {
        switch (fileName)
        {
            case RESOURCES_JSON:
                return version.resources;
            case BOOKS_JSON:
                return version.books;
            case SHOP_JSON:
                return version.shop;
            case MIXBOOKS_JSON:
                return version.mix_books;
            case STORE_JSON:
                return version.store;
            case STORE_SEARCH_LIST_JSON:
                return version.store_search_list;
            case CLASSIFICATION_JSON:
                return version.classification;
            case RECOMMEND_JSON:
                return version.recommend;
            case BARCODE_JSON:
                return version.barcode;
            case PART_OF_SET_JSON:
                // The volumes.json entry is stored under the manifest's volume field.
                return version.volume;
            default:
                return null;
        }
    }
}
