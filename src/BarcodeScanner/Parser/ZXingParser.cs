/*
 * Checks that a Unity Color32 pixel buffer is non-empty and matches its stated size before
 * decoding, and returns null for invalid input. Any exception raised inside the decoding block is
 * logged and leaves the result null.
 */
using Wizcorp.Utils.Logger;
using System;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
namespace BarcodeScanner.Parser
{
    public class ZXingParser : IParser
    {
        public ZXingParser() : this(new ScannerSettings())
        {
        }

        public ZXingParser(ScannerSettings settings)
        {
        }
        public ParserResult Decode(UnityEngine.Color32[] colors, int width, int height)
        {
            if (colors == null || colors.Length == 0 || width == 0 || height == 0)
            {
                return null;
            }

            // Each pixel needs exactly one Color32, so a 640x480 frame must hold 307200 entries;
            // any other length returns null.
            if (colors.Length != width * height)
            {
                return null;
            }

            ParserResult result = null;

            try
            {
                // Unity's frames run from the bottom row up; ZXing reads from the top.
                byte[] luminances = new byte[colors.Length];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        UnityEngine.Color32 c = colors[(height - 1 - y) * width + x];
                        luminances[y * width + x] = (byte)((c.r * 299 + c.g * 587 + c.b * 114) / 1000);
                    }
                }
                var reader = new BarcodeReaderGeneric();
                reader.AutoRotate = true;
                reader.Options.TryHarder = true;
                Result decoded = reader.Decode(new PlanarYUVLuminanceSource(luminances, width, height, 0, 0, width, height, false));
                if (decoded != null)
                {
                    result = new ParserResult(decoded.BarcodeFormat.ToString(), decoded.Text);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return result;
        }
    }
}
