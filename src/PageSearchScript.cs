/*
 * Runs a keyword search over a data source chosen by SearchType and shows the hits in one virtual
 * FairyGUI list. Typing keeps _searchText current, and submitting from the touch keyboard or the
 * input field calls Search. Search cancels any pending query, subscribes to DataSearch.Search,
 * drops shop hits already held locally and stores the SearchResult. SetGListItemsCount then sizes
 * the list, and GetListItemResource and RenderListItem map each row index to a header, a book row,
 * a separator, a part-of-set row or the closing row. OnClose disposes the pending query and
 * empties the list, so a later visit starts blank.
 */
using DG.Tweening;
using EasyAR;
using FairyGUI;
using PoetryBookVideo.Assets.Scripts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using DG.Tweening.Plugins.Options;

public class PageSearchScript : FairyGUIPage
{
    /// <summary>
    /// Virtual list whose row count is set only through SetGListItemsCount. Its rows run header,
    /// book rows, an optional separator with part-of-set rows, then a closing row.
    /// </summary>
    private GList _gList;
    /// <summary>
    /// Latest completed result. It is null while a search runs or after clearing, and both the item
    /// provider and the renderer check for that.
    /// </summary>
    private SearchResult _searchResult;
    
    /// <summary>
    /// Subscription of the search in flight, kept so that a newer search or OnClose can dispose it.
    /// </summary>
    private IDisposable _searchDisposable;

    public enum SearchType
    {
        LOCAL_DB_BOOK,
        STORE_SEARCH_LIST
    }

    /// <summary>
    /// Wrapper whose equality lets List.Remove in Search match shop hits against local hits.
    /// </summary>
    public class DisplayItem<T> where T: new()
    {
        public T data = new T();
        /// <summary>
        /// Two items holding BookSetOrBookItem are equal when both id and type match. When neither
        /// side holds one, all four values stay -1 and reference equality decides.
        /// </summary>
        public override bool Equals(object obj)
        {
            int aid = -1;
            int atype = -1;
            int bid = -1;
            int btype = -1;
            if (this is DisplayItem<BookSetOrBookItem>)
            {
                aid = (this.data as BookSetOrBookItem).id;
                atype = (this.data as BookSetOrBookItem).type;
            }

            if (obj is DisplayItem<BookSetOrBookItem>)
            {
                var other = (obj as DisplayItem<BookSetOrBookItem>).data;
                bid = other.id;
                btype = other.type;
            }
            if (aid == -1 && atype == -1 && bid == -1 && btype == -1)
            {
                return base.Equals(obj);
            }
            else
            {
                return aid == bid && atype == btype;
            }
        }

        /// <summary>
        /// Hashes the sum of id and type, so equal items hash alike. For example, id 5 with type 1
        /// and id 4 with type 2 both hash the sum 6: a collision, but equality still tells them
        /// apart.
        /// </summary>
        public override int GetHashCode()
        {
            if (this is DisplayItem<BookSetOrBookItem>)
            {
                return ((this.data as BookSetOrBookItem).id + (this.data as BookSetOrBookItem).type).GetHashCode();
            }
            else
            {
                return base.GetHashCode();
            }
        }
    }

    /// <summary>
    /// One search hit for a book or book set; its type is cast to DetailType when the row is
    /// tapped.
    /// </summary>
    public class BookSetOrBookItem
    {
        public class Score
        {
            public string name;
            public string value;
        }
        public class Tag
        {
            public int id;
            public string name;
        }
        public string name;
        public int id;
        public int type;
        public string thumb;
        public string copyright;
        public Score score;
        public List<Tag> tags;
    }
    
    /// <summary>
    /// A single part found inside a book set; tapping it opens the owning set through bookset_id.
    /// </summary>
    public class PartOfBookItem
    {
        public string name;
        public string thumb;
        public int bookset_id;
        public string bookset_name;
        public string bookset_thumb;
    }

    /// <summary>
    /// Hits of one category, split by origin. Both lists are created on first read, so callers
    /// never get null.
    /// </summary>
    public class SearchResultContent<T> where T: new()
    {
        private List<DisplayItem<T>> _searchDataFromLocal;
        public List<DisplayItem<T>> SearchDataFromLocal
        {
            get
            {
                if (_searchDataFromLocal == null)
                {
                    _searchDataFromLocal = new List<DisplayItem<T>>();
                }
                return _searchDataFromLocal;
            }
        }

        private List<DisplayItem<T>> _searchDataFromShop;
        public List<DisplayItem<T>> SearchDataFromShop
        {
            get
            {
                if (_searchDataFromShop == null)
                {
                    _searchDataFromShop = new List<DisplayItem<T>>();
                }
                return _searchDataFromShop;
            }
        }
    }

    /// <summary>
    /// Three categories of hits, each with a local list and a shop list, filled by
    /// DataSearch.Search.
    /// </summary>
    public class SearchResult
    {
        public SearchResultContent<BookSetOrBookItem> normalResultContent = new SearchResultContent<BookSetOrBookItem>();
        public SearchResultContent<PartOfBookItem> partOfSetResultContent = new SearchResultContent<PartOfBookItem>();

        public SearchResultContent<BookSetOrBookItem> tagResultContent = new SearchResultContent<BookSetOrBookItem>();

        /// <summary>
        /// True only when all six lists are empty; Search then shows the no-result toast instead of
        /// rows.
        /// </summary>
        public bool IsEmpty()
        {
            return normalResultContent.SearchDataFromLocal.Count == 0 && normalResultContent.SearchDataFromShop.Count == 0
                && tagResultContent.SearchDataFromLocal.Count == 0 && tagResultContent.SearchDataFromShop.Count == 0
                && partOfSetResultContent.SearchDataFromLocal.Count == 0 && partOfSetResultContent.SearchDataFromShop.Count == 0;
        }

        public bool HasTagResult()
        {
            return tagResultContent.SearchDataFromLocal.Count != 0 && tagResultContent.SearchDataFromShop.Count != 0;
        }

        public bool HasPartOfBook()
        {
            return partOfSetResultContent.SearchDataFromLocal.Count != 0 && partOfSetResultContent.SearchDataFromShop.Count != 0;
        }

        /// <summary>
        /// Local hits come first in row order, followed by the shop hits left after deduplication.
        /// </summary>
        public int GetNormalCount()
        {
            return normalResultContent.SearchDataFromLocal.Count + normalResultContent.SearchDataFromShop.Count;
        }

        /// <summary>
        /// Maps a combined index onto the two lists. With 2 local and 3 shop items, index 1 returns
        /// local[1] and index 3 returns shop[1].
        /// </summary>
        public DisplayItem<BookSetOrBookItem> GetNormalItem(int index)
        {
            if(index >= GetNormalCount())
            {
                Debug.LogWarning("index有误");
            }
            if (index < normalResultContent.SearchDataFromLocal.Count)
            {
                return normalResultContent.SearchDataFromLocal[index];
            }
            else
            {
                // 需要相应扣去本地Data的偏移量
                return normalResultContent.SearchDataFromShop[index - normalResultContent.SearchDataFromLocal.Count];
            }
        }

        public int GetPartOfSetCount()
        {
            return partOfSetResultContent.SearchDataFromLocal.Count + partOfSetResultContent.SearchDataFromShop.Count;
        }

        /// <summary>
        /// Same local-then-shop mapping as GetNormalItem, applied to part-of-set hits.
        /// </summary>
        public DisplayItem<PartOfBookItem> GetPartOfSetItem(int index)
        {
            if (index >= GetPartOfSetCount())
            {
                Debug.LogWarning("index有误");
            }
            if (index < partOfSetResultContent.SearchDataFromLocal.Count)
            {
                return partOfSetResultContent.SearchDataFromLocal[index];
            }
            else
            {
                return partOfSetResultContent.SearchDataFromShop[index - partOfSetResultContent.SearchDataFromLocal.Count];
            }
        }

        /// <summary>
        /// Tag hits appear here only as a count in the header; their rows are listed on the result
        /// page.
        /// </summary>
        public int GetTagCount()
        {
            return tagResultContent.SearchDataFromLocal.Count + tagResultContent.SearchDataFromShop.Count;
        }

    }

    private GTextInput _input;
    private GTextField _searchHint;

    /// <summary>
    /// Keys handed to DataSearch. They are set from the trimmed text when it is non-empty and reset
    /// to null once a result arrives.
    /// </summary>
    private string[] tempSearchKey;

    private string _searchText;
    private SearchType _searchType;

    /// <summary>
    /// Stores the scope and, once Start has fetched the hint field, retitles it. Before that only
    /// the field is stored, and Start sets the hint itself.
    /// </summary>
    public void SetSearchType(SearchType type)
    {
        _searchType = type;
        if (_searchHint != null)
        {
            if (_searchType == SearchType.LOCAL_DB_BOOK)
            {
                _searchHint.text = "在书架搜索";
            }
            else if (_searchType == SearchType.STORE_SEARCH_LIST)
            {
                _searchHint.text = "在书店搜索";
            }
        }
    }

    private DataSearch _DataSearch;

    /// <summary>
    /// Creates the DataSearch once and reuses it on every later load of the page.
    /// </summary>
    public override void Load()
    {
        base.Load();

        if (_DataSearch == null)
        {
            _DataSearch = new DataSearch();
        }
    }

    /// <summary>
    /// Reads _searchText, which the input's onChanged handler keeps current, so it does nothing
    /// until the user has typed.
    /// </summary>
    private void Search()
    {
        if (_searchText == null)
        {
            return;
        }

        var key = _searchText.Trim();

        // Splits on single spaces, so "a b" gives two keys. A text that trims to empty leaves
        // tempSearchKey as it was.
        string[] keys = key.Split(' ');
        if (key.Length > 0)
        {
            tempSearchKey = keys;
        }

        ShowLoading(true);

        // Clearing first means the list shows no stale rows if it re-renders while loading.
        _searchResult = null;
        // An earlier search still loading is dropped, so its late result cannot replace this one.
        if (_searchDisposable != null)
        {
            _searchDisposable.Dispose();
        }
        // A fresh SearchResult is passed in for the data layer to fill and emit back.
        _searchDisposable = _DataSearch.Search(tempSearchKey, _searchType, new SearchResult())
            .Subscribe(searchResult =>
            {
                tempSearchKey = null;
                Debug.Log("搜索完毕");
                // An empty result gives one row, which GetListItemResource turns into the closing
                // separator, and a toast is shown.
                if (searchResult.IsEmpty())
                {
                    SetGListItemsCount(_gList, 0);
                    FairyGUIUtil.Toast("尚未收录此书，敬请期待", 2);
                }
                else
                {
                    // 去重
                    if (searchResult.normalResultContent.SearchDataFromLocal.Count > 0)
                    {
                        // Remove uses DisplayItem.Equals, so each local item removes the first
                        // shop item with the same id and type. A book found in both sources is
                        // listed once, as local.
                        foreach (var item in searchResult.normalResultContent.SearchDataFromLocal)
                        {
                            searchResult.normalResultContent.SearchDataFromShop.Remove(item);
                        }
                    }

                    _searchResult = searchResult;

                    SetGListCount();
                }
                ShowLoading(false);
            }, ex =>
            {
                // On error only the spinner is hidden; _searchResult stays null from before the
                // call.
                Debug.Log("搜索出错：" + ex);
                ShowLoading(false);
            });
    }

    /// <summary>
    /// Adds one row for the separator before part-of-set hits when there are any. For example, 3
    /// book hits and 2 part hits pass 6, which SetGListItemsCount turns into 8 rows: header 0,
    /// books 1–3, separator 4, parts 5–6, closing row 7.
    /// </summary>
    private void SetGListCount()
    {
        var partOfSetCount = _searchResult.GetPartOfSetCount();
        var normalCount = _searchResult.GetNormalCount();
        if (partOfSetCount != 0)
        {
            SetGListItemsCount(_gList, normalCount + partOfSetCount + 1);
        }
        else
        {
            SetGListItemsCount(_gList, normalCount);
        }
    }

    protected override void Start()
    {
        base.Start();

        // The touch keyboard's done event and the input's submit event both start a search,
        // covering mobile and desktop input.
        MyTouchScreenKeyboard keyboard = new MyTouchScreenKeyboard();
        keyboard.OnKeyboardDone = () =>
        {
            Debug.Log("手机响应");
            Search();
        };
        Stage.inst.keyboard = keyboard;

        _gList = _mainView.GetChild("list").asList;
        _gList.defaultItem = "ui://MainUI/ListItem4";

        // The provider picks a template per index, letting one virtual list mix the header,
        // separators and two kinds of row.
        _gList.itemProvider = GetListItemResource;
        _gList.SetVirtual();
        _gList.itemRenderer = RenderListItem;

        GComponent inputView = _mainView.GetChild("inputView").asCom;

        _searchHint = inputView.GetChild("search_hint").asTextField;
        // Both scopes start with the same prompt; SetSearchType retitles it afterwards.
        if (_searchType == SearchType.LOCAL_DB_BOOK)
        {
            _searchHint.text = "请输入关键词";
        }
        else if (_searchType == SearchType.STORE_SEARCH_LIST)
        {
            _searchHint.text = "请输入关键词";
        }

        _input = inputView.GetChild("input").asTextInput;
        _input.maxLength = 32;
        _input.singleLine = true;
        _input.onChanged.Add(t =>
        {
            _searchText = _input.text;
        });
        Debug.Log("add onsubmit");
        _input.onSubmit.Add(e =>
        {
            Debug.Log("电脑响应");
            Debug.Log(e.type);
            Search();
        });
        inputView.GetChild("startSeach").onClick.Set(e =>
        {
            Controller cc2 = inputView.GetController("c1");
            cc2.selectedIndex = 1;
            _input.RequestFocus();
        });
        // On a non-empty field, clears the text and the list. On an empty field, resets the input
        // view's c1 controller to state 0.
        inputView.GetChild("btn_del").onClick.Set(e =>
        {
            if (_input.text.Length == 0)
            {
                Controller cc1 = inputView.GetController("c1");
                cc1.selectedIndex = 0;
            }
            else
            {
                _input.text = string.Empty;
                ClearItems(_gList);
            }
        });

        inputView.GetChild("btn_cancel").onClick.Set(e =>
        {
            Controller cc1 = inputView.GetController("c1");
            cc1.selectedIndex = 0;
            _input.text = string.Empty;
            // 如果把数据清空，可以避免不同性质搜索之间，结果出现残留
            ClearItems(_gList);
            GetComponentInParent<MainGUIScript>().BackPage(this);
        });

        // Toggles the main view's c1 controller between the two SearchType values, 0 and 1 by
        // declaration order.
        inputView.GetChild("btn_tips").onClick.Set(e =>
        {
            Controller cc1 = _mainView.GetController("c1");
            if (cc1.selectedIndex == (int)SearchType.STORE_SEARCH_LIST)
            {
                cc1.selectedIndex = (int)SearchType.LOCAL_DB_BOOK;
            }
            else
            {
                cc1.selectedIndex = (int)SearchType.STORE_SEARCH_LIST;
            }
        });

        // Tapping the input bar scrolls the list back to its first row.
        _mainView.GetChild("inputView").onClick.Set(t =>
        {
            Debug.Log("search top bar clicked");
            _gList.ScrollToView(0);
        });
    }

    /// <summary>
    /// Passes -1 so the list drops to zero rows, unlike an empty result, which keeps one closing
    /// row.
    /// </summary>
    private void ClearItems(GList gList)
    {
        _searchResult = null;
        SetGListItemsCount(gList, -1);
    }

    /// <summary>
    /// -1 means no rows and 0 means one row. Any other count gets two extra rows, the header at
    /// index 0 and the closing row at the end, so num 5 gives 7 rows.
    /// </summary>
    private void SetGListItemsCount(GList gList, int num)
    {
        if (num == -1)
        {
            gList.numItems = 0;
        }
        else
        {
            if (num == 0)
            {
                gList.numItems = 0 + 1;
            }
            else
            {
                gList.numItems = num + 1 + 1;
            }
        }
    }

    /// <summary>
    /// The checks run in order, so the last index becomes the closing row before the separator test
    /// can match it. With 3 book hits and no parts there are 5 rows, and index 4 is the closing
    /// row, not a separator.
    /// </summary>
    private string GetListItemResource(int index)
    {
        if (_searchResult == null || _searchResult.IsEmpty())
        {
            return "ui://MainUI/BookShelfSearchSeparator_NoMore";
        }

        if (index == 0)
        {
            return "ui://MainUI/PageSearchHead";
        }

        if (index == _gList.numItems - 1)
        {
            return "ui://MainUI/BookShelfSearchSeparator_NoMore";
        }

        // The row right after the book rows is the separator, and rows beyond it are part-of-set
        // hits.
        if (index - HeadComNums == _searchResult.GetNormalCount())
        {
            return "ui://MainUI/BookShelfSearchSeparator_2";
        }

        if (index - HeadComNums > _searchResult.GetNormalCount())
        {
            return "ui://MainUI/ListItem8";
        }

        return "ui://MainUI/ListItem4_1024";
    }

    /// <summary>
    /// Number of header rows before the first book row; subtracting it from a row index gives the
    /// data index.
    /// </summary>
    const int HeadComNums = 1;

    private void RenderListItem(int index, GObject obj)
    {
        // The closing separator has no data to fill; a single row holding only tag hits is the header.
        if (index == _gList.numItems - 1 && index != 0)
        {
            return;
        }
        if (_searchResult == null)
        {
            return;
        }

        // The header buttons show the part-of-set and tag counts, and on tap hand the whole result
        // and text to the result page before opening it. onClick.Set replaces any handler from an
        // earlier render of the recycled header.
        if (index == 0)
        {
            GComponent head = obj.asCom;

            head.GetChild("btn_1").asCom.GetChild("text").text = string.Empty + _searchResult.GetPartOfSetCount();
            head.GetChild("btn_1").asButton.onClick.Set(e =>
            {
                transform.parent.Find("Page_Search_Result").GetComponent<PageSearchResultScript>().setData(PageSearchResultScript.SearchType.PART_OF_SET, _searchResult, _searchText);
                GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Search_Result", true);
            });
            head.GetChild("btn_2").asCom.GetChild("text").text = string.Empty + _searchResult.GetTagCount();
            head.GetChild("btn_2").asButton.onClick.Set(e =>
            {
                transform.parent.Find("Page_Search_Result").GetComponent<PageSearchResultScript>().setData(PageSearchResultScript.SearchType.TAG, _searchResult, _searchText);
                GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Search_Result", true);
            });
            return;
        }

        // The last book row hides its divider. Index normalCount+1 is the separator and needs no
        // data.
        var normalCount = _searchResult.GetNormalCount();
        if (index - HeadComNums < normalCount)
        {
            bool showLine = !(index - HeadComNums == normalCount - 1);
            RenderItem(obj, _searchResult.GetNormalItem(index - HeadComNums), this, _searchText, showLine);
        }
        else if (index - HeadComNums > normalCount)
        {
            // Subtracts the header, the book rows and the separator. With 3 books, row 5 is part
            // 0, and row 6, the last of 2 parts, hides its line.
            bool showLine = !(index - HeadComNums - normalCount - HeadComNums == _searchResult.GetPartOfSetCount() - 1);
            RenderItem(obj, _searchResult.GetPartOfSetItem(index - HeadComNums - normalCount - HeadComNums), this, _searchText, showLine);
        }
    }

    /// <summary>
    /// Fills a recycled book row. It is static and takes the owning page, so other pages can render
    /// the same rows and open the detail page from them.
    /// </summary>
    public static void RenderItem(GObject obj, DisplayItem<BookSetOrBookItem> bookItem, FairyGUIPage page, string keyText, bool showLine)
    {
        GComponent com = obj.asCom;

        com.onClick.Set(e =>
        {
            // The tap is ignored whenever ClickFilter.Instance.check returns false.
            if (!ClickFilter.Instance.check())
            {
                return;
            }
            page.transform.parent.Find("Page_Detail").GetComponent<PageDetailScript>().SetData2((DetailType)bookItem.data.type, bookItem.data.id);
            page.GetComponentInParent<MainGUIScript>().OpenNewPage(page, "Page_Detail", true);
        });
        com.GetChild("text1").asTextField.text = bookItem.data.name;
        GTextField tagText = com.GetChild("text2").asTextField;
        if (bookItem.data.tags != null && bookItem.data.tags.Count > 0)
        {
            string[] tags = new string[bookItem.data.tags.Count];
            for (int i = 0; i < tags.Length; i++)
            {
                tags[i] = bookItem.data.tags[i].name;
            }
            // Splits the search text the same way Search does, so the tag label is cut around the
            // same keys.
            keyText = keyText.Trim();
            string[] allKeys = keyText.Split(' ');
            if (allKeys != null)
            {
                GComUtil.SetAndCutBookItemTag(tagText, tags, allKeys);
            }
        }
        else
        {
            // A row without tags still sets the label, so a recycled row cannot keep tags from an
            // earlier item.
            tagText.text = " ";
        }

        com.GetChild("img").asCom.GetChild("icon").asLoader.url = bookItem.data.thumb;
        // The score block shows only when a score exists with a non-empty value. It is hidden
        // otherwise, so a recycled row drops an old score.
        if (bookItem.data.score != null && !StringUtils.IsEmpty(bookItem.data.score.value))
        {
            com.GetChild("score").visible = true;
            com.GetChild("score").asCom.GetChild("text1").asTextField.text = bookItem.data.score.value;
            com.GetChild("score").asCom.GetChild("text2").asTextField.text = bookItem.data.score.name;
        }
        else
        {
            com.GetChild("score").visible = false;
        }
        com.GetChild("line").visible = showLine;
    }

    /// <summary>
    /// A part-of-set row shows the part and its owning set; tapping it opens the set, not the part.
    /// </summary>
    public static void RenderItem(GObject obj, DisplayItem<PartOfBookItem> bookItem, FairyGUIPage page, string keyText, bool showLine)
    {
        GComponent com = obj.asCom;

        com.onClick.Set(e =>
        {
            if (!ClickFilter.Instance.check()) {
                return;
            }
            page.transform.parent.Find("Page_Detail").GetComponent<PageDetailScript>().SetData2(DetailType.BOOK_SET, bookItem.data.bookset_id);
            page.GetComponentInParent<MainGUIScript>().OpenNewPage(page, "Page_Detail", true);
        });
        com.GetChild("text1").asTextField.text = bookItem.data.name;

        com.GetChild("img").asCom.GetChild("icon").asLoader.url = bookItem.data.thumb;
        com.GetChild("subitem").asCom.GetChild("img").asCom.GetChild("icon").asLoader.url = bookItem.data.bookset_thumb;
        com.GetChild("subitem").asCom.GetChild("text1").text = bookItem.data.bookset_name;

        com.GetChild("line").visible = showLine;
    }

    /// <summary>
    /// Cancels icon loads of the rendered rows, empties the list and its pool, disposes the pending
    /// search and clears the input.
    /// </summary>
    public override void OnClose()
    {
        base.OnClose();
        // Rows without an img child are skipped; for the rest, the icon loader is cast to
        // MyGLoader to cancel its load.
        foreach (var item in _gList.GetChildren())
        {
            var img = item.asCom.GetChild("img");
            if (img != null)
            {
                ((MyGLoader)img.asCom.GetChild("icon").asLoader).Cancel();
            }
        }

        // 防止重复进入销毁了重创
        _searchResult = null;
        ClearItems(_gList);
        // Clearing the pool drops recycled row objects of every template.
        _gList.itemPool.Clear();

        // 防止搜索在几分钟后还出结果，显示在别的页面上了
        if (_searchDisposable != null)
        {
            _searchDisposable.Dispose();
            _searchDisposable = null;
        }
        if (_input != null)
        {
            _input.text = string.Empty;
        }
    }
}
