/*
 * IOSContentPlayer follows the same PlayerInterface as the other players but hands playback to the
 * static methods of NativePlayer. PlayContentAt describes the whole play list and the book's
 * metadata as an AudioContent (stories made of clips), serializes it with JsonUtility and passes
 * it to NativePlayer together with the index to start from. State changes come back as "kind:data"
 * strings through InAppAudioPlayerReceived, which refreshes _currentContent and _isPlaying from
 * NativePlayer. SeekTo and GetCurrentPosition share a timestamp, so the requested position is
 * reported briefly after each seek.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class iOSAudioClipPlayer
{
    public void PlayAudioClip(string url, float start = 0f ,float volume =1f)
    {
        
    }
    public bool IsPlaying
    {
        get
        {
            return false;
        }
    }

    public void Pause()
    {
    }

    public void Play() {
    }

    public void Stop()
    {
    }

    public float CurTime
    {
        get
        {
            return 0f;
        }
        set
        {

        }
    }

    public string GetCurAudioUrl()
    {
        return string.Empty;
    }
}


public class IOSContentPlayer : MonoBehaviour, PlayerInterface
{
	/// <summary>
	/// Set locally by PlayContentAt, Pause, Resume and Stop, and overwritten from
	/// NativePlayer.IsContentPlaying whenever an "audio" message arrives.
	/// </summary>
	private bool _isPlaying;
	private ResourceContent _currentContent;
	private ContentPlayer.PlayMode _playMode;
	private DetailData _detailData;
	/// <summary>
	/// Rebuilt from scratch on every PlayContentAt.
	/// </summary>
	private AudioContent nativeAudioContent;


	public Action<ResourceContent> OnPlayingContentChanged { get; set; }
	private FairyGUI.GComponent _floatingButton;
	private List<ResourceContent> _playList = new List<ResourceContent>();

	public bool IsPlaying
	{
		get
		{
			return _isPlaying;
		}
	}

	public ResourceContent CurrentContent
	{
		get
		{
			return _currentContent;
		}
	}

	public List<ResourceContent> PlayList
	{
		get
		{
			return _playList;
		}
	}

	private IDisposable _playWhenReadyD;

	//音频
	[Serializable]
	class AudioContent
	{
		public string cover;
		public string autor;
		public string name;
		public string thumb;
		public string cover_local;
		public string thumb_local;
		public List<Story> stories = new List<Story>();
		[Serializable]
		public class Story
		{//一个音频由多个短录音
			public string name;
			public List<Clip> clips = new List<Clip>();
		}
		[Serializable]
		public class Clip
		{//每一段短录音是一个片段
			public string url;
			public string audioFilePath;
			public float start;
			public float end;
			public string version;
			public bool total;
		}

	}

	//对应iOS端的 AudioPlayer 方法
	class NativePlayer
	{
		public static void Play(string Url, float start) { }
		public static void Resume() { }
		public static void Pause() { }
		public static bool IsPlaying()
		{
			return false;
		}
		public static bool IsContentPlaying()
		{
			return false;
		}
		public static void Stop() { }
		public static void SetAudioContent(string content, int curIndex) { }
		public static void PlayContent(int index) { }
		public static int GetCurIndex()
		{
			return -1;
		}
		public static void SetPlayMode(int playMode) { }
		/// <summary>
		/// Native positions and durations are seconds as floats, converted to whole milliseconds
		/// here; SeekTo divides by 1000 the other way.
		/// </summary>
		public static long GetCurrentPosition()
		{
			float temp = 0;

			return (long)(temp * 1000);
		}
		public static long GetDuration()
		{
			float temp = 0;

			return (long)(temp * 1000);
		}
		public static void SeekTo(long position)
		{
			float v = (float)position / 1000;
		}
		public static void SetSendMessageObjName(string name) { }

        public static long GetCacheSize()
        {
            return 0L;
        }

        public static void ClearCache()
        {
        }
    }

	//获取下一个完整下载的内容
	private int GetNextPlayableIndex(int currentIndex, bool repeat = false)
	{
		for (int i = currentIndex + 1; i < _playList.Count; i++)
		{
			if (_playList[i].IsIntegrity())
			{

				return i;
			}
		}
		if (!repeat)
		{
			return -1;
		}
		else
		{
			for (int i = 0; i < currentIndex; i++)
			{
				if (_playList[i].IsIntegrity())
				{
					return i;
				}
			}
			return currentIndex;
		}
	}

    public DetailData BookItem
    {
        get
        {
            return _detailData;
        }
    }
    /// <summary>
    /// Stop runs before the list is replaced. A null list empties the list in place, and any other
    /// list is kept by reference.
    /// </summary>
    public void SetBook(DetailData bookItem, List<ResourceContent> contents)
    {
		_detailData = bookItem;
        _floatingButton = ContentPlayer.InitPlayFloatingButton(bookItem, _floatingButton);
        Stop();
        if (contents == null)
        {
            _playList.Clear();
            return;
        }
        _playList = contents;
    }

    public void SetFloatingButtonVisibility(bool visible)
    {
        if (_floatingButton == null)
        {
            return;
        }
        _floatingButton.visible = visible;
    }

    /// <summary>
    /// The mode is stored as well as sent, because PlayContentAt sends it again with each new
    /// content.
    /// </summary>
    public void SetPlayMode(ContentPlayer.PlayMode mode)
    {
        _playMode = mode;
        IOSContentPlayer.NativePlayer.SetPlayMode((int)mode);
    }
    /// <summary>
    /// Cancels any pending ready-subscription and notifies listeners before anything is sent to the
    /// native side. _detailData must already be set through SetBook, or reading its fields throws.
    /// </summary>
    public void PlayContentAt(int index)
    {
		Debug.Log("PlayContentAt:" + index);
		if (index < 0 || index >= _playList.Count)
		{
			return;
		}
		if (!ContentPlayer.checkBeforePlayContentAt(_playList[index]))
		{
			return;
		}
        if (_playWhenReadyD != null)
        {
            _playWhenReadyD.Dispose();
            _playWhenReadyD = null;
        }
        _currentContent = _playList[index];
		_isPlaying = true;
        if (OnPlayingContentChanged != null)
        {
            OnPlayingContentChanged(_currentContent);
        }
        nativeAudioContent = new AudioContent();
        nativeAudioContent.name = _detailData.name;
        nativeAudioContent.autor = _detailData.copyright;
        nativeAudioContent.cover = _detailData.cover;
        nativeAudioContent.thumb = _detailData.thumb;
        string cachepath = null;
        // Uses MyGLoader's cache folder when it has one, and otherwise DATA_PATH/img/Cache.
        if(MyGLoader.ImgCachePath==null)
        {
            cachepath = Path.Combine(Path.Combine(AppConfig.DATA_PATH, "img"), "Cache");
        }
        else
        {
            cachepath = MyGLoader.ImgCachePath;
        }
        if (_detailData.cover!=null)
        {
            nativeAudioContent.cover_local = Path.Combine(cachepath, MyGLoader.GetImageFileName(_detailData.cover));
        }
        if (_detailData.thumb != null)
        {
            nativeAudioContent.thumb_local = Path.Combine(cachepath, MyGLoader.GetImageFileName(_detailData.thumb));
        }
        // The whole play list is sent, not only the chosen item; index tells the native side where
        // to start. Every item needs a non-null audios list.
        _playList.ForEach(delegate (ResourceContent rc)
        {
            AudioContent.Story story = new AudioContent.Story();
            story.name = rc.Name;
            rc.audios.ForEach(delegate (ResourceContent.AudioPart audio)
            {
                AudioContent.Clip clip = new AudioContent.Clip();
                clip.start = audio.StartTime;
                clip.end = audio.EndTime;
                clip.audioFilePath = audio.AudioFilePath;
                clip.version = audio.Version;
                clip.total = audio.Total;
                clip.url = audio.Url;
                story.clips.Add(clip);
            });
            nativeAudioContent.stories.Add(story);
        });
        string jsonAudio = JsonUtility.ToJson(nativeAudioContent);
        Debug.Log("生成json:" + jsonAudio);
        // The order matters: content first, then the mode, then PlayContent.
        IOSContentPlayer.NativePlayer.SetAudioContent(jsonAudio, index);

        IOSContentPlayer.NativePlayer.SetPlayMode((int)_playMode);
        IOSContentPlayer.NativePlayer.PlayContent(index);
        bool isInAudioPlayPage = FindObjectOfType<MainGUIScript>().GetCurTopPage().GetType() == typeof(PageAudioPlayerScript);
        SetFloatingButtonVisibility(!isInAudioPlayPage);
        return;
    }
    /// <summary>
    /// Does not wait for the content to finish downloading; it stops and then plays at once.
    /// </summary>
    public void PlayContentWhenReady(int index)
    {
        if (index < 0 || index >= _playList.Count)
        {
			Debug.Log("等等下载完直接播放1");
            return;
        }
		Debug.Log("等等下载完直接播放2");
        Stop();
        PlayContentAt(index);
        return;
    }
    /// <summary>
    /// Sends the pause even when nothing is playing, unlike the Android player, which checks first.
    /// </summary>
    public void Pause()
    {   
        Debug.Log("-------------暂停----------------");
        IOSContentPlayer.NativePlayer.Pause();
        _isPlaying = false;
    }
    public void Resume()
    {

        Debug.Log("-------------恢复----------------");
        IOSContentPlayer.NativePlayer.Resume();
        _isPlaying = true;
    }
    /// <summary>
    /// Listeners get null before the fields are cleared, so a listener that reads CurrentContent
    /// still sees the old item.
    /// </summary>
    public void Stop()
    {
        if (_playWhenReadyD != null)
        {
            _playWhenReadyD.Dispose();
            _playWhenReadyD = null;
        }
        if (OnPlayingContentChanged != null)
        {
            OnPlayingContentChanged(null);
        }
        _currentContent = null;
        _isPlaying = false;
        IOSContentPlayer.NativePlayer.Stop();
        Debug.Log("-------------停止----------------");
        SetFloatingButtonVisibility(false);
    }

    public void Clear()
    {
        Stop();
        _playList.Clear();
        _detailData = null;
        OnPlayingContentChanged = null;
        IOSContentPlayer.NativePlayer.Stop();
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
    }


    /// <summary>
    /// Expects "kind:data"; a message without a colon throws on values[1]. For "audio", the index
    /// comes from NativePlayer. Data starting with "end" is accepted even with a negative index and
    /// clears the current item. For any other data the index must be in range, and _currentContent
    /// becomes that item. Out-of-range reports are logged and ignored.
    /// </summary>
    public void InAppAudioPlayerReceived(string message)
    {
        Debug.Log("界面更新需要 " + message);
        string[] values = message.Split(':');
        string data = values[1];
        switch (values[0])
        {
            case "audio":


                    int curIndex = IOSContentPlayer.NativePlayer.GetCurIndex();
                    if (_playList == null || curIndex >= _playList.Count || (curIndex < 0 && !data.StartsWith("end")))
                    {
                        Debug.Log("有误");
                        if (_playList != null)
                        {
                            Debug.Log(curIndex + "," + _playList.Count);
                        }
                        return;
                    }
                    else
                    {
                        _isPlaying = IOSContentPlayer.NativePlayer.IsContentPlaying();
                        if (data.StartsWith("end") == true)
                        {
                            _currentContent = null;
                            SetFloatingButtonVisibility(false);

                        }
                        else {
                            _currentContent=_playList[curIndex];
                        }
                             if (OnPlayingContentChanged != null)
                             {
                                 OnPlayingContentChanged(_currentContent);
                             }
                    }
                
                break;
            case "alert":
                // A no-network alert shows the tip only when the device really has no connection,
                // and it always stops playback.
                if (data.StartsWith("no_network"))
                {
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        FairyGUIUtil.NoInternetTips(2);
                    }
                    Stop();
                    _currentContent = null;
                }
                break;
            default:
                Debug.LogWarning("未处理");
                break;
        }
    }

    /// <summary>
    /// The request time and value are stored so that GetCurrentPosition can report this position
    /// until the native side catches up.
    /// </summary>
    public void SeekTo(long position)
    {
        SeekToOptionTime = Time.realtimeSinceStartup;
        SeekToValue = position;
        NativePlayer.SeekTo(position);
    }
    private float SeekToOptionTime;
    private long SeekToValue;
    /// <summary>
    /// For 0.2 s of real time after a seek, the requested position is returned instead of the
    /// native one, so readers do not see the position from before the seek.
    /// </summary>
    public long GetCurrentPosition()
    {
        if (Time.realtimeSinceStartup < SeekToOptionTime + 0.2f)
        {
            return SeekToValue;
        }
        else
        {
            return NativePlayer.GetCurrentPosition();
        }
    }

    public long GetDuration()
    {
        return NativePlayer.GetDuration();
    }

    public void SetSendMessageObjName(string name)
    {
        NativePlayer.SetSendMessageObjName(name);
    }

    public long GetCacheSize()
    {
        return NativePlayer.GetCacheSize();
    }

    /// <summary>
    /// Returns true no matter what the native clear does.
    /// </summary>
    public bool ClearCache()
    {
        NativePlayer.ClearCache();
        return true;
    }

    public void OnPlayerError(string error)
    {
    }
}
