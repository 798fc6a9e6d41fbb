/*
 * Downloads one URL to a file with blocking HttpWebRequest calls. A partly written file is resumed
 * with a Range request when the server's length equals a length given by the caller, and is
 * started over otherwise. Work runs the whole transfer on the calling thread, reports progress
 * through OnStateChanged and returns a Work code; Stop sets a flag that Work checks between reads.
 * With total set, data goes to a .downloading file that is renamed to the target only after the
 * full body is read.
 */
using UnityEngine;
using System.IO;
using System.Net;
using System;

/// <summary>
/// Finished, Failed and Paused are the task results used by download units, while Work returns the
/// separate Work codes; the values overlap (1 is Finished in one set and WorkFailed in the other),
/// so the two sets must not be mixed.
/// </summary>
public class DownloadWorker
{

    /// <summary>
    /// Bytes per read; Stop is noticed between reads.
    /// </summary>
    const int READ_SIZE = 1024;

    /// <summary>
    /// 完成下载了
    /// </summary>
    public const int Finished = 1;
    /// <summary>
    /// 下载失败了
    /// </summary>
    public const int Failed = 0;
    /// <summary>
    /// 下载暂停了
    /// </summary>
    public const int Paused = -1;

    /// <summary>
    /// Work的返回值：下载完成
    /// </summary>
    public const int WorkFinished = 0;
    /// <summary>
    /// Work的返回值：下载出错
    /// </summary>
    public const int WorkFailed = 1;
    /// <summary>
    /// Work的返回值：下载中断
    /// </summary>
    public const int WorkPaused = 2;

    /// <summary>
    /// State codes passed to OnStateChanged: 0 fresh download, 1 resumed with a Range request, 2
    /// partial file discarded and restarted.
    /// </summary>
    const int STATE_ZERO = 0;
    const int STATE_BREAKPOINT = 1;
    const int STATE_VALIDITY_ERROR = 2;//文件验证状态不通过


    private string _desFilePath { get; set; }
    private string _desFilePathTemp;  //desFilePath + ".downloading" 用于记录当前下载的文件

    private string _url { get; set; }

    /// <summary>
    /// 上次记录的内容长度
    /// </summary>
    private long _lastContentLength { get; set; }

    private bool _stopFlag;

    private int _state;

    /// <summary>
    /// total为true时，该路下载了完整的文件(包含断点续传)
    /// </summary>
    private bool _total;

    /// <param name="url">请求的资源的路径</param>
    /// <param name="desFilePath">写入本地的路径</param>
    /// <param name="lastContentLength">上一次下载的资源文件的立体(表示已经下载的文件)</param>
    public DownloadWorker(string url, string desFilePath, bool total = false, long lastContentLength = -99)
    {
        this._url = url;
        this._total = total;
        this._desFilePath = desFilePath;
        this._desFilePathTemp = desFilePath + ".downloading";
        // The default -99 never equals a real ContentLength (-1 or more), so unless the caller
        // gives a length, a partial file is never resumed.
        this._lastContentLength = lastContentLength;
    }

    public int Work()
    {
        // Because the flag is cleared here, a Stop issued before Work starts has no effect.
        _stopFlag = false;

        long start = 0;

        if (_stopFlag)
        {
            UnityEngine.Debug.Log("中断下载");
            return DownloadWorker.WorkPaused;
        }

        FileStream fs = null;
        Stream stream = null;
        // With total the partial data is in the temp file; otherwise the target file itself is
        // appended to.
        string path = _total ? _desFilePathTemp : _desFilePath;
        if (File.Exists(path))
        {
            fs = File.OpenWrite(path);
            start = fs.Length; // 上一次的资源文件的长度
            // Seeking from position 0 by the file length puts the write position at the end, after
            // the bytes already on disk.
            fs.Seek(start, SeekOrigin.Current);
        }
        else
        { //第一次下载
            fs = new FileStream(path, FileMode.Create);
            start = 0;
        }

        if (_stopFlag)
        {
            UnityEngine.Debug.Log("中断下载");
            fs.Close();
            return DownloadWorker.WorkPaused;
        }
        try
        {

            HttpWebRequest req = null;
            long totalLength = -1; // 当前网络上这个资源文件的总字节数   
            req = (HttpWebRequest)WebRequest.Create(_url);
            req.Timeout = 2500;
            // This first response is used only to learn the full size, which is -1 when the server
            // gives no length.
            totalLength = req.GetResponse().ContentLength;
            if (start == 0)
            {
                this._state = STATE_ZERO;
            }
            else if (totalLength == this._lastContentLength)
            {  // 如果当前请求的文件的大小跟上一次的大小是一样的，那么这次请求就是增量
                // A matching length means the partial file is still current, so a new request asks
                // for the bytes from the current length onward; with 4096 bytes on disk the
                // download resumes at byte 4096.
                req.GetResponse().Close();
                //需要重新获取请求
                req = (HttpWebRequest)WebRequest.Create(_url);
                req.Timeout = 2500;
                req.AddRange(start);
                this._state = STATE_BREAKPOINT;
            }
            else
            {
                // A different length means the resource changed, so the partial file is dropped
                // and the body is fetched from zero.
                fs.Close();
                File.Delete(path); // 文件验证状态不通过
                fs = new FileStream(path, FileMode.Create);
                start = 0;
                this._state = STATE_VALIDITY_ERROR;
            }

            if (OnStateChanged != null)
            {
                // Reports the starting fraction, bytes on disk over total length: 0 for a fresh
                // download, and 0 throughout while the server gives no length.
                OnStateChanged(_state, totalLength, totalLength > 0 ? start * 1.0f / totalLength : 0);
            }

            if (_stopFlag)
            {
                req.GetResponse().Close();
                //断点下载
                Debug.Log("中断下载");
                fs.Close();
                return DownloadWorker.WorkPaused;
            }

            if (_state == STATE_BREAKPOINT && ((HttpWebResponse)req.GetResponse()).StatusCode != HttpStatusCode.PartialContent)
            {
                // The server ignored the Range header and sends the whole body, so it replaces the
                // partial data instead of following it.
                fs.SetLength(0);
                start = 0;
            }

            stream = req.GetResponse().GetResponseStream();
            //记录读取的文件的长度
            long readLength = start;

            byte[] buffer = new byte[READ_SIZE];
            int size = 0;
            size = stream.Read(buffer, 0, READ_SIZE);

            while (size > 0)
            {

                // Stop is checked before each chunk is written, so a stopped download keeps what
                // is already on disk for a later attempt.
                if (_stopFlag)
                {
                    fs.Close();
                    stream.Close();
                    Debug.Log("中断下载");
                    return DownloadWorker.WorkPaused;
                }

                fs.Write(buffer, 0, size);
                readLength += size;

                if (OnStateChanged != null)
                {
                    OnStateChanged(_state, totalLength, totalLength > 0 ? readLength * 1.0f / totalLength : 0);
                }
                size = stream.Read(buffer, 0, READ_SIZE);
            }

            fs.Close();
            stream.Close();

            // The rename happens only after the stream ends; if the target already exists
            // File.Move throws and the catch returns WorkFailed.
            if (_total)
                File.Move(_desFilePathTemp, _desFilePath); //下载并验证成功，移动文件到最终文件

            return DownloadWorker.WorkFinished;
        }
        catch (Exception e)
        {
            // Any exception, such as a timeout after 2500 ms or an HTTP error, returns WorkFailed
            // and leaves the partial file in place.
            Debug.Log(_url);
            Debug.LogWarning("下载出错：" + e);
            fs.Close();
            if (stream != null)
                stream.Close();
            return DownloadWorker.WorkFailed;
        }
    }

    /// <summary>
    /// 下载状态发生改变
    /// </summary>
    public Action<int, long, float> OnStateChanged;

    /// <summary>
    /// Only sets the flag; Work returns WorkPaused at its next check.
    /// </summary>
    public void Stop()
    {
        Debug.Log("停止");
        this._stopFlag = true;
    }
}
