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
                
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return result;
        }
    }
}
