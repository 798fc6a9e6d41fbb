/*
 * A serializable list of entries, each with an id, an int type, a name and a thumbnail string.
 */
using System.Collections.Generic;
using UnityEngine;
namespace APIFunctionModel{
    [System.Serializable]
    public class Recomend
    {
        

        public List<ListItem> list;

        [System.Serializable]
        public class ListItem
        {
            public int id;
            public int type;           
            public string name;
            public string thumb;
        }
    }
}
