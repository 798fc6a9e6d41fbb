/*
 * A serializable model holding two nested objects, each with only a path string: one for resources
 * and one for config.
 */
using UnityEngine;
namespace APIFunctionModel{
[System.Serializable]
    public class Address
    {

        public Resources resources;
        public Config config;

        [System.Serializable]
        public class Resources
        {
            public string path;

        }
        [System.Serializable]
        public class Config
        {
            public string path;

        }

    }
}
