/*
 * A serializable detail record for a book set. It has the same fields as BookData plus a list of
 * member entries, and each member has its own id, name, thumbnail and network_audio string.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Declared outside the APIFunctionModel namespace, so its nested Score and Tag are different types
/// from BookData's.
/// </summary>
[System.Serializable]
    public class BookSetData
    {
        public int id;
        public string name;
        public string cover;
        public string thumb;
        public string copyright;
        public string introduction;
        public string info;
        public Score score;
        public List<ListItem> list;
        public List<Tag> tags;
        public string network_audio;
        public string purchase;
        [System.Serializable]
        public class Score
        {
            public string name;
            public string value;
        }
        [System.Serializable]
        public class ListItem
        {
            public int id;
            public string name;
            public string thumb;
            public string network_audio;
        }
        [System.Serializable]
        public class Tag
        {
            public int id;
            public string name;
        }
    }
