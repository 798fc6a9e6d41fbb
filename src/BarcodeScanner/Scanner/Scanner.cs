/*
 * Scans barcodes from a webcam: it waits for the camera's first frames (OnReady), then, while a
 * scan is running, hands a frame to its parser at every decode interval and reports the first
 * code found to the Scan callback.
 */
using System;
using BarcodeScanner.Parser;
using BarcodeScanner.Webcam;
using UnityEngine;

namespace BarcodeScanner.Scanner {
	public class Scanner : IScanner {
		public event EventHandler StatusChanged;
		public event EventHandler OnReady;

		private ScannerStatus _status = ScannerStatus.Initialize;
		private Action<string, string> _callback;
		private float _nextDecodeTime;

		public IParser Parser { get; private set; }
		public IWebcam Camera { get; private set; }
		public ScannerSettings Settings { get; private set; }

		public Scanner() {
			Settings = new ScannerSettings();
			Parser = new ZXingParser(Settings);
			Camera = new UnityWebcam(Settings);
		}

		public ScannerStatus Status {
			get { return _status; }
			private set {
				_status = value;
				if (StatusChanged != null) {
					StatusChanged(this, EventArgs.Empty);
				}
			}
		}

		public void Scan(Action<string, string> callback) {
			_callback = callback;
			if (_status != ScannerStatus.Initialize) {
				Status = ScannerStatus.Running;
			}
		}

		public void Stop() {
			_callback = null;
			if (_status == ScannerStatus.Running) {
				Status = ScannerStatus.Paused;
			}
		}

		public void Destroy() {
			_callback = null;
			Camera.Destroy();
			Status = ScannerStatus.Initialize;
		}

		public void Update() {
			if (_status == ScannerStatus.Initialize) {
				if (Camera.IsReady()) {
					Status = _callback != null ? ScannerStatus.Running : ScannerStatus.Paused;
					if (OnReady != null) {
						OnReady(this, EventArgs.Empty);
					}
				}
				return;
			}
			if (_status != ScannerStatus.Running || _callback == null || Time.realtimeSinceStartup < _nextDecodeTime) {
				return;
			}
			_nextDecodeTime = Time.realtimeSinceStartup + Settings.ScannerDecodeInterval;
			ParserResult result = Parser.Decode(Camera.GetPixels(), Camera.Width, Camera.Height);
			if (result != null) {
				_callback(result.Type, result.Value);
			}
		}
	}
}
