/*
 * A serializable update notice with a title, a description, per-platform version strings, a
 * download link and a store link.
 */
using UnityEngine;
namespace APIFunctionModel{
    [System.Serializable]
    public class UpdateData
    {
        public string title;
        public string description;
        public string android_version;
        public string ios_version;
        public string apk_link;
        public string appstore;
    }
}
