/*
 * Decodes a barcode from a frame of width by height Color32 pixels.
 */
using UnityEngine;

namespace BarcodeScanner {
	public interface IParser {
		Parser.ParserResult Decode (Color32[] colors, int width, int height);
	}
}
