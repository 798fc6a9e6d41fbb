/*
 * Holds the cover-recognition image path and the page-cache path, and reads the cache's version
 * string from a file named version inside PagesCachePath.
 */
using System.IO;

namespace BookReader
{
    public class BookRecognition
    {

        public BookRecognition()
        {
        }
        public string CoverRecognizeImagePath { set; get; }

        public string PagesCachePath { set; get; }

        string _resVersion;
        public string ResVersion
        {
            get
            {
                // The version is read once and then kept. While the file is missing, "none" is
                // returned without being stored, so a version file that appears later is still
                // read.
                if (_resVersion == null)
                {
                    // PagesCachePath must be set before ResVersion is read.
                    string file = Path.Combine(PagesCachePath, "version");
                    if (!File.Exists(file))
                    {
                        return "none";
                    }
                    _resVersion = File.ReadAllText(file);
                }
                return _resVersion;
            }
        }
    }
}
