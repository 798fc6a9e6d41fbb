/*
 * Auth-info JSON shape matched by field name; ThirdPartyUserInfoConverter.Convert reads only
 * userID from it, for every platform.
 */
namespace VALBETOR.ARStory.JSONPOJO
{
    public class AuthInfoAndroid
    {
        public string refresh_token;
        public string openID;
        public int expiresIn;
        public string userGender;
        public string tokenSecret;
        public string userID;
        public string unionID;
        public long expiresTime;
        public string userName;
        public string token;
        public string userIcon;

    }
}
