/*
 * Job 7, downloads: a book's pack from its detail page, pause and resume (also across a restart),
 * the mobile-data dialog and the no-network popup, update and delete, the cover pack at start, a
 * set's volumes two at a time; and the rule they rest on: DownloadWorker's .downloading file and
 * its failure on an HTTP error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

public class DownloadTests : IClassFixture<ContentServerFixture>
{
    /// <summary>
    /// All three are on store row 4. The two books are packs 3 and 4, and the set's volumes are
    /// packs 3, 4 and 5.
    /// </summary>
    const string Book3 = "Page_Store/list/4/list/0", Book4 = "Page_Store/list/4/list/1", Set8 = "Page_Store/list/4/list/3";
    const string Btn = "Page_Detail/detail_part/btn_download";
    readonly ContentServer.Server _server;
    public DownloadTests(ContentServerFixture f) { _server = f.Server; }

    /// <summary>
    /// Starts a separate server on a free port with FileDelay set, so a test can act while a
    /// download is still running. A null data argument serves App.ServerData.
    /// </summary>
    static ContentServer.Server Serve(int delay, string data = null)
    {
        var s = ContentServer.Server.Start(0, data ?? App.ServerData);
        s.FileDelay = delay;
        return s;
    }

    /// <summary>Opens a detail page and waits until its download state is known (the spinner is gone).</summary>
    static string Open(App app, string item)
    {
        app.Do("wait 0.5", "click " + item);
        return Poll(app, s => s.Contains("btn_download component") && !s.Contains("  loading component"));
    }

    /// <summary>
    /// Checks the screen every 0.4 s of app time, at most 80 times. If seen is given, each screen
    /// is added to it, and the last try throws with the screen and the log.
    /// </summary>
    static string Poll(App app, Func<string, bool> done, List<string> seen = null)
    {
        for (int i = 0; i < 80; i++)
        {
            string s = app.After(0.4);
            if (seen != null) seen.Add(s);
            if (done(s)) return s;
        }
        throw new TimeoutException("not shown:\n" + app.Screen() + "\nLOG:\n" + app.Log);
    }

    /// <summary>
    /// c1 holds the button's state as number(name), for example 2(done).
    /// </summary>
    static string Shows(App app, string c1) { return Poll(app, s => s.Contains("btn_download component c1=" + c1)); }

    static void Click(App app, string path) { app.Do("wait 0.3", "click " + path); }

    /// <summary>Asserts that a downloaded pack's pictures and sounds have the MD5s the server lists.</summary>
    static void PackMatches(ContentServer.Server server, string data, string id)
    {
        string url = server.BaseUrl + "/packs/" + id;
        using (var http = new HttpClient())
        {
            // Joins images.json and audios.json and takes each entry's version and name. The regex
            // needs exactly that key order with no spaces. NotEmpty keeps a regex that matches
            // nothing from passing without a single check.
            var parts = Regex.Matches(http.GetStringAsync(url + "/images.json").Result + http.GetStringAsync(url + "/audios.json").Result, "\"version\":\"(\\w+)\",\"link\":\"[^\"]+\",\"name\":\"([^\"]+)\"");
            Assert.NotEmpty(parts);
            foreach (Match m in parts)
                Assert.Equal(m.Groups[1].Value, Util.getFileHash(Path.Combine(data, "Recogition", id, "0", m.Groups[2].Value)));
        }
    }

    [Fact]
    public void DownloadButtonFetchesThePackWithProgressThenDingsAndToasts()
    {
        var server = Serve(500);
        try
        {
            using (var app = App.Store(server))
            {
                Assert.Contains("btn_download component c1=0(download)", Open(app, Book3));
                Click(app, Btn);
                var seen = new List<string>();
                string done = Poll(app, s => s.Contains("btn_download component c1=2(done)"), seen);
                // At least one screen must show downloading with a progress from 1 to 99 (decimals
                // allowed). So progress showed between the start and the end, not only at 0 and
                // 100.
                Assert.Contains(seen, s => Regex.IsMatch(s, @"c1=1\(downloading\)\s+process progress value=([1-9]\d?(\.\d+)?)/100"));
                Assert.Contains("process progress value=100/100", done);
                app.Until("春天的种子 下载完成", 5);
                Assert.Contains("[host] audio New Game Object: play download_completed_ding.mp3", app.Output);
                PackMatches(server, app.DataPath, "3");
            }
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void PressingPausesAndResumesAndAQuitMidDownloadGoesOnFromTheSavedQueue()
    {
        var server = Serve(700);
        var requests = new StringWriter();
        server.Log = TextWriter.Synchronized(requests);
        string data = App.NewDataPath();
        try
        {
            using (var app = App.Store(server, data))
            {
                Open(app, Book3);
                Click(app, Btn);
                // The pause comes only after progress passes 0, so part of the pack has already
                // arrived.
                Poll(app, s => Regex.IsMatch(s, @"c1=1\(downloading\)\s+process progress value=[1-9]"));
                Click(app, Btn);
                Shows(app, "5(paused)");
                // The count of pack requests at the pause must be the same two seconds later:
                // while paused, nothing is fetched.
                int fetched = Regex.Matches(requests.ToString(), "GET /packs/3/").Count;
                Assert.Contains("btn_download component c1=5(paused)", app.After(2));
                Assert.Equal(fetched, Regex.Matches(requests.ToString(), "GET /packs/3/").Count);
                Click(app, Btn);
                Shows(app, "1(downloading)");
                // Quits during the resumed download. The queue file download_list.bin must be left
                // in the data folder.
                Thread.Sleep(800);
                app.Quit();
            }
            Assert.True(File.Exists(Path.Combine(data, "download_list.bin")));
            // Files already complete under their final .jpg or .mp3 names; these must not be
            // requested again.
            var whole = Directory.GetFiles(Path.Combine(data, "Recogition", "3", "0")).Select(Path.GetFileName).Where(f => f.EndsWith(".jpg") || f.EndsWith(".mp3")).ToList();
            Assert.NotEmpty(whole);
            int before = requests.ToString().Length;
            using (var app = App.Store(server, data))
            {
                // After the restart the book comes back paused, not downloading, and one press
                // resumes it.
                Assert.Contains("btn_download component c1=5(paused)", Open(app, Book3));
                Click(app, Btn);
                Shows(app, "2(done)");
                PackMatches(server, data, "3");
                // the files that were whole before the quit are not fetched again
                string again = requests.ToString().Substring(before);
                Assert.Contains("GET /packs/3/", again);
                Assert.DoesNotContain(whole, f => again.Contains("/packs/3/" + f));
            }
        }
        finally { server.Stop(); Directory.Delete(data, true); }
    }

    [Fact]
    public void NoNetworkShowsThePopupAndMobileDataAsksFirstRememberingOnlyAlwaysAllow()
    {
        string data = App.NewDataPath();
        string prefs = Path.Combine(data, "PlayerPrefs.json");
        try
        {
            using (var app = App.Store(_server, data))
            {
                Open(app, Book3);
                // "network none" brings up the no-internet popup, and the button stays in the
                // download state.
                app.Do("network none");
                Click(app, Btn);
                Assert.Contains("pop_no_internet component", app.Until("pop_no_internet", 5));
                Assert.Contains("btn_download component c1=0(download)", app.Screen());
                app.Do("network carrier");
                Click(app, Btn);
                Assert.Contains("btn_sure button \"总是允许\"", app.Until("当前无WiFi，是否允许用流量下载？", 5));
                Click(app, "DialogPage/dialog3/btn_cancel"); // 允许本次
                Shows(app, "2(done)");
                // Allowing once stores nothing: the preference key is absent from
                // PlayerPrefs.json.
                Assert.DoesNotContain("DownLoadResInReachableViaCarrierDataNetwork", File.ReadAllText(prefs));
            }
            // UNITY_REACHABILITY carrier puts the app on mobile data from the start, so the dialog
            // comes up at once.
            using (var app = App.Store(_server, data, ("UNITY_REACHABILITY", "carrier")))
            {
                Open(app, Book4);
                Click(app, Btn);
                app.Until("当前无WiFi，是否允许用流量下载？", 5);
                Click(app, "DialogPage/dialog3/btn_sure"); // 总是允许
                Shows(app, "2(done)");
                Assert.Contains("\"DownLoadResInReachableViaCarrierDataNetwork\":1", File.ReadAllText(prefs));
            }
        }
        finally { Directory.Delete(data, true); }
    }

    [Fact]
    public void UpdateFetchesAChangedPackAndDeleteKeepsWhatAShelvedBookStillNeeds()
    {
        string serverData = App.CopyData(), data = App.NewDataPath();
        var server = Serve(0, serverData);
        try
        {
            using (var app = App.Store(server, data))
            {
                Open(app, Book3);
                Click(app, Btn);
                app.Until("春天的种子 下载完成", 30);
                app.Do("wait 1", "click Page_Detail/topBar/btn_back");
                Open(app, Set8);
                Click(app, Btn);
                app.Until("季节绘本（全3册） 下载完成", 30);
            }
            // One extra byte changes the hash of page1.jpg in packs 3 and 4. Book 3 and the set
            // then both show the update state.
            File.AppendAllText(Path.Combine(serverData, "packs", "3", "page1.jpg"), "x");
            File.AppendAllText(Path.Combine(serverData, "packs", "4", "page1.jpg"), "x");
            using (var app = App.Store(server, data))
            {
                Assert.Contains("btn_download component c1=3(update)", Open(app, Book3));
                Click(app, Btn);
                // In the update state the button opens the options list (c1=3) instead of
                // downloading.
                Assert.Contains("Page_Detail component c1=3(options)", app.After(0.5));
                Click(app, "Page_Detail/list_option/btn_update");
                Shows(app, "2(done)");
                PackMatches(server, data, "3");
                app.Do("wait 1", "click Page_Detail/topBar/btn_back");
                // the set is out of date through volume 4: delete it from the options
                Assert.Contains("btn_download component c1=3(update)", Open(app, Set8));
                Click(app, Btn);
                Click(app, "Page_Detail/list_option/btn_delete");
                Assert.Contains("确定删除吗？", app.After(0.5));
                Click(app, "DialogPage/dialog/btn_sure");
                app.Until("已删除图书音频等资源", 30);
                Shows(app, "0(download)");
            }
            // book 3 is on the shelf by itself, so its files stay; volumes 4 and 5 go
            PackMatches(server, data, "3");
            // Only res.info may remain in the folders of volumes 4 and 5.
            foreach (string id in new[] { "4", "5" })
                Assert.DoesNotContain(Directory.GetFiles(Path.Combine(data, "Recogition", id, "0")), f => !f.EndsWith("res.info"));
        }
        finally { server.Stop(); Directory.Delete(data, true); Directory.Delete(serverData, true); }
    }

    [Fact]
    public void AtStartTheCoverPackIsFetchedWhenItsVersionDiffersOrItsRecordIsIncomplete()
    {
        string serverData = App.CopyData(), data = App.NewDataPath();
        var server = Serve(0, serverData);
        string version = Path.Combine(data, "Recogition", "Covers", "0", "res.version");
        // With fetches true, the start must log the finished cover task. With false, no Covers-0
        // download may show from start to index page, nor in the 3 s after it or in the log.
        Func<bool, App> start = (fetches) =>
        {
            var app = new App(server, data);
            if (fetches) app.LogShows("任务：封面已完成");
            else Assert.DoesNotContain("下载图书：Covers-0", app.Until("Page_Index component", 20) + app.After(3) + app.Log);
            return app;
        };
        try
        {
            // The first start fetches the covers and the second does not. A changed 1.jpg makes
            // the third fetch again.
            using (start(true)) { }
            PackMatches(server, data, "Covers");
            using (start(false)) { }
            File.AppendAllText(Path.Combine(serverData, "packs", "Covers", "1.jpg"), "x");
            using (start(true)) { }
            PackMatches(server, data, "Covers");
            // an interrupted download leaves the record's parts with different versions
            File.WriteAllText(version, Regex.Replace(File.ReadAllText(version), "\"imageVersion\":\"\\w+\"", "\"imageVersion\":\"none\""));
            using (start(true)) { }
            // After that fetch, every 32-character hash in res.version must be the same value.
            Assert.Single(Regex.Matches(File.ReadAllText(version), "\\w{32}").Select(m => m.Value).Distinct());
        }
        finally { server.Stop(); Directory.Delete(data, true); Directory.Delete(serverData, true); }
    }

    [Fact]
    public void ASetDownloadsItsVolumesInOrderTwoAtATime()
    {
        var server = Serve(400);
        try
        {
            using (var app = App.Store(server))
            {
                app.LogShows("任务：封面已完成");
                Open(app, Set8);
                Click(app, Btn);
                Shows(app, "2(done)");
                app.Until("季节绘本（全3册） 下载完成", 5);
                string log = app.Log;
                // The log order shows two at a time. Volume 3 starts before 4, both start before
                // either finishes, and 5 starts only after the first of them is done.
                int start3 = log.IndexOf("下载图书：3-0"), start4 = log.IndexOf("下载图书：4-0"), start5 = log.IndexOf("下载图书：5-0");
                int firstDone = new[] { "春天的种子", "夏夜萤火虫" }.Select(n => log.IndexOf("任务：" + n + "已完成")).Min();
                Assert.True(start3 >= 0 && start3 < start4 && start4 < firstDone && firstDone < start5, log);
                foreach (string id in new[] { "3", "4", "5" }) PackMatches(server, app.DataPath, id);
            }
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void ASetWhoseOtherVolumesArePausedAfterOneFailedShowsPaused()
    {
        App.OnCopiedData((server, files) =>
        {
            // Without contents.json, pack 4 fails. Pausing while pack 5 downloads must still show
            // the set as paused.
            File.Delete(Path.Combine(files, "packs", "4", "contents.json"));
            server.FileDelay = 700;
            using (var app = App.Store(server))
            {
                app.LogShows("任务：封面已完成");
                Open(app, Set8);
                Click(app, Btn);
                app.LogShows("下载图书：5-0");
                Click(app, Btn);
                Shows(app, "5(paused)");
            }
        });
    }

    [Fact]
    public void WorkerWritesADownloadingFileRenamesItWhenWholeAndFailsOnAnHttpError()
    {
        string dir = App.NewDataPath();
        Directory.CreateDirectory(dir);
        try
        {
            string target = Path.Combine(dir, "a1.mp3");
            // OnStateChanged counts callbacks made while only the .downloading file exists. More
            // than one shows the worker reported several times before renaming the file.
            var worker = new DownloadWorker(_server.BaseUrl + "/packs/1/a1.mp3", target, true);
            int partial = 0;
            worker.OnStateChanged = (state, total, progress) => { if (File.Exists(target + ".downloading") && !File.Exists(target)) partial++; };
            Assert.Equal(DownloadWorker.WorkFinished, worker.Work());
            Assert.True(partial > 1);
            Assert.False(File.Exists(target + ".downloading"));
            Assert.Equal(Util.getFileHash(Path.Combine(App.ServerData, "packs", "1", "a1.mp3")), Util.getFileHash(target));

            // a resumed file whose server answers the Range request with the whole body
            string resumed = Path.Combine(dir, "a1-resumed.mp3");
            byte[] whole = File.ReadAllBytes(target);
            File.WriteAllBytes(resumed + ".downloading", whole.Take(1000).ToArray());
            // With IgnoreRange the server answers the Range request with the whole body. Starting
            // from the 1000-byte partial, the result must still equal the whole file. The setting
            // is reset in finally because the server is shared.
            _server.IgnoreRange = true;
            try { Assert.Equal(DownloadWorker.WorkFinished, new DownloadWorker(_server.BaseUrl + "/packs/1/a1.mp3", resumed, true, whole.Length).Work()); }
            finally { _server.IgnoreRange = false; }
            Assert.Equal(whole, File.ReadAllBytes(resumed));

            string missing = Path.Combine(dir, "none.mp3");
            // A file the server does not have gives WorkFailed and leaves no target file.
            Assert.Equal(DownloadWorker.WorkFailed, new DownloadWorker(_server.BaseUrl + "/packs/1/none.mp3", missing, true).Work());
            Assert.False(File.Exists(missing));
        }
        finally { Directory.Delete(dir, true); }
    }
}
