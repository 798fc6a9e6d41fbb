/*
 * The camera that a scanner reads its frames from, and how its picture is turned to show upright.
 */
using UnityEngine;

namespace BarcodeScanner {
	public interface IWebcam {
		Texture Texture { get; }
		int Width { get; }
		int Height { get; }

		void Play();
		void Destroy();
		/// <summary>True once the camera gives frames of its real size.</summary>
		bool IsReady();
		Color32[] GetPixels();
		Vector3 GetEulerAngles();
		Vector3 GetScale();
	}
}
