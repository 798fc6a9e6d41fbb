/*
 * A serializable list of classification entries, each holding only an id, a name and a thumbnail.
 */
using System.Collections.Generic;
using UnityEngine;
namespace APIFunctionModel{
[System.Serializable]
    public class ClassificationData
    {
        public List<ListItem> list;

        [System.Serializable]
        public class ListItem
        {
            public int id;
            public string name;
            public string thumb;
        }
    }
}
