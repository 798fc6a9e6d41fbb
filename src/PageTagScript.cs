/*
 * Lists the books of one tag in a virtual list. Callers set TagId and TagName before the page
 * loads. Load fetches the tag data, stores it in dataList and sets the item count to one more than
 * the number of books. The renderer then fills rows on demand, and the item provider makes the
 * last index a footer. Pull-to-refresh reruns Load, and OnClose cancels image loads, empties the
 * list and disposes the pending request.
 */
using System;
using FairyGUI;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class PageTagScript : FairyGUIPage {
    GList _gList;
    MyDropRefresh dropRefresh = new MyDropRefresh();
    public int TagId;
    public string TagName;
    List<APIFunctionModel.TagData.ListItem> dataList = new List<APIFunctionModel.TagData.ListItem>();
    /// <summary>
    /// Pending tag request. Load disposes the previous one so an earlier response cannot overwrite
    /// the list, and OnClose disposes it too.
    /// </summary>
    private IDisposable _tagLoadDisposable;
    public PageTagScript() : base() {
    }

    protected override void Start() {
        base.Start();

        _gList = _mainView.GetChild("list").asList;

        _gList.defaultItem = "ui://MainUI/ListItem4";
        // The provider picks the resource per index, so the last index uses the footer resource
        // instead of defaultItem.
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

    public override void Load() {
        base.Load();
        ShowLoading(true);
        _mainView.GetChild("topBar").asCom.GetChild("title").asTextField.text = TagName;

        if (_tagLoadDisposable != null) {
            _tagLoadDisposable.Dispose();
            _tagLoadDisposable = null;
        }
        // The int id is turned into text for the request, so 42 becomes "42". AddTo also disposes
        // the subscription when this component's GameObject is destroyed.
        _tagLoadDisposable = APIFunction.Instance.GetTagData(TagId + string.Empty).Subscribe(tagData => {
            dataList = tagData.list;
            // One extra index for the footer: 10 books give 11 items, with index 10 as the footer.
            _gList.numItems = dataList.Count + 1;

            ShowLoading(false);
            dropRefresh.RefreshComplete();
        }, e => {
            Debug.LogWarning(e);
            ShowLoading(false);
            dropRefresh.RefreshComplete();
            PageCheckIsNoNetWork();
        }).AddTo(this);
    }

    private void RenderListItem(int index, GObject obj) {
        // The footer index has no data entry and is left as the provider created it.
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
        APIFunctionModel.TagData.ListItem bookItem = dataList[index];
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
            // Tag names are passed to GComUtil.SetAndCutBookItemTag. Rows without tags get a
            // single space.
            GComUtil.SetAndCutBookItemTag(gTextField, tags);
        } else {
            gTextField.text = " ";
        }
        gComponent.GetChild("img").asCom.GetChild("icon").asLoader.url = dataList[index].thumb;
        // The score badge shows only when the score exists and its value is not empty.
        if (dataList[index].score != null && !StringUtils.IsEmpty(dataList[index].score.value)) {
            gComponent.GetChild("score").visible = true;
            gComponent.GetChild("score").asCom.GetChild("text1").asTextField.text = dataList[index].score.value;
            gComponent.GetChild("score").asCom.GetChild("text2").asTextField.text = dataList[index].score.name;
        } else {
            gComponent.GetChild("score").visible = false;
        }
    }

    private string GetListItemResource(int index) {
        if (index == _gList.numItems - 1) {
            return "ui://MainUI/BookShelfSearchSeparator_NoMore";
        }
        return "ui://MainUI/ListItem4";
    }

    public override void OnClose() {
        base.OnClose();
        var gList = _mainView.GetChild("list").asList;
        // Cancels image loads on rendered rows that have an img child.
        foreach (var gObject in gList.GetChildren()) {
            GObject img = gObject.asCom.GetChild("img");
            if (img != null) {
                ((MyGLoader)img.asCom.GetChild("icon").asLoader).Cancel();
            }
        }
        // A fresh empty list and zero items leave nothing to render. Clearing the item pool
        // releases pooled rows before the page is reused.
        dataList = new List<APIFunctionModel.TagData.ListItem>();
        gList.numItems = 0;

        if (_tagLoadDisposable != null) {
            _tagLoadDisposable.Dispose();
            _tagLoadDisposable = null;
        }

        _gList.itemPool.Clear();
    }
}
