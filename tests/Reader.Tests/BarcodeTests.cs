/*
 * Barcode scanning: the desktop scanner page reads the picture held up to the webcam (barcodes that
 * the tests draw with ZXing.Net), the back button closes the camera, the Android page hands over
 * to the native scanner and takes its messages; and ZXingParser's checks.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BarcodeScanner.Parser;
using Microsoft.Data.Sqlite;
using StbImageWriteSharp;
using UnityEngine;
using Xunit;
using ZXing;

/// <summary>
/// Every test here uses the one server from ContentServerFixture, so all of them read the same
/// served catalogue.
/// </summary>
public class BarcodeTests : IClassFixture<ContentServerFixture>
{
    readonly ContentServer.Server _server;
    public BarcodeTests(ContentServerFixture f) { _server = f.Server; }

    /// <summary>A PNG of the code drawn by ZXing.Net's writer, in the app's data folder.</summary>
    static string Picture(App app, BarcodeFormat format, string text)
    {
        // Write returns raw pixels, not an image file, so they are encoded to PNG below. Every
        // pixel of a drawn code is black or white, so reading the buffer as RGBA gives the right
        // picture whichever order the writer keeps red and blue in.
        var writer = new BarcodeWriterPixelData { Format = format, Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 200, Margin = 20 } };
        var pixels = writer.Write(text);
        // The file is named after the encoded text, so a second picture of the same text would
        // overwrite the first.
        string file = Path.Combine(app.DataPath, text + ".png");
        // The using block closes the stream, so the PNG is complete before its path is passed to
        // the app's camera command.
        using (var s = File.Create(file))
            new ImageWriter().WritePng(pixels.Pixels, pixels.Width, pixels.Height, ColorComponents.RedGreenBlueAlpha, s);
        return file;
    }

    /// <summary>
    /// The settings pairs go straight to App; UNITY_PLATFORM, for example, decides which scanner
    /// page the scan button opens. The caller must dispose the returned App.
    /// </summary>
    static App OpenScanner(ContentServer.Server server, params (string, string)[] settings)
    {
        var app = new App(server, null, settings);
        // The scan button is clicked only once the intro video has ended; the number is Until's
        // time limit.
        app.Until("video Page_Video: end intro", 15);
        app.Do("wait 1", "click Page_Index/action_bar/btn_scan");
        return app;
    }

    [Fact]
    public void ListedBarcodeAddsTheBookToTheShelf()
    {
        using (var app = OpenScanner(_server))
        {
            app.Until("webcam on", 20);
            // 9787530700037 is a code the catalogue lists, so the page adds the book 春天的种子 to the
            // shelf.
            app.Do("camera " + Picture(app, BarcodeFormat.EAN_13, "9787530700037"));
            app.Until("已加入书架：春天的种子", 20);
            // After the back button the webcam must be logged off. The home screen must then be
            // Page_Index in Main, Portrait, with no RawImage left on it.
            app.Do("wait 0.5", "click Page_Scanner/btn_back");
            app.Until("webcam off", 10);
            string home = app.Until("title text \"春天的种子\"", 20);
            Assert.StartsWith("--- screen (Main, Portrait)\nPage_Index", home.Replace("\r", ""));
            Assert.DoesNotContain("RawImage", home);
        }
    }

    [Fact]
    public void UnlistedAndQrCodesAreRefusedAndScanningRestartsAfterASecond()
    {
        using (var app = OpenScanner(_server))
        {
            app.Until("webcam on", 20);
            // A QR code is refused even though it carries a listed number: the page asks for a
            // book barcode and adds nothing.
            app.Do("camera " + Picture(app, BarcodeFormat.QR_CODE, "9787530700037"));
            app.Until("请扫描书本条形码", 20);
            // This EAN-13 is well formed but not in the catalogue, so the not-listed message
            // shows.
            app.Do("camera " + Picture(app, BarcodeFormat.EAN_13, "9787530700099"));
            app.Until("该书尚未收录", 20);
            // Each result stops the scan for a second: in 3 s a few more results (the decode
            // interval alone would allow 15).
            int before = Regex.Matches(app.Output, "vibrate").Count;
            app.After(3);
            int results = Regex.Matches(app.Output, "vibrate").Count - before;
            // The lower bound of 1 shows that scanning did start again after the pause.
            Assert.InRange(results, 1, 5);
            // Neither picture added a book. This is checked in both the log and the screen.
            Assert.DoesNotContain("已加入书架", app.Output + app.Screen());
        }
    }

    [Fact]
    public void AndroidHandsOverToTheNativeScannerAndTakesItsMessages()
    {
        // With the platform set to Android, the scan button hands over to the native scanner
        // plugin instead of opening the webcam page.
        using (var app = OpenScanner(_server, ("UNITY_PLATFORM", "Android")))
        {
            app.Until("Scanner.startScanner", 20);
            // The plugin is told which object to send its messages to. The send commands below
            // target that same name.
            Assert.Contains("Scanner.setSendMessageObjName(com.unity3d.player.UnityPlayer.currentActivity, \"Page_Scanner_Native\")", app.Output);
            Assert.Contains("\"barcode\":\"9787530700044\"", app.Output);
            // Captures the second, quoted argument of setDBPath. [^,]+ skips the first argument up
            // to the comma.
            string db = Regex.Match(app.Output, "Scanner.setDBPath\\([^,]+, \"([^\"]+)\"\\)").Groups[1].Value;
            // The native side must get MyDataStore.db in the app's data folder. This test writes
            // to that file directly below.
            Assert.Equal(Path.Combine(app.DataPath, "MyDataStore.db"), db);

            // Acts as the native scanner reporting a code: "code:" followed by the number makes
            // the app add that book and return home.
            app.Do("send Page_Scanner_Native InAppReceived code:9787530700044");
            app.Until("已加入书架：夏夜萤火虫", 10);
            app.Until("title text \"夏夜萤火虫\"", 10);

            // The native scanner adds a book to the database itself, then tells the app to update.
            app.Do("wait 1", "click Page_Index/action_bar/btn_scan");
            app.Until("Page_Scanner_Native component", 10);
            // Inserts the shelf row directly into the database. bookID 5 then appears on the home
            // page as 秋叶飘飘, and time is a Windows file time written as a string.
            using (var c = new SqliteConnection("Data Source=" + db))
            {
                c.Open();
                var cmd = c.CreateCommand();
                cmd.CommandText = "INSERT INTO BookShelf (bookID, type, time) VALUES ($id, $type, $t)";
                cmd.Parameters.AddWithValue("$id", "5");
                cmd.Parameters.AddWithValue("$type", 0);
                cmd.Parameters.AddWithValue("$t", DateTime.Now.ToFileTime().ToString());
                cmd.ExecuteNonQuery();
            }
            // Microsoft.Data.Sqlite pools connections, so disposing does not close the file.
            // Clearing the pools closes it before the app reads the database.
            SqliteConnection.ClearAllPools();
            // "update" makes the app reload the shelf and leave the native page. The home screen
            // must show the inserted book and no Page_Native component.
            app.Do("send Page_Scanner_Native InAppReceived update");
            string home = app.Until("title text \"秋叶飘飘\"", 10);
            Assert.DoesNotContain("Page_Scanner_Native", home);

            app.Do("wait 1", "click Page_Index/action_bar/btn_scan");
            app.Until("Page_Scanner_Native component", 10);
            // "back" closes the native page with nothing added; after one second it is gone from
            // the screen.
            app.Do("send Page_Scanner_Native InAppReceived back");
            Assert.DoesNotContain("Page_Scanner_Native", app.After(1));
        }
    }

    [Fact]
    public void ParserAnswersNullForAnEmptyOrMisfittingFrameOrOneWithoutACode()
    {
        var parser = new ZXingParser();
        // Decode answers null in four cases: null pixels, a 0x0 frame, an array whose length does
        // not match width times height (16 against 4x5=20), and a plain grey 640x480 frame that
        // holds no code.
        Assert.Null(parser.Decode(null, 4, 4));
        Assert.Null(parser.Decode(new Color32[0], 0, 0));
        Assert.Null(parser.Decode(new Color32[16], 4, 5));
        var grey = new Color32[640 * 480];
        Array.Fill(grey, new Color32(128, 128, 128, 255));
        Assert.Null(parser.Decode(grey, 640, 480));
    }
}
