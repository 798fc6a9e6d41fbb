/*
 * Serializable models for downloadable content. AudioInfo and ImageInfo are identical lists of
 * parts, each with a version, link and name. ContentInfo lists content entries, each with a float
 * length and parts giving a url, audio and version, float start and end values and a total flag.
 * Resources maps each item id to a list of resource items, each with an index, name, path and
 * version, plus an int list named set_included.
 */
using System.Collections.Generic;
using UnityEngine;
namespace APIFunctionModel{
    [System.Serializable]
    public class AudioInfo
    {

        public List<Part> data;

        [System.Serializable]
        public class Part
        {
            public string version;
            public string link;
            public string name;

        }
        

    }

    [System.Serializable]
    public class ImageInfo
    {

        public List<Part> data;

        [System.Serializable]
        public class Part
        {
            public string version;
            public string link;
            public string name;

        }


    }

    [System.Serializable]
    public class ContentInfo
    {
        public List<ContentDetail> contents;

        [System.Serializable]
        public class ContentDetail
        {
            public string content;
            public float length;
            public List<Part> list;
            [System.Serializable]
            public class Part
            {
                public string url;
                public string  audio;
                public string version;
                public float start;
                public float end;
                public bool total;
            }
        }
    }


    [System.Serializable]
    public class Resources
    {

        public List<ListItem> list;

        [System.Serializable]
        public class ListItem
        {
            public int id;
            public List<ResItem> res_list;
            public List<int> set_included;
            
            [System.Serializable]
            public class ResItem
            {
                public int index;
                public string name;
                public string path;
                public string version;
            }
        }
    }
}
