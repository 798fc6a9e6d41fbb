/*
 * Plays sounds on a GameObject's AudioSource, reusing it or adding one, and always stops the
 * current clip first. Bundled clips load asynchronously from the streaming-assets path, and
 * playback starts only when the download completes. Also returns a file's MD5 hash.
 */
using System;
using System.IO;
using UniRx;
using UnityEngine;
using System.Security.Cryptography;

public static class Util
{

	public static void PlayAudioClip( GameObject gameObject, AudioClip clip, float volume = 1f )
	{
		if( clip == null ) {
			return;
		}
		// A missing AudioSource is added once and then reused, so repeated calls replace the clip
		// rather than stacking sources.
		var source = gameObject.GetComponent<AudioSource>();
		if( source == null ) {
			source = gameObject.AddComponent<AudioSource>();
		} else {
			source.Stop();
		}

		source.volume = volume;
		source.clip = clip;
		source.minDistance = 1f;
		source.maxDistance = 50f;
		source.rolloffMode = AudioRolloffMode.Linear;
		source.Play();
		source.playOnAwake = false;
	}

	public static void PlayAudioClip( AudioSource source, AudioClip clip, float volume = 1f )
	{
		if( clip == null ) {
			return;
		}

		if( source == null )	{
			Debug.LogWarning( "null source" );
			return;
		}
		source.Stop();

		source.volume = volume;
		source.clip = clip;
		source.minDistance = 1f;
		source.maxDistance = 50f;
		source.rolloffMode = AudioRolloffMode.Linear;
		source.Play();
		source.playOnAwake = false;
	}

	public static string getFileHash (string filePath)
	{
		using (MD5 md5 = MD5.Create ()) {
			using (FileStream fileStream = File.OpenRead (filePath)) {
				byte[] hashBytes = md5.ComputeHash (fileStream);
				// Produces a 32-character lowercase hex string; File.OpenRead throws if the path
				// is missing.
				return BitConverter.ToString (hashBytes).Replace ("-", string.Empty).ToLowerInvariant ();
			}
		}
	}

	public static void PlayMyAudioClip( this GameObject gameObject, MyAudioClip clip, float volume = 1f )
	{
		if (clip == null) {
			return;
		}
		var source = gameObject.GetComponent<AudioSource> ();
		if (source == null) {
			source = gameObject.AddComponent<AudioSource> ();
		} else {
			source.Stop ();
		}
		playAudioWithStreamingAssets (source, clip.StreamingAssetPath, volume);
	}

	public static void PlayMyAudioClip( AudioSource source, MyAudioClip clip, float volume = 1f )
	{
		if (clip == null) {
			return;
		}

		if (source == null) {
			Debug.LogWarning ("null source");
			return;
		}
		source.Stop ();
		playAudioWithStreamingAssets (source, clip.StreamingAssetPath, volume);
	}

	static System.Collections.Generic.Dictionary<AudioSource, IDisposable> _loading = new System.Collections.Generic.Dictionary<AudioSource, IDisposable> ();

	public static void playAudioWithStreamingAssets(AudioSource source, string path, float volume = 1f)
	{
		Resources.UnloadUnusedAssets ();
		// The request is asynchronous, so this returns before anything plays; a newer request on
		// the same source cancels one still loading, so the last clip asked for is the one heard;
		// a source's entry goes once its clip has loaded or failed. Failures are only logged.
		IDisposable loading;
		if (_loading.TryGetValue (source, out loading)) {
			loading.Dispose ();
		}
		_loading[source] = ObservableWWW
			.GetWWW (Path.Combine(FileUtil.GetStreamingPathForWWW(),  path))
			.Subscribe (
				www => {
					_loading.Remove(source);
					source.Stop();
					source.volume = volume;
					source.clip = www.GetAudioClip();
					source.minDistance = 1f;
					source.maxDistance = 50f;
					source.rolloffMode = AudioRolloffMode.Linear;
					source.Play();
					source.playOnAwake = false;
				}
			, (e) => {
				_loading.Remove(source);
				Debug.LogWarning(e);
			});
	}
}
