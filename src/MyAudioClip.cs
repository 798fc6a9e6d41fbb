/*
 * A sound shipped in the streaming assets, named by its path there. The players load it by its
 * URL; its length is read from the file the first time it is asked for, before the clip plays.
 */
using System.IO;
using UnityEngine;

public class MyAudioClip
{
    private float _duration = -1f;

    public MyAudioClip(string streamingAssetPath)
    {
        StreamingAssetPath = streamingAssetPath;
    }

    public string StreamingAssetPath { get; private set; }

    public string url
    {
        get { return Path.Combine(FileUtil.GetStreamingPathForWWW(), StreamingAssetPath); }
    }

    /// <summary>
    /// Seconds; 0 when the file can't be read.
    /// </summary>
    public float Duration
    {
        get
        {
            if (_duration < 0)
            {
                WWW www = new WWW(url);
                while (!www.isDone)
                {
                    System.Threading.Thread.Sleep(1);
                }
                AudioClip clip = www.error == null ? www.GetAudioClip(false, false) : null;
                _duration = clip != null ? clip.length : 0f;
            }
            return _duration;
        }
    }
}
