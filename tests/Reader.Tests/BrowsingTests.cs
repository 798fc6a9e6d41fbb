/*
 * Jobs 3-5, browsing: the store home, classification and category lists, theme, new-books and tag
 * lists, book, set and goods details, the reload overlay offline; and the rules they rest on: a
 * list is fetched again only when the manifest's version of it changes, the fallbacks (network,
 * saved copy, bundled copy), pictures found again in the image cache, and the reset after an app update.
 */
using System;
using System.IO;
using Xunit;

/// <summary>
/// All tests share the fixture's server except those that stop a server or change its files; those
/// start their own.
/// </summary>
public class BrowsingTests : IClassFixture<ContentServerFixture>
{
    readonly ContentServer.Server _server;
    public BrowsingTests(ContentServerFixture f) { _server = f.Server; }

    /// <summary>
    /// Clicks after half a second, then returns the screen once the expected text appears, within
    /// Until's default time limit.
    /// </summary>
    static string Open(App app, string path, string shows)
    {
        app.Do("wait 0.5", "click " + path);
        return app.Until(shows);
    }

    /// <summary>
    /// Presses the page's top-bar back button, with half-second waits before and after. The next
    /// click then lands on the page underneath.
    /// </summary>
    static void Back(App app, string page) { app.Do("wait 0.5", "click " + page + "/topBar/btn_back", "wait 0.5"); }

    [Fact]
    public void StoreHomeTurnsItsBannersAndOpensWhatEachEntryNames()
    {
        using (var app = App.Store(_server))
        {
            string home = app.Screen();
            // At start the first banner point is on. Waiting up to 12 s for the second leaves room
            // for the 5 s turn.
            Assert.Contains("[0] banner_point component c1=1(on)", home);
            Assert.Contains("text text \"童话故事\"", home);
            Assert.Contains("title text \"精选好物\"", home);
            // the banner turns by itself after 5 s, and the points follow
            string turned = app.Until("[1] banner_point component c1=1(on)", 12);
            Assert.Contains("[0] banner_point component c1=0(off)", turned);

            // Paths read as list/row/list/item. Row 0 item 2 is goods and opens
            // Page_Detail_Holder, and item 4 opens a category. Row 1 item 0 opens the 童话故事
            // category, and row 4 item 0 opens a book's Page_Detail. Each Back names the page the
            // previous Open reached.
            Assert.Contains("\nPage_Detail_Holder component", Open(app, "Page_Store/list/0/list/2", "小熊点读笔"));
            Back(app, "Page_Detail_Holder");
            Assert.Contains("\nPage_Category component", Open(app, "Page_Store/list/0/list/4", "秋叶飘飘"));
            Back(app, "Page_Category");
            Assert.Contains("title text \"童话故事\"", Open(app, "Page_Store/list/1/list/0", "月亮船"));
            Back(app, "Page_Category");
            Assert.Contains("\nPage_Detail component", Open(app, "Page_Store/list/4/list/0", "小种子睡在泥土里"));
        }
    }

    [Fact]
    public void APictureMissingOnTheServerLeavesNoLoadingMark()
    {
        // The body gets a server and its own data folder, so deleting a file there leaves the
        // shared server's data untouched.
        App.OnCopiedData((server, files) =>
        {
            // With this thumbnail gone its request fails, yet the picture report must show no
            // "passage" entry.
            File.Delete(Path.Combine(files, "img", "thumb_9.jpg"));
            using (var app = App.Store(server))
                Assert.DoesNotContain("passage", app.Pictures());
        });
    }

    [Fact]
    public void ClassificationOpensACategoryWithItsBooksTagsAndScores()
    {
        // the second book's first tag fills its line by itself
        App.OnCopiedData((server, files) =>
        {
            string books = Path.Combine(files, "category", "1.json");
            // The long replacement tag is too wide to share a line. The second book's tag text
            // therefore becomes "...", while the first book still shows "童话，动物".
            File.WriteAllText(books, File.ReadAllText(books).Replace("睡前故事", "适合三到六岁孩子在睡前和爸爸妈妈一起读的童话故事"));
            using (var app = new App(server))
            {
                // A plain App starts on the index page, not the store. nav_bar btn4 opens the
                // classification list.
                app.Until("video Page_Video: end intro", 20);
                app.Do("wait 1", "click Page_Index/nav_bar/btn4");
                string list = app.Until("科普自然");
                Assert.Contains("[0] ListItem3 component", list);
                Assert.Contains("title text \"童话故事\"", list);
                string category = Open(app, "Page_Classification/list/0", "秋叶飘飘");
                Assert.Contains("\nPage_Category component", category);
                Assert.Contains("text2 text \"童话，动物\"", category);
                Assert.Contains("text2 text \"...\"", category);
                Assert.Contains("text1 text \"9.6\"", category);
                Assert.Contains("BookShelfSearchSeparator_NoMore", category);
            }
        });
    }

    [Fact]
    public void ThemeAndNewBooksListsAndATagChipOpenTheirPages()
    {
        using (var app = App.Store(_server))
        {
            // Row 3's more button opens the theme page. It lists only that theme's books, 夏夜萤火虫
            // but not 春天的种子.
            string theme = Open(app, "Page_Store/list/3/btn_more", "夏夜萤火虫");
            Assert.Contains("\nPage_Theme component", theme);
            Assert.Contains("title text \"睡前晚安故事\"", theme);
            Assert.DoesNotContain("春天的种子", theme);
            Back(app, "Page_Theme");
            // 秋叶飘飘 has neither tags nor a score in the new-books list
            string news = Open(app, "Page_Store/list/2/btn_more", "text1 text \"秋叶飘飘\"");
            Assert.Contains("title text \"新书上架\"", news);
            Assert.Contains("text1 text \"季节绘本（全3册）\"", news);
            // From the theme list's first book, the detail page's first tag chip opens Page_Tag
            // for 童话. That page shows 秋叶飘飘 and not 月亮船.
            Open(app, "Page_Theme/list/0", "tag_list");
            string tag = Open(app, "Page_Detail/detail_part/tag_part/tag_list/0", "秋叶飘飘");
            Assert.Contains("\nPage_Tag component", tag);
            Assert.Contains("title text \"童话\"", tag);
            Assert.DoesNotContain("月亮船", tag);
        }
    }

    [Fact]
    public void DetailShowsABookAndASetWithTheTagsPageAndTheBuyLink()
    {
        using (var app = App.Store(_server))
        {
            string book = Open(app, "Page_Store/list/2/list/0", "小熊要去河对岸");
            // The cover address is the server's base URL followed by /img/cover_1.jpg.
            Assert.Contains("icon loader url=" + _server.BaseUrl + "/img/cover_1.jpg", book);
            // The description is cut off with "..." until btn_text_more is pressed; then its last
            // sentence shows.
            Assert.Contains("适合孩子自己听读...\"", book);
            Assert.Contains("text4 text \"适读年龄：3-6岁\\n页数：20页", book);
            Assert.Contains("text2 text \"推荐指数\"", book);
            app.Do("wait 0.5", "click Page_Detail/detail_part/btn_text_more");
            Assert.Contains("跟着小熊一起过河吧！\"", app.After(0.5));

            // tags_page exists only after the tag part's more button is pressed, and its back
            // button removes it again.
            Assert.DoesNotContain("tags_page", book);
            string tags = Open(app, "Page_Detail/detail_part/tag_part/btn_more", "page_tags_item");
            Assert.Contains("text text \"动物\"", tags);
            app.Do("wait 0.5", "click Page_Detail/tags_page/topBar/btn_back");
            Assert.DoesNotContain("tags_page", app.After(1));

            // The buy button does not open a page in the app; the host logs an OpenURL with the
            // book's shop address.
            app.Do("wait 0.5", "click Page_Detail/detail_part/btn_buy");
            app.Until("[host] OpenURL https://shop.example/item/1");
            Back(app, "Page_Detail");
            // Row 0 item 1 is a set. Its page shows the volume count, and a ListItem5 at index 2
            // means the third volume is listed.
            string set = Open(app, "Page_Store/list/0/list/1", "分册（3）");
            Assert.Contains("text1 text \"季节绘本（全3册）\"", set);
            Assert.Contains("[2] ListItem5 component", set);
            Assert.Contains("text1 text \"秋叶飘飘\"", set);
        }
    }

    [Fact]
    public void GoodsDetailShowsItsTextsShopLinkAndHelpVideo()
    {
        using (var app = App.Store(_server))
        {
            string goods = Open(app, "Page_Store/list/5/list/0", "¥129.00");
            Assert.Contains("\nPage_Detail_Holder component", goods);
            Assert.Contains("icon loader url=" + _server.BaseUrl + "/img/cover_9.jpg", goods);
            Assert.Contains("text3 text \"轻触绘本即可朗读", goods);
            app.Do("wait 0.5", "click Page_Detail_Holder/btn_shop");
            app.Until("[host] OpenURL https://shop.example/item/9");
            app.Do("wait 0.5", "click Page_Detail_Holder/topBar/btn_tips");
            Open(app, "Page_Detail_Holder/btn_video_help", "video Page_Video: play intro");
            Assert.Contains("\nPage_Video component", app.Screen());
        }
    }

    [Fact]
    public void OfflinePagesShowReloadAndSavedCopiesAndReloadLoadsOnceTheServerIsBack()
    {
        // Port 0 takes any free port. This test stops its own server, so the shared one stays up
        // for the other tests.
        var server = ContentServer.Server.Start(0);
        try
        {
            using (var app = App.Store(server))
            {
                Open(app, "Page_Store/list/1/list/0", "月亮船");
                Back(app, "Page_Category");
                // With the server down, a category never read before shows the failed reload
                // state. The category read before comes from its saved copy, and pulling the store
                // list falls back to the saved store.json.
                server.Stop();
                string failed = Open(app, "Page_Store/list/1/list/1", "btn_reload");
                Assert.Contains("reload component c1=1(failed)", failed);
                Back(app, "Page_Category");
                // a list read before comes from its saved copy
                Open(app, "Page_Store/list/1/list/0", "月亮船");
                app.LogShows("category 1 use local");
                Back(app, "Page_Category");
                app.Do("pull Page_Store/list");
                app.LogShows("store.json use local");

                // The server restarts on the same port, so the addresses the app already holds
                // reach it again.
                server = ContentServer.Server.Start(new Uri(server.BaseUrl).Port);
                Open(app, "Page_Store/list/1/list/1", "btn_reload");
                // Pressing reload fetches the list, and the reload overlay disappears.
                string loaded = Open(app, "Page_Category/reload/btn_reload", "秋叶飘飘");
                Assert.DoesNotContain("btn_reload", loaded);
            }
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void AListIsFetchedAgainOnlyWhenItsVersionChanges()
    {
        // CopyData gives server files this test may edit. The one data folder is reused by three
        // app runs, so saved lists and the image cache carry over.
        string files = App.CopyData(), data = App.NewDataPath();
        var server = ContentServer.Server.Start(0, files);
        var requests = new StringWriter();
        // The server may log from several threads while the test reads the text, hence the
        // synchronized writer.
        server.Log = TextWriter.Synchronized(requests);
        try
        {
            using (var app = App.Store(server, data))
            {
                app.LogShows("store.json use network");
                app.Pictures();
            }
            // Only requests logged after this length belong to the second run.
            int before = requests.ToString().Length;
            using (var app = App.Store(server, data))
            {
                app.LogShows("store.json use local");
                app.LogShows("store.json old version");
                // the pictures come from the image cache
                app.Pictures();
                Assert.DoesNotContain("GET /img/", requests.ToString().Substring(before));
            }
            // each picture that the cache keeps stays in its index, so that the sweep deletes it once unused for 3 days
            string cache = Path.Combine(data, "img", "Cache"), index = File.ReadAllText(Path.Combine(cache, "cacheData"));
            // Every cached file except the .t files and cacheData itself must be named in the
            // index. The quotes keep one name from matching inside a longer one.
            foreach (string f in Directory.GetFiles(cache))
                if (!f.EndsWith(".t") && !f.EndsWith("cacheData")) Assert.Contains("\"" + Path.GetFileName(f) + "\"", index);
            string store = Path.Combine(files, "store.json");
            // Editing the served store.json is enough for the next start to see a new version of
            // it and fetch it.
            File.WriteAllText(store, File.ReadAllText(store).Replace("精选好物", "好物推荐"));
            using (var app = App.Store(server, data))
            {
                Assert.Contains("title text \"好物推荐\"", app.Until("好物推荐"));
                app.LogShows("store.json new version");
            }
        }
        finally { server.Stop(); Directory.Delete(files, true); Directory.Delete(data, true); }
    }

    [Fact]
    public void WithoutTheServerTheSavedCopyComesBeforeTheBundledOne()
    {
        string data = App.NewDataPath(), fresh = App.NewDataPath();
        var server = ContentServer.Server.Start(0);
        string url = server.VersionUrl;
        try
        {
            using (var app = App.Store(server, data))
            {
                app.LogShows("store.json use network");
                app.Pictures();
            }
        }
        finally { server.Stop(); }
        // A null server with READER_CONFIG_URL pointing at the stopped server makes every request
        // fail. With the first run's folder, the store and its version come from saved copies, and
        // the banner from the image cache.
        using (var app = App.Store(null, data, ("READER_CONFIG_URL", url)))
        {
            app.LogShows("store.json use local");
            Assert.Contains("banner_1.jpg [480x200]", app.Pictures());
            app.LogShows("version use local");
        }
        // A fresh folder has no saved copies, so both the list and the version fall back to the
        // bundled defaults.
        using (var app = App.Store(null, fresh, ("READER_CONFIG_URL", url)))
        {
            Assert.Contains("title text \"精选好物\"", app.Screen());
            app.LogShows("store.json use default");
            app.LogShows("version use default");
        }
        Directory.Delete(data, true);
        Directory.Delete(fresh, true);
    }

    [Fact]
    public void AfterAnAppUpdateSavedListsAndTheManifestAddressAreReset()
    {
        string data = App.NewDataPath();
        var old = ContentServer.Server.Start(0);
        try
        {
            using (var app = App.Store(old, data)) app.LogShows("store.json use network");
        }
        finally { old.Stop(); }
        string prefs = Path.Combine(data, "PlayerPrefs.json");
        // Sets the saved app_version back to 1.1.0, so the next start treats itself as the first
        // after an update.
        File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("\"app_version\":\"1.2.0\"", "\"app_version\":\"1.1.0\""));
        // the saved address is the stopped server's; the update sends the app to the setting's
        using (var app = App.Store(_server, data))
        {
            app.LogShows("store.json use network");
            app.LogShows("store.json new version");
            app.LogShows("version from network");
        }
        // The saved store.json now holds the shared server's base URL, and app_version is written
        // back as 1.2.0.
        Assert.Contains(_server.BaseUrl, File.ReadAllText(Path.Combine(data, "DB", "store.json")));
        Assert.Contains("\"app_version\":\"1.2.0\"", File.ReadAllText(prefs));
        Directory.Delete(data, true);
    }
}
