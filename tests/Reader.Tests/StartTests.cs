/*
 * Job 1, the start: the splash and its skip, the first-run intro video, the nav bar's tabs, and the
 * back key on Android (also during the intro).
 */
using Xunit;

/// <summary>
/// Starts the app against the shared content server and follows the screen prints and output from
/// the splash through the first-run intro to Main's tabs and the Android back key. Apps started
/// without a folder get a fresh one, so the intro plays. The intro test reuses one folder across
/// two starts and deletes it afterwards.
/// </summary>
public class StartTests : IClassFixture<ContentServerFixture>
{
    readonly ContentServer.Server _server;
    public StartTests(ContentServerFixture f) { _server = f.Server; }

    [Fact]
    public void SplashOpensMainByItselfAndJumpSkipsTheWait()
    {
        using (var app = new App(_server))
        {
            string splash = app.Screen();
            Assert.Contains("--- screen (Splash", splash);
            Assert.Contains("btn_jump", splash);
            // Without a click, Main loads within 6 s.
            Assert.StartsWith("--- screen (Main", app.Until("Page_Index component", 6));
        }
        using (var app = new App(_server))
        {
            app.Screen();
            app.Do("click Splash/btn_jump");
            // The timed transition would take 2.8 s; the jump loads Main at once.
            Assert.StartsWith("--- screen (Main", app.Until("Page_Index component", 1.5));
        }
    }

    [Fact]
    public void IntroVideoPlaysOnTheFirstLaunchOnly()
    {
        string data = App.NewDataPath();
        using (var app = new App(_server, data))
        {
            string video = app.Until("video Page_Video: play intro");
            Assert.Contains("Page_Video", video);
            // No back button is shown during the intro.
            Assert.DoesNotContain("btn_back", video);
            app.Until("video Page_Video: end intro", 6);
            Assert.DoesNotContain("Page_Video", app.After(1));
        }
        using (var app = new App(_server, data))
        {
            // The second start reuses the folder, so Main comes up without the intro.
            Assert.StartsWith("--- screen (Main", app.Until("Page_Index component", 6));
            Assert.DoesNotContain("Page_Video", app.After(2));
            Assert.DoesNotContain("video Page_Video", app.Output);
        }
        System.IO.Directory.Delete(data, true);
    }

    [Fact]
    public void NavBarTabsSwitchPages()
    {
        using (var app = new App(_server))
        {
            // Tabs are clicked only after the intro has ended.
            app.Until("video Page_Video: end intro", 10);
            app.Do("wait 1", "click Page_Index/nav_bar/btn2");
            string store = app.Until("btn2 button \"书城\" button=1(down)");
            // The print for Main in portrait begins with the store page.
            Assert.StartsWith("--- screen (Main, Portrait)\nPage_Store", store.Replace("\r", ""));
            app.Do("wait 0.5", "click Page_Store/nav_bar/btn4");
            Assert.Contains("Page_Classification", app.Until("btn4 button \"分类\" button=1(down)"));
            app.Do("wait 0.5", "click Page_Classification/nav_bar/btn1");
            Assert.Contains("Page_Index", app.Until("btn1 button \"书架\" button=1(down)"));
        }
    }

    [Fact]
    public void BackKeyOnAndroidClosesTheIntroAndPagesThenAsksOnceThenExits()
    {
        using (var app = new App(_server, null, ("UNITY_PLATFORM", "Android")))
        {
            app.Until("video Page_Video: play intro", 10);
            // Back during the intro stops the clip.
            app.Do("wait 0.5", "back");
            app.Until("video Page_Video: stop intro", 3);
            // past the clip's end, the pages still open
            app.Do("wait 3", "click Page_Index/nav_bar/btn2");
            app.Until("btn2 button \"书城\" button=1(down)", 5);
            app.Do("wait 0.5", "click Page_Store/action_bar/btn_mine");
            app.Until("Page_Setting component", 5);
            // Opening the pages after the clip's stop must log no exception.
            Assert.DoesNotContain("[Exception]", app.Log);
            app.Do("wait 0.5", "back");
            Assert.DoesNotContain("Page_Setting", app.After(1));
            app.Do("back");
            // The first back on Main shows a prompt instead of exiting.
            Assert.Contains("再点一次回到桌面", app.Until("再点一次回到桌面", 3));
            app.Do("back");
            // Exited waits up to 5 s for the process to end.
            Assert.True(app.Exited(5), "a second back within 2 s exits the app");
        }
    }
}
