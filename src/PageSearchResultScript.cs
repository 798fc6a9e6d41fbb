/*
 * Shows a virtual list of search results for a tag or part-of-set search. The results are handed
 * over by setData, which must run before Load. Rows run local results first, then a separator row
 * if shop results exist, then the shop results, then a closing "no more" row; GetCurResultCount,
 * GetListItemResource and RenderListItem all rely on this layout. Load titles and sizes the list.
 * OnClose cancels image loads, drops the results and shrinks the list to its closing row.
 */
using DG.Tweening;
using FairyGUI;
using UnityEngine;

public class PageSearchResultScript : FairyGUIPage
{
    public enum SearchType
    {
        TAG = 0,
        PART_OF_SET = 1
    }
    GList _gList;
    
    /// <summary>
    /// These fields are set only by setData and read by every count, resource and render call.
    /// </summary>
    SearchType SearchResultType;
    string SearchText;
    PageSearchScript.SearchResult SearchResult;
    public void setData(SearchType searchType, PageSearchScript.SearchResult searchResult,string searchText)
    {
        SearchResultType = searchType;
        SearchResult = searchResult;
        SearchText = searchText;
    }
    protected override void Start()
    {
        base.Start();
        _gList = _mainView.GetChild("list").asList;
        _gList.defaultItem = "ui://MainUI/ListItem4_1024";
        // The provider is needed because separators and the closing row use different templates
        // from the result rows.
        _gList.itemProvider = GetListItemResource;
        _gList.SetVirtual();
        _gList.itemRenderer = RenderListItem;
        _mainView.GetChild("topBar").asCom.GetChild("btn_back").asButton.onClick.Set(e => {
            if (!ClickFilter.Instance.check())
                return;
            GetComponentInParent<MainGUIScript>().BackPage(this);
        });
        // Tapping the top bar scrolls back to the first row.
        _mainView.GetChild("topBar").onClick.Set(x => {
            _gList.ScrollToView(0);
        });
    }


    private int GetCurResultCount()
    {
        switch (SearchResultType)
        {
            case SearchType.TAG:
                // The extra row is the separator, counted only when shop results exist;
                // SetGListItemsCount adds the closing row later.
                int count = SearchResult.tagResultContent.SearchDataFromLocal.Count + SearchResult.tagResultContent.SearchDataFromShop.Count;
                if (SearchResult.tagResultContent.SearchDataFromShop.Count != 0)
                    count++;
                return count;
            case SearchType.PART_OF_SET:
                int count1 = SearchResult.partOfSetResultContent.SearchDataFromLocal.Count + SearchResult.partOfSetResultContent.SearchDataFromShop.Count;
                if (SearchResult.partOfSetResultContent.SearchDataFromShop.Count != 0)
                    count1++;
                return count1;
            default:
                Debug.LogWarning("未实现");
                return 0;
        }
    }
    /// <summary>
    /// This count is also the index of the separator row.
    /// </summary>
    private int GetCurLocalResultCount()
    {
        switch (SearchResultType)
        {
            case SearchType.TAG:
                return SearchResult.tagResultContent.SearchDataFromLocal.Count;
            case SearchType.PART_OF_SET:
                return SearchResult.partOfSetResultContent.SearchDataFromLocal.Count;
            default:
                Debug.LogWarning("未实现");
                return 0;
        }
    }

    private string GetListItemResource(int index)
    {
        // The closing-row test must come first: with 3 local and no shop results, numItems is 4,
        // so index 3 equals both numItems - 1 and the local count, and must show the closing row.
        if (index == _gList.numItems - 1)
            return "ui://MainUI/BookShelfSearchSeparator_NoMore";
        if (index == GetCurLocalResultCount())
            return "ui://MainUI/BookShelfSearchSeparator";
        switch (SearchResultType)
        {
            case SearchType.TAG:
                return "ui://MainUI/ListItem4_1024";
            case SearchType.PART_OF_SET:
                return "ui://MainUI/ListItem8";
            default:
                Debug.LogWarning("未实现");
                return "ui://MainUI/ListItem4_1024";
        }
    }

    public override void Load()
    {
        base.Load();
        ShowLoading(true);
        _mainView.GetChild("topBar").asCom.GetChild("title").asTextField.text = SearchResultType == SearchType.TAG ? "标签" : "分册";
        SetGListItemsCount(_gList, GetCurResultCount());
        ShowLoading(false);
    }
    void SetGListItemsCount(GList gList, int num)
    {
        // Adds one for the closing row. With 3 local and 2 shop results, count 6 becomes 7 rows:
        // 0-2 local, 3 separator, 4-5 shop, 6 closing.
        gList.numItems = num + 1;
    }
    //根据 Index 将数据写入cell
    void RenderListItem(int index, GObject obj)
    {
        // The closing row and the separator at index localCount carry no data, so neither branch
        // below handles them.
        if (index == _gList.numItems - 1)
            return;
        int localCount = GetCurLocalResultCount();
        bool showLine = true;
        if (index < localCount)
        {
            switch (SearchResultType)
            {
                case SearchType.TAG:
                    // The divider line is hidden under the last row of each section.
                    showLine = index != SearchResult.tagResultContent.SearchDataFromLocal.Count - 1;
                    PageSearchScript.RenderItem(obj, SearchResult.tagResultContent.SearchDataFromLocal[index], this, SearchText, showLine);
                    break;
                case SearchType.PART_OF_SET:
                    showLine = index != SearchResult.partOfSetResultContent.SearchDataFromLocal.Count - 1;
                    PageSearchScript.RenderItem(obj, SearchResult.partOfSetResultContent.SearchDataFromLocal[index], this, SearchText, showLine);
                    break;
                default:
                    Debug.LogWarning("未实现");
                    break;
            }

        }
        else if (index > localCount)
        {
            switch (SearchResultType)
            {
                case SearchType.TAG:
                    showLine = index - localCount - 1 != SearchResult.tagResultContent.SearchDataFromShop.Count - 1;
                    PageSearchScript.RenderItem(obj, SearchResult.tagResultContent.SearchDataFromShop[index - localCount - 1], this, SearchText, showLine);
                    break;
                case SearchType.PART_OF_SET:
                    showLine = index - localCount - 1 != SearchResult.partOfSetResultContent.SearchDataFromShop.Count - 1;
                    PageSearchScript.RenderItem(obj, SearchResult.partOfSetResultContent.SearchDataFromShop[index - localCount - 1], this, SearchText, showLine);
                    break;
                default:
                    Debug.LogWarning("未实现");
                    break;
            }

        }


    }

    public override void OnClose()
    {
        base.OnClose();
        var list = _mainView.GetChild("list").asList;
        // Pending icon loads are cancelled on every row that has an img child.
        foreach (var item in list.GetChildren())
        {
            var img = item.asCom.GetChild("img");
            if (img != null)
            {
                var loader = img.asCom.GetChild("icon").asLoader;
                ((MyGLoader)loader).Cancel();
            }
        }
        SearchResult = null;
        list.itemPool.Clear();
        // Leaves a single row, the closing row, which RenderListItem returns from at once, so
        // nothing reads the now-null SearchResult.
        SetGListItemsCount(_gList, 0);
    }
}
