/*
 * A serializable list of barcode entries, each pairing a barcode string with an id, an int type
 * and a name.
 */
using System.Collections.Generic;
using UnityEngine;
namespace APIFunctionModel{
    [System.Serializable]
    public class Barcode
    {

        public List<ListItem> list;

        [System.Serializable]
        public class ListItem
        {
            public int id;
            public string barcode;
            public int type;
            public string name;
        }
        

    }
}
