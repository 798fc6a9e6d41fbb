/*
 * The device camera through Unity's WebCamTexture.
 */
using UnityEngine;

namespace BarcodeScanner.Webcam {
	/// <summary>
	/// IsReady can turn true only after Play has been called, since it needs isPlaying; the texture
	/// is made with the settings' device name and requested size.
	/// </summary>
	public class UnityWebcam : IWebcam {
		/// <summary>
		/// Unity reports a 16x16 texture until the camera's first frame arrives.
		/// </summary>
		private const int MIN_READY_SIZE = 100;

		public WebCamTexture Webcam { get; private set; }

		public UnityWebcam(ScannerSettings settings) {
			Webcam = new WebCamTexture(settings.WebcamDefaultDeviceName, settings.WebcamRequestedWidth, settings.WebcamRequestedHeight);
		}

		public Texture Texture { get { return Webcam; } }
		public int Width { get { return Webcam.width; } }
		public int Height { get { return Webcam.height; } }

		public void Play() {
			Webcam.Play();
		}

		/// <summary>
		/// Only a playing texture is stopped; the WebCamTexture object itself is kept.
		/// </summary>
		public void Destroy() {
			if (Webcam.isPlaying) {
				Webcam.Stop();
			}
		}

		/// <summary>
		/// Both checks are needed: a playing texture can still report its small placeholder size.
		/// </summary>
		public bool IsReady() {
			return Webcam.isPlaying && Webcam.width >= MIN_READY_SIZE;
		}

		public Color32[] GetPixels() {
			return Webcam.GetPixels32();
		}

		public Vector3 GetEulerAngles() {
			// Negated, so a reported angle of 90 gives (0, 0, -90).
			return new Vector3(0f, 0f, -Webcam.videoRotationAngle);
		}

		public Vector3 GetScale() {
			// y becomes -1 when frames arrive vertically mirrored, so scaling the display by it
			// flips them back.
			return new Vector3(1f, Webcam.videoVerticallyMirrored ? -1f : 1f, 1f);
		}
	}
}
