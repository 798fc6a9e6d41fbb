/*
 * Plays narration on iOS through one iOSAudioClipPlayer created in Start, either a single clip or
 * a TargetAction's list of segments run by a coroutine. Each segment plays from its Start and is
 * paused once End minus Start seconds of unpaused real time have passed; when the next segment
 * uses the file already loaded, the player seeks instead of reloading. _runningAction marks the
 * list in progress so repeated requests for the same content are ignored, and _pauseFlag keeps the
 * wait loops alive while paused.
 */
using BookReader;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// 音频播放控制器
/// </summary>
public class iOSAudioPlayerController : MonoBehaviour, AudioPlayerController
{
    // 全局只有一个AudioPlayerController，所以to->此时此刻只有一段讲解音频在播放。如果需要同时播放多段，此处的设计需要进行扩充
    private iOSAudioClipPlayer _audioPlayer;

    /// <summary>
    /// Handle to the running PlayList coroutine, kept so a new request can stop just that
    /// coroutine.
    /// </summary>
    private IEnumerator audioTask;

    /// <summary>
    /// Set when a list starts and cleared when it ends, on StopPlay or on a single clip;
    /// PlayAudioList compares its Content to skip duplicate requests.
    /// </summary>
    private TargetAction _runningAction;

    /// <summary>
    /// The last segment played; a same-file segment with different bounds forces a seek even when
    /// the position is inside it.
    /// </summary>
    private TargetAction.ActionDetail _currentDetail;

    /// <summary>
    /// True from a Pause that found audio playing until Resume or a new playback request; while
    /// true the wait loops keep waiting although IsPlaying is false.
    /// </summary>
    private bool _pauseFlag;

    #region Unity

    private void Start()
    {
        _audioPlayer = new iOSAudioClipPlayer();
    }

    #endregion Unity

    #region Method

    public void Pause()
    {
        // Pausing when nothing plays leaves the flag unset, so a later Resume does nothing.
        if (!_audioPlayer.IsPlaying)
        {
            return;
        }
        Debug.Log("-------------暂停----------------");

        _pauseFlag = true;
        _audioPlayer.Pause();
    }

    public void Resume()
    {
        if (!_pauseFlag)
        {
            return;
        }
        Debug.Log("-------------恢复----------------");

        // 已暂停时可使用恢复，
        _audioPlayer.Play();

        _pauseFlag = false;
    }

    /// <summary>
    /// Both the player and the list coroutine stop, and _runningAction is cleared so the same
    /// content can be requested again.
    /// </summary>
    public void StopPlay()
    {
        // 停止当前正在播放的
        _audioPlayer.Stop();
        // 停止协程，协程会在目标ta选中时重启
        StopAllCoroutines();

        _runningAction = null;
    }

    // 播放单个语音
    public void PlayAudioClip(MyAudioClip clip)
    {
        if (clip == null)
        {
            return;
        }

        _pauseFlag = false;

        // A single clip replaces any running list: its coroutine is stopped and its marker cleared
        // before the clip starts.
        if (audioTask != null)
        {
            StopCoroutine(audioTask);
        }
        _runningAction = null;

        _audioPlayer.Stop();
        _audioPlayer.PlayAudioClip(clip.url);
    }

    // 播放书页语音队列
    public void PlayAudioList(string path, TargetAction action, bool local = false)
    {
        // The flag is cleared before the null check, so even a null action ends a paused state.
        _pauseFlag = false;

        if (action == null)
        {
            return;
        }

        // ta项目中有可能有多个目标音频，但是只需要播放一次
        if (_runningAction != null && _runningAction.Content == action.Content)
        {
            Debug.Log("相同任务");
            return;
        }

        //// 任何情况下都不继续，直接开始播放目标音频
        //// 如果当前正在播放非目标音频，中断
        if (audioTask != null)
        {
            StopCoroutine(audioTask);
        }

        // Any earlier list coroutine was stopped above, so only one list runs at a time.
        audioTask = PlayList(path, action, local);
        StartCoroutine(audioTask);
    }

    // 音频播放将在此进行，且不会受到非音频播放的影响
    private IEnumerator PlayList(string path, TargetAction action, bool local = false)
    {
        _runningAction = action;

        foreach (var detail in action.Details)
        {
            Debug.Log("play audio:" + detail.Path + " " + detail.Start + " " + detail.End);

            // With local set, segment paths are relative to path and get the local file scheme
            // prefix; otherwise they are used as given.
            string audioPath = local ? Path.Combine(path, detail.Path) : detail.Path;

            Debug.Log(audioPath);
            if (audioPath != _audioPlayer.GetCurAudioUrl())
            {
                Debug.Log("不同音频");

                string audioURL = local ? FileUtil.GetLocalFileScheme() + audioPath : audioPath;
                Debug.Log("audioURL:" + audioURL);
                Debug.Log("音频加载完成");
                _currentDetail = detail;
                _audioPlayer.Stop();

                // Example: Start 2 and End 5 give a 3-second wait; a zero or negative length falls
                // back to 1000 seconds, so the segment runs until playback stops.
                float duration = detail.End - detail.Start;
                if (duration <= 0)
                {
                    Debug.LogWarning("时长有误,请检查");
                    duration = 1000;
                }
                Debug.Log("等待：" + duration);
                _audioPlayer.PlayAudioClip(audioURL, detail.Start);
                float current = 0;
                // Polls every 0.05 seconds and counts only time spent playing, so paused time does
                // not use up the segment; if playback ends on its own and no pause is pending, the
                // loop exits early.
                while (_audioPlayer.IsPlaying || _pauseFlag)
                {
                    float before = Time.realtimeSinceStartup;
                    yield return new WaitForSeconds(0.05f);
                    // 暂停状态无法更改
                    if (_audioPlayer.IsPlaying)
                    {
                        current += (Time.realtimeSinceStartup - before);
                        if (current >= duration)
                        {
                            Debug.Log("实际时长：" + current);
                            _audioPlayer.Pause();
                            break;
                        }
                    }
                }
            }
            else
            {
                Debug.Log("同一音频");
                float end = detail.End;
                // A seek happens when the position lies outside the segment or the previous
                // segment had other bounds; otherwise the audio is taken as already playing this
                // segment and the next one follows without waiting.
                if (_audioPlayer.CurTime <= detail.Start ||
                _audioPlayer.CurTime >= end || (_currentDetail != null && (_currentDetail.Start != detail.Start || _currentDetail.End != detail.End)))
                {
                    Debug.Log("同一音频切换进度");

                    _audioPlayer.Pause();

                    _audioPlayer.CurTime = detail.Start;
                    float duration = end - detail.Start;
                    Debug.Log("等待：" + duration);
                    _audioPlayer.Play();

                    float current = 0;
                    while (_audioPlayer.IsPlaying || _pauseFlag)
                    {
                        float before = Time.realtimeSinceStartup;
                        yield return new WaitForSeconds(0.05f);

                        // 暂停状态无法更改
                        if (_audioPlayer.IsPlaying)
                        {
                            current += (Time.realtimeSinceStartup - before);
                            if (current >= duration)
                            {
                                Debug.Log("实际时长：" + current);
                                // 该音频播放完毕，暂停
                                _audioPlayer.Pause();
                                break;
                            }
                        }
                    }
                }
            }
            // Recorded after each segment so the next same-file comparison uses these bounds.
            _currentDetail = detail;
        }
        Debug.Log("音频list结束");

        _runningAction = null;
    }

    #endregion Method

    #region Destory

    private void OnDestroy()
    {
        // StopPlay already stops every coroutine; the second call repeats it.
        StopPlay();
        StopAllCoroutines();
    }

    #endregion Destory
}
