/*
 * Common contract for a content player bound to one book. SetBook hands it the book data and
 * content list and starts loading. Playback is then driven by index, pause, resume, stop and seek.
 * Subscribers learn of content switches through OnPlayingContentChanged. Cache size and cache
 * clearing are offered alongside.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// 播放器的通用接口
public interface PlayerInterface
{
    ResourceContent CurrentContent { get;  }
    Action<ResourceContent> OnPlayingContentChanged { get; set; }

    bool IsPlaying { get;  }
    DetailData BookItem { get; }
    List<ResourceContent> PlayList { get;  }

    /// <summary>
    /// 设置书籍，并开始加载
    /// </summary>
    void SetBook(DetailData bookItem,List<ResourceContent> contents);

    /// <summary>
    /// 设置浮动按钮是否显示
    /// </summary>
    void SetFloatingButtonVisibility(bool visible);

    /// <summary>
    /// 设置播放模式
    /// </summary>
    void SetPlayMode(ContentPlayer.PlayMode mode);

	void PlayContentAt(int index);

    void Pause();

    void Resume();

    void Stop();


    /// <summary>
    /// 一切加载成功后才播放
    /// </summary>
    void PlayContentWhenReady(int index);

    /// <summary>
    /// 清空播放器，下载器，文件列表
    /// </summary>
    void Clear();


    // 缓存相关
    long GetCacheSize();

    bool ClearCache();


    long GetCurrentPosition();

    long GetDuration();

    void SeekTo(long position);



    // 错误处理
    void OnPlayerError(string error);
}
