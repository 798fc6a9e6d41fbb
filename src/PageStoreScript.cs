/*
 * Builds the store screen from one store request: a looping recommendation banner with page dots
 * and a five-second auto-advance, a fixed grid of category slots, one horizontal book row per
 * store section, and a closing footer item. LoadData empties the main list and rebuilds every
 * block each time the request succeeds. That happens on first start and on pull-to-refresh, which
 * first calls ClearConfigData. curStoreData is shared between that build and the banner renderer.
 * pageturnIDisposable holds the one pending auto-advance timer, which touches, scroll ends and
 * OnClose replace or dispose. Clicks open the detail, holder detail, theme or category page chosen
 * by the item type.
 */
using System;
using FairyGUI;
using UniRx;
using UnityEngine;

public class PageStoreScript : NavigationPage {
    /// <summary>
    /// Pending auto-advance timer of the banner. Each new timer first disposes the previous one, so
    /// at most one is kept, and a touch on the banner disposes it to stop paging.
    /// </summary>
    private IDisposable pageturnIDisposable;
    /// <summary>
    /// Holds the store request subscription. LoadData clears it before each new request, and
    /// OnDestroy clears it, which disposes a request still in flight.
    /// </summary>
    private CompositeDisposable _composite = new CompositeDisposable();
    /// <summary>
    /// Last store response, read by the banner renderer. It is null after OnClose, which makes the
    /// renderer hide banner items.
    /// </summary>
    private APIFunctionModel.Store curStoreData;
    private MyDropRefresh dropRefresh = new MyDropRefresh();

    public PageStoreScript() : base() {
    }

    protected override void Awake() {
        base.Awake();
        NavigationNum = 2;
    }

    protected override void Start() {
        base.Start();
        GList gList = _mainView.GetChild("list").asList;
        LoadData(gList);
        // Pull-to-refresh calls ClearConfigData before LoadData and rebuilds the same gList
        // captured here.
        dropRefresh.init(_mainView, () => {
            APIFunction.Instance.ClearConfigData();
            LoadData(gList);
        });
        // Tapping the action bar scrolls the store list back to its first item.
        _mainView.GetChild("action_bar").onClick.Set(x => {
            gList.ScrollToView(0);
        });
    }

    public override void Open(PlayCompleteCallback onComplete) {
        base.Open(onComplete);
    }

    private void ResetItems(GList gList) {
        gList.RemoveChildrenToPool();
    }

    private void RecommendBannerItemRenderer(int index, GObject item) {
        // Without store data, recycled banner items are hidden instead of showing covers from an
        // earlier response.
        if (curStoreData == null) {
            item.visible = false;
            return;
        } else {
            item.visible = true;
        }
        // Wraps whatever index the looping list passes into the range of recommend2: with 4
        // recommendations, index 6 maps to 2.
        index = index % curStoreData.recommend2.Count;
        GLoader gLoader = item.asCom.GetChild("img").asLoader;
        // Clearing the url before assigning the new cover drops the image left on this recycled
        // item first.
        gLoader.url = null;
        gLoader.url = curStoreData.recommend2[index].cover;
        // Values are copied into locals so the click handler uses this entry even if curStoreData
        // is replaced later.
        int recommendID = curStoreData.recommend2[index].id;
        int recommendType = curStoreData.recommend2[index].type;
        string recommendName = curStoreData.recommend2[index].name;
        // Set replaces any handler from the item's previous use, so a recycled banner item opens
        // only its current entry. Type 2 opens the holder detail page by id, types 0 and 1 the
        // detail page, 3 a theme and 4 a category.
        item.asCom.onClick.Set(e => {
            if (!ClickFilter.Instance.check()) {
                return;
            }
            switch (recommendType) {
                case 2:
                    transform.parent.Find("Page_Detail_Holder").GetComponent<PageHolderDetailScript>().id = recommendID;
                    GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Detail_Holder");
                    break;
                case 0:
                case 1:
                    transform.parent.Find("Page_Detail").GetComponent<PageDetailScript>().SetData2(recommendType, recommendID);
                    GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Detail");
                    break;
                case 3:
                    transform.parent.Find("Page_Theme").GetComponent<PageThemeScript>().SetData2(recommendID, recommendName, recommendType);
                    GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Theme");
                    break;
                case 4:
                    var pageCategory = transform.parent.Find("Page_Category").GetComponent<PageCategoryScript>();
                    pageCategory.CategoryId = recommendID;
                    pageCategory.CategoryName = recommendName;
                    GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Category");
                    break;
                default:
                    Debug.Log("未实现");
                    break;
            }
        });

    }

    //重新加载商店数据
    private void LoadData(GList gList) {
        // Order matters: the loading indicator is shown, and the previous store request is
        // disposed so an older response cannot append blocks. Then the list is emptied before the
        // new request starts.
        ShowLoading(true);
        _composite.Clear();
        gList.RemoveChildrenToPool();

        // Runs once per response and appends blocks in the order banner, categories, sections,
        // footer. An exception while building is logged, and the blocks added so far stay. Both
        // the success and error paths hide the loading indicator and end the refresh.
        var disposable = APIFunction.Instance.GetStore().Subscribe(storeData => {
            try {
                curStoreData = storeData;

                //推荐区域
                var itemRecommendBanner = gList.AddItemFromPool("ui://MainUI/ListItem1").asCom;//推荐区域
                var recommendBanner = itemRecommendBanner.GetChild("list").asList;

                recommendBanner.defaultItem = "ui://MainUI/ListItem1_img";
                // Virtual and looping, so the banner scrolls endlessly and only visible pages are
                // created; setting numItems below makes RecommendBannerItemRenderer fill them.
                recommendBanner.SetVirtualAndLoop();

                recommendBanner.itemRenderer = RecommendBannerItemRenderer;
                recommendBanner.numItems = storeData.recommend2.Count;

                // Cleared before adding because the banner component comes from the pool and may
                // still carry a handler from an earlier load.
                recommendBanner.onTouchBegin.Clear();
                recommendBanner.onTouchBegin.Add(e => {
                    if (pageturnIDisposable != null) {
                        pageturnIDisposable.Dispose();
                        pageturnIDisposable = null;
                    }
                });

                //按推荐数量初始化页面指示点
                var pointList = itemRecommendBanner.GetChild("point_list").asList;
                // One dot per recommendation, with the first selected. The dot list is resized
                // only when its count changed.
                int oldNum = pointList.numChildren;
                pointList.RemoveChildrenToPool();
                for (int i = 0; i < storeData.recommend2.Count; i++) {
                    if (i == 0) {
                        pointList.AddItemFromPool("ui://MainUI/banner_point").asCom.GetControllerAt(0).selectedIndex = 1;
                    } else {
                        pointList.AddItemFromPool("ui://MainUI/banner_point").asCom.GetControllerAt(0).selectedIndex = 0;
                    }
                }
                if (oldNum != pointList.numChildren) {
                    // The large limit lets ResizeToFit take every dot into account.
                    pointList.ResizeToFit(100000);
                }

                // Each scroll end restarts the auto-advance: the old timer is disposed, and a new
                // one scrolls one banner width right after five seconds. That animated scroll ends
                // here again, so paging repeats until a touch or OnClose disposes the timer.
                recommendBanner.scrollPane.onScrollEnd.Set(e => {
                    if (pageturnIDisposable != null) {
                        pageturnIDisposable.Dispose();
                        pageturnIDisposable = null;
                    }
                    pageturnIDisposable = Observable.Return(true).Delay(System.TimeSpan.FromSeconds(5)).Subscribe(x => {
                        recommendBanner.scrollPane.SetPosX(recommendBanner.scrollPane.posX + recommendBanner.width, true);
                    });
                    // Current page from the scroll offset: with width 750, posX 3750 and 3
                    // recommendations, 3750/750 = 5 and 5 % 3 = 2, so the third dot is selected.
                    // Abs keeps the index non-negative.
                    int index = System.Math.Abs((int)((recommendBanner.scrollPane.posX / recommendBanner.width) % storeData.recommend2.Count));
                    Debug.Log("翻页" + index);

                    Debug.LogWarning("隐藏后也不断翻页，需要优化");

                    var actives = pointList.GetChildren();
                    for (int i = 0; i < actives.Length; i++) {
                        if (i == index) {
                            actives[i].asCom.GetControllerAt(0).selectedIndex = 1;
                        } else {
                            actives[i].asCom.GetControllerAt(0).selectedIndex = 0;
                        }
                    }

                    Resources.UnloadUnusedAssets();
                });
                // Starts the first auto-advance, since a fresh banner has had no scroll end yet.
                pageturnIDisposable = Observable.Return(true).Delay(System.TimeSpan.FromSeconds(5)).Subscribe(x => {
                    Debug.Log("翻页");
                    recommendBanner.scrollPane.SetPosX(recommendBanner.scrollPane.posX + recommendBanner.width, true);
                });

                //分类模块
                var itemStoreClassCom = gList.AddItemFromPool("ui://MainUI/PageStoreClassCom").asCom;//分类区域
                var storeClassList = itemStoreClassCom.GetChild("list").asList;
                if (storeData.categories != null) {
                    // The category grid has a fixed number of slots from the layout. The first
                    // slots are filled from categories, extra slots are hidden with their click
                    // removed, and categories beyond the slot count are not shown.
                    for (int i = 0; i < storeClassList.numItems; i++) {
                        if (i < storeData.categories.Count) {
                            var item = storeClassList.GetChildAt(i).asCom;
                            item.GetChild("text").visible = true;
                            item.GetChild("img").visible = true;
                            // Declared inside the loop so each click handler captures its own
                            // category. Only type 4 opens a page.
                            APIFunctionModel.Store.Category category = storeData.categories[i];
                            item.GetChild("text").text = category.name;
                            item.GetChild("img").asCom.GetChild("icon").asLoader.url = category.cover;

                            item.onClick.Set(e => {
                                switch (category.type) {
                                    case 4:
                                        PageCategoryScript pageCategory = transform.parent.Find("Page_Category").GetComponent<PageCategoryScript>();
                                        pageCategory.CategoryId = category.id;
                                        pageCategory.CategoryName = category.name;
                                        GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Category");
                                        break;
                                    default:
                                        Debug.Log("未实现");
                                        break;
                                }
                            });
                        } else {
                            var item = storeClassList.GetChildAt(i).asCom;
                            item.GetChild("img").visible = false;
                            item.GetChild("text").visible = false;
                            item.onClick.Clear();
                        }
                    }
                } else {
                    Debug.LogError("storeData.categories == null");
                }
                //列表区域
                for (int k = 0; k < storeData.list2.Count; k++) {
                    // One section row per list2 entry. storeListItem is declared per iteration, so
                    // the more button below opens this section.
                    APIFunctionModel.Store.ListItem2 storeListItem = storeData.list2[k];
                    var item = gList.AddItemFromPool("ui://MainUI/ListItem2").asCom;
                    GList bookList = item.GetChild("list").asList;
                    // Counted before emptying, so the row is resized only when its number of books
                    // changes.
                    int oldITemNum = bookList.numChildren;
                    bookList.RemoveChildrenToPool();
                    item.GetChild("title").text = storeListItem.name;
                    for (int j = 0; j < storeListItem.data2.Count; j++) {
                        var bookItemCom = bookList.AddItemFromPool("ui://MainUI/BookItem").asCom;
                        bookItemCom.visible = true;
                        RenderItem(storeListItem.data2[j], bookItemCom);
                    }
                    if (oldITemNum != storeListItem.data2.Count) {
                        bookList.ResizeToFit(storeListItem.data2.Count);
                    }

                    var storeListItemBtnMore = item.GetChild("btn_more").asButton;
                    // The more button is hidden for sections with id 0 unless their type is 5.
                    // Types 3 and 5 both open the theme page and pass the type, which the theme
                    // page uses to pick its request.
                    if (storeListItem.id == 0 && storeListItem.type != 5) {
                        storeListItemBtnMore.visible = false;
                    } else {
                        storeListItemBtnMore.visible = true;
                        storeListItemBtnMore.onClick.Set(e => {
                            if (!ClickFilter.Instance.check()) {
                                return;
                            }

                            switch (storeListItem.type) {
                                case 4:
                                    PageCategoryScript pageCategory = transform.parent.Find("Page_Category").GetComponent<PageCategoryScript>();
                                    pageCategory.CategoryId = storeListItem.id;
                                    pageCategory.CategoryName = storeListItem.name;
                                    GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Category");
                                    break;
                                case 3:
                                    transform.parent.Find("Page_Theme").GetComponent<PageThemeScript>().SetData2(storeListItem.id, storeListItem.name, storeListItem.type);
                                    GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Theme");
                                    break;
                                case 5:
                                    transform.parent.Find("Page_Theme").GetComponent<PageThemeScript>().SetData2(storeListItem.id, storeListItem.name, storeListItem.type);
                                    GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Theme");
                                    break;
                                default:
                                    Debug.Log("未实现");
                                    break;
                            }
                        });
                    }
                }
                // Footer item closing the list.
                gList.AddItemFromPool("ui://MainUI/BookShelfSearchSeparator_NoMore");
            } catch (System.Exception e) {
                Debug.LogWarning(e);
            }
            // Runs after both a successful and a failed build, unloading assets that nothing
            // references any more.
            Resources.UnloadUnusedAssets();
            ShowLoading(false);
            dropRefresh.RefreshComplete();
        }, e => {
            Debug.LogWarning(e);
            Resources.UnloadUnusedAssets();
            ShowLoading(false);
            dropRefresh.RefreshComplete();
            // Only the error path checks for a missing network.
            PageCheckIsNoNetWork();
        });
        _composite.Add(disposable);
    }
    /// <summary>
    /// Fills one book cell of a section row. It sets the click target (type 2 opens the holder
    /// detail, 0 and 1 the detail page), passes the title field and 11 to GComUtil.CutBookItemText,
    /// and loads the thumbnail.
    /// </summary>
    private void RenderItem(APIFunctionModel.Store.Goods bookItem, GComponent item) {
        item.onClick.Set(e => {
            if (!ClickFilter.Instance.check()) {
                return;
            }

            switch (bookItem.type) {
                case 2:
                    transform.parent.Find("Page_Detail_Holder").GetComponent<PageHolderDetailScript>().id = bookItem.id;
                    GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Detail_Holder");
                    break;
                case 0:
                case 1:
                    transform.parent.Find("Page_Detail").GetComponent<PageDetailScript>().SetData2(bookItem.type, bookItem.id);
                    GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Detail");
                    break;
                default:
                    Debug.Log("未实现");
                    break;
            }
        });
        GTextField gTextField = item.GetChild("title").asTextField;
        gTextField.text = bookItem.name;
        GComUtil.CutBookItemText(gTextField, 11);
        item.GetChild("img").asCom.GetChild("icon").asLoader.url = bookItem.thumb;
    }

    /// <summary>
    /// Drops the store data, cancels image loads on top-level list items that have an img child
    /// with an icon, and disposes the auto-advance timer. The store subscription stays until the
    /// next LoadData or OnDestroy.
    /// </summary>
    public override void OnClose() {
        base.OnClose();
        curStoreData = null;
        var gList = _mainView.GetChild("list").asList;

        foreach (GObject gObject in gList.GetChildren()) {
            GObject img = gObject.asCom.GetChild("img");
            if (img != null) {
                GObject icon = img.asCom.GetChild("icon");
                if (icon != null) {
                    ((MyGLoader)icon.asLoader).Cancel();
                }
            }
        }

        if (pageturnIDisposable != null) {
            pageturnIDisposable.Dispose();
            pageturnIDisposable = null;
        }
    }
    void OnDestroy() {
        _composite.Clear();
    }
}
