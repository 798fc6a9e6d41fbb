/*
 * Turns raw third-party login JSON into a ThirdPartyUserInfo that the server login and register
 * calls can send. Convert returns null if either JSON string is null or empty, or if the platform
 * is not Weibo, WeChat or QQ. The user id always comes from the auth JSON, while nickname, avatar
 * and gender come from the platform's own user-info shape. ThirdPartyUserInfo fixes id, nickname
 * and login type at construction and leaves the profile fields settable.
 */
using VALBETOR.ARStory.JSONPOJO;
using UnityEngine;

namespace VALBETOR.ARStory.User
{
    public class ThirdPartyUserInfoConverter
    {
        public static ThirdPartyUserInfo Convert(string userInfoJson, string authInfoJson, ThirdPartyPlatform platform)
        {
            if (string.IsNullOrEmpty(userInfoJson) || string.IsNullOrEmpty(authInfoJson))
            {
                return null;
            }
            string userId;
            // The auth JSON is parsed as AuthInfoAndroid for every platform; if the userID key is
            // missing, JsonUtility leaves it null.
            AuthInfoAndroid info = JsonUtility.FromJson<AuthInfoAndroid>(authInfoJson);
            userId = info.userID;
            switch (platform)
            {
                case ThirdPartyPlatform.Weibo:
                    WeiboLoginUserInfo weiboUser = JsonUtility.FromJson<WeiboLoginUserInfo>(userInfoJson);
                    return new ThirdPartyUserInfo(userId, weiboUser.name, LoginType.Weibo)
                    {
                        Avatar = weiboUser.avatar_hd,
                        Gender = (weiboUser.gender == "m") ? 1 :
                                 (weiboUser.gender == "f") ? 2 : 0
                    };
                case ThirdPartyPlatform.Wechat:
                    WechatLoginUserInfo wechatUser = JsonUtility.FromJson<WechatLoginUserInfo>(userInfoJson);
                    return new ThirdPartyUserInfo(userId, wechatUser.nickname, LoginType.Wechat)
                    {
                        Avatar = wechatUser.headimgurl,
                        Gender = (wechatUser.sex == 2) ? 1 :
                                 (wechatUser.sex == 1) ? 2 : 0
                    };
                case ThirdPartyPlatform.QQ:
                    QQLoginUserInfo qqUser = JsonUtility.FromJson<QQLoginUserInfo>(userInfoJson);
                    return new ThirdPartyUserInfo(userId, qqUser.nickname, LoginType.QQ)
                    {
                        Avatar =
                            string.IsNullOrEmpty(qqUser.figureurl_qq_2)
                                ? qqUser.figureurl_qq_1
                                : qqUser.figureurl_qq_2,
                        Gender = (qqUser.gender == "男") ? 1 :
                                 (qqUser.gender == "女") ? 2 : 0
                    };
                default:
                    return null;
            }

        }
    }

    public class ThirdPartyUserInfo
    {
        string userId;

        string nickName;

        LoginType loginType;

        string avatar;

        /// <summary>
        /// Stays -1 until set; Convert sets it to 0, 1 or 2 in every case it handles.
        /// </summary>
        int gender = -1;

        string phone;

        string email;

        public ThirdPartyUserInfo(string userId, string nickName, LoginType loginType)
        {
            this.userId = userId;
            this.nickName = nickName;
            this.loginType = loginType;
        }

        public string UserId
        {
            get { return userId; }
        }

        public string NickName
        {
            get { return nickName; }
        }

        public LoginType LoginType
        {
            get { return loginType; }
        }

        public string Avatar
        {
            get { return avatar; }
            set { avatar = value; }
        }

        public int Gender
        {
            get { return gender; }
            set { gender = value; }
        }

        public string Phone
        {
            get { return phone; }
            set { phone = value; }
        }

        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        /// <summary>
        /// Gives the lowercase identity_type value sent to the server, and returns null for any
        /// other LoginType.
        /// </summary>
        public string GetLoginTypeInString()
        {
            switch (loginType)
            {
                case LoginType.QQ:
                    return "qq";
                case LoginType.Wechat:
                    return "wechat";
                case LoginType.Weibo:
                    return "weibo";
                default:
                    return null;
            }
        }
    }
}
