/*
 * A serializable version manifest. Each field is an Item pairing a version string with a path, one
 * Item for each data set, from address and books through to volume and section. All versions are
 * kept as strings.
 */
using UnityEngine;
namespace APIFunctionModel{
    [System.Serializable]
    public class Version
    {

        public Item address;
        public Item books;
        public Item mix_books;
        public Item resources;
        public Item shop;
        public Item cover;

        public Item store;
        public Item store_search_list;
        public Item classification;
        public Item book_set;
        public Item goods;
        public Item book;
        public Item category;
        public Item tag;
        public Item discovery;
        public Item update;
        public Item recommend;
        public Item barcode;
        public Item volume;
        public Item section;

        [System.Serializable]
        public class Item
        {
            public string version;
            public string path;

        }
    }
}
