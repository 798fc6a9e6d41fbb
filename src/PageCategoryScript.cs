/*
 * Shows one category's books in a virtual list. Load fetches the category by CategoryId, keeps its
 * items in dataList and sets the list count to the number of items plus one. The extra last row
 * uses a no-more separator resource, and the renderer skips it. Tapping a book passes its type and
 * id to the detail page and opens it. Pull-to-refresh reruns Load, and OnClose cancels image
 * loads, empties the list and disposes the request.
 */
using System;
using System.Collections.Generic;
using FairyGUI;
using UniRx;
using UnityEngine;

public class PageCategoryScript : FairyGUIPage {
    /// <summary>
    /// CategoryId and CategoryName are set by PageClassifyScript before it opens this page.
    /// </summary>
    public int CategoryId;
    public string CategoryName;
    private GList _gList;
    private List<APIFunctionModel.Category.ListItem> dataList = new List<APIFunctionModel.Category.ListItem>();
    private IDisposable _categoryLoadDisposable;
    private MyDropRefresh dropRefresh = new MyDropRefresh();

    protected override void Start() {
        base.Start();
        _gList = _mainView.GetChild("list").asList;
        _gList.defaultItem = "ui://MainUI/ListItem4";
        _gList.itemProvider = new ListItemProvider(GetListItemResource);
        _gList.SetVirtual();
        _gList.itemRenderer = new ListItemRenderer(RenderListItem);

        _mainView.GetChild("topBar").asCom.GetChild("btn_back").asButton.onClick.Set(e => {
            if (!ClickFilter.Instance.check()) {
                return;
            }
            GetComponentInParent<MainGUIScript>().BackPage(this);
        });
        dropRefresh.init(_mainView, () => { Load(); });
        _mainView.GetChild("topBar").onClick.Set(x => {
            _gList.ScrollToView(0);
        });
    }

    /// <summary>
    /// The final index gets the separator resource and every other index a book row. Example: 5
    /// books give numItems 6, and index 5 is the separator.
    /// </summary>
    private string GetListItemResource(int index) {
        if (index == _gList.numItems - 1) {
            return "ui://MainUI/BookShelfSearchSeparator_NoMore";
        }
        return "ui://MainUI/ListItem4";
    }

    public override void Load() {
        base.Load();
        ShowLoading(true);
        _mainView.GetChild("topBar").asCom.GetChild("title").asTextField.text = CategoryName;
        // The previous request is disposed so a stale reply cannot overwrite dataList.
        if (_categoryLoadDisposable != null) {
            _categoryLoadDisposable.Dispose();
            _categoryLoadDisposable = null;
        }
        // The subscription is also tied to this component through AddTo. Success and failure both
        // hide loading and end the pull-refresh.
        _categoryLoadDisposable = APIFunction.Instance.GetCategory(CategoryId + string.Empty).Subscribe(categoryData => {
            dataList = categoryData.list;
            SetGListItemsCount(_gList, dataList.Count);
            ShowLoading(false);
            dropRefresh.RefreshComplete();
        }, e => {
            Debug.LogWarning(e);
            ShowLoading(false);
            dropRefresh.RefreshComplete();
            PageCheckIsNoNetWork();
        }).AddTo(this);
    }

    /// <summary>
    /// Always adds one for the trailing separator, so even an empty result shows that row.
    /// </summary>
    void SetGListItemsCount(GList gList, int num) {
        gList.numItems = num + 1;
    }

    private void RenderListItem(int index, GObject obj) {
        if (index == _gList.numItems - 1) {
            return;
        }
        GComponent item = obj.asCom;
        if (dataList == null || dataList.Count == 0) {
            item.visible = false;
            return;
        }
        item.visible = true;
        APIFunctionModel.Category.ListItem bookItem = dataList[index];
        // Set replaces the handler, which matters because virtual rows are reused for other
        // indexes; the closure holds this row's book.
        item.onClick.Set(e => {
            if (!ClickFilter.Instance.check()) {
                return;
            }
            PageDetailScript pageDetail =
                transform.parent.Find("Page_Detail").GetComponent("PageDetailScript") as PageDetailScript;
            pageDetail.SetData2(bookItem.type, bookItem.id);
            GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Detail");
        });
        item.GetChild("text1").asTextField.text = dataList[index].name;
        GTextField textTag = item.GetChild("text2").asTextField;

        // Tag names are collected and passed to SetAndCutBookItemTag; with no tags, a single space
        // is written.
        if (dataList[index].tags != null && dataList[index].tags.Count > 0) {
            string[] tagArray = new string[dataList[index].tags.Count];
            for (int j = 0; j < tagArray.Length; j++) {
                tagArray[j] = dataList[index].tags[j].name;
            }
            GComUtil.SetAndCutBookItemTag(textTag, tagArray);
        }
        else {
            textTag.text = " ";
        }
        item.GetChild("img").asCom.GetChild("icon").asLoader.url = dataList[index].thumb;
        // The score block is shown only when a non-empty score value exists.
        if (dataList[index].score != null && !StringUtils.IsEmpty(dataList[index].score.value)) {
            item.GetChild("score").visible = true;
            item.GetChild("score").asCom.GetChild("text1").asTextField.text = dataList[index].score.value;
            item.GetChild("score").asCom.GetChild("text2").asTextField.text = dataList[index].score.name;
        }
        else {
            item.GetChild("score").visible = false;
        }
    }

    public override void OnClose() {
        base.OnClose();
        GList gList = _mainView.GetChild("list").asList;
        // Casts each rendered row's icon loader to MyGLoader and cancels its pending load.
        foreach (GObject childObj in gList.GetChildren()) {
            GObject gObject = childObj.asCom.GetChild("img");
            if (gObject != null) {
                ((MyGLoader) gObject.asCom.GetChild("icon").asLoader).Cancel();
            }
        }
        // Resets to an empty list, which leaves only the separator row.
        dataList = new List<APIFunctionModel.Category.ListItem>();
        SetGListItemsCount(_gList, 0);
        if (_categoryLoadDisposable != null) {
            _categoryLoadDisposable.Dispose();
            _categoryLoadDisposable = null;
        }
    }
}
