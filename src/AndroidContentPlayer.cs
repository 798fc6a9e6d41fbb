/*
 * Plays book audio on Android by handing every transport call (play, pause, resume, stop, seek,
 * position, duration, cache) to a Java audio player object that Awake creates and starts as a
 * service. SetBook copies the ResourceContent list into the serializable PlayContentPOJO shape and
 * sends it to that object as JSON. The Java side refers back to entries by their index in that
 * list, reporting through OnPlayingIndexChanged and OnPlayerError, which update _currentContent,
 * _isPlaying and the floating button. Awake must have run on Android before any method that uses
 * _player.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AndroidContentPlayer : MonoBehaviour, PlayerInterface
{
    /// <summary>
    /// Set by PlayContentAt and by OnPlayingIndexChanged; Pause and Resume leave it unchanged, so
    /// it follows the last index report rather than the pause state.
    /// </summary>
    private bool _isPlaying;
    public Action<ResourceContent> OnPlayingContentChanged
    {
        get;
        set;
    }
    public bool IsPlaying
    {
        get
        {
            return _isPlaying;
        }
    }

    public DetailData _detailData;
    private List<ResourceContent> _playList = new List<ResourceContent>();
    private ResourceContent _currentContent;
    /// <summary>
    /// The field names of these nested classes become the JSON keys that SetBook sends, so renaming
    /// a field changes the JSON the Java player receives.
    /// </summary>
    [Serializable]
    public class PlayContentPOJO
    {
        [Serializable]
        public class ResourceContent
        {
            [Serializable]
            public class AudioPart
            {
                public string url;
                public string audioFilePath;
                public string version;
                public float start;
                public float end;
                public bool total;
            }
            public string bookId;
            public string name;
            public float duration;
            public List<AudioPart> audios;
        }
        public string cover;
        public string author;
        public List<ResourceContent> list;
    }
    public DetailData BookItem
    {
        get
        {
            return _detailData;
        }
    }

    public List<ResourceContent> PlayList
    {
        get
        {
            return _playList;
        }
    }
    public ResourceContent CurrentContent
    {
        get
        {
            return _currentContent;
        }
    }

    private IDisposable _playWhenReadyD;

    private AndroidJavaObject _player;
    public void Awake()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (_player == null)
            {
                // The current Unity activity is passed to the Java constructor, so the player
                // object is bound to that activity.
                AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
                _player = new AndroidJavaObject("cn.talnonex.audio.AudioPlayer", activity);
                _player.Call("startService");
            }
              
        }
     }


    /// <summary>
    /// Receives the index as a string and parses it with int.Parse, which throws on text that is
    /// not a number. Any index outside the play list means nothing is playing. For example, "-1"
    /// clears _currentContent and hides the button, while "-2" keeps _currentContent and only marks
    /// playback as stopped.
    /// </summary>
    public void OnPlayingIndexChanged(string newIndex)
    {
        Debug.Log("OnPlayingIndexChanged:" + newIndex);
        int index = int.Parse(newIndex);
        if (index < 0 || index >= _playList.Count)
        {
            if (index != -2)
            {
                _currentContent = null;
            }
            Debug.Log("OnPlayingIndexChanged :" + index);
            _isPlaying = false;
            if (OnPlayingContentChanged != null)
            {
                OnPlayingContentChanged(_currentContent);
            }
            SetFloatingButtonVisibility(false);
            return;
        }
        _currentContent = _playList[index];
        _isPlaying = true;
        if (OnPlayingContentChanged != null)
        {
            OnPlayingContentChanged(_currentContent);
        }
        // Needs a MainGUIScript in the scene; the floating button is hidden while the audio player
        // page is on top and shown on every other page.
        bool isInAudioPlayPage = FindObjectOfType<MainGUIScript>().GetCurTopPage().GetType() == typeof(PageAudioPlayerScript);
        SetFloatingButtonVisibility(!isInAudioPlayPage);
        return;
    }

    private FairyGUI.GComponent _floatingButton;
    /// <summary>
    /// Stop runs before the list is replaced, so no playback continues over the old list. A null
    /// list empties the current list in place. A non-null list is kept by reference, so later edits
    /// to it show in PlayList but reach the Java side only on the next SetBook.
    /// </summary>
    public void SetBook(DetailData bookItem, List<ResourceContent> list)
    {
        Debug.Log("audio player set book");
        _detailData = bookItem;
        _floatingButton = ContentPlayer.InitPlayFloatingButton(bookItem, _floatingButton);
        Stop();
        if (list == null)
        {
            _playList.Clear();
            
        }
        else
        {
            _playList = list;
        }
        PlayContentPOJO convertBook = new PlayContentPOJO();
        List<PlayContentPOJO.ResourceContent> convertList = new List<PlayContentPOJO.ResourceContent>();
        foreach (ResourceContent rc in _playList)
        {
            PlayContentPOJO.ResourceContent convertRc = new PlayContentPOJO.ResourceContent();
            convertRc.bookId = rc.BookId;
            convertRc.name = rc.Name;
            convertRc.duration = rc.Duration;
            var convertAudios = new List<PlayContentPOJO.ResourceContent.AudioPart>();
            // Each ResourceContent must have a non-null audios list, or this loop throws.
            foreach (ResourceContent.AudioPart audio in rc.audios)
            {
                PlayContentPOJO.ResourceContent.AudioPart convertAudio = new PlayContentPOJO.ResourceContent.AudioPart();
                convertAudio.audioFilePath = audio.AudioFilePath;
                convertAudio.version = audio.Version;
                convertAudio.start = audio.StartTime;
                convertAudio.end = audio.EndTime;
                convertAudio.total = audio.Total;
                convertAudio.url = audio.Url;
                convertAudios.Add(convertAudio);
            }
            convertRc.audios = convertAudios;
            convertList.Add(convertRc);
        }
        convertBook.list = convertList;
        convertBook.author = bookItem.copyright;
        // The cover is sent as a path inside DATA_PATH/img/Cache, named by
        // MyGLoader.GetImageFileName, instead of the remote cover address.
        string cachepath = Path.Combine(Path.Combine(AppConfig.DATA_PATH, "img"), "Cache");
        convertBook.cover = Path.Combine(cachepath, MyGLoader.GetImageFileName(bookItem.cover));
        Debug.Log(convertBook.cover);
        _player.Call("setPlayList", JsonUtility.ToJson(convertBook));
    }

    public void SetFloatingButtonVisibility(bool visible)
    {
        if(_floatingButton == null)
        {
            return;
        }
        _floatingButton.visible = visible;
    }

    /// <summary>
    /// The enum is sent as its int value (Order 0, RepeatAll 1, RepeatOne 2), so reordering
    /// PlayMode changes what the Java side receives.
    /// </summary>
    public void SetPlayMode(ContentPlayer.PlayMode mode)
    {
        _player.Call("setPlayMode", (int)mode);
    }
    /// <summary>
    /// Sets _currentContent and _isPlaying right away. Listeners are told through
    /// OnPlayingContentChanged only when the Java side reports the index back.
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
        Stop();
        _currentContent = _playList[index];
        _player.Call("play", index);
        _isPlaying = true;
    }

    /// <summary>
    /// Checks the bounds and then plays at once; it does not wait for the content to be ready.
    /// </summary>
    public void PlayContentWhenReady(int index)
    {
        if (index < 0 || index >= _playList.Count)
        {
            return;
        }
        PlayContentAt(index);
    }
    /// <summary>
    /// Asks the Java player whether it is playing, so a pause while already paused sends nothing.
    /// </summary>
    public void Pause()
    {
        if (!_player.Call<bool>("isPlaying"))
        {
            return;
        }
        Debug.Log("-------------暂停----------------");
        _player.Call("pause");
    }
    public void Resume()
    {
        Debug.Log("-------------恢复----------------");
        _player.Call("resume");
    }

    /// <summary>
    /// _currentContent and _isPlaying are left as they are; they change when the Java side reports
    /// an index through OnPlayingIndexChanged.
    /// </summary>
    public void Stop()
    {
        Debug.Log("-------------停止----------------");
        if(_playWhenReadyD != null)
        {
            _playWhenReadyD.Dispose();
            _playWhenReadyD = null;
        }
		_player.Call("stop");
        SetFloatingButtonVisibility(false);
    }
    /// <summary>
    /// Drops the listeners as well, so any owner must set OnPlayingContentChanged again after
    /// Clear.
    /// </summary>
    public void Clear()
    {
        Stop();
        _playList.Clear();
        _detailData = null;
        OnPlayingContentChanged = null;
    }

    private void OnDestroy()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            Stop();
        }
    }

	public long GetCurrentPosition(){
		return _player.Call<long>("getCurrentPosition");
	}

	public long GetDuration(){
		return _player.Call<long>("getDuration");
	}

	public void SeekTo(long position){	
		_player.Call("seekTo",position);
	}

    private void OnApplicationQuit() {
        if (Application.platform == RuntimePlatform.Android)
        {
            Clear();
        }
    }

    public long GetCacheSize()
    {
        return _player.Call<long>("getCacheSize");
    }

    public bool ClearCache()
    {
        return _player.Call<bool>("clearCache");
    }

    /// <summary>
    /// The error text is not used. A no-network tip appears only when the device has no connection,
    /// and playback is stopped in either case.
    /// </summary>
    public void OnPlayerError(string error)
    {
        
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            FairyGUIUtil.NoInternetTips(2);
        }
        Stop();
    }
}
