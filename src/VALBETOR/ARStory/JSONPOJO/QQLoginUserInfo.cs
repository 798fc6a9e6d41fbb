/*
 * Shape of QQ user-info JSON, with keys matched to field names by JsonUtility.
 * ThirdPartyUserInfoConverter reads nickname and gender from it, plus figureurl_qq_2 with
 * figureurl_qq_1 as the fallback avatar.
 */
namespace VALBETOR.ARStory.JSONPOJO
{
    public class QQLoginUserInfo
    {
        public string yellow_vip_level;
        public string msg;
        public string province;
        public string year;
        public string gender;
        public string is_yellow_year_vip;
        public int is_lost;
        public string nickname;
        public int ret;
        public string level;
        public string city;
        public string figureurl_qq_1;
        public string figureurl_qq_2;
        public string vip;
        public string figureurl;
        public string figureurl_1;
        public string figureurl_2;
        public string is_yellow_vip;
    }
}
