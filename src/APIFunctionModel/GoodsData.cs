/*
 * A serializable record for one goods item: id, name, two images, two free text fields and a
 * purchase string.
 */
using UnityEngine;
namespace APIFunctionModel{
[System.Serializable]
    public class GoodsData
    {
        public int id;
        public string name;
        public string cover;
        public string thumb;
        public string text1;
        public string text2;
        public string purchase;
 
    }
}
