/*
 * Integer codes 0 to 5, one for each item kind, for use with the int type fields carried by the
 * list models.
 */
namespace APIFunctionModel{
    public class Common{
        public const int TYPE_BOOK = 0;                 //书
        public const int TYPE_SET = 1;                  //套装
        public const int TYPE_GOODS = 2;                //商品
        public const int TYPE_THEME = 3;                //专题
        public const int TYPE_CATEGORY = 4;             //分类
        public const int TYPE_NEW_BOOK = 5;             //新书
    }
}
