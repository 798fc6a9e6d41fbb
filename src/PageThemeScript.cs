/*
 * Lists the books of a theme, or of the mixed-books collection, in a virtual list whose last item
 * is a footer. SetData2 sets the id, title and type before the page opens. Load uses the type to
 * pick the request: 3 fetches theme data by id, 5 fetches mixed books, and any other type leaves
 * the list unchanged. Both requests end by setting the item count through SetGListItemsCount. The
 * renderer fills rows from dataList, pull-to-refresh reruns Load, and OnClose cancels image loads,
 * resets the list to the footer alone and disposes the pending request.
 */
using System;
using FairyGUI;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class PageThemeScript : FairyGUIPage {
    GList _gList;
    /// <summary>
    /// Request type set by SetData2. Load acts only on 3 and 5.
    /// </summary>
    int _type;
    MyDropRefresh dropRefresh = new MyDropRefresh();
    public int ThemeId;
    public string ThemeName;
    List<APIFunctionModel.Category.ListItem> dataList = new List<APIFunctionModel.Category.ListItem>();
    /// <summary>
    /// Pending list request. Load disposes it before starting another, and OnClose disposes it too.
    /// </summary>
    private IDisposable _listLoadDisposable;
    public PageThemeScript() : base() {
    }

    public void SetData2(int themeID, string themeName, int type) {
        ThemeId = themeID;
        ThemeName = themeName;
        _type = type;
        Debug.Log("当前：" + type);
    }

    protected override void Start() {
        base.Start();

        _gList = _mainView.GetChild("list").asList;

        _gList.defaultItem = "ui://MainUI/ListItem4";
        // Provides the footer resource for the last index and the book row for every other index.
        _gList.itemProvider = GetListItemResource;
        _gList.SetVirtual();
        _gList.itemRenderer = RenderListItem;

        //按钮事件
        _mainView.GetChild("topBar").asCom.GetChild("btn_back").asButton.onClick.Set((e) => {
            if (!ClickFilter.Instance.check()) {
                return;
            }
            GetComponentInParent<MainGUIScript>().BackPage(this);

        });
        dropRefresh.init(_mainView, () => {
            Load();
        });

        _mainView.GetChild("topBar").onClick.Set(x => {
            _gList.ScrollToView(0);
        });
    }
    private string GetListItemResource(int index) {
        if (index == _gList.numItems - 1) {
            return "ui://MainUI/BookShelfSearchSeparator_NoMore";
        }
        return "ui://MainUI/ListItem4";
    }

    public override void Load() {
        base.Load();
        ShowLoading(true);
        _mainView.GetChild("topBar").asCom.GetChild("title").asTextField.text = ThemeName;

        if (_listLoadDisposable != null) {
            _listLoadDisposable.Dispose();
            _listLoadDisposable = null;
        }

        // Type 3 uses the theme list as returned, while type 5 converts each mixed book below.
        if (_type == 3) {
            _listLoadDisposable = APIFunction.Instance.GetThemeData(ThemeId + string.Empty).Subscribe(categoryData => {
                Debug.LogWarning("数量:+" + categoryData.list.Count);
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

        } else if (_type == 5) {
            Debug.Log("当前加载：" + _type);
            _listLoadDisposable = APIFunction.Instance.GetMixBooks().Subscribe(data => {
                // The current list is emptied in place before conversion, so a refresh does not
                // append to the old entries.
                dataList.Clear();

                foreach (var mixBook in data.list) {
                    // Mixed-books entries are copied into the theme list item type so one renderer
                    // handles both sources. An item without tags or score keeps none, as the
                    // renderer allows.
                    APIFunctionModel.Category.ListItem item = new APIFunctionModel.Category.ListItem();
                    item.id = mixBook.id;
                    item.name = mixBook.name;
                    item.thumb = mixBook.thumb;

                    item.type = mixBook.type;
                    item.tags = new List<APIFunctionModel.Category.Tag>();
                    // The null check sits in the loop condition, so a book without tags gets an
                    // empty tag list.
                    for (int i = 0; mixBook.tags != null && i < mixBook.tags.Count; i++) {
                        APIFunctionModel.Category.Tag tag = new APIFunctionModel.Category.Tag();

                        tag.id = mixBook.tags[i].id;
                        tag.name = mixBook.tags[i].name;

                        item.tags.Add(tag);
                    }
                    // Score is copied only when present. The renderer hides the badge when score
                    // is null or its value is empty.
                    if (mixBook.score != null) {
                        item.score = new APIFunctionModel.Category.Score();
                        item.score.name = mixBook.score.name;
                        item.score.value = mixBook.score.value;
                    }
                    item.copyright = mixBook.copyright;
                    dataList.Add(item);

                }
                SetGListItemsCount(_gList, dataList.Count);
                ShowLoading(false);
                dropRefresh.RefreshComplete();
            }, e => {
                Debug.LogWarning(e);
                ShowLoading(false);
                dropRefresh.RefreshComplete();
                PageCheckIsNoNetWork();
            }).AddTo(this);
        } else {
            Debug.Log("未实现");
        }
    }

    /// <summary>
    /// Adds the footer index: 12 books give 13 items, and 0 leaves only the footer at index 0.
    /// </summary>
    void SetGListItemsCount(GList gList, int num) {
        gList.numItems = num + 1;
    }

    private void RenderListItem(int index, GObject obj) {
        // Index numItems - 1 is the footer and gets no data.
        if (index == _gList.numItems - 1) {
            return;
        }

        GComponent gComponent = obj.asCom;

        // Rows are hidden when there is no data to show.
        if (dataList == null || dataList.Count == 0) {
            gComponent.visible = false;
            return;
        } else {
            gComponent.visible = true;
        }

        APIFunctionModel.Category.ListItem bookItem = dataList[index];
        gComponent.onClick.Set(e => {
            if (!ClickFilter.Instance.check()) {
                return;
            }

            transform.parent.Find("Page_Detail").GetComponent<PageDetailScript>().SetData2(bookItem.type, bookItem.id);
            GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Detail");
        });
        gComponent.GetChild("text1").asTextField.text = dataList[index].name;
        GTextField gTextField = gComponent.GetChild("text2").asTextField;
        if (dataList[index].tags != null && dataList[index].tags.Count > 0) {
            string[] tags = new string[dataList[index].tags.Count];
            for (int k = 0; k < tags.Length; k++) {
                tags[k] = dataList[index].tags[k].name;
            }
            // Tag names go through GComUtil.SetAndCutBookItemTag. Rows without tags show a single
            // space.
            GComUtil.SetAndCutBookItemTag(gTextField, tags);
        } else {
            gTextField.text = " ";
        }
        gComponent.GetChild("img").asCom.GetChild("icon").asLoader.url = dataList[index].thumb;
        // The score badge shows only when a score exists with a non-empty value.
        if (dataList[index].score != null && !StringUtils.IsEmpty(dataList[index].score.value)) {
            gComponent.GetChild("score").visible = true;
            gComponent.GetChild("score").asCom.GetChild("text1").asTextField.text = dataList[index].score.value;
            gComponent.GetChild("score").asCom.GetChild("text2").asTextField.text = dataList[index].score.name;
        } else {
            gComponent.GetChild("score").visible = false;
        }
    }

    public override void OnClose() {
        base.OnClose();
        // Cancels pending image loads on rendered rows that have an img child.
        foreach (var gObject in _gList.GetChildren()) {
            GObject img = gObject.asCom.GetChild("img");
            if (img != null) {
                ((MyGLoader)img.asCom.GetChild("icon").asLoader).Cancel();
            }
        }
        // Leaves only the footer in the list, then clears the item pool so no pooled rows carry
        // over to the next opening.
        dataList = new List<APIFunctionModel.Category.ListItem>();
        SetGListItemsCount(_gList, 0);
        _gList.itemPool.Clear();
        if (_listLoadDisposable != null) {
            _listLoadDisposable.Dispose();
            _listLoadDisposable = null;
        }
    }
}
