/*
 * Runs the app as a person does: the built player started with its settings and a data folder of
 * its own, the player's commands written to its standard input, and the screen prints and host
 * lines read back from its output. ContentServerFixture starts a content server stand-in for a test class.
 * The helpers that several test files share are here too.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

public sealed class ContentServerFixture : IDisposable
{
    public ContentServer.Server Server { get; } = ContentServer.Server.Start(0);
    public void Dispose() { Server.Stop(); }
}

public sealed class App : IDisposable
{
    readonly Process _process;
    readonly StringBuilder _out = new StringBuilder(), _log = new StringBuilder();
    readonly bool _ownData;

    public string DataPath { get; }

    /// <summary>
    /// Starts the app against a server; settings are the player's and the app's (e.g.
    /// ("UNITY_PLATFORM", "Android")). A data folder given is kept, so a second run can follow.
    /// </summary>
    public App(ContentServer.Server server, string dataPath = null, params (string name, string value)[] settings)
    {
        _ownData = dataPath == null;
        DataPath = dataPath ?? NewDataPath();
        Directory.CreateDirectory(DataPath);
        var psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8,
            WorkingDirectory = DataPath,
        };
        psi.ArgumentList.Add("exec");
        psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Reader.dll"));
        psi.Environment["UNITY_DATA_PATH"] = DataPath;
        if (server != null) psi.Environment["READER_CONFIG_URL"] = server.VersionUrl;
        // The desktop unless a test says otherwise, whatever this process's environment holds.
        psi.Environment["UNITY_PLATFORM"] = "LinuxPlayer";
        foreach (var (name, value) in settings) psi.Environment[name] = value;
        _process = Process.Start(psi);
        _process.OutputDataReceived += (s, e) => { if (e.Data != null && !e.Data.StartsWith("> ")) lock (_out) _out.AppendLine(e.Data); };
        _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_log) _log.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
    }

    public static string NewDataPath() { return Path.Combine(Path.GetTempPath(), "reader-test-" + Guid.NewGuid().ToString("N")); }

    /// <summary>The server stand-in's data folder.</summary>
    public static readonly string ServerData = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Server/data"));

    /// <summary>A copy of the server stand-in's data, for a test that changes it.</summary>
    public static string CopyData()
    {
        string to = NewDataPath() + "-server";
        foreach (string f in Directory.GetFiles(ServerData, "*", SearchOption.AllDirectories))
        {
            string dest = Path.Combine(to, Path.GetRelativePath(ServerData, f));
            Directory.CreateDirectory(Path.GetDirectoryName(dest));
            File.Copy(f, dest);
        }
        return to;
    }

    /// <summary>Runs the test against a server stand-in of its own, over a copy of the server's data that the test may change.</summary>
    public static void OnCopiedData(Action<ContentServer.Server, string> test)
    {
        string files = CopyData();
        var server = ContentServer.Server.Start(0, files);
        try { test(server, files); }
        finally { server.Stop(); Directory.Delete(files, true); }
    }

    /// <summary>Starts the app (a first launch waits out the intro video) and opens the store.</summary>
    public static App Store(ContentServer.Server server, string data = null, params (string, string)[] settings)
    {
        bool first = data == null || !File.Exists(Path.Combine(data, "PlayerPrefs.json"));
        var app = new App(server, data, settings);
        app.Until(first ? "video Page_Video: end intro" : "Page_Index component", 20);
        app.Do("wait 1", "click Page_Index/nav_bar/btn2");
        app.Until("ListItem2 component", 20);
        return app;
    }

    /// <summary>All that the player wrote but its echoes of the commands: host lines and screen prints.</summary>
    public string Output { get { lock (_out) return _out.ToString(); } }
    /// <summary>The app's log (Debug.Log and the like).</summary>
    public string Log { get { lock (_log) return _log.ToString(); } }

    public void Do(params string[] commands)
    {
        foreach (string c in commands) _process.StandardInput.WriteLine(c);
        _process.StandardInput.Flush();
    }

    /// <summary>Prints the screen and returns that print.</summary>
    public string Screen()
    {
        int before = Count("--- screen (");
        Do("print");
        string screen = null;
        WaitFor(() => (screen = Block(before)) != null, 60, "the screen print");
        return screen;
    }

    /// <summary>Lets the app run until the screen or the host shows the text (or the seconds pass), then prints the screen.</summary>
    public string Until(string text, double seconds = 20)
    {
        Do("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + text);
        string screen = Screen();
        Assert.True(screen.Contains(text) || Output.Contains(text), "'" + text + "' did not show within " + seconds + " s.\n" + screen + "\nLOG:\n" + Tail(Log));
        return screen;
    }

    /// <summary>Lets the app run for the seconds given, then prints the screen.</summary>
    public string After(double seconds)
    {
        Do("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
        return Screen();
    }

    int Count(string marker)
    {
        string o = Output;
        int n = 0;
        for (int i = o.IndexOf(marker); i >= 0; i = o.IndexOf(marker, i + 1)) n++;
        return n;
    }

    string Block(int index)
    {
        string o = Output;
        int start = -1;
        for (int i = 0, at = 0; i <= index; i++, at = start + 1)
        {
            start = o.IndexOf("--- screen (", at);
            if (start < 0) return null;
        }
        int end = o.IndexOf("\n---", start + 1);
        return end < 0 ? null : o.Substring(start, end - start);
    }

    void WaitFor(Func<bool> condition, double seconds, string what)
    {
        var clock = Stopwatch.StartNew();
        while (!condition())
        {
            if (_process.HasExited && !condition()) throw new Exception("the app ended before " + what + ".\nOUTPUT:\n" + Tail(Output) + "\nLOG:\n" + Tail(Log));
            if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("no " + what + " within " + seconds + " s.\nOUTPUT:\n" + Tail(Output) + "\nLOG:\n" + Tail(Log));
            Thread.Sleep(20);
        }
    }

    /// <summary>Waits until the app's log shows the text.</summary>
    public void LogShows(string text, double seconds = 30)
    {
        for (var end = DateTime.Now.AddSeconds(seconds); !Log.Contains(text); Thread.Sleep(100))
            Assert.True(DateTime.Now < end, "'" + text + "' is not in the log:\n" + Tail(Log));
    }

    public static string Tail(string s) { return s.Length > 6000 ? s.Substring(s.Length - 6000) : s; }

    /// <summary>True once the app's process has ended, waiting up to the seconds given.</summary>
    public bool Exited(double seconds) { return _process.WaitForExit((int)(seconds * 1000)); }

    /// <summary>Waits until every web picture on the screen is loaded (shows its size), and returns that screen.</summary>
    public string Pictures()
    {
        for (int i = 0; ; i++)
        {
            string s = After(0.5);
            int shown = Regex.Matches(s, @"loader url=http\S+ \[\d+x\d+\]").Count;
            if (shown > 0 && shown == Regex.Matches(s, "loader url=http").Count) return s;
            Assert.True(i < 40, "the pictures did not load:\n" + s);
        }
    }

    /// <summary>Holds the app still for the seconds given, as a busy phone does: no frame runs meanwhile.</summary>
    public void Freeze(double seconds)
    {
        Process.Start("kill", new[] { "-STOP", _process.Id.ToString() }).WaitForExit();
        Thread.Sleep(TimeSpan.FromSeconds(seconds));
        Process.Start("kill", new[] { "-CONT", _process.Id.ToString() }).WaitForExit();
    }

    /// <summary>Quits through the player's command and waits for the process to end.</summary>
    public void Quit()
    {
        if (_process.HasExited) return;
        Do("quit");
        if (!_process.WaitForExit(20000)) _process.Kill(true);
        _process.WaitForExit();
    }

    public void Dispose()
    {
        try { Quit(); } catch (Exception) { if (!_process.HasExited) _process.Kill(true); }
        if (_ownData) try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}
