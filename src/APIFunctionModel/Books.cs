using System.Collections.Generic;
using UnityEngine;
namespace APIFunctionModel{
[System.Serializable]
    public class Books
    {

        public List<ListItem> list;


        [System.Serializable]
        public class ListItem
        {
            public int id;
            public string name;
            public string cover;
            public string introduction;
            public string thumb;
            public string copyright;
            public int type;

        }
    }
}
