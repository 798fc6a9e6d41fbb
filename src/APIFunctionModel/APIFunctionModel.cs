/*
 * A generic response envelope in which an integer code and a message wrap a payload of type T.
 */
using UnityEngine;

namespace APIFunctionModel
{
    [System.Serializable]
    public class APIFunctionModel<T>
    {
//        包括一个int错误代码，一个string错误描述，以及一个data，data是传回的数据，类型可定义
        public int code;
        public string msg;
        public T data;

    }
}
