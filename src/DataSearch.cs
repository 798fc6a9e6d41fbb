/*
 * Searches book data by keys and fills the SearchResult the caller passes in rather than building
 * a new one. Search dispatches on the search type: the local-shelf search reads shelf books, store
 * items and part-of-set items, while the store search reads only the last two. Each source's
 * Select adds matches to searchResult as a side effect. Zip emits once every source has produced a
 * value, and then passes on that same searchResult object. An unknown type or null keys yield an
 * error observable instead.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine.EventSystems;
using UnityEngine.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;

public class DataSearch
{

    public IObservable<PageSearchScript.SearchResult> Search(string[] keys, PageSearchScript.SearchType searchType, PageSearchScript.SearchResult searchResult)
    {
        switch (searchType)
        {
            case PageSearchScript.SearchType.LOCAL_DB_BOOK:
                return SearchForLocalDBBook(keys, searchResult);
            case PageSearchScript.SearchType.STORE_SEARCH_LIST:
                return SearchForStoreSearchList(keys, searchResult);
        }
        // Any search type not handled above ends up here as OnError, not as an exception thrown to
        // the caller.
        return Observable.Throw<PageSearchScript.SearchResult>(new Exception("searchType 错误"));
    }

    private IObservable<PageSearchScript.SearchResult> SearchForLocalDBBook(string[] keys, PageSearchScript.SearchResult searchResult)
    {
        // Checked before any source is requested, so null keys cause no API call.
        if (keys == null)
        {
            UnityEngine.Debug.Log("未准备好 keys null");
            return Observable.Throw<PageSearchScript.SearchResult>(new Exception("未准备好 keys null"));
        }
        // 先 搜索BooksTable, 然后搜索StoreSearchList
        IObservable<bool> IObservableObjBooksTable = APIFunction.Instance.GetBooksOfShelf()
            .Select((booksOfShelf) =>
            {
                // The mapping runs for each value the source emits, so a source emitting twice
                // would add its matches twice.
                dealBooksOfShelfList(booksOfShelf, keys, searchResult);
                return true;
            });
        IObservable<bool> IObservableObjStoreSearchList = APIFunction.Instance.GetStoreSearchList()
           .Select((books) =>
           {
               dealStoreSearchList(books, keys, searchResult);
               return true;
           });
        IObservable<bool> IObservableObjPartOfSetList = APIFunction.Instance.GetPartOfSetList()
                   .Select((partOfSet) =>
                   {
                       dealPartOfBookList(partOfSet, keys, searchResult);
                       return true;
                   });
        // 使用Zip方法，将三个观察序列组合到一起
        return Observable.Zip(IObservableObjBooksTable, IObservableObjStoreSearchList, IObservableObjPartOfSetList)
            .Select(x =>
            {
                // Zip pairs one emission from each of the three sources; the tuple itself is
                // discarded because the results already live in searchResult.
                return searchResult;
            });

    }
    private IObservable<PageSearchScript.SearchResult> SearchForStoreSearchList(string[] keys, PageSearchScript.SearchResult searchResult)
    {
        if (keys == null)
        {
            UnityEngine.Debug.Log("未准备好 keys null");
            return Observable.Throw<PageSearchScript.SearchResult>(new Exception("未准备好 keys null"));
        }
        IObservable<bool> IObservableObjStoreSearchList = APIFunction.Instance.GetStoreSearchList()
          .Select((books) =>
          {
              dealStoreSearchList(books, keys, searchResult);
              return true;
          });
        IObservable<bool> IObservableObjPartOfSetList = APIFunction.Instance.GetPartOfSetList()
                  .Select((partOfBook) =>
                  {
                      dealPartOfBookList(partOfBook, keys, searchResult);
                      return true;
                  });
        // 使用Zip方法，将两个观察序列组合到一起
        return Observable.Zip(IObservableObjStoreSearchList, IObservableObjPartOfSetList)
            .Select(x =>
            {
                // Same pattern with two sources; the shelf lists in searchResult are left as the
                // caller gave them.
                return searchResult;
            });
    }
    private void dealPartOfBookList(APIFunctionModel.PartOfSetList partOfSetList, string[] keys, PageSearchScript.SearchResult searchResult)
    {
        foreach (APIFunctionModel.PartOfSetList.ListItem temp in partOfSetList.list)
        {
            // Part-of-set items match on name only and go to the shop list of the part-of-set
            // section.
            if (StringUtils.SearchCheckContainsAnd(temp.name, keys))
            {
                searchResult.partOfSetResultContent.SearchDataFromShop.Add(fillDisplayItem(temp));
            }
        }
    }
    private void dealBooksOfShelfList(List<LocalDBBook> booksOfShelf, string[] keys, PageSearchScript.SearchResult searchResult)
    {
        foreach (LocalDBBook temp in booksOfShelf)
        {
            // A book without a tags list has no tags to match, as fillDisplayItem leaves it.
            string[] tags = new string[temp.data.tags == null ? 0 : temp.data.tags.Count];
            // Flattens tag names for SearchTagContainsAnd; a book with three tags yields a
            // three-element array.
            for (int i = 0; i < tags.Length; ++i)
            {
                tags[i] = temp.data.tags[i].name;
            }
            // Name and tag matches are independent, so one book can appear in both the normal and
            // the tag list. In that case it is converted twice, into two separate display items.
            if (StringUtils.SearchCheckContainsAnd(temp.data.name, keys))
            {
                searchResult.normalResultContent.SearchDataFromLocal.Add(fillDisplayItem(temp));
            }
            // Tag matches go to the tag section's local list, and name matches go to the normal
            // section's.
            if (StringUtils.SearchTagContainsAnd(tags, keys))
            {
                searchResult.tagResultContent.SearchDataFromLocal.Add(fillDisplayItem(temp));
            }
        }
    }


    private void dealStoreSearchList(APIFunctionModel.StoreSearchList books, string[] keys, PageSearchScript.SearchResult searchResult)
    {
        foreach (APIFunctionModel.StoreSearchList.ListItem temp in books.list)
        {
            string[] tags = new string[temp.tags == null ? 0 : temp.tags.Count];
            // Builds a debug string of all tag names joined without separators, after a leading
            // space.
            string log = " ";
            for (int i = 0; i < tags.Length; ++i)
            {
                tags[i] = temp.tags[i].name;
                log += tags[i];
            }
            if (StringUtils.SearchCheckContainsAnd(temp.name, keys))
            {
                searchResult.normalResultContent.SearchDataFromShop.Add(fillDisplayItem(temp));
            }
            // Logs only the first key, so keys must hold at least one element here.
            Debug.Log("标签匹配中：" + log + " ? " + keys[0]);
            if (StringUtils.SearchTagContainsAnd(tags, keys))
            {
                Debug.Log("标签匹配成功：" + keys[0]);
                searchResult.tagResultContent.SearchDataFromShop.Add(fillDisplayItem(temp));
            }
        }
    }

    /// <summary>
    /// Sets members on the data object DisplayItem already holds (a nested initializer, not a new
    /// object). It reads listItem.bookset without a null check, so part-of-set items are expected
    /// to carry one.
    /// </summary>
    private PageSearchScript.DisplayItem<PageSearchScript.PartOfBookItem> fillDisplayItem(APIFunctionModel.PartOfSetList.ListItem listItem)
    {
        return new PageSearchScript.DisplayItem<PageSearchScript.PartOfBookItem>()
        {
            data = {
               name = listItem.name,
               thumb = listItem.thumb,
               bookset_id=listItem.bookset.id,
               bookset_name=listItem.bookset.name,
               bookset_thumb=listItem.bookset.thumb
        }
        };
    }

    /// <summary>
    /// Copies the shelf book's fields; tags and score are copied into new objects only when
    /// present, otherwise they keep whatever DisplayItem's data starts with.
    /// </summary>
    private PageSearchScript.DisplayItem<PageSearchScript.BookSetOrBookItem> fillDisplayItem(LocalDBBook listItem)
    {
        PageSearchScript.DisplayItem<PageSearchScript.BookSetOrBookItem> displayItem = new PageSearchScript.DisplayItem<PageSearchScript.BookSetOrBookItem>();
        displayItem.data.id = listItem.data.id;
        displayItem.data.name = listItem.data.name;
        displayItem.data.thumb = listItem.data.thumb;
        displayItem.data.type = listItem.data.type;
        displayItem.data.copyright = listItem.data.copyright;
        if (listItem.data.tags != null)
        {
            // A fresh list of fresh Tag objects, so later edits to the display item don't reach
            // the stored book.
            displayItem.data.tags = new List<PageSearchScript.BookSetOrBookItem.Tag>();
            for (int i = 0; i < listItem.data.tags.Count; ++i)
            {
                PageSearchScript.BookSetOrBookItem.Tag tempTag = new PageSearchScript.BookSetOrBookItem.Tag();
                tempTag.id = listItem.data.tags[i].id;
                tempTag.name = listItem.data.tags[i].name;
                displayItem.data.tags.Add(tempTag);
            }
        }
        if (listItem.data.score != null)
        {
            displayItem.data.score = new PageSearchScript.BookSetOrBookItem.Score();
            displayItem.data.score.name = listItem.data.score.name;
            displayItem.data.score.value = listItem.data.score.value;
        }
        return displayItem;
    }


    /// <summary>
    /// Mirrors the shelf overload, reading the same fields directly from the store item.
    /// </summary>
    private PageSearchScript.DisplayItem<PageSearchScript.BookSetOrBookItem> fillDisplayItem(APIFunctionModel.StoreSearchList.ListItem listItem)
    {
        PageSearchScript.DisplayItem<PageSearchScript.BookSetOrBookItem> displayItem = new PageSearchScript.DisplayItem<PageSearchScript.BookSetOrBookItem>();
        displayItem.data.id = listItem.id;
        displayItem.data.name = listItem.name;
        displayItem.data.thumb = listItem.thumb;
        displayItem.data.type = listItem.type;
        displayItem.data.copyright = listItem.copyright;
        if (listItem.tags != null)
        {
            displayItem.data.tags = new List<PageSearchScript.BookSetOrBookItem.Tag>();
            for (int i = 0; i < listItem.tags.Count; ++i)
            {
                PageSearchScript.BookSetOrBookItem.Tag tempTag = new PageSearchScript.BookSetOrBookItem.Tag();
                tempTag.id = listItem.tags[i].id;
                tempTag.name = listItem.tags[i].name;
                displayItem.data.tags.Add(tempTag);
            }
        }
        if (listItem.score != null)
        {
            displayItem.data.score = new PageSearchScript.BookSetOrBookItem.Score();
            displayItem.data.score.name = listItem.score.name;
            displayItem.data.score.value = listItem.score.value;
        }
        return displayItem;
    }

}
