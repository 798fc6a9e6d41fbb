/*
 * Classification tab page with NavigationNum set to 4. It fetches the classification list and adds
 * one pooled row per entry, plus a hidden row when the count is odd. Tapping a row gives the
 * category page its id and name, then opens it. Pull-to-refresh clears the cached config data and
 * reloads. All requests live in one CompositeDisposable, which is cleared before each load and on
 * destroy.
 */
using System.Collections.Generic;
using System;
using FairyGUI;
using UniRx;
using UnityEngine;

public class PageClassifyScript : NavigationPage {
    CompositeDisposable _composite = new CompositeDisposable();
    private List<LocalDBBook> LocalDBBookList;
    private MyDropRefresh dropRefresh = new MyDropRefresh();

    protected override void Awake() {
        base.Awake();
        NavigationNum = 4;
    }

    protected override void Start() {
        base.Start();

        GList gList = _mainView.GetChild("list").asList;
        LoadData(gList);
        dropRefresh.init(_mainView, () => {
            APIFunction.Instance.ClearConfigData();
            LoadData(gList);
        });
        _mainView.GetChild("action_bar").onClick.Set(x => {
            gList.ScrollToView(0);
        });
    }

    override public void Open(PlayCompleteCallback onComplete) {
        base.Open(onComplete);
    }

    void ResetItems(GList gList) {
        gList.RemoveChildren();
    }

    /// <summary>
    /// Clearing the composite disposes any earlier request, and the rows are emptied so a reload
    /// starts from nothing.
    /// </summary>
    void LoadData(GList gList) {
        ShowLoading(true);
        _composite.Clear();
        gList.RemoveChildrenToPool();
        gList.itemPool.Clear();
        var subscription = APIFunction.Instance.GetClassification().Subscribe(classify => {
            try {
                for (int i = 0; i < classify.list.Count; i++) {
                    GComponent item = gList.AddItemFromPool("ui://MainUI/ListItem3").asCom;                                      
                    item.visible = true;
                    RenderItem(classify.list[i], item);
                }

                // An odd count gets an invisible filler row so rows come in pairs; 7 categories
                // become 8 rows.
                if (gList.numChildren % 2 != 0) {
                    GComponent item = gList.AddItemFromPool("ui://MainUI/ListItem3").asCom;
                    item.visible = false;
                }
            }
            catch (Exception ex) {
                // Rendering errors are logged, and the cleanup below still runs.
                Debug.LogWarning(ex);
            }
            Resources.UnloadUnusedAssets();
            dropRefresh.RefreshComplete();
            ShowLoading(false);
        }, e => {
            Debug.LogWarning(e);
            Resources.UnloadUnusedAssets();
            dropRefresh.RefreshComplete();
            ShowLoading(false);
            PageCheckIsNoNetWork();
        });
        _composite.Add(subscription);
    }

    /// <summary>
    /// The tap writes the entry's id and name into PageCategoryScript and then opens that page.
    /// </summary>
    void RenderItem(APIFunctionModel.ClassificationData.ListItem dataitem, GComponent item) {
        item.onClick.Set(e => {
            if (!ClickFilter.Instance.check()) {
                return;
            }
            PageCategoryScript pageCategoryScript =
                transform.parent.Find("Page_Category").GetComponent("PageCategoryScript") as PageCategoryScript;
            pageCategoryScript.CategoryId = dataitem.id;
            pageCategoryScript.CategoryName = dataitem.name;
            GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Category");
        });
        GTextField textTitle = item.GetChild("title").asTextField;
        textTitle.text = dataitem.name;
        item.GetChild("img").asCom.GetChild("icon").asLoader.url = dataitem.thumb;
    }

    public override void OnClose() {
        base.OnClose();
        GList gList = _mainView.GetChild("list").asList;
        // Cancels each row's pending icon load before the rows go back to the pool.
        foreach (GObject childObj in gList.GetChildren()) {
            GObject gObject = childObj.asCom.GetChild("img");
            if (gObject != null) {
                ((MyGLoader) gObject.asCom.GetChild("icon").asLoader).Cancel();
            }
        }
        gList.RemoveChildrenToPool();
        gList.itemPool.Clear();
    }

    /// <summary>
    /// Disposes any request still running when the object is destroyed.
    /// </summary>
    private void OnDestroy() {
        _composite.Clear();
    }
}
