/*
 * Issue 10: the third-party login page and its API, the menu and shelf-search pages, and the test
 * scene (preset books and their detail, the login test, NetworkImage, BookUI, VideoPlayerController).
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class LoginAndTestSceneTests : IClassFixture<ContentServerFixture>
{
    readonly ContentServer.Server _server;
    public LoginAndTestSceneTests(ContentServerFixture f) { _server = f.Server; }

    /// <summary>
    /// Starts the app in the test scene, with UNITY_SCENE appended after the caller's settings. It
    /// returns once "春天的种子" appears, which is waited for with a limit of 20, so callers begin with
    /// that title already on screen.
    /// </summary>
    App TestScene(params (string, string)[] settings)
    {
        var app = new App(_server, null, settings.Append(("UNITY_SCENE", "Test")).ToArray());
        app.Until("春天的种子", 20);
        return app;
    }

    /// <summary>
    /// Regex.Escape makes the part literal, so characters such as "[" or "." match only themselves.
    /// Matches counts non-overlapping hits, so "aa" is found once in "aaa".
    /// </summary>
    static int Count(string text, string part) { return Regex.Matches(text, Regex.Escape(part)).Count; }

    [Fact]
    public void LoginPageRegistersSignsInAndShares()
    {
        // A fresh id on each run keeps this WeChat user unknown to the server, which is what the
        // 102 and registration lines asserted below rely on.
        string wechat = "wx-" + Guid.NewGuid().ToString("N");
        using (var app = new App(_server, null, ("READER_LOGIN_API_URL", _server.BaseUrl), ("UNITY_SHARESDK_WECHAT_ID", wechat),
            ("UNITY_SHARESDK_QQ_ID", "demo-qq-openid"), ("UNITY_SHARESDK_AVATAR_URL", _server.BaseUrl + "/img/avatar.png")))
        {
            app.Until("video Page_Video: end intro", 20);
            app.Do("wait 1", "open Page_Login", "wait 1", "click Page_Login/btn_login_wx");
            // Returns once the avatar has loaded at 96x96, so the register and login lines before
            // it are already in the page.
            string page = app.Until("[96x96]");
            Assert.Contains("102：请使用第三方信息注册", page);
            Assert.Contains("0：注册成功，请登录", page);
            Assert.Matches(@"img loader url=\S+/img/avatar.png\s*\[96x96\]", page);

            // The server's existing QQ user and the now registered WeChat user log in at once.
            app.Do("send Page_Login TestQQ");
            app.Until("演示用户");
            app.Do("click Page_Login/btn_login_wx");
            // Polls with After(1), at most 20 times, until three info successes show. The single
            // 102 checked next means the second WeChat click found its user already registered.
            for (int i = 0; i < 20 && Count(page, "0：获取信息成功") < 3; i++) page = app.After(1);
            Assert.Equal(3, Count(page, "0：获取信息成功"));
            Assert.Equal(1, Count(page, "102："));

            app.Do("click Page_Login/btn_2");
            app.Until("分享成功", 5);
        }
    }

    [Fact]
    public void TestSceneLoginShowsTheUserName()
    {
        using (var app = TestScene(("READER_TEST_LOGIN_API_URL", _server.BaseUrl)))
        {
            app.Do("send TestGetThirdPartyInfo TestWeibo");
            app.Until("UserName: Text \"SinaWeibo tester\"");
        }
    }

    [Fact]
    public void MenuShowsAndClearsTheCacheAndShelfSearchGoesBack()
    {
        using (var app = new App(_server))
        {
            app.Until("video Page_Video: end intro", 20);
            app.Do("wait 1", "open Page_Menu", "wait 1", "click Page_Menu/n32");
            app.Until("size: 0 MB", 5);
            app.Do("wait 0.5", "click Page_Menu/n37");
            app.Until("text \"size:0\"", 5);
            app.Do("wait 0.5", "click Page_Menu/cancel", "wait 1", "open Page_BookShelf_Search", "wait 1");
            Assert.Contains("startSeach", app.Screen());
            app.Do("click Page_BookShelf_Search/inputView/startSeach");
            // Carriage returns are dropped so the prefix check holds with either line ending. The
            // search button must bring back the main portrait screen with Page_Index first.
            Assert.StartsWith("--- screen (Main, Portrait)\nPage_Index", app.After(1.5).Replace("\r", ""));
        }
    }

    [Fact]
    public void PresetBooksShowTheirCoversAndOpenTheirDetail()
    {
        // preset.json holds the server stand-in's default address.
        var server = ContentServer.Server.Start(8090);
        // The server is stopped in finally, so a failed assertion doesn't leave port 8090 taken
        // for later tests.
        try
        {
            using (var app = new App(server, null, ("UNITY_SCENE", "Test")))
            {
                app.Until("cover_3.jpg [240x320]");
                string list = app.Pictures(); // the covers load side by side
                Assert.Contains("url=http://127.0.0.1:8090/img/cover_1.jpg [240x320]", list);
                Assert.Contains("title text \"小熊过河\"", list);
                app.Do("click BookList/list/1");
                app.Until("BookDetail component", 5);
                string detail = app.Pictures(); // the detail's cover loads after the detail shows
                // Cuts the listing to what follows the first BookDetail, so the list's own titles
                // and covers can't satisfy the checks below.
                detail = detail.Substring(detail.IndexOf("BookDetail"));
                Assert.Contains("title text \"月亮船\"", detail);
                Assert.Contains("cover_2.jpg [240x320]", detail);
                // Each entry is "child label": "buy 购买" clicks BookDetail/buy and waits for state
                // text "购买".
                foreach (string b in new[] { "buy 购买", "share 分享", "read 伴读" })
                {
                    app.Do("click BookDetail/" + b.Split(' ')[0]);
                    app.Until("state text \"" + b.Split(' ')[1] + "\"", 5);
                }
                app.Do("click BookDetail/back");
                // After back, one second must be enough for the detail to leave the screen.
                Assert.DoesNotContain("BookDetail", app.After(1));
            }
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void NetworkImageShowsItsPictureAndBookUILowersTheVolume()
    {
        using (var app = TestScene(("READER_TEST_LOGIN_API_URL", _server.BaseUrl)))
        {
            // Sends two messages to BookUI. The picture and the volume line they lead to are then
            // waited for in turn.
            app.Do("send BookUI a", "send BookUI b");
            app.Until("NetworkImage: Image sprite 96x96");
            app.LogShows("volume 0.4");
        }
    }

    [Fact]
    public void VideoControllerPlaysItsListsAndStops()
    {
        using (var app = TestScene())
        {
            app.Do("click Canvas/PlayVideo");
            // Polls at most 20 times until the intro has ended twice. The next check, that it also
            // started exactly twice, rules out a third play.
            for (int i = 0; i < 20 && Count(app.Output, "video Video: end intro") < 2; i++) app.After(1);
            Assert.Equal(2, Count(app.Output, "video Video: end intro"));
            Assert.Equal(2, Count(app.Output, "video Video: play intro"));
            app.Do("click Canvas/PlayVideoFiles");
            // the list's first file goes by a file URL, as the next one will; only the two from Resources were before it
            app.LogShows("播放视频： file:");
            // Counts over the whole log: the two Resources plays plus the first file from the
            // list.
            Assert.Equal(3, Count(app.Log, "播放视频： "));
            app.Until("video Video: play file:", 10);
            // Two touches in a row stop the file video; a stop line must follow within 5.
            app.Do("touch", "touch");
            app.Until("video Video: stop file:", 5);
        }
    }
}
