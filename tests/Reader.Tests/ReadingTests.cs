/*
 * Job 9, AR reading: the Reading scene from the nav bar, recognition behind EasyAR's licence (the
 * tests raise a target's found and lost as a recognising tracker would, with the player's send),
 * narration, the reading controls, energy saving and the volume swipe; and the rules they rest on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using Xunit;

public class ReadingTests : IClassFixture<ContentServerFixture>
{
    readonly ContentServer.Server _server;
    public ReadingTests(ContentServerFixture f) { _server = f.Server; }

    /// <summary>A data folder as a first run against the server leaves it (intro seen), with book 1 on the shelf.</summary>
    static string Data(ContentServer.Server server, bool shelf = true, bool tipsSeen = true)
    {
        string data = App.NewDataPath();
        Directory.CreateDirectory(data);
        File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"config_version_url\":\"" + server.VersionUrl + "\",\"app_version\":\""
            + Scenes.VERSION + "\",\"usage_first_index\":0" + (tipsSeen ? ",\"usage_first_reading\":0}" : "}"));
        if (shelf)
        {
            using (var db = new SqliteConnection("Data Source=" + Path.Combine(data, "MyDataStore.db") + ";Pooling=False"))
            {
                db.Open();
                SqliteCommand c = db.CreateCommand();
                c.CommandText = "create table BookShelf(id integer primary key autoincrement, bookID varchar(32), type INTEGER, time varchar(32));"
                    + "insert into BookShelf(bookID, type, time) values($id, $type, $time)";
                c.Parameters.AddWithValue("$id", "1");
                c.Parameters.AddWithValue("$type", 0);
                c.Parameters.AddWithValue("$time", "1");
                c.ExecuteNonQuery();
            }
            File.WriteAllText(Path.Combine(data, "MyDataStoreVersion"), "1\n");
        }
        return data;
    }

    static string OpenReading(App app)
    {
        app.Until("Page_Index component", 30);
        app.Do("wait 1", "click Page_Index/nav_bar/btn_play");
        return app.Until("Page_Reading component", 20);
    }

    /// <summary>Raises the target's found as the camera would, once its tracker can see it (its pack loaded, tracking).</summary>
    static void Found(App app, string target, double seconds = 40)
    {
        var clock = Stopwatch.StartNew();
        while (true)
        {
            int from = app.Output.Length;
            app.Do("send " + target + " RaiseFound");
            app.After(0.5);
            string said = app.Output.Substring(from);
            if (!said.Contains("send: no object") && !said.Contains("can't be seen")) return;
            Assert.True(clock.Elapsed.TotalSeconds < seconds, target + " was never seen:\n" + said + "\nLOG:\n" + App.Tail(app.Log));
        }
    }

    static string Scene(App app)
    {
        int from = app.Output.Length;
        app.Do("scene");
        app.Screen();
        return app.Output.Substring(from);
    }

    static void UntilMatch(App app, string pattern, double seconds)
    {
        for (var clock = Stopwatch.StartNew(); !Regex.IsMatch(app.After(1), pattern); )
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "no " + pattern + " on the screen");
    }

    /// <summary>Opens reading (book 1 on the shelf) against a server of its own, whose pack files wait the milliseconds given; removes the server's data folder given after.</summary>
    static void Read(Action<App> read, int fileDelay = 0, string serverData = null)
    {
        var server = ContentServer.Server.Start(0, serverData ?? App.ServerData);
        server.FileDelay = fileDelay;
        string data = Data(server);
        try
        {
            using (var app = new App(server, data))
            {
                OpenReading(app);
                read(app);
            }
        }
        finally
        {
            server.Stop();
            Directory.Delete(data, true);
            if (serverData != null) Directory.Delete(serverData, true);
        }
    }

    [Fact]
    public void PlayOpensReadingInLandscapeOnlyWithBooksOnTheShelf()
    {
        string data = Data(_server, shelf: false);
        using (var app = new App(_server, data))
        {
            app.Until("Page_Index component", 30);
            app.Do("wait 1", "click Page_Index/nav_bar/btn_play");
            Assert.StartsWith("--- screen (Main", app.Until("请先添加书进书架"));
        }
        Directory.Delete(data, true);
        using (var app = new App(_server, Data(_server)))
        {
            Assert.StartsWith("--- screen (Reading, LandscapeLeft)", OpenReading(app));
            var clock = Stopwatch.StartNew();
            Assert.DoesNotContain("please_recognition_book_cover", app.Output);
            app.Until("play please_recognition_book_cover.mp3", 10);
            Assert.True(clock.Elapsed.TotalSeconds > 3, "the cover hint waits 5 s");
            app.LogShows("EasyAR: invalid licence key");
        }
    }

    [Fact]
    public void FoundCoverLoadsItsBookAndFoundPagesPlayTheirNarration()
    {
        // pack files that take a while, so the download's tips are still up when the hint plays
        Read(app =>
        {
            Found(app, "小熊过河");
            string s = app.Until("play book_downloading_hint.mp3");
            Assert.Contains("downloading_tips", s);
            Assert.Contains("img_book image", s);
            Assert.DoesNotContain("img_book_cover", s);
            // Once the pack is in, its targets load and cover1 reads itself.
            app.Until("play a0.mp3", 40);
            Found(app, "1/page1");
            // Its clip plays from 0 to 3.51 s of 3.6 s.
            app.Until("pause a1.mp3 at 3.", 10);
            Assert.Contains("play a1.mp3 at 0.0s of 3.6s", app.Output);
            // While a page is in view covers aren't tracked, and the page has its frame.
            app.Do("send 月亮船 RaiseFound");
            app.Until("月亮船 can't be seen: its tracker is not tracking");
            Assert.Matches(@"\n  page1 \[ImageTargetBehaviour\]\r?\n    Quad\(Clone\) \[MeshRenderer, ColorQuad\]", Scene(app));
            // Lost, covers are tracked again after a while.
            app.Do("send 1/page1 RaiseLost");
            Found(app, "小熊过河", 5);

            app.Do("click Page_Reading/topBar/btn_back");
            app.Until("--- screen (Main, Portrait)", 20);
            app.Do("wait 1", "click Page_Index/nav_bar/btn_play");
            app.Until("Page_Reading component", 20);
            int from = app.Output.Length;
            Found(app, "小熊过河");
            // The pack downloaded, its book loads at once.
            app.LogShows("资源可直接用于识别");
            Found(app, "1/page3", 5);
            Assert.DoesNotContain("book_downloading_hint", app.Output.Substring(from));
            app.Until("play a3.mp3");
        }, 300);
    }

    [Fact]
    public void SetVolumesQueueWithTheirCoverTheListStopsAndResumesAndOneOtherBookStaysLoaded()
    {
        Read(app =>
        {
            Found(app, "春天的种子");
            app.Until("play book_downloading_hint.mp3");
            app.Do("click Page_Reading/topBar/btn_download");
            string list = app.Until("秋叶飘飘");
            Assert.Contains("\"夏夜萤火虫\"", list);
            string item = "Page_Reading/download_popup/list/" + Regex.Match(list, "\\[(\\d+)\\] DownloadItem component\\s+title text \"秋叶飘飘\"").Groups[1].Value;
            app.Do("click " + item + "/btn_controller");
            app.Until("state text \"已暂停\"");
            app.Do("click " + item + "/btn_controller");
            // A page found before its sound is in: the sound is fetched, then played.
            Found(app, "3/page1");
            app.Until("play tips_audio_downloading.mp3");
            app.Until("play a1.mp3", 30);
            app.Do("send 3/page1 RaiseLost");
            foreach (string book in new[] { "春天的种子", "夏夜萤火虫", "秋叶飘飘" })
                UntilMatch(app, "\"" + book + "\"\\s+state text \"下载完成\"", 60);

            // Books 3, 4, 5 in turn: the oldest is unloaded, the one read before stays.
            Found(app, "夏夜萤火虫");
            app.After(1);
            Found(app, "秋叶飘飘");
            string scene = Scene(app);
            Assert.DoesNotMatch(@"\n3 \[ImageTrackerBehaviour\]", scene);
            Assert.Matches(@"\n4 \[ImageTrackerBehaviour\]\r?\n  cover1", scene);
            Assert.Matches(@"\n5 \[ImageTrackerBehaviour\]", scene);
        }, 1500);
    }

    [Fact]
    public void TheCoverIsReadWhenItsSoundComesButAPageLostBeforeItsSoundCameIsNot()
    {
        Read(app =>
        {
            Found(app, "小熊过河");
            app.Until("play a0.mp3", 40);
            Found(app, "1/page9");
            app.Do("send 1/page9 RaiseLost");
            app.LogShows("任务：小熊过河已完成", 40);
            app.After(1.5);
            Assert.DoesNotContain("a9.mp3", app.Output);
        }, 800);
    }

    [Fact]
    public void ABookWithoutAPackRecordOrLeftBeforeItCameTakesNoPlaceFromTheBooksFoundAfter()
    {
        string dir = App.CopyData(), list = Path.Combine(dir, "resources.json");
        File.WriteAllText(list, Regex.Replace(File.ReadAllText(list), "\\{\"id\":2,.*\n", ""));
        Read(app =>
        {
            // Book 3 is left for book 2 (no pack record) before the records come: neither loads.
            app.LogShows("封面识别图");
            app.Do("wait 0.5", "send 春天的种子 RaiseFound", "send 月亮船 RaiseFound");
            app.After(3);
            Assert.DoesNotMatch("can't be seen|book_downloading_hint", app.Output);
            // They leave the read queue first, with nothing loaded.
            Found(app, "小熊过河");
            app.Until("play book_downloading_hint.mp3");
            Found(app, "夏夜萤火虫");
            Assert.Matches(@"\n4 \[ImageTrackerBehaviour\]", Scene(app));
        }, serverData: dir);
    }

    [Fact]
    public void TipsHelpVideoAndBackOnAndroid()
    {
        string data = Data(_server, tipsSeen: false);
        using (var app = new App(_server, data, ("UNITY_PLATFORM", "Android")))
        {
            // The first time, the tips show until dismissed.
            Assert.Contains("c1=1(tips)", OpenReading(app));
            app.Do("click Page_Reading/tips_cancel");
            Assert.Contains("c1=0(reading)", app.After(0.5));
            app.Do("click Page_Reading/topBar/btn_tips");
            Assert.Contains("btn_video_help", app.Until("c1=1(tips)"));
            Found(app, "小熊过河");
            app.Until("play a0.mp3", 40);
            Found(app, "1/page1");
            app.Do("click Page_Reading/btn_video_help");
            string video = app.Until("video Page_Video: play help");
            Assert.Contains("pause a1.mp3", app.Output);
            Assert.Contains("btn_back button", video);
            app.Do("wait 0.5", "click Page_Video/btn_back");
            app.Until("video Page_Video: stop help");
            // The narration goes on from where it was.
            app.Until("play a1.mp3 at ");
            MatchCollection plays = Regex.Matches(app.Output, @"play a1\.mp3 at ([\d.]+)s");
            Assert.NotEqual("0.0", plays[plays.Count - 1].Groups[1].Value);
            app.Do("wait 0.5", "click Page_Reading/topBar/btn_back");
            app.Until("--- screen (Main, Portrait)", 20);

            app.Do("wait 1", "click Page_Index/nav_bar/btn_play");
            Assert.Contains("c1=0(reading)", app.Until("Page_Reading component", 20));
            app.Do("wait 1", "back");
            Assert.StartsWith("--- screen (Reading", app.After(0.5));
            app.Do("back");
            app.Until("--- screen (Main, Portrait)", 20);
        }
        Directory.Delete(data, true);
    }

    [Fact]
    public void AnEmptyCoverVersionRecordIsReadAsNoneSoTheCoversDownloadAgainAndAreSeen()
    {
        // as a quit in the middle of its writing leaves it
        string data = Data(_server);
        string covers = Path.Combine(data, "Recogition", "Covers", "0");
        Directory.CreateDirectory(covers);
        File.WriteAllText(Path.Combine(covers, "res.version"), "");
        using (var app = new App(_server, data))
        {
            OpenReading(app);
            Found(app, "小熊过河");
        }
        Directory.Delete(data, true);
    }

    [Fact]
    public void IdleScreenDimsAndATouchOrAShakeWakesItAndMutedVolumeIsTold()
    {
        string data = Data(_server);
        using (var app = new App(_server, data))
        {
            OpenReading(app);
            // A drag down mutes (a tip says so), a drag up gives the sound back.
            app.Do("swipe 900 100 900 1000", "swipe 900 100 900 1000");
            Assert.Contains("\"请开启声音\"", app.Until("请开启声音", 6));
            app.Do("swipe 900 900 900 300");
            Assert.DoesNotContain("pop_no_volume", app.After(3));

            // 20 s without a touch dims the screen; a shake wakes it.
            app.LogShows("brightness 0.01", 30);
            app.Do("shake");
            app.After(1);
            MatchCollection b = Regex.Matches(app.Log, @"brightness [\d.]+");
            Assert.Equal("brightness 1", b[b.Count - 1].Value);

            // Reading a page, 20 s without a touch fade to black over the book's cover; a touch wakes it.
            Found(app, "小熊过河");
            app.Until("play a0.mp3", 40);
            Found(app, "1/page1");
            string black = app.Until("PageReadingBlack component", 30);
            Assert.Matches(@"icon loader url=file://.*Recogition/Covers/0/1\.jpg", black);
            app.Do("touch");
            Assert.DoesNotContain("PageReadingBlack", app.After(2));
        }
        Directory.Delete(data, true);
    }

    [Fact]
    public void ALongBookLoadsInBatchesOfTenAndMetaPlaysRangesAndNetworkClips()
    {
        string dir = App.CopyData();
        string targets = "{\"images\":[{\"name\":\"cover1\",\"image\":\"cover1.jpg\",\"meta\":\"\",\"id\":2,\"set_id\":-1},"
            + "{\"name\":\"page1\",\"image\":\"page1.jpg\",\"meta\":\"audio_all_local:a1.mp3>1-2|a2.mp3>0.5-1.5\",\"id\":2,\"set_id\":-1},"
            + "{\"name\":\"page2\",\"image\":\"page2.jpg\",\"meta\":\"audio_all_network:{base}/packs/2/song.mp3>0-1\",\"id\":2,\"set_id\":-1}";
        for (int i = 3; i <= 22; i++) targets += ",{\"name\":\"page" + i + "\",\"image\":\"page1.jpg\",\"meta\":\"\",\"id\":2,\"set_id\":-1}";
        File.WriteAllText(Path.Combine(dir, "packs", "2", "targets.json"), targets + "]}");
        Read(app =>
        {
            Found(app, "月亮船");
            app.LogShows("reach:23-23", 40);
            string log = app.Log;
            int track = log.IndexOf("start track"), ten = log.IndexOf("reach:10-10"), twenty = log.IndexOf("reach:20-20");
            Assert.True(ten >= 0 && twenty > ten && log.IndexOf("reach:23-23") > twenty, "batches of 10, 10, 3");
            Assert.True(track >= 0 && track < twenty, "tracking starts with the first full batch");

            Found(app, "2/page1");
            app.Until("play a1.mp3 at 1.0s");
            app.Until("play a2.mp3 at 0.5s", 10);
            Found(app, "2/page2");
            app.Until("play song.mp3 at 0.0s", 10);
        }, serverData: dir);
    }

    [Fact]
    public void TargetActionTakesAClipWithoutARangeOrAnEndAndNoOtherType()
    {
        var a = new BookReader.TargetAction("audio_all_local:b.mp3>2|c.mp3");
        Assert.Equal(new[] { 2f, -1f }, Array.ConvertAll(a.Details, d => d.Start));
        Assert.Equal(new[] { -1f, -1f }, Array.ConvertAll(a.Details, d => d.End));
        Assert.Equal(BookReader.TargetAction.ActionType.none, new BookReader.TargetAction("story:a.mp3").Type);
        Assert.Null(new BookReader.TargetAction("a.mp3").ActionContent);
    }
}
