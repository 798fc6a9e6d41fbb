/*
 * The shelf and search: adding books and sets from their detail pages, the home page's shelf with
 * its picks, pull to refresh and edit mode, the shelf closed and opened again or not readable,
 * keyword search and its result pages; and the rules
 * they rest on, in this process: MyDataStore on a real database and DataSearch's every-word rule. This
 * process reads its data folder once, so those two share one folder (set below) for the class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Data.Sqlite;
using UnityEngine;
using Xunit;
using M = APIFunctionModel;

/// <summary>
/// Tests the bookshelf and search in two ways: UI tests drive the app process, and the store and
/// search tests call MyDataStore and DataSearch inside this process. In the UI tests, Home skips
/// the splash and waits out the intro, and Add opens a pick's detail page, adds the book and
/// returns. Rows reads the shelf straight from the app's SQLite file, and InOrder checks the order
/// of the screen print. OnCopiedData gives a test its own server over data files it can rewrite
/// mid-run. The in-process tests share one store, so each clears the shelf before adding.
/// </summary>
public class ShelfAndSearchTests : IClassFixture<ContentServerFixture>
{
    readonly ContentServer.Server _server;
    public ShelfAndSearchTests(ContentServerFixture f) { _server = f.Server; }

    static ShelfAndSearchTests()
    {
        // Runs once, before the class is first used, so both in-process tests open the same store.
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", App.NewDataPath());
    }

    static App Home(ContentServer.Server server, params (string, string)[] settings)
    {
        // A null folder gives the app a folder of its own, so the intro plays, and Home waits for
        // it to end.
        var app = new App(server, null, settings);
        app.Do("click Splash/btn_jump");
        app.Until("video Page_Video: end intro", 15);
        // The extra second lets Main settle after the intro before the first click.
        app.Do("wait 1");
        return app;
    }

    /// <summary>Opens a book of the picks block (its path in the home list) and adds it to the shelf.</summary>
    static string Add(App app, string pick, string name)
    {
        // pick is a path under the home list; for example, "1/list/1" is item 1 in the inner list
        // of row 1.
        app.Do("wait 0.3", "click Page_Index/list/" + pick);
        app.Until("text1 text \"" + name + "\"", 10);
        app.Do("click Page_Detail/btn_add");
        // The detail print taken with the collect toast is returned so callers can check the
        // button state right after adding.
        string detail = app.Until("Toast_Collect", 5);
        app.Do("wait 0.3", "click Page_Detail/topBar/btn_back");
        app.Until("Page_Index component", 5);
        return detail;
    }

    /// <summary>The shelf's rows in the app's database, "bookID type" each, sorted.</summary>
    static string[] Rows(App app)
    {
        var rows = new List<string>();
        // With pooling off, disposing the connection closes the database file that the running app
        // also uses.
        using (var c = new SqliteConnection("Data Source=" + Path.Combine(app.DataPath, "MyDataStore.db") + ";Pooling=False"))
        {
            c.Open();
            var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT bookID, type FROM BookShelf";
            // Each row becomes "bookID type"; for example, book 8 of type 1 reads "8 1".
            using (var r = cmd.ExecuteReader()) while (r.Read()) rows.Add(r.GetString(0) + " " + r.GetInt32(1));
        }
        // Ordinal sorting makes the expected array independent of insert order and culture.
        rows.Sort(StringComparer.Ordinal);
        return rows.ToArray();
    }

    /// <summary>The parts appear in the screen print in this order.</summary>
    static void InOrder(string screen, params string[] parts)
    {
        // Each search starts just past the previous match, so a part found only earlier in the
        // print fails; parts A, B pass on "A..B" but not on "B..A".
        int at = 0;
        foreach (string p in parts)
        {
            int i = screen.IndexOf(p, at);
            Assert.True(i >= 0, "'" + p + "' not found in order in\n" + screen);
            at = i + p.Length;
        }
    }

    [Fact]
    public void AddingABookOrASetShowsTheToastAndTurnsTheButtonToPlay()
    {
        using (var app = Home(_server))
        {
            string set = Add(app, "1/list/1", "季节绘本（全3册）");
            // After adding, the detail print shows play in place of add.
            Assert.Contains("btn_play button", set);
            Assert.DoesNotContain("btn_add", set);
            string book = Add(app, "6/list/0", "小熊过河");
            Assert.DoesNotContain("btn_add", book);
            // Opening the book again still shows play, so the page reads the shelf rather than a
            // state left from the add.
            app.Do("wait 0.3", "click Page_Index/list/6/list/0");
            string again = app.Until("text1 text \"小熊过河\"", 10);
            Assert.Contains("btn_play button", again);
            Assert.DoesNotContain("btn_add", again);
            // Two adds give exactly two rows, one of each type.
            Assert.Equal(new[] { "1 0", "8 1" }, Rows(app));
        }
    }

    /// <summary>Runs the app on a server of its own, over a copy of the data that the test may change.</summary>
    static void OnCopiedData(Action<App, string> test)
    {
        // The app is disposed once the test returns or throws, because the using block surrounds
        // the callback.
        App.OnCopiedData((server, files) => { using (var app = Home(server)) test(app, files); });
    }

    [Fact]
    public void TheShelfShowsItsBooksNewestFirstAndPullingDownRefreshes()
    {
        OnCopiedData((app, files) =>
            {
                // An empty shelf lists ListItem7 at index 0 with ListItem6 after it.
                Assert.Contains("[0] ListItem7", app.Until("[1] ListItem6", 10));
                // Clicking the first item moves to the store tab.
                app.Do("click Page_Index/list/0");
                app.Until("btn2 button \"书城\" button=1(down)", 5);
                app.Do("wait 0.5", "click Page_Store/nav_bar/btn1");
                app.Until("btn1 button \"书架\" button=1(down)", 5);
                Add(app, "1/list/3", "月亮船");
                Add(app, "6/list/0", "小熊过河");
                // The latest addition comes first: the book added second sits at [3] and the
                // earlier one at [4], both before ListItem6.
                InOrder(app.Until("[4] BookItem", 5), "[3] BookItem", "小熊过河", "[4] BookItem", "月亮船", "[6] ListItem6");
                string mix = Path.Combine(files, "mix_books.json");
                // Renaming the book in the server's copied list shows whether a pull reloads the
                // shelf's book data from the server.
                File.WriteAllText(mix, File.ReadAllText(mix).Replace("月亮船", "月亮小船"));
                app.Do("pull Page_Index/list");
                InOrder(app.Until("title text \"月亮小船\"", 10), "[4] BookItem", "月亮小船", "[6] ListItem6");
            });
    }

    [Fact]
    public void EditModeSelectsAndDeletesBooks()
    {
        using (var app = Home(_server))
        {
            Add(app, "1/list/0", "小熊过河");
            Add(app, "6/list/3", "月亮船");
            // Holding a book enters select mode with that book chosen and the action bar hidden.
            app.Do("hold Page_Index/list/4");
            string held = app.Until("已选1本", 5);
            Assert.DoesNotContain("action_bar", held);
            Assert.Contains("[4] BookItem component select=1(on)", held);
            app.Do("wait 0.3", "click Page_Index/list/3");
            app.Until("已选2本", 3);
            // Select-all pressed twice returns to none selected; a third press selects both and
            // relabels the button.
            app.Do("wait 0.3", "click Page_Index/btn_select_all");
            app.Do("wait 0.3", "click Page_Index/btn_select_all");
            string none = app.Until("已选0本", 3);
            Assert.Contains("btn_select_all button \"全选\"", none);
            app.Do("wait 0.3", "click Page_Index/btn_select_all");
            Assert.Contains("btn_select_all button \"取消全选\"", app.Until("已选2本", 3));
            app.Do("wait 0.3", "click Page_Index/btn_complete");
            // Complete leaves select mode and clears every selection mark.
            Assert.DoesNotContain("select=1", app.Until("action_bar", 3));

            // Deletes the book at list index 3, the newest, through edit mode and the confirm
            // dialog.
            void DeleteFirst()
            {
                app.Do("wait 0.3", "click Page_Index/action_bar/btn_edit", "wait 0.3", "click Page_Index/list/3", "wait 0.3", "click Page_Index/btn_del");
                app.Until("确定删除吗？", 3);
                app.Do("click DialogPage/dialog/btn_sure");
            }
            DeleteFirst();
            string after = app.Until("已从书架删除", 5);
            InOrder(after, "[3] BookItem", "小熊过河", "ListItem6");
            // Only the part of the print before ListItem6 is checked, so the deleted name
            // elsewhere in the print doesn't count.
            Assert.DoesNotContain("月亮船", after.Substring(0, after.IndexOf("ListItem6")));
            // The book added first is the one row left.
            Assert.Equal(new[] { "1 0" }, Rows(app));
            // the last book gone, the shelf is the add card again, with no placeholders before it
            DeleteFirst();
            Assert.Contains("[0] ListItem7 component", app.After(1.5));
        }
    }

    [Fact]
    public void TheShelfClosedAndOpenedAgainShowsItsCoversAndEntersSelectModeByLongPress()
    {
        // On Android the automatic update dialog appears and is cancelled before the shelf is
        // used.
        using (var app = Home(_server, ("UNITY_PLATFORM", "Android")))
        {
            app.Until("Page_Update component", 10);
            app.Do("click Page_Update/btn_cancel");
            Add(app, "1/list/0", "小熊过河");
            // a page opened over the store as an inspector button does, and closed by the back key
            app.Do("wait 0.3", "click Page_Index/nav_bar/btn2", "wait 1", "open Page_Index", "wait 1", "back", "wait 1", "click Page_Store/nav_bar/btn1", "wait 1");
            app.Do("hold Page_Index/list/3");
            // The added book's cover must still be in the print after the page was closed and
            // opened again.
            Assert.Contains("thumb_1.jpg", app.Until("已选1本", 5));
        }
    }

    [Fact]
    public void WhenTheShelfCannotBeReadTheLoadingEndsAndTheNextOpenShowsTheShelf()
    {
        OnCopiedData((app, files) =>
            {
                Add(app, "1/list/0", "小熊过河");
                string mix = Path.Combine(files, "mix_books.json"), good = File.ReadAllText(mix);
                // the server answers the list with an error: the play button, an update and a pull each end their loading
                File.WriteAllText(mix, "{\"code\":1,\"msg\":\"busy\"}");
                app.Do("wait 0.3", "click Page_Index/nav_bar/btn2", "wait 1", "pull Page_Store/list", "wait 1", "click Page_Store/nav_bar/btn_play");
                // The two-space indent ties the match to the loading entry at that depth of the
                // print.
                Assert.DoesNotContain("  loading component", app.After(1.5));
                app.Do("wait 0.3", "click Page_Store/list/2/list/1");
                app.Until("text1 text \"月亮船\"", 10);
                // A book is added while the list is failing, so the restore below must bring it
                // onto the shelf.
                app.Do("click Page_Detail/btn_add", "wait 0.3", "click Page_Detail/topBar/btn_back", "wait 0.5", "click Page_Store/nav_bar/btn1");
                Assert.DoesNotContain("  loading component", app.After(1.5));
                app.Do("pull Page_Index/list");
                Assert.DoesNotContain("  loading component", app.After(1.5));
                // the list back, the shelf shows the book added meanwhile
                File.WriteAllText(mix, good);
                app.Do("wait 0.3", "click Page_Index/nav_bar/btn2", "wait 1", "pull Page_Store/list", "wait 1", "click Page_Store/nav_bar/btn1");
                // Newest first: the book added during the failure sits at [3], above the earlier
                // one at [4].
                InOrder(app.Until("[4] BookItem", 10), "[3] BookItem", "月亮船", "[4] BookItem", "小熊过河");
            });
    }

    [Fact]
    public void SearchListsNameHitsAndVolumesAndOpensTagAndVolumeResults()
    {
        using (var app = Home(_server))
        {
            app.Do("wait 0.3", "click Page_Index/action_bar/btn_search", "wait 0.5", "click Page_Search/inputView/startSeach",
                "type Page_Search/inputView/input 春天", "enter");
            string found = app.Until("ListItem8", 10);
            // The split-volume count of 1 and tag count of 0 come first, then the name hit, a
            // separator and the set that contains the book.
            InOrder(found, "btn_1 button \"分册\"", "text text \"1\"", "btn_2 button \"标签\"", "text text \"0\"",
                "[1] ListItem4_1024", "春天的种子", "[2] BookShelfSearchSeparator_2", "[3] ListItem8", "春天的种子", "季节绘本");
            app.Do("wait 0.3", "click Page_Search/list/0/btn_1");
            Assert.Contains("[1] ListItem8", app.Until("title text \"分册\"", 5));
            // Back from the volume results, item 1 of the search list opens the book's detail
            // page.
            app.Do("wait 0.3", "click Page_Search_Result/topBar/btn_back", "wait 0.5", "click Page_Search/list/1");
            app.Until("text2 text \"星河少儿出版社\"", 10);
            app.Do("wait 0.3", "click Page_Detail/topBar/btn_back");

            // Two words separated by a space make up the query; here there is no name hit, but the
            // tag count is 2.
            app.Do("wait 0.5", "click Page_Search/inputView/btn_del", "type Page_Search/inputView/input 自然 成长", "enter");
            string tags = app.Until("text text \"2\"", 10);
            Assert.DoesNotContain("ListItem4_1024", tags);
            app.Do("wait 0.3", "click Page_Search/list/0/btn_2");
            InOrder(app.Until("title text \"标签\"", 5), "[1] ListItem4_1024", "春天的种子", "[2] ListItem4_1024", "季节绘本");
            app.Do("wait 0.3", "click Page_Search_Result/topBar/btn_back");

            app.Do("wait 0.5", "type Page_Search/inputView/input 恐龙", "enter");
            app.Until("尚未收录此书，敬请期待", 10);
            // Enter with an empty box searches with no keys, and the failure must appear as a log
            // line, not an exception.
            app.Do("type Page_Search/inputView/input", "enter");
            app.After(1);
            app.LogShows("[Log] 搜索出错：System.Exception: 未准备好 keys null", 5);
            Assert.DoesNotContain("[Exception]", app.Log);
            // Two deletes empty the box and put the search button back to idle.
            app.Do("wait 0.3", "click Page_Search/inputView/btn_del");
            app.Do("wait 0.3", "click Page_Search/inputView/btn_del");
            Assert.Contains("startSeach", app.Until("c1=0(idle)", 3));
            app.Do("wait 0.3", "click Page_Search/inputView/btn_cancel");
            // Cancel closes the search page and returns to the shelf.
            Assert.DoesNotContain("Page_Search", app.Until("Page_Index component", 5));
        }
    }

    [Fact]
    public void TheStoreAddsOncePerBookAndTypeMovesUpdatedBooksUpAndDeletes()
    {
        var store = MyDataStore.Instance;
        // The shelf is cleared first because the class shares one store folder.
        foreach (var b in store.GetBookShelf()) store.RemoveBookShelf(b.bookID, b.type);
        Assert.True(File.Exists(Path.Combine(AppConfig.DATA_PATH, "MyDataStore.db")));

        store.AddBookShelf("1", 0);
        store.AddBookShelf("8", 1);
        // An id with a quote mark must be stored and found like any other.
        store.AddBookShelf("O'Neil", 0);
        // Adding 1/0 again changes nothing: the newest-first order keeps 1 last.
        store.AddBookShelf("1", 0);
        Assert.Equal(new[] { "O'Neil", "8", "1" }, store.GetBookShelf().ConvertAll(b => b.bookID));
        // The third argument true moves an existing entry to the top.
        store.AddBookShelf("1", 0, true);
        Assert.Equal(new[] { "1", "O'Neil", "8" }, store.GetBookShelf().ConvertAll(b => b.bookID));
        Assert.True(store.CheckAlreadyExistBookShelf("O'Neil", 0));
        // A match needs both id and type, and 8 was stored as type 1.
        Assert.False(store.CheckAlreadyExistBookShelf("8", 0));

        // Book 1 is stored as type 0, so removing it as type 1 leaves it, and one type-0 row
        // remains.
        store.RemoveBookShelf("1", 1);
        store.RemoveBookShelf("O'Neil", 0);
        store.RemoveBookShelf("8", 1);
        var left = store.GetBookShelf();
        Assert.Single(left);
        Assert.Equal(0, left[0].type);
    }

    /// <summary>DataSearch over the server's sample lists, held in APIFunction's memory, with book 1 on the shelf.</summary>
    static PageSearchScript.SearchResult Search(params string[] keys)
    {
                // ConfigDictionary is private, and filling its entries from the sample files lets
                // the search run without the network.
                var lists = (IDictionary)typeof(APIFunction).GetField("ConfigDictionary", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(APIFunction.Instance);
        void Hold<T>(string file)
        {
            object entry = lists[file];
            // Each sample file's {base} placeholder is replaced with a local address before
            // parsing.
            string json = File.ReadAllText(Path.Combine(App.ServerData, file)).Replace("{base}", "http://127.0.0.1");
            // The entry's APIFunctionModelObj field receives the data member of the parsed
            // wrapper.
            entry.GetType().GetField("APIFunctionModelObj").SetValue(entry, JsonUtility.FromJson<M.APIFunctionModel<T>>(json).data);
        }
        Hold<M.MixBooks>(APIFunction.MIXBOOKS_JSON);
        Hold<M.StoreSearchList>(APIFunction.STORE_SEARCH_LIST_JSON);
        Hold<M.PartOfSetList>(APIFunction.PART_OF_SET_JSON);
        PageSearchScript.SearchResult result = null;
        Exception error = null;
        // Subscribe's callbacks capture the outcome, and an error is rethrown so the test fails
        // with it.
        new DataSearch().Search(keys, PageSearchScript.SearchType.LOCAL_DB_BOOK, new PageSearchScript.SearchResult())
            .Subscribe(r => result = r, e => error = e);
        if (error != null) throw error;
        return result;
    }

    [Fact]
    public void SearchMissesWhenAWordMatchesNeitherTheNameNorTheTags()
    {
        var store = MyDataStore.Instance;
        // The shared store is cleared, then books 1 and 5 are put on the shelf.
        foreach (var b in store.GetBookShelf()) store.RemoveBookShelf(b.bookID, b.type);
        store.AddBookShelf("1", 0);
        store.AddBookShelf("5", 0);
        // Every word must match a name or the tags, so a pair in which one word does neither
        // returns nothing.
        Assert.True(Search("自然", "春天").IsEmpty());
        Assert.True(Search("童话", "小熊").IsEmpty());
        // 秋叶飘飘 comes without tags, on the shelf and in the store's list
        Assert.True(Search("秋叶", "童话").IsEmpty());
    }
}
