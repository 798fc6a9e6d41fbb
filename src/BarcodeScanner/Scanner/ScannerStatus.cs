/*
 * States of a scanner instance, from a full restart, through active scanning, to a frozen webcam.
 */
using UnityEngine;

namespace BarcodeScanner.Scanner {
	public enum ScannerStatus {
		//Statuses of the scanner instance
		Initialize, //Completely restart the scanner
		Running, 	//Webcam plays and barcode is scanned
		Paused 		//Webcam is frozen and no barcode is scanned

	}
}
