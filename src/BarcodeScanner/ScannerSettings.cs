/*
 * What the scanner asks of its webcam and how often it decodes a frame.
 */
namespace BarcodeScanner {
	public class ScannerSettings {
		public string WebcamDefaultDeviceName = string.Empty;
		public int WebcamRequestedWidth = 640;
		public int WebcamRequestedHeight = 480;
		/// <summary>Seconds between two decoded frames while scanning.</summary>
		public float ScannerDecodeInterval = 0.2f;
	}
}
