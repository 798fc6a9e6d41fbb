/*
 * Plays a list of videos one after another on the attached VideoPlayer, sending sound to the
 * sibling AudioSource. PlayVideo loads the first entry and calls Prepare. The prepareCompleted
 * handler starts playback, and loopPointReached moves to the next entry until the list is used up.
 * A second touch release within 0.2 seconds of the last one stops playback and clears the list.
 */
using System;
using UnityEngine;
using UnityEngine.Video;

public class VideoPlayerController:MonoBehaviour{
	
	public VideoPlayerController(){
	}

	private VideoPlayer videoPlayer = null;

	/// <summary>
	/// Time of the last touch release that did not stop playback, in realtimeSinceStartup seconds.
	/// </summary>
	private float doubleClickTime = 0;
	private string[] CurVideoList;
	private int CurVideoIndex = 0;
	/// <summary>
	/// Kept from PlayVideo so that EndReached loads later entries the same way as the first.
	/// </summary>
	private bool absolute = false;

	private void Start () {
		// Start must run before PlayVideo, because PlayVideo uses videoPlayer without a null
		// check.
		videoPlayer = GetComponent<VideoPlayer>();

		videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;

		videoPlayer.SetTargetAudioSource(0, GetComponent<AudioSource>());

		videoPlayer.IsAudioTrackEnabled(0);

		videoPlayer.loopPointReached += EndReached;

		videoPlayer.prepareCompleted += PrePareCompleted;
	}

	private void Update () {
		if (Input.touchCount > 0) {
			if (Input.GetTouch(0).phase == TouchPhase.Ended) {
				// Example: releases at 10.00 s and 10.15 s are 0.15 s apart, under 0.2, so the
				// second one stops playback; the first only records its time.
				if (Time.realtimeSinceStartup - doubleClickTime < 0.2) {
					StopPlay();
				}else{
					doubleClickTime = Time.realtimeSinceStartup;
				}
			}
		}
	}

	/// <summary>
	/// Compares by length, then entry by entry; a null array or a null entry in l1 throws
	/// NullReferenceException.
	/// </summary>
	public bool CheckEquals(string[] l1,string[] l2){
		if(l1.Length != l2.Length){
			return false;
		}

		for(int i=0;i<l1.Length;i++){
			if(!l1[i].Equals(l2[i])){
				return false;
			}
		}

		return true;
	} 

	public void PlayVideo(string[] videolist,bool absolute=false){

		if(videolist == null){
			return;
		}

		// While the same list (same length and equal entries) is stored, the call is ignored and
		// playback does not restart.
		if(CurVideoList==null || !CheckEquals(CurVideoList,videolist)){
			CurVideoList = videolist;
			
			this.absolute = absolute;

			videoPlayer.Pause();

			videoPlayer.Stop();


			CurVideoIndex = 0;

			if(absolute){
				videoPlayer.source = VideoSource.Url;
				videoPlayer.url = FileUtil.GetLocalFileScheme()+videolist[CurVideoIndex];
				Debug.Log ("播放视频： "+videoPlayer.url);
				videoPlayer.Prepare();
			}else{
				videoPlayer.source = VideoSource.VideoClip;
				VideoClip clip = Resources.Load(videolist[CurVideoIndex], typeof(VideoClip)) as VideoClip;
				Debug.Log ("播放视频： "+clip.name);
				videoPlayer.clip = clip;
				videoPlayer.Prepare();
			}
		}
	}

	/// <summary>
	/// Playback starts only here, after Prepare finishes, for clips and URLs alike.
	/// </summary>
	private void PrePareCompleted(VideoPlayer videoPlayer){
			videoPlayer.Play();

	}

	// play next when end
	private void EndReached(VideoPlayer vPlayer)
	{
		// With a two-entry list, the first end moves to index 1 and prepares it; the second end
		// reaches 2 and stops.
		CurVideoIndex++;

		if(CurVideoList == null){
			return;
		}

		if(CurVideoIndex >= CurVideoList.Length){
			StopPlay();
		}else{

			if(absolute){
				videoPlayer.source = VideoSource.Url;
				videoPlayer.url = FileUtil.GetLocalFileScheme()+CurVideoList[CurVideoIndex];
				Debug.Log ("播放视频： "+videoPlayer.url);
				videoPlayer.Prepare();
			}else{
				VideoClip clip = Resources.Load(CurVideoList[CurVideoIndex], typeof(VideoClip)) as VideoClip;
				Debug.Log ("播放视频： "+clip.name);
				videoPlayer.clip = null;
				videoPlayer.clip = clip;
				videoPlayer.Prepare();
			}
		}
	}

	public bool isPlaying(){
		return videoPlayer.isPlaying;
	}

	public void StopPlay(){
		videoPlayer.Stop();
		// Clearing the list lets PlayVideo accept the same list again and makes EndReached return
		// early.
		CurVideoList = null;
	}

	public VideoClip getCurClip(){
			return videoPlayer.clip;
	}

}
