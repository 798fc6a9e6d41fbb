/*
 * Plays page audio for a TargetAction as a coroutine that steps through its details, each a time
 * segment of an audio file given as a local path or a URL. A file is fetched with WWW only when it
 * differs from the one already loaded; otherwise the loaded clip is seeked again. Each segment
 * waits in 50 ms steps and counts only real time spent playing, so pauses do not shorten it. The
 * source is paused once the segment's length has played. Starting a new list or a single clip
 * stops the previous list coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BookReader;
using UnityEngine;
using UnityEngine.Networking;

public class UnityAudioPlayerController : MonoBehaviour, AudioPlayerController
{
    private AudioSource _audioSource;

    void Start()
    {
        _audioSource = GetComponent<AudioSource>();
        _audioSource.loop = false;
    }

    IEnumerator audioTask;
    private TargetAction _runningAction;
    public void Pause()
    {
        // Only a playing source can be paused. The flag keeps the segment wait loop running while
        // paused.
        if (!_audioSource.isPlaying)
        {
            return;
        }
        Debug.Log("-------------暂停----------------");
        _pauseFlag = true;
        _audioSource.Pause();
    }

    public void Resume()
    {
        // Resumes only after Pause has set the flag.
        if (!_pauseFlag)
        {
            return;
        }
        Debug.Log("-------------恢复----------------");
        _audioSource.Play();
        _pauseFlag = false;
    }

    public void StopPlay()
    {
        _audioSource.Stop();
        StopAllCoroutines();
        // Clearing the action lets the same list be started again. The loaded clip and
        // currentAudioURL are kept for reuse.
        _runningAction = null;
    }

    public void PlayAudioClip(MyAudioClip clip)
    {
        if (clip == null)
            return;
        _pauseFlag = false;
        //stop
        if (audioTask != null)
        {
            StopCoroutine(audioTask);
        }
        // Clearing _runningAction lets a following PlayAudioList call for the same content start
        // instead of being ignored.
        _runningAction = null;
        //play tips
        Util.PlayMyAudioClip(_audioSource, clip, 1.0f);
    }
    bool _pauseFlag = false;
    private string currentAudioURL;
    private TargetAction.ActionDetail _currentDetail;
    public void PlayAudioList(string path, TargetAction action, bool local = false)
    {
        _pauseFlag = false;
        if (action == null)
        {
            return;
        }
        // A list with the same Content as the one playing is ignored, so finding the same page
        // again does not restart it.
        if (_runningAction != null && _runningAction.Content == action.Content)
        {
            Debug.Log("相同任务");
            return;
        }
        //stop
        if (audioTask != null)
        {
            StopCoroutine(audioTask);
        }
        //start play list
        audioTask = PlayList(path, action, local);
        StartCoroutine(audioTask);
    }

    private IEnumerator PlayList(string path, TargetAction action, bool local = false)
    {
        // Set when the coroutine starts and cleared when it ends, so repeats are suppressed only
        // while it runs.
        _runningAction = action;
        foreach (BookReader.TargetAction.ActionDetail detail in action.Details)
        {
            Debug.Log("play audio:" + detail.Path + " " + detail.Start + " " + detail.End);
            string audioPath = local ? System.IO.Path.Combine(path, detail.Path) : detail.Path;
            Debug.Log(audioPath);
            if (audioPath != currentAudioURL)
            {
                Debug.Log("不同音频");
                string audioURL = local ? FileUtil.GetLocalFileScheme() + audioPath : audioPath;
                Debug.Log("audioURL:" + audioURL);
                WWW www = new WWW(audioURL);
                yield return www;
                // A failed load ends the whole list.
                if (www.error != null)
                {
                    Debug.Log("网络错误，加载音频失败：" + www.error);
                    break;
                }
                Debug.Log("音频加载完成");
                currentAudioURL = audioPath;
                _currentDetail = detail;
                _audioSource.Stop();
                // Destroying the previous clip before assigning the new one releases its audio
                // data.
                Destroy(_audioSource.clip);
                AudioClip clip = www.GetAudioClip(false, true);
                _audioSource.clip = clip;
                _audioSource.time = detail.Start;
                //所以不使用unity时间，用realtimeSinceStartup
                float end = detail.End;
                float duration = end - detail.Start;
                Debug.Log("等待：" + duration);
                _audioSource.Play();
                // current grows only while the source is playing. For example, a segment from 2 s
                // to 7 s waits for 5 s of playback, however long it is paused in between.
                float current = 0;
                while (_audioSource.isPlaying || _pauseFlag)
                {
                    float before = Time.realtimeSinceStartup;
                    yield return new WaitForSeconds(0.05f);
                    if (_audioSource.isPlaying)
                    {
                        current += (Time.realtimeSinceStartup - before);
                        if (current >= duration)
                        {
                            Debug.Log("实际时长：" + current);
                            _audioSource.Pause();
                            break;
                        }
                    }
                }
            }
            else
            {
                Debug.Log("同一音频");
                // End is clamped to the clip length, so End 90 on a 60 s clip gives 60.
                float end = detail.End > _audioSource.clip.length ? _audioSource.clip.length : detail.End;
                // Seeks again when playback is outside the segment or the previous detail had a
                // different range. Otherwise this detail is treated as already playing, and the
                // list moves on without waiting.
                if (_audioSource.time <= detail.Start || _audioSource.time >= end
                    || (_currentDetail != null && (_currentDetail.Start != detail.Start || _currentDetail.End != detail.End)))
                {
                    Debug.Log("同一音频切换进度");
                    _audioSource.Pause();
                    _audioSource.time = detail.Start;
                    float duration = end - detail.Start;
                    Debug.Log("等待：" + duration);
                    _audioSource.Play();
                    float current = 0;
                    while (_audioSource.isPlaying || _pauseFlag)
                    {
                        float before = Time.realtimeSinceStartup;
                        yield return new WaitForSeconds(0.05f);
                        if (_audioSource.isPlaying)
                        {
                            current += (Time.realtimeSinceStartup - before);
                            if (current >= duration)
                            {
                                Debug.Log("实际时长：" + current);
                                _audioSource.Pause();
                                break;
                            }
                        }
                    }
                }
                _currentDetail = detail;
            }
        }
        Debug.Log("音频list结束");
        _runningAction = null;
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }
}
