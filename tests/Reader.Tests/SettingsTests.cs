/*
 * Issue 9: settings, the update check (its dialog, its version comparison and its two-day snooze),
 * the discovery page, the debug-settings scene and the channel analytics.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

/// <summary>
/// Runs the reader app as a separate process against the shared content server. Each test checks
/// the settings page, update check, discovery tab, debug scene or analytics through screen prints,
/// process output and the PlayerPrefs.json the app writes. Data builds a fresh folder with prefs,
/// optionally with a check time from CheckTime. Main starts the app in that folder and brings it to
/// Main, and the test deletes the folder after the app is disposed. The last test calls
/// CheckUpdate's private comparison directly by reflection, setting the local version and
/// UNITY_PLATFORM around each call.
/// </summary>
public class SettingsTests : IClassFixture<ContentServerFixture>
{
    readonly ContentServer.Server _server;
    public SettingsTests(ContentServerFixture f) { _server = f.Server; }

    /// <summary>
    /// A data folder whose PlayerPrefs hold the manifest's address (and this version, so the app
    /// keeps it) and the intro as seen, plus more prefs given as JSON members.
    /// </summary>
    static string Data(string versionUrl, string more = "")
    {
        // The folder is created here because the prefs file must exist before the app starts, and
        // WriteAllText needs the directory in place.
        string d = App.NewDataPath();
        Directory.CreateDirectory(d);
        // The JSON is joined by hand, so more must begin with a comma and hold complete members,
        // as CheckTime's result does; versionUrl goes in unescaped, and app_version matches Main's
        // default UNITY_VERSION of 1.2.0.
        File.WriteAllText(Path.Combine(d, "PlayerPrefs.json"), "{\"app_version\":\"1.2.0\",\"usage_first_index\":0,\"config_version_url\":\"" + versionUrl + "\"" + more + "}");
        return d;
    }

    /// <summary>
    /// Reads the file as it is on disk, so it shows only what the app has saved by the moment of
    /// the call.
    /// </summary>
    static string Prefs(App app) { return File.ReadAllText(Path.Combine(app.DataPath, "PlayerPrefs.json")); }

    /// <summary>
    /// The stamp is the local time hoursAgo hours back as a Windows file time (100 ns ticks),
    /// written as a quoted string; for example, CheckTime(47) gives a stamp 47 hours old, just
    /// inside two days.
    /// </summary>
    static string CheckTime(double hoursAgo) { return ",\"CheckUpdate.checktime\":\"" + DateTime.Now.AddHours(-hoursAgo).ToFileTime() + "\""; }

    /// <summary>Starts the app, skips the splash and waits for Main.</summary>
    App Main(string data, string platform, string version = "1.2.0")
    {
        // Platform and version reach the app as environment pairs; btn_jump proves the splash is
        // up before it is clicked, and btn_mine proves Main has loaded.
        var app = new App(_server, data, ("UNITY_PLATFORM", platform), ("UNITY_VERSION", version));
        app.Until("btn_jump", 30);
        app.Do("click Splash/btn_jump");
        app.Until("btn_mine", 30);
        return app;
    }

    [Fact]
    public void SettingsSwitchesMobileDataClearsCacheHandsOnContactsAndGoesBack()
    {
        // A check time of zero hours ago keeps the automatic update dialog from covering the
        // settings page during this test.
        string data = Data(_server.VersionUrl, CheckTime(0));
        using (App app = Main(data, "Android"))
        {
            app.Do("wait 1", "click Page_Index/action_bar/btn_mine");
            string s = app.Until("item_clear component");
            Assert.Contains("- graph", s);
            // A fresh folder has an empty cache, and the version label is built from the 1.2.0
            // that Main passes.
            Assert.Contains("text text \"0 MB\"", s);
            Assert.Contains("text text \"V1.2.0\"", s);
            // Both mobile-data switches start off in a new folder.
            Assert.DoesNotContain("btn_radio button c1=1(on)", s);
            // Each switch is toggled once, the three contact items make their outward calls, and
            // the clear item opens a confirm dialog; the half-second waits space the taps out.
            app.Do("wait 0.5", "click Page_Setting/content/item1/btn_radio", "wait 0.5", "click Page_Setting/content/item2/btn_radio",
                "wait 0.5", "click Page_Setting/content/item_qq", "wait 0.5", "click Page_Setting/content/item_contact",
                "wait 0.5", "click Page_Setting/content/item_douyin", "wait 0.5", "click Page_Setting/content/item_clear");
            app.Until("确定清除缓存吗？");
            app.Do("click DialogPage/dialog/btn_sure");
            app.Screen();
            // The cache clear, the group join and both URL openings must all appear in the process
            // output.
            Assert.Contains("AudioPlayer.clearCache()", app.Output);
            Assert.Contains("Native.joinQQGroup(com.unity3d.player.UnityPlayer.currentActivity, \"YOUR_QQ_GROUP_KEY\")", app.Output);
            Assert.Contains("OpenURL mailto:info@studio.example", app.Output);
            Assert.Contains("OpenURL http://video.example/studio_channel/", app.Output);
            // Each toggled switch is saved as 1 under its own PlayerPrefs key.
            Assert.Contains("\"DownLoadAudioInReachableViaCarrierDataNetwork\":1", Prefs(app));
            Assert.Contains("\"DownLoadResInReachableViaCarrierDataNetwork\":1", Prefs(app));

            app.Do("wait 0.5", "click Page_Setting/topBar/btn_back");
            // After 1.5 s the page and its graph node must both be gone from the print.
            s = app.After(1.5);
            Assert.DoesNotContain("Page_Setting", s);
            Assert.DoesNotContain("- graph", s);
            // Opened again, the switches read back what was kept.
            app.Do("click Page_Index/action_bar/btn_mine");
            s = app.Until("item_clear component");
            // Carriage returns are dropped so the nested, indented lines can be matched as one
            // block; both switches must read back on.
            Assert.Contains("item1 component\n      title text \"移动网络播放\"\n      btn_radio button c1=1(on)", s.Replace("\r", ""));
            Assert.Contains("item2 component\n      title text \"移动网络下载\"\n      btn_radio button c1=1(on)", s.Replace("\r", ""));
        }
        Directory.Delete(data, true);
    }

    [Fact]
    public void UpdateDialogComesAfterFiveSecondsAndAgainFromSettings()
    {
        // No check time is seeded, so the update check is due at once.
        string data = Data(_server.VersionUrl);
        using (App app = Main(data, "Android"))
        {
            // The stopwatch starts only after Main returns, so a wait above four seconds is
            // consistent with a five-second delay counted from an earlier point.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            string s = app.Until("Page_Update component", 30);
            Assert.True(clock.Elapsed.TotalSeconds > 4, "the dialog waits five seconds");
            Assert.Contains("title text \"发现新版本 3.1.0\"", s);
            app.Do("click Page_Update/btn_cancel", "wait 0.5", "click Page_Index/action_bar/btn_mine");
            s = app.Until("item_clear component");
            Assert.DoesNotContain("Page_Update", s);
            // Cancelling writes CheckUpdate.checktime, which starts the snooze measured by the
            // two-day test.
            Assert.Contains("CheckUpdate.checktime", Prefs(app));
            // While a newer version is known, an image entry named point follows the version
            // label.
            Assert.Contains("text text \"V1.2.0\"\n      point image", s.Replace("\r", ""));

            // From settings the dialog opens again even though a cancel has just started the
            // snooze.
            app.Do("wait 0.5", "click Page_Setting/content/item_update");
            app.Until("Page_Update component");
            app.Do("click Page_Update/btn_sure");
            Assert.DoesNotContain("Page_Update", app.Screen());
            // Confirming closes the dialog and hands the package address from the manifest to
            // OpenURL.
            Assert.Contains("OpenURL https://download.reader.example/reader-3.1.0.apk", app.Output);
        }
        Directory.Delete(data, true);
    }

    [Fact]
    public void UpdateFromSettingsSaysUpToDateOrThatTheNetworkFailed()
    {
        // Port 0 takes a free port, and stopping the server at once leaves a VersionUrl that
        // nothing answers, which gives the offline case.
        var dead = ContentServer.Server.Start(0);
        dead.Stop();
        string upToDate = Data(_server.VersionUrl), offline = Data(dead.VersionUrl);
        using (App a = Main(upToDate, "LinuxPlayer"))
        using (App b = Main(offline, "LinuxPlayer"))
        {
            // One after the other: a toast shown while the other app is awaited would be gone.
            foreach (var (app, toast) in new[] { (a, "已是最新版本"), (b, "网络状态不太好，请稍候再试") })
            {
                app.Do("wait 1", "click Page_Index/action_bar/btn_mine", "wait 1", "click Page_Setting/content/item_update");
                // The toast text is matched under its Toast_Center parent to check that it appears
                // as the centered toast.
                Assert.Contains("Toast_Center component\n  text text \"" + toast + "\"", app.Until(toast).Replace("\r", ""));
            }
        }
        Directory.Delete(upToDate, true);
        Directory.Delete(offline, true);
    }

    [Fact]
    public void UpdateDialogWaitsTwoFullDaysAfterACancel()
    {
        // 47 and 49 hours sit on either side of 48 hours, so only the second app is due for the
        // dialog.
        string notYet = Data(_server.VersionUrl, CheckTime(47)), due = Data(_server.VersionUrl, CheckTime(49));
        using (App a = Main(notYet, "Android"))
        using (App b = Main(due, "Android"))
        {
            b.Until("Page_Update component", 30);
            // The due app is awaited first, so by then the other app has had at least as long, and
            // three more seconds pass before its print is checked.
            Assert.DoesNotContain("Page_Update", a.After(3));
        }
        Directory.Delete(notYet, true);
        Directory.Delete(due, true);
    }

    [Fact]
    public void DiscoveryOpensTheManifestsPageInTheInAppBrowser()
    {
        string data = Data(_server.VersionUrl);
        using (App app = Main(data, "Android"))
        {
            app.Do("wait 1", "click Page_Index/nav_bar/btn3");
            // The manifest may be at hand already, so the browser can open within the click.
            for (int i = 0; i < 40 && !app.Output.Contains("OpenInAppBrowser("); i++) app.After(0.5);
            // Title, back-button text and mixed-content mode are set on the display options, and
            // the browser is then opened on the content server's discovery page.
            Assert.Contains("DisplayOptions.pageTitle(\"发现\")", app.Output);
            Assert.Contains("DisplayOptions.backButtonText(\"关闭\")", app.Output);
            Assert.Contains("DisplayOptions.mixedContentCompatibilityMode(True)", app.Output);
            Assert.Contains("ExtendedInAppBrowserDialogFragment.OpenInAppBrowser(com.unity3d.player.UnityPlayer.currentActivity, \""
                + _server.BaseUrl + "/discovery.html\", inappbrowser.kokosoft.com.DisplayOptions)", app.Output);
        }
        Directory.Delete(data, true);
    }

    [Fact]
    public void DebugSceneKeepsItsSettingsSwitchesSourceAndGoesBack()
    {
        // data_store_version is seeded so that switching the source can be seen to remove it.
        string data = Data(_server.VersionUrl, ",\"data_store_version\":\"1\"");
        using (App app = Main(data, "LinuxPlayer"))
        {
            // Main starts without the FPS overlay; it shows only after the debug scene is closed.
            Assert.DoesNotContain("[gui] FPS", app.Screen());
            app.Do("click ToDebugSetting/DisplayButton");
            Assert.Contains("[ui] ToDebugSetting/SettingButton: Button", app.Screen());
            // SettingButton vanishes within 1.5 s of DisplayButton, so the later taps are sent
            // together in one Do.
            Assert.DoesNotContain("SettingButton", app.After(1.5));
            app.Do("click ToDebugSetting/DisplayButton", "click ToDebugSetting/SettingButton");
            string s = app.Until("DebugSetting/Panel/Test_Field");
            // These are the defaults: the test toggle off, a cover time of 1.6, a channel label
            // ending in the app version, and the source label for the first source.
            Assert.Contains("Test_Field: Toggle off", s);
            Assert.Contains("CoverTime: InputField \"1.6\"", s);
            Assert.Contains("Channel: Text \":Xiaomi:1.2.0\"", s);
            Assert.Contains("changeSourceText: Text \"(T2正式源) 切换为内部测试源\"", s);
            Assert.Contains("data_store_version", Prefs(app));

            // The second typed value is not a number and must leave 2.5 in place, as the reopened
            // scene shows.
            app.Do("click DebugSetting/Panel/Test_Field", "type DebugSetting/Panel/CoverTime 2.5",
                "type DebugSetting/Panel/CoverTime abc", "click DebugSetting/Panel/changeSourceButton");
            Assert.Contains("changeSourceText: Text \"(内部测试源) 切换为T2测试源\"", app.Screen());
            // The first source switch drops data_store_version and writes the test config address
            // into the prefs.
            Assert.DoesNotContain("data_store_version", Prefs(app));
            Assert.Contains("\"config_version_url\":\"https://test.example/b2/config/version.json\"", Prefs(app));
            app.Do("click DebugSetting/Panel/changeSourceButton");
            Assert.Contains("changeSourceText: Text \"(T2测试源) 切换为T2正式源\"", app.Screen());
            app.Do("click DebugSetting/Panel/changeSourceButton");
            Assert.Contains("changeSourceText: Text \"(T2正式源) 切换为内部测试源\"", app.Screen());
            // Three presses cycle the source back to the first state, which removes
            // config_version_url entirely, including the address Data seeded.
            Assert.DoesNotContain("config_version_url", Prefs(app));

            app.Do("click DebugSetting/Panel/Close");
            // Close returns to Main, now with the FPS overlay.
            Assert.StartsWith("--- screen (Main", app.Until("[gui] FPS"));
            app.Do("click ToDebugSetting/DisplayButton", "click ToDebugSetting/SettingButton");
            s = app.Until("DebugSetting/Panel/Test_Field");
            // Reopened, the scene reads back the toggle and the valid cover time that were kept.
            Assert.Contains("Test_Field: Toggle on", s);
            Assert.Contains("CoverTime: InputField \"2.5\"", s);
        }
        Directory.Delete(data, true);
    }

    [Fact]
    public void ChannelEventOnceAVersionMainSceneEventEachStart()
    {
        // The same folder serves three starts, so the channel event's once-per-version record
        // carries over between them.
        string data = Data(_server.VersionUrl);
        using (App app = Main(data, "LinuxPlayer"))
        {
            Assert.Contains("analytics ShowMainScene", app.Output);
            Assert.Contains("analytics ChannelAnalysis {version: 1.2.0, channel: Xiaomi, platform: LinuxPlayer}", app.Output);
        }
        using (App app = Main(data, "LinuxPlayer"))
        {
            Assert.Contains("analytics ShowMainScene {version: 1.2.0, channel: Xiaomi, platform: LinuxPlayer}", app.Output);
            // On the second start with the same version, only the main-scene event fires.
            Assert.DoesNotContain("analytics ChannelAnalysis", app.Output);
        }
        using (App app = Main(data, "LinuxPlayer", "1.3.0"))
        {
            // A new version, 1.3.0, makes the channel event fire again.
            Assert.Contains("analytics ChannelAnalysis {version: 1.3.0", app.Output);
        }
        Directory.Delete(data, true);
    }

    [Fact]
    public void VersionComparisonTakesDigitsAndDotsSegmentBySegment()
    {
        // CheckNeedUpdate is private and static, so it is reached by reflection and given an
        // UpdateData directly, without the server.
        MethodInfo check = typeof(CheckUpdate).GetMethod("CheckNeedUpdate", BindingFlags.NonPublic | BindingFlags.Static);
        Func<string, string, string, bool> need = (platform, local, online) =>
        {
            // ProductVersion is the local version that the online one is compared with.
            UnityEngine.Application.ProductVersion = local;
            var data = new APIFunctionModel.UpdateData { android_version = online, ios_version = "0.1" };
            // The other platform's field gets 0.1, so only the field for the platform in use can
            // ask for an update.
            if (platform == "IPhonePlayer") { data.ios_version = online; data.android_version = "0.1"; }
            // UNITY_PLATFORM selects which field is read, and finally clears it so later tests
            // don't inherit it.
            Environment.SetEnvironmentVariable("UNITY_PLATFORM", platform);
            try { return (bool)check.Invoke(null, new object[] { data }); }
            finally { Environment.SetEnvironmentVariable("UNITY_PLATFORM", null); }
        };
        Assert.True(need("IPhonePlayer", "1.2.0", "1.2.1"));
        // Segments compare as numbers, so 10 beats 2, and the leading v is dropped.
        Assert.True(need("Android", "1.2.0", "v1.10.0"));
        // A missing segment counts below any present one: 1.2 against 1.2.1 asks for an update, as
        // does 1.2.0 against 1.2.0.1.
        Assert.True(need("Android", "1.2", "1.2.1"));
        Assert.True(need("Android", "1.2.0", "1.2.0.1"));
        // Letters are dropped on both sides, so 1.2.0-beta and V1.2.0 compare equal and no update
        // is needed.
        Assert.False(need("Android", "1.2.0-beta", "V1.2.0"));
        // The first differing segment decides: 3 over 2 outweighs 9 over 0.
        Assert.False(need("Android", "1.3", "1.2.9"));
        Assert.False(need("Android", "2.0.0", "1.9.9.9"));
    }
}
