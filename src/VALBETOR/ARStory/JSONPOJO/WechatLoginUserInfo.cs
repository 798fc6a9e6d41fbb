/*
 * Shape of WeChat user-info JSON; ThirdPartyUserInfoConverter reads nickname, headimgurl and the
 * numeric sex field.
 */
using System.Collections.Generic;

namespace VALBETOR.ARStory.JSONPOJO
{
    public class WechatLoginUserInfo
    {
        public string country;
        public string province;
        public string headimgurl;
        public string unionid;
        public string openid;
        public string nickname;
        public string city;
        public int sex;
        public string language;
        public List<object> privilege;
    }
}
