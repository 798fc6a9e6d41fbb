/*
 * Contract for an audio player: pause, resume, stop, play one clip, or play a list from a path.
 */
using UnityEngine;

// 播放管理器
public interface AudioPlayerController{
        void Pause();
        void Resume();
        void StopPlay();

	void PlayAudioClip(MyAudioClip clip);
        void PlayAudioList(string path,BookReader.TargetAction action,bool local=false);
}
