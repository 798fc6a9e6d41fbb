/*
 * Describes a book's downloadable audio content. Each AudioPart pairs a remote URL with a local
 * file path, a version string, a start and end time, and a flag. The content counts as intact only
 * when every part is.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ResourceContent
{
    public List<AudioPart> audios;
    private string _bookId;

    public string BookId
    {
        get
        {
            return _bookId;
        }
    }
    private string _name;

    public string Name
    {
        get
        {
            return _name;
        }
    }
    private float _duration;

    public float Duration
    {
        get
        {
            return _duration;
        }
    }

    public ResourceContent(string id, string name, float duration)
    {
        _bookId = id;
        _name = name;
        _duration = duration;
    }

    /// <summary>
    /// Requires audios to be assigned. An empty list counts as intact, and the first failing part
    /// ends the check.
    /// </summary>
    public bool IsIntegrity()
    {
        foreach (AudioPart part in audios)
        {
            if (!part.IsIntegrity())
            {
                return false;
            }
        }
        return true;
    }

    public class AudioPart
    {
        private string _url;

        public string Url
        {
            get
            {
                return _url;
            }
        }
        private string _audioFilePath;

        public string AudioFilePath
        {
            get
            {
                return _audioFilePath;
            }
        }
        private string _version;

        public string Version
        {
            get
            {
                return _version;
            }
        }
        private float _start;

        public float StartTime
        {
            get
            {
                return _start;
            }
        }
        private float _end;

        public float EndTime
        {
            get
            {
                return _end;
            }
        }
        private bool _total;

        public bool Total
        {
            get
            {
                return _total;
            }
        }

        public AudioPart(string url, string path, string version, float start, float end, bool total)
        {
            _url = url;
            _audioFilePath = path;
            _version = version;
            _start = start;
            _end = end;
            _total = total;
        }

        /// <summary>
        /// Checks only that the file is present, unlike IsIntegrity, which also compares the hash.
        /// </summary>
        public bool Exists()
        {
            return File.Exists(_audioFilePath);
        }

        /// <summary>
        /// A null version accepts any existing file. Otherwise the hash from Util.getFileHash must
        /// equal the version string, so for versioned parts the version acts as the expected file
        /// hash.
        /// </summary>
        public bool IsIntegrity()
        {
            return File.Exists(_audioFilePath) && (_version == null || Util.getFileHash(_audioFilePath) == _version);
        }
    }
}
