/*
 * Scanner contract that combines a parser, a webcam and settings; Scan reports results through a
 * two-string callback, and status changes raise StatusChanged.
 */
using System;
using UnityEngine;

namespace BarcodeScanner {
	public interface IScanner {
		event EventHandler StatusChanged;
		event EventHandler OnReady;

		Scanner.ScannerStatus Status 	{ get; }
		IParser Parser 					{ get; }
		IWebcam Camera 					{ get; }
		ScannerSettings Settings 		{ get; }

		void Scan (Action<string, string> Callback);
		void Stop();
		void Update();
		void Destroy();
	}
}
