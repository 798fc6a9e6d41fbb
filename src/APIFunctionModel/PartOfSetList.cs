/*
 * A serializable list of named thumbnails, each linked to a nested BookSet object that holds that
 * set's own id, name and thumbnail.
 */
using System.Collections.Generic;
using UnityEngine;
namespace APIFunctionModel{
    [System.Serializable]
    public class PartOfSetList
    {

        public List<ListItem> list;

        [System.Serializable]
        public class ListItem
        {           
            public string name;
            public string thumb;
            public BookSet bookset;

        }
        [System.Serializable]
        public class BookSet
        {
            public int id;
            public string name;
            public string thumb;
        }

    }
}
