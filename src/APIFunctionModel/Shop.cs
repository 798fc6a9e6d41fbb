/*
 * A serializable list that pairs an item id with its shop entries, each entry holding a link, an
 * image reference and an introduction.
 */
using System.Collections.Generic;
using UnityEngine;
namespace APIFunctionModel{
    [System.Serializable]
    public class Shop
    {
        public List<ListItem> list;

        [System.Serializable]
        public class ShopItem
       {
          public string link;
          public string img;
          public string introduction;
       }

        [System.Serializable]
        public class ListItem
        {
            public int id;
            public List<ShopItem> shop;
        }
    }
}
