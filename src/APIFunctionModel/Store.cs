/*
 * A serializable store page model with three lists. Entries in recommend2 and categories each give
 * a cover, id, int type and name. Entries in list2 are named groups with their own id and type and
 * a data2 list of goods summaries.
 */
using System.Collections.Generic;
using UnityEngine;
namespace APIFunctionModel{
    [System.Serializable]
    public class Store
    {

        public List<RecommendItem2> recommend2;
        /// <summary>
        /// This is the nested Store.Category, a different type from the top-level Category model.
        /// </summary>
        public List<Category> categories;
        public List<ListItem2> list2;

        [System.Serializable]
        public class RecommendItem2
        {
            public string cover;
            public int id;
            public int type;
            public string name;
        }
        [System.Serializable]
        public class Category
        {
            public string cover;
            public int id;
            public int type;
            public string name;
        }
        [System.Serializable]
        public class ListItem2
        {
            public int id;
            public string name;
            public int type;
            public List<Goods> data2;        
        }
        [System.Serializable]
        public class Goods
        {
            public int id;
            public int type;
            public string name;
            public string thumb;
        }

    }
}
