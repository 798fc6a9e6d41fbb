using System.Collections.Generic;
using UnityEngine;

namespace APIFunctionModel{
[System.Serializable]
    public class Category
    {
        public List<ListItem> list;

        [System.Serializable]
        public class ListItem
        {
            public int id;
            public int type;
            public string name;
            public string thumb;
            public string copyright;
            public Score score;
            public List<Tag> tags;

        }
        [System.Serializable]
        public class Score
        {
            public string name;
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
