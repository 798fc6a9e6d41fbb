/*
 * A serializable detail record for one book: text fields, image references, a score held as a
 * name/value string pair, a list of id/name tags, and purchase and audio strings.
 */
using System.Collections.Generic;
using UnityEngine;
namespace APIFunctionModel{
[System.Serializable]
    public class BookData
    {
        public int id;
        public string name;
        public string cover;
        public string thumb;
        public string copyright;
        public string introduction;
        public string info;
        public Score score;
        public List<Tag> tags;
        public string network_audio;
        public string purchase;
        [System.Serializable]
        public class Score
        {
            public string name;
            /// <summary>
            /// The score value is stored as a string, not a number.
            /// </summary>
            public string value;
        }
        [System.Serializable]
        public class Tag
        {
            public int id;
            public string name;
        }

    }
}
