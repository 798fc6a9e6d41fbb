/*
 * Shows the bookshelf as a list of book items followed by a recommendation block and an end
 * marker, with a select mode for deleting books. Start builds fixed spacer and filler items, does
 * a full load through LoadData and wires the buttons. Open later calls UpdateList, which rebuilds
 * only when the shelf's change stamp has moved and reuses the components of books that are still
 * present. CurAllItems and LocalDBBookList are kept index-aligned, itemLongClickDisposable holds
 * each rendered item's long-press gesture, and _composite holds pending requests that each reload
 * or close cancels. A long press or the edit button enters select mode, whose running count gates
 * the delete button.
 */
using FairyGUI;
using PoetryBookVideo.Assets.Scripts.Util;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class PageIndexScript : NavigationPage
{
    private IDisposable _removeHelpTips;
    protected override void Awake()
    {
        base.Awake();
        NavigationNum = 1;
    }

    protected override void Start()
    {
        base.Start();
        // TRIGGER is set on the type, not on an instance, so it is shared with every other use of
        // LongPressGesture. It is set before LoadData renders any item.
        LongPressGesture.TRIGGER = 1.5f;
        var list = _mainView.GetChild("list").asList;

        // These three spacers always head the list, and AddToList_AddCurAllItems re-adds them on
        // every build. The three hidden items below are the only pool it draws row fillers from.
        for (var i = 0; i < 3; i++)
        {
            var listItem = UIPackage.CreateObjectFromURL("ui://MainUI/BookItem_IndexSpace");
            TopThreeItems.Add(listItem);
        }
        for (var i = 0; i < 3; i++)
        {
            var listItem = UIPackage.CreateObjectFromURL("ui://MainUI/BookItem_IndexSpace");
            listItem.asCom.visible = false;
            BottomThreeItems.Add(listItem);
        }

        LoadData(list);

        // A pull-to-refresh forces a full LoadData after clearing cached config data, so it
        // bypasses the change-stamp check that UpdateList makes.
        dropRefresh.init(_mainView, () =>
        {
            APIFunction.Instance.ClearConfigData();
            LoadData(list);
        });
        _mainView.GetChild("btn_complete").onClick.Set((e) =>
        {
            ShowSelectMode(false, -1);
        });
        _mainView.GetChild("btn_del").onClick.Set((e) =>
        {
            // curSelectNum is kept by UpdateSelectItemNum. With nothing selected, the user only
            // gets a toast and no dialog.
            if (curSelectNum > 0)
            {
                FairyGUIUtil.DialogPage(this, "确定删除吗？", "从书架中删除，将同时删除该图书音频等资源。", () =>
                {
                    //删除数据
                    var todel = new List<Tuple<int, int>>();
                    // The loop walks backwards because each match is removed with RemoveAt, and
                    // going forwards would skip the item that slides into the freed index.
                    for (int i = CurAllItems.Count - 1; i >= 0; i--)
                    {
                        if (CurAllItems[i].GetController("select").selectedIndex == 1)
                        {
                            var localDBBook = CurAllItems[i].data as LocalDBBook;
                            Debug.Log(localDBBook != null);
                            Debug.Log("需要处理的资源：" + localDBBook.data.name + "  " + localDBBook.data.id + "   " + localDBBook.bookID + "," + localDBBook.type);
                            // bookID must parse as an int here, or int.Parse throws and the
                            // remaining deletions in this loop are not reached.
                            todel.Add(new Tuple<int, int>(int.Parse(localDBBook.bookID), localDBBook.type));
                            MyDataStore.Instance.RemoveBookShelf(localDBBook.bookID + string.Empty, localDBBook.type);
                            list.RemoveChild(CurAllItems[i]);
                            CurAllItems[i].Dispose();
                            CurAllItems.RemoveAt(i);
                            // Removing at the same index i only works because LocalDBBookList and
                            // CurAllItems hold the same books in the same order.
                            LocalDBBookList.RemoveAt(i);
                        }
                    }

                    // UpdateList rebuilds only if the shelf's change stamp has advanced past
                    // pageDataTime. If it does, the surviving books keep their existing
                    // components.
                    UpdateList(list);
                    FairyGUIUtil.ToastCenter("已从书架删除", 1);

                    // Observed on the main thread because FindObjectOfType and the players' Clear
                    // are Unity calls. Each emitted value is compared with the book held by each
                    // kind of content player, and a player holding that book is cleared.
                    DetailData
                        .Detele(todel)
                        .ObserveOnMainThread()
                        .Do(data =>
                        {
                            var contentPlayer = FindObjectOfType<ContentPlayer>();

                            if (null != contentPlayer && data.Equals(contentPlayer.BookItem))
                            {
                                contentPlayer.Clear();
                            }

                            var iOSContentPlayer = FindObjectOfType<IOSContentPlayer>();

                            if (null != iOSContentPlayer && data.Equals(iOSContentPlayer.BookItem))
                            {
                                iOSContentPlayer.Clear();
                            }

                            var androidContentPlayer = FindObjectOfType<AndroidContentPlayer>();

                            if (null != androidContentPlayer && data.Equals(androidContentPlayer.BookItem))
                            {
                                androidContentPlayer.Clear();
                            }
                        })
                        .Subscribe(_ =>
                        {
                            //do nothing
                        }, ex =>
                        {
                            Debug.LogWarning(ex);
                        }, () =>
                        {
                            //do nothing
                        });
                    // Leaving select mode hides the checkboxes and restores the bars, the refresh
                    // gesture and the recommendation block.
                    ShowSelectMode(false, -1);
                }, null, "确定", "取消");
            }
            else
            {
                FairyGUIUtil.Toast("请选择需要删除的内容", 2);
            }
        });

        SelectAllBtnSwitch(true);

        _mainView.GetChild("action_bar").onClick.Set((x) =>
        {
            // Tapping the action bar scrolls the list back to its first item.
            list.ScrollToView(0);
        });
    }

    /// <summary>
    /// The button's handler is swapped, not added: onClick.Set replaces the previous callback. One
    /// click selects every item and relabels the button to undo it, and the next click clears all
    /// and flips it back.
    /// </summary>
    void SelectAllBtnSwitch(bool all)
    {
        if (all)
        {
            _mainView.GetChild("btn_select_all").asButton.title = "全选";
            _mainView.GetChild("btn_select_all").onClick.Set((e) =>
            {
                for (int i = 0; i < CurAllItems.Count; i++)
                {
                    ChangeSelectItem(CurAllItems[i], 1);
                }
                // After selecting all, the count is simply CurAllItems.Count. For example, 7 items
                // gives 7, with no recount.
                UpdateSelectItemNum(CurAllItems.Count);
                SelectAllBtnSwitch(false);
            });
        }
        else
        {
            _mainView.GetChild("btn_select_all").asButton.title = "取消全选";
            _mainView.GetChild("btn_select_all").onClick.Set((e) =>
            {
                for (int i = 0; i < CurAllItems.Count; i++)
                {
                    ChangeSelectItem(CurAllItems[i], 0);
                }
                UpdateSelectItemNum(0);
                SelectAllBtnSwitch(true);
            });
        }
    }

    public override void Open(PlayCompleteCallback onComplete)
    {
        base.Open(onComplete);
        // _mainView is null until the base class has set it up. An Open before that skips the
        // update and leaves the first build to Start.
        if (_mainView != null)
        {
            var list = _mainView.GetChild("list").asList;
            UpdateList(list);
        }
    }
    private float pageDataTime;
    void UpdateList(GList list)
    {
        // BookShelfChangeTime acts as a version stamp: the list is rebuilt only when the shelf
        // changed after the last build, so reopening an unchanged page does no work. A failed
        // load, or closing the page, resets the stamp so that the next open builds the list.
        if (MyDataStore.Instance.BookShelfChangeTime <= pageDataTime)
        {
            Debug.Log("无改动");
            return;
        }
        pageDataTime = MyDataStore.Instance.BookShelfChangeTime;
        // Clearing _composite disposes any shelf or recommendation request still pending, so its
        // late result cannot write into the list being rebuilt.
        ShowLoading(true);
        _composite.Clear();
        var task = APIFunction.Instance.GetBooksOfShelf().Subscribe(books =>
        {
            // oldBooks still points to the previous list, and matched entries are removed from it
            // as they are reused.
            var oldBooks = LocalDBBookList;
            LocalDBBookList = books;
            if (LocalDBBookList.Count == 0)
            {
                list.RemoveChildren();
                AddToList_ShowAddCom(list);
                ShowEditBtn(false);
            }
            else
            {
                ShowEditBtn(true);
                //新添加则增加数据,新增数据渲染,未变数据沿用之前组件
                var newCurAllItems = new List<GComponent>();
                var ignoreIndex = new List<int>();

                for (int i = 0; i < LocalDBBookList.Count; i++)
                {
                    var ignore = -1;
                    var book = LocalDBBookList[i];
                    // The match is a linear search by id, so the rebuild costs old count times new
                    // count comparisons.
                    for (int j = 0; j < oldBooks.Count; j++)
                    {
                        if (oldBooks[j].id == book.id)
                        {
                            ignore = j;
                            break;
                        }
                    }
                    // Reused entries are removed from CurAllItems and oldBooks at the same index
                    // so both stay aligned for the next search. Example: old [A,B,C] and new
                    // [B,D]. B matches j=1, so old becomes [A,C]; D is new and gets rendered. The
                    // new list is [itemB, itemD], and itemA and itemC are left behind.
                    if (ignore > -1)
                    {
                        newCurAllItems.Add(CurAllItems[ignore]);
                        CurAllItems.RemoveAt(ignore);
                        oldBooks.RemoveAt(ignore);
                        ignoreIndex.Add(ignore);
                    }
                    else
                    {
                        var listItem = UIPackage.CreateObject("MainUI", "BookItem").asCom;
                        newCurAllItems.Add(listItem);
                        listItem.data = book;
                        RenderItem(book.data, listItem);
                    }
                }

                // Gestures of components that are no longer shown are disposed. Their keys are
                // collected first and removed afterwards, because a Dictionary cannot be modified
                // while it is being enumerated.
                var delKVP = new List<KeyValuePair<GComponent, LongPressGesture>>();
                foreach (var kvp in itemLongClickDisposable)
                {
                    if (newCurAllItems.IndexOf(kvp.Key) == -1)
                    {
                        kvp.Value.Dispose();
                        delKVP.Add(kvp);
                    }
                }
                for (int i = 0; i < delKVP.Count; i++)
                {
                    itemLongClickDisposable.Remove(delKVP[i].Key);
                }
                // Whatever is left in CurAllItems belongs to books that left the shelf, or to every
                // book when the page was closed.
                foreach (var item in CurAllItems)
                {
                    Debug.Log("清理kvp");
                    item.Dispose();
                }
                CurAllItems.Clear();
                CurAllItems = newCurAllItems;
                AddToList_AddCurAllItems(list);
            }

            // The recommendation block is created once and re-appended after the books on every
            // build. The end marker follows it.
            if (RecomCom == null)
            {
                RecomCom = UIPackage.CreateObjectFromURL("ui://MainUI/ListItem6").asCom;
            }
            list.AddChild(RecomCom);
            AddToList_NoMore(list);

            dropRefresh.RefreshComplete();
        }, e =>
        {
            Debug.LogWarning(e);
            // In the error branch the list is left as it was, apart from the refresh and loading
            // state.
            pageDataTime = -1;
            ShowLoading(false);
            dropRefresh.RefreshComplete();
            PageCheckIsNoNetWork();
        }, () =>
        {
            // The loading indicator is hidden only when the shelf stream completes, not on its
            // first value.
            ShowLoading(false);
            Resources.UnloadUnusedAssets();
        });
        _composite.Add(task);
    }

    private List<LocalDBBook> LocalDBBookList;
    private GComponent AddCom;
    private GComponent RecomCom;
    private GComponent NoMoreCom;
    /// <summary>
    /// Full rebuild: it cancels pending requests, empties the list, and disposes every gesture and
    /// item before asking for the shelf. It does not touch pageDataTime, so a later Open still
    /// compares against the stamp from the last UpdateList, which is zero at first.
    /// </summary>
    void LoadData(GList list)
    {
        ShowLoading(true);
        _composite.Clear();
        list.RemoveChildren();
        foreach (var kvp in itemLongClickDisposable)
        {
            kvp.Value.Dispose();
        }
        itemLongClickDisposable.Clear();
        foreach (var item in CurAllItems)
        {
            item.Dispose();
        }
        CurAllItems.Clear();
        LocalDBBookList = new List<LocalDBBook>();
        var task = APIFunction.Instance.GetBooksOfShelf().Subscribe(books =>
        {
            LocalDBBookList = books;
            if (LocalDBBookList.Count == 0)
            {
                AddToList_ShowAddCom(list);
                ShowEditBtn(false);
            }
            else
            {
                ShowEditBtn(true);
                // If rendering throws, the exception is only logged, and the items built so far
                // are not added to the list.
                try
                {
                    foreach (var book in LocalDBBookList)
                    {
                        var listItem = UIPackage.CreateObject("MainUI", "BookItem").asCom;
                        CurAllItems.Add(listItem);
                        listItem.data = book;
                        RenderItem(book.data, listItem);
                    }

                    AddToList_AddCurAllItems(list);
                }
                catch (Exception e)
                {
                    Debug.LogWarning(e);
                }
            }

            if (RecomCom == null)
            {
                RecomCom = UIPackage.CreateObjectFromURL("ui://MainUI/ListItem6").asCom;
            }
            list.AddChild(RecomCom);

            Resources.UnloadUnusedAssets();

            dropRefresh.RefreshComplete();
            //初始化引导式评测
            PoetryBookVideo.Assets.Scripts.Util.Native.GuidedEvaluation();
        }, e =>
        {
            Debug.LogWarning(e);
            ShowLoading(false);
            Resources.UnloadUnusedAssets();
            dropRefresh.RefreshComplete();
            PageCheckIsNoNetWork();
        }, () =>
        {
            // Recommendations are requested only after the shelf stream completes. The end marker
            // is appended only when they arrive, so a failed recommendation request leaves the
            // list without it.
            _composite.Add(APIFunction.Instance.GetRecommend().Subscribe(data =>
            {
                GList gList = RecomCom.GetChild("list").asList;
                // Clearing the pool after returning children to it means each refill creates fresh
                // components instead of reusing pooled ones.
                gList.RemoveChildrenToPool();
                gList.itemPool.Clear();
                foreach (var item in data.list)
                {
                    GComponent listItem = gList.AddItemFromPool("ui://MainUI/BookItem").asCom;
                    RenderRecommendItem(item, listItem);
                }
                // The "more" button opens the theme page after handing it fixed arguments through
                // SetData2.
                RecomCom.GetChild("btn_more").onClick.Set((e) =>
                {
                    if (!ClickFilter.Instance.check()) { return; }
                    transform
                        .parent
                        .Find("Page_Theme")
                        .GetComponent<PageThemeScript>()
                        .SetData2(0, "新书推荐", 5);
                    GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Theme", true);
                });

                AddToList_NoMore(list);
            }, e =>
            {
                Debug.Log(e);
            }));
            ShowLoading(false);
        });
        _composite.Add(task);
    }

    /// <summary>
    /// The marker component is created on first use and reused on later builds.
    /// </summary>
    void AddToList_NoMore(GList gList)
    {
        if (NoMoreCom == null)
        {
            NoMoreCom = UIPackage.CreateObjectFromURL("ui://MainUI/BookShelfSearchSeparator_NoMore_2").asCom;
        }
        gList.AddChild(NoMoreCom);
    }
    /// <summary>
    /// Shown only for an empty shelf. Its click opens the store page, unless
    /// ClickFilter.Instance.check() rejects the click.
    /// </summary>
    void AddToList_ShowAddCom(GList gList)
    {
        if (AddCom == null)
        {
            AddCom = UIPackage.CreateObjectFromURL("ui://MainUI/ListItem7").asCom;
        }
        gList.AddChild(AddCom);
        AddCom.onClick.Set(e =>
        {
            if (!ClickFilter.Instance.check()) { return; }
            GetComponentInParent<MainGUIScript>().NavigationTo(this, "Page_Store");
        });
    }

    /// <summary>
    /// Disabled is shown by making the button untouchable and dimming it to alpha 0.4. Its last
    /// click handler stays attached but cannot fire.
    /// </summary>
    void ShowEditBtn(bool show)
    {
        var btn = _mainView.GetChild("action_bar").asCom.GetChild("btn_edit").asButton;
        btn.touchable = show;
        if (show)
        {
            btn.onClick.Set((e) =>
            {
                ShowSelectMode(true, -1);
            });
            Debug.Log("可编辑");
            btn.alpha = 1;
        }
        else
        {
            btn.alpha = 0.4f;
        }
    }

    /// <summary>
    /// Holds the rendered book components in the same order as LocalDBBookList. Delete and
    /// selection code index both lists with one index.
    /// </summary>
    private List<GComponent> CurAllItems = new List<GComponent>();
    private List<GObject> TopThreeItems = new List<GObject>();
    private List<GObject> BottomThreeItems = new List<GObject>();

    /// <summary>
    /// Book count is padded up to a multiple of three with hidden fillers. Example: 7 books gives 7
    /// % 3 = 1, so 3 - 1 = 2 fillers from BottomThreeItems[0] and [1]. Six books or none adds no
    /// filler.
    /// </summary>
    void AddToList_AddCurAllItems(GList gList)
    {
        gList.RemoveChildren();
        for (int i = 0; i < 3; i++)
        {
            gList.AddChild(TopThreeItems[i]);
        }
        int count = 0;
        foreach (var item in CurAllItems)
        {
            gList.AddChild(item);
            count++;
        }
        if (count % 3 != 0)
        {
            int i = 0;
            for (i = 0; i < 3 - (count % 3); i++)
            {
                var filler = gList.AddChild(BottomThreeItems[i]);
                filler.asCom.visible = false;
            }
        }
    }


    /// <summary>
    /// Holds shelf and recommendation subscriptions. Clear disposes them, which is how each reload
    /// and OnClose cancels pending requests.
    /// </summary>
    CompositeDisposable _composite = new CompositeDisposable();
    MyDropRefresh dropRefresh = new MyDropRefresh();


    #region 长按进入编辑模式相关
    /// <summary>
    /// Maps each rendered book component to its long-press gesture so the gesture can be disposed
    /// when the component is dropped or the page closes. Dictionary.Add throws on a repeat key, so
    /// each component is rendered only once.
    /// </summary>
    Dictionary<GComponent, LongPressGesture> itemLongClickDisposable = new Dictionary<GComponent, LongPressGesture>();
    private int curSelectNum = 0;

    void RenderItem(APIFunctionModel.MixBooks.ListItem bookItem, GComponent itemCom)
    {
        // The click that ends a long press is swallowed once through
        // longClickSuccessAndPreventClick. Otherwise a click toggles selection in select mode and
        // recounts, or opens the detail page outside it.
        itemCom.onClick.Set(e =>
        {
            if (longClickSuccessAndPreventClick)
            {
                longClickSuccessAndPreventClick = false;
                return;
            }
            if (isSelectMode)
            {
                ChangeSelectItem(itemCom);
                UpdateSelectItemNum();
            }
            else
            {
                if (!ClickFilter.Instance.check()) { return; }
                transform
                    .parent
                    .Find("Page_Detail")
                    .GetComponent<PageDetailScript>()
                    .SetData2(bookItem.type, bookItem.id);
                GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Detail", true);

            }
        });
        var lpg = new LongPressGesture(itemCom);
        lpg.onAction.Set(e =>
        {
            Debug.Log("长按成功");
            longClickSuccessAndPreventClick = true;
            // The pressed item's index in CurAllItems is the one preselected. The count is set to
            // 1 directly, without a recount.
            ShowSelectMode(true, CurAllItems.IndexOf(itemCom));
            UpdateSelectItemNum(1);
        });
        itemLongClickDisposable.Add(itemCom, lpg);

        var title = itemCom.GetChild("title").asTextField;
        // The size handler is removed before it is added so it stays attached once, even if the
        // same text field is set up again.
        title.onSizeChanged.Remove(GComUtil.OnBookItemSizeChanged_Text);
        title.onSizeChanged.Add(GComUtil.OnBookItemSizeChanged_Text);
        title.text = bookItem.name;
        GComUtil.CutBookItemText(title, 11);

        itemCom.GetChild("img").asCom.GetChild("icon").asLoader.url = bookItem.thumb;
    }

    void RenderRecommendItem(APIFunctionModel.Recomend.ListItem bookItem, GComponent item)
    {

        // Recommended items come from a pool, and onClick.Set replaces the handler a reused
        // component had. Type 2 opens the holder detail page by id; every other type opens the
        // normal detail page.
        item.onClick.Set(e =>
        {
            if (!ClickFilter.Instance.check()) { return; }

            if (bookItem.type == 2)
            {
                transform
                    .parent
                    .Find("Page_Detail_Holder")
                    .GetComponent<PageHolderDetailScript>().id = bookItem.id;
                GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Detail_Holder", true);
            }
            else
            {
                transform
                    .parent
                    .Find("Page_Detail")
                    .GetComponent<PageDetailScript>()
                    .SetData2(bookItem.type, bookItem.id);
                GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Detail", true);
            }
        });


        var title = item.GetChild("title").asTextField;
        title.onSizeChanged.Remove(GComUtil.OnBookItemSizeChanged_Text);
        title.onSizeChanged.Add(GComUtil.OnBookItemSizeChanged_Text);
        title.text = bookItem.name;
        GComUtil.CutBookItemText(title, 11);
        item.GetChild("img").asCom.GetChild("icon").asLoader.url = bookItem.thumb;
    }


    private bool longClickSuccessAndPreventClick = false;
    private bool isSelectMode;

    void ShowSelectMode(bool show, int curitem)
    {
        if (show)
        {
            // While select mode is on, the parent's cancel action leaves select mode and returns
            // true. Once it is off, the action returns false.
            GetComponentInParent<MainGUIScript>().CurEditPageCancelAction = () =>
            {
                if (isSelectMode)
                {
                    ShowSelectMode(false, -1);
                    return true;
                }
                return false;
            };
        }
        isSelectMode = show;
        // Pull-to-refresh is disabled while selecting, so a reload cannot rebuild items under an
        // active selection.
        dropRefresh.setActive(!show);
        _mainView.GetChild("action_bar").visible = !show;
        _mainView.GetChild("nav_bar").visible = !show;
        _mainView.GetChild("select_part").visible = show;
        SelectAllBtnSwitch(true);
        if (RecomCom != null)
        {
            RecomCom.visible = !show;
        }
        // Every item is deselected except index curitem. Passing -1 matches no index, so every
        // item is cleared.
        for (int i = 0; i < CurAllItems.Count; i++)
        {
            CurAllItems[i].GetChild("select").visible = show;
            if (i == curitem)
            {
                ChangeSelectItem(CurAllItems[i], 1);
            }
            else
            {
                ChangeSelectItem(CurAllItems[i], 0);
            }
        }
    }

    void ChangeSelectItem(GComponent item, int focus = -1)
    {
        Controller control = item.GetController("select");
        if (focus != -1)
        {
            control.selectedIndex = focus;
        }
        else
        {
            // With no focus given, the index toggles between the two states: (0+1)%2 = 1 and
            // (1+1)%2 = 0.
            control.selectedIndex = (control.selectedIndex + 1) % 2;
        }
    }

    /// <summary>
    /// A num of 0 means recount the items whose select controller is at 1, while any other value is
    /// taken as given. The result also becomes curSelectNum, which the delete button checks.
    /// </summary>
    void UpdateSelectItemNum(int num = 0)
    {
        if (num == 0)
        {
            for (int i = 0; i < CurAllItems.Count; i++)
            {
                if (CurAllItems[i].GetController("select").selectedIndex == 1)
                {
                    num += 1;
                }
            }
        }
        _mainView.GetChild("select_num").text = "已选" + num + "本";
        curSelectNum = num;
    }
    #endregion

    public override void OnClose()
    {
        base.OnClose();
        var list = _mainView.GetChild("list").asList;
        // Only children that have an img component get their icon load cancelled. Children without
        // one are skipped.
        foreach (var item in list.GetChildren())
        {
            var img = item.asCom.GetChild("img");
            if (null != img)
            {
                ((MyGLoader)img.asCom.GetChild("icon").asLoader).Cancel();
            }
        }
        _composite.Clear();
        foreach (var kvp in itemLongClickDisposable)
        {
            kvp.Value.Dispose();
        }
        itemLongClickDisposable.Clear();
        // The shown books lost their gestures and pictures, so the next open renders them anew.
        LocalDBBookList = new List<LocalDBBook>();
        pageDataTime = -1;
    }
}
