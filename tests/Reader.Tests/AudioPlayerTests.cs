/*
 * The audio-book player (the design's job 8): the sound buttons open it and it streams or plays
 * the downloaded files; play and pause, next and previous, the slider; the play modes; the
 * floating controller; the question over mobile data; the Android player. And ContentPlayer's
 * rules: at a story's end only downloaded stories follow, a seek while paused stays paused, and a part
 * whose end passed while no frame ran still ends.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

public class AudioPlayerTests : IClassFixture<ContentServerFixture>
{
    const string P = "Page_AudioPlayer/detail_part/", C = P + "player_control/";
    readonly ContentServer.Server _server;
    public AudioPlayerTests(ContentServerFixture f) { _server = f.Server; }

    /// <summary>Starts the app and opens book 1's detail page, its pack's state known.</summary>
    static App Detail(ContentServer.Server server, params (string, string)[] settings)
    {
        var app = new App(server, null, settings);
        app.Do("click Splash/btn_jump");
        app.Until("video Page_Video: end intro", 20);
        app.Do("wait 1", "click Page_Index/nav_bar/btn2");
        app.Until("ListItem2 component", 20);
        app.Do("wait 0.5", "click Page_Store/list/2/list/0");
        app.Until("小熊要去河对岸", 20);
        Ready(app);
        app.Do("wait 0.3");
        return app;
    }

    /// <summary>Once the detail shows, waits until its download button can be touched: the pack's state is known.</summary>
    static void Ready(App app)
    {
        for (var end = DateTime.Now.AddSeconds(20); !app.Screen().Contains("c1=0(download)\n"); app.Do("wait 0.3"))
            Assert.True(DateTime.Now < end, "the pack's state did not show");
    }

    /// <summary>Gives the commands, then waits until the output or the log shows the text anew.</summary>
    static void Then(App app, string text, params string[] commands)
    {
        int o = app.Output.Length, l = app.Log.Length;
        app.Do(commands);
        for (var end = DateTime.Now.AddSeconds(30); app.Output.IndexOf(text, o, StringComparison.Ordinal) < 0
            && app.Log.IndexOf(text, l, StringComparison.Ordinal) < 0; Thread.Sleep(100))
            Assert.True(DateTime.Now < end, "'" + text + "' did not show.\n" + app.Output.Substring(o) + "\nLOG:\n" + app.Log.Substring(l));
    }

    /// <summary>The print of the player list's item i.</summary>
    static string Item(string screen, int i)
    {
        int from = screen.IndexOf("[" + i + "] ListItem5"), to = screen.IndexOf("[" + (i + 1) + "] ListItem5");
        return screen.Substring(from, (to < 0 ? screen.Length : to) - from);
    }

    /// <summary>What the output and the log show while the act runs.</summary>
    static string Since(App app, Action act)
    {
        int o = app.Output.Length, l = app.Log.Length;
        act();
        return app.Output.Substring(o) + app.Log.Substring(l);
    }

    [Fact]
    public void SoundButtonsOpenThePlayerWhichStreamsAPackNotDownloaded()
    {
        using (var app = Detail(_server))
        {
            Then(app, "audio Services: play a0.mp3 at 0.0s", "click Page_Detail/btn_sound");
            string page = app.Screen();
            Assert.Contains("title text \"小熊过河\"", page);
            Assert.Contains("icon loader url=" + _server.BaseUrl + "/img/cover_1.jpg", page);
            Assert.Contains("title_list text \"故事（2）\"", page);
            Assert.Contains("c1=1(playing)", Item(page, 0));
            Assert.Contains("text1 text \"小熊过河·儿歌\"", Item(page, 1));
            app.LogShows("音频URL:" + _server.BaseUrl + "/packs/1/a0.mp3");

            // a volume's own button: the set's stories, the volume's first one playing
            app.Do("wait 0.5", "click Page_AudioPlayer/topBar/btn_back", "wait 0.5", "click Page_Detail/topBar/btn_back",
                "wait 0.5", "click Page_Store/list/0/list/1");
            app.Until("分册（3）");
            Ready(app);
            Then(app, "音频URL:" + _server.BaseUrl + "/packs/4/a0.mp3", "wait 0.5", "click Page_Detail/detail_part/list/1/btn_sound");
            string set = app.Until("c1=1(pause)");
            Assert.Contains("title_list text \"故事（6）\"", set);
            Assert.Contains("text1 text \"夏夜萤火虫\"", Item(set, 2));
            Assert.Contains("c1=1(playing)", Item(set, 2));
        }
    }

    [Fact]
    public void ADownloadedPackPlaysFromItsFilesWithTheContentsListSavedWhenTheServerIsGone()
    {
        var server = ContentServer.Server.Start(0);
        try
        {
            using (var app = Detail(server))
            {
                app.Do("click Page_Detail/detail_part/btn_download");
                app.Until("c1=2(done)", 60);
                server.Stop();
                Then(app, "play a0.mp3", "wait 0.5", "click Page_Detail/btn_sound");
                app.LogShows("获取网络的contents错误，试用本地");
                Assert.Matches("音频URL:file:/+" + Regex.Escape(Path.Combine(app.DataPath, "Recogition", "1", "0", "a0.mp3").TrimStart('/')), app.Log);
                Assert.Contains("title_list text \"故事（2）\"", app.Screen());
            }
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void PlayPausesAndResumesPreviousAndNextWrapAndTheSliderShowsAndSeeksAlsoWhilePaused()
    {
        using (var app = Detail(_server))
        {
            Then(app, "play a0.mp3 at 0.0s", "click Page_Detail/btn_sound");
            app.Do("wait 0.5", "click " + C + "btn_play");
            app.Until("btn_play button c1=0(play)");
            Assert.DoesNotContain("Services: play", Since(app, () => app.After(1)));
            string resumed = Since(app, () => Then(app, "play a0.mp3", "click " + C + "btn_play"));
            Assert.DoesNotContain("PlayContentAt", resumed);

            Then(app, "play song.mp3 at 0.0s", "wait 0.5", "click " + C + "btn_previous");
            Assert.Contains("c1=1(playing)", Item(app.Screen(), 1));
            Then(app, "play a0.mp3 at 0.0s", "wait 0.5", "click " + C + "btn_next");
            string s = app.After(0.5);
            Assert.Contains("c1=1(playing)", Item(s, 0));
            Assert.Contains("t2 text \"00:24\"", s);
            // half of 24.69 s is 0.6 s into the sixth part; a seek while paused stays paused there
            app.Do("wait 0.5", "click " + C + "btn_play");
            app.Until("btn_play button c1=0(play)");
            Then(app, "pause a5.mp3 at 0.6s", "slide " + C + "slider_bar 50");
            s = app.After(1);
            Assert.Contains("btn_play button c1=0(play)", s);
            Assert.Contains("text text \"00:12\"", s);
            Then(app, "play a5.mp3 at 0.6s", "wait 0.5", "click " + C + "btn_play");
            Assert.Contains("t1 text \"00:1", app.After(0.5));
        }
    }

    [Fact]
    public void ThePlayModeCyclesIsKeptAndChoosesWhatFollowsAStorysEnd()
    {
        using (var app = Detail(_server))
        {
            string prefs = Path.Combine(app.DataPath, "PlayerPrefs.json");
            app.Do("click Page_Detail/detail_part/btn_download");
            app.Until("c1=2(done)", 60);
            Then(app, "play a0.mp3", "wait 0.5", "click Page_Detail/btn_sound");
            // repeat all: after the last story, the first
            app.Do("wait 0.5", "click " + P + "btn_playmode");
            Assert.Contains("btn_playmode button c1=1(repeat_all)", app.Screen());
            Assert.Contains("\"PageAudioPlayerScript.playMode\":1", File.ReadAllText(prefs));
            Then(app, "play song.mp3 at 0.0s", "wait 0.5", "click " + P + "list/1/btn_sound");
            Then(app, "play a0.mp3 at 0.0s");
            // repeat one: the same story again
            app.Do("wait 0.5", "click " + P + "btn_playmode");
            Then(app, "play a9.mp3", "wait 0.5", "slide " + C + "slider_bar 99");
            Then(app, "play a0.mp3 at 0.0s");
            // in order: the next story, and at the list's end it stops
            app.Do("wait 0.5", "click " + P + "btn_playmode");
            Then(app, "play a9.mp3", "wait 0.5", "slide " + C + "slider_bar 99");
            Then(app, "play song.mp3 at 0.0s");
            string end = app.Until("btn_play button c1=0(play)", 15);
            Assert.Contains("btn_playmode button c1=0(order)", end);
            Assert.Contains("c1=2(idle)", Item(end, 1));
            Assert.DoesNotContain("Services: play a0", Since(app, () => app.After(2.5)));
            Assert.Contains("\"PageAudioPlayerScript.playMode\":0", File.ReadAllText(prefs));
        }
    }

    [Fact]
    public void AStoryWhoseEndPassesWhileNoFrameRunsStillEnds()
    {
        using (var app = Detail(_server))
        {
            Then(app, "play a0.mp3", "click Page_Detail/btn_sound");
            Then(app, "play song.mp3 at 0.0s", "wait 0.5", "click " + P + "list/1/btn_sound");
            app.Freeze(2.5); // the song's 1.8 s pass while the app is held
            Assert.Contains("btn_playmode button c1=0(order)", app.Until("btn_play button c1=0(play)", 15));
        }
    }

    [Fact]
    public void GoingBackWhilePlayingShowsTheFloatingControllerWhichReturnsToThePlayer()
    {
        using (var app = Detail(_server))
        {
            Then(app, "play a0.mp3", "click Page_Detail/btn_sound");
            app.Do("wait 0.5", "click Page_AudioPlayer/topBar/btn_back");
            Assert.Contains("FloatingAudioController component", app.Until("Page_Detail component c1=0"));
            app.Do("wait 0.5", "click Page_Detail/topBar/btn_back");
            string store = app.Until("Page_Store component");
            Assert.Contains("FloatingAudioController component\n  img component\n    icon loader url=" + _server.BaseUrl + "/img/cover_1.jpg", store);
            string back = null;
            Assert.DoesNotContain("PlayContentAt", Since(app, () =>
            {
                app.Do("wait 0.5", "click FloatingAudioController");
                back = app.Until("Page_AudioPlayer component");
            }));
            Assert.DoesNotContain("FloatingAudioController", back);
            Assert.Contains("c1=1(playing)", Item(back, 0));
        }
    }

    [Fact]
    public void OverMobileDataThePlayerAsksFirstAndAlwaysIsKept()
    {
        using (var app = Detail(_server, ("UNITY_REACHABILITY", "carrier")))
        {
            app.Do("wait 0.5", "click Page_Detail/btn_sound");
            Assert.Contains("btn_sure button \"总是允许\"", app.Until("当前无WiFi，是否允许用流量播放？"));
            Assert.DoesNotContain("audio Services: play", app.Output);
            Then(app, "play a0.mp3", "wait 0.5", "click DialogPage/dialog3/btn_sure");
            Assert.Contains("\"DownLoadAudioInReachableViaCarrierDataNetwork\":1", File.ReadAllText(Path.Combine(app.DataPath, "PlayerPrefs.json")));
            Then(app, "play song.mp3", "wait 0.5", "click " + C + "btn_next");
            Assert.DoesNotContain("DialogPage", app.Screen());
        }
    }

    [Fact]
    public void OnAndroidThePageDrivesTheNativePlayerAndItsCallbacksUpdateThePage()
    {
        using (var app = Detail(_server, ("UNITY_PLATFORM", "Android")))
        {
            Then(app, "java call cn.talnonex.audio.AudioPlayer.play(0)", "wait 0.5", "click Page_Detail/btn_sound");
            Assert.Contains("java call cn.talnonex.audio.AudioPlayer.startService()", app.Output);
            Assert.Contains("\"name\":\"小熊过河·儿歌\",\"duration\":1.8,\"audios\":[{\"url\":\"" + _server.BaseUrl + "/packs/1/song.mp3\"", app.Output);
            // the native player's cover is the picture the detail page caches
            string cover = Regex.Match(app.Output, "\"cover\":\"([^\"]+)\"").Groups[1].Value;
            for (var end = DateTime.Now.AddSeconds(10); !File.Exists(cover); Thread.Sleep(100))
                Assert.True(DateTime.Now < end, "no cached cover " + cover);
            // the native player's UnitySendMessage: story 1 is playing
            app.Do("send Services OnPlayingIndexChanged 1");
            Assert.Contains("c1=1(playing)", Item(app.Until("btn_play button c1=1(pause)"), 1));
            Then(app, "AudioPlayer.play(0)", "wait 0.5", "click " + C + "btn_next");
            Then(app, "AudioPlayer.setPlayMode(1)", "wait 0.5", "click " + P + "btn_playmode");
            app.Do("send Services OnPlayingIndexChanged -1");
            Assert.Contains("c1=2(idle)", Item(app.Until("btn_play button c1=0(play)"), 1));
        }
    }

    [Fact]
    public void OnIOSTheNativePlayersReportsUpdateThePage()
    {
        using (var app = Detail(_server, ("UNITY_PLATFORM", "IPhonePlayer")))
        {
            app.Do("wait 0.5", "click Page_Detail/btn_sound");
            app.Until("btn_play button c1=1(pause)");
            // the native player's UnitySendMessage: an update while it has no current story (index -1), then the end
            app.Do("send Services InAppAudioPlayerReceived audio:playing", "send Services InAppAudioPlayerReceived audio:end");
            Assert.Contains("c1=2(idle)", Item(app.Until("btn_play button c1=0(play)"), 0));
            Assert.DoesNotContain("[Exception]", app.Log);
        }
    }

    [Fact]
    public void APartThatCannotLoadStopsTheStoryInsteadOfRepeatingIt()
    {
        var server = ContentServer.Server.Start(0);
        try
        {
            using (var app = Detail(server))
            {
                Then(app, "play a0.mp3", "click Page_Detail/btn_sound");
                // repeat one; the server goes away while the story streams, so its next part can't load
                app.Do("wait 0.5", "click " + P + "btn_playmode", "wait 0.5", "click " + P + "btn_playmode");
                server.Stop();
                Then(app, "加载音频失败");
                Assert.Contains("btn_play button c1=0(play)", app.After(0.5));
                Assert.DoesNotContain("PlayContentAt", Since(app, () => app.After(3)));
            }
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void AtAStorysEndStoriesNotDownloadedAreSkipped()
    {
        using (var app = Detail(_server))
        {
            Then(app, "play a0.mp3", "click Page_Detail/btn_sound");
            // in order: the second story isn't downloaded, so the first one's end stops
            Then(app, "play a9.mp3", "wait 0.5", "slide " + C + "slider_bar 99");
            string stopped = app.Until("btn_play button c1=0(play)", 15);
            Assert.Contains("c1=2(idle)", Item(stopped, 0));
            Assert.DoesNotContain("play song", app.Output);
            // repeat all: the last story's end plays it again, the first isn't downloaded
            app.Do("wait 0.5", "click " + P + "btn_playmode");
            Then(app, "play song.mp3 at 0.0s", "wait 0.5", "click " + P + "list/1/btn_sound");
            Assert.DoesNotContain("Services: play a0", Since(app, () => Then(app, "play song.mp3 at 0.0s")));
        }
    }
}
