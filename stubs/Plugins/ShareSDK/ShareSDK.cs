/*
 * Stand-in for the ShareSDK plug-in (third-party sign-in and sharing), as the app calls it: a
 * sign-in service that answers for one configured test account a platform, in the user-info and
 * token shapes that the app's converter reads, and answers every share with success. Answers come
 * on the next frame through the handlers the app assigns. The test accounts come from the player
 * settings sharesdk_<wechat|qq|weibo>_id and _name, and sharesdk_avatar_url.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace cn.sharesdk.unity3d
{
    /// <summary>
    /// Only three platforms are declared here, numbered 0 to 2; the plug-in's own PlatformType
    /// lists many more platforms, each with its own fixed number.
    /// </summary>
    public enum PlatformType { SinaWeibo, QQ, WeChat }
    public enum ResponseState { Success, Fail, Cancel }
    public enum ContentType { Text, Image, Webpage }

    public delegate void ResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable data);

    public class ShareSDK : MonoBehaviour
    {
        public ResultHandler authHandler;
        public ResultHandler showUserHandler;
        public ResultHandler shareHandler;

        static int _lastReq;
        readonly Hashtable _auth = new Hashtable();

        public ShareSDKUtils shareSDKUtils { get { return new ShareSDKUtils(this); } }

        static string Key(PlatformType type) { return type == PlatformType.SinaWeibo ? "weibo" : type.ToString().ToLowerInvariant(); }
        static string Id(PlatformType type) { return Player.Setting("sharesdk_" + Key(type) + "_id", type == PlatformType.SinaWeibo ? "1000001" : Key(type) + "-test-user"); }
        static string Name(PlatformType type) { return Player.Setting("sharesdk_" + Key(type) + "_name", type + " tester"); }
        static string Avatar() { return Player.Setting("sharesdk_avatar_url", ""); }

        /// <summary>Logs the call and answers the handler (read then) with success on the next frame.</summary>
        internal void Answer(string call, string detail, int reqID, PlatformType type, Func<ResultHandler> handler, Func<Hashtable> data)
        {
            Player.Host("sharesdk " + call + " " + type + ": " + (detail ?? "test account " + Id(type)));
            Player.Post(() =>
            {
                ResultHandler h = handler();
                if (h != null && this) h(reqID, ResponseState.Success, type, data());
            });
        }

        Hashtable SignIn(PlatformType type)
        {
            if (!_auth.ContainsKey(type))
            {
                string id = Id(type);
                // The token and refresh_token are fresh random hex strings, not ones issued by a
                // platform, and expiresIn is fixed at 7200 seconds with expiresTime two hours
                // after the first sign-in.
                _auth[type] = new Hashtable
                {
                    { "userID", id }, { "openID", id }, { "unionID", id }, { "userName", Name(type) }, { "userIcon", Avatar() },
                    { "userGender", "m" }, { "token", Guid.NewGuid().ToString("N") }, { "refresh_token", Guid.NewGuid().ToString("N") },
                    { "tokenSecret", "" }, { "expiresIn", 7200 }, { "expiresTime", DateTimeOffset.UtcNow.AddHours(2).ToUnixTimeMilliseconds() },
                };
            }
            return (Hashtable)_auth[type];
        }

        /// <summary>Signs in to the platform's test account and answers authHandler with its token data.</summary>
        public int Authorize(PlatformType type)
        {
            int req = ++_lastReq;
            Answer("Authorize", null, req, type, () => authHandler, () => new Hashtable(SignIn(type)));
            return req;
        }

        /// <summary>Signs in if needed and answers showUserHandler with the test account's user info.</summary>
        public int GetUserInfo(PlatformType type)
        {
            int req = ++_lastReq;
            Answer("GetUserInfo", null, req, type, () => showUserHandler, () => UserInfo(type));
            return req;
        }

        /// <summary>The token data of a signed-in platform (userID, token, expiresIn ...); empty before sign-in.</summary>
        public Hashtable GetAuthInfo(PlatformType type)
        {
            Player.Host("sharesdk GetAuthInfo " + type);
            return _auth.ContainsKey(type) ? new Hashtable((Hashtable)_auth[type]) : new Hashtable();
        }

        Hashtable UserInfo(PlatformType type)
        {
            SignIn(type);
            string id = Id(type), name = Name(type), avatar = Avatar();
            // Gender, location, language and the status fields are fixed values here, the same for
            // every test account, rather than read from the platform's account.
            switch (type)
            {
                case PlatformType.WeChat:
                    return new Hashtable
                    {
                        { "openid", id }, { "unionid", id }, { "nickname", name }, { "headimgurl", avatar }, { "sex", 1 },
                        { "country", "CN" }, { "province", "" }, { "city", "" }, { "language", "zh_CN" }, { "privilege", new ArrayList() },
                    };
                case PlatformType.QQ:
                    return new Hashtable
                    {
                        { "ret", 0 }, { "msg", "" }, { "nickname", name }, { "gender", "男" }, { "figureurl", avatar },
                        { "figureurl_qq_1", avatar }, { "figureurl_qq_2", avatar }, { "is_lost", 0 },
                    };
                default:
                    var info = new Hashtable
                    {
                        { "idstr", id }, { "name", name }, { "screen_name", name }, { "gender", "m" },
                        { "avatar_hd", avatar }, { "avatar_large", avatar }, { "profile_image_url", avatar },
                    };
                    if (long.TryParse(id, out long n)) info["id"] = n;
                    return info;
            }
        }
    }

    /// <summary>The share calls: each answers shareHandler with success and what was shared.</summary>
    public class ShareSDKUtils
    {
        readonly ShareSDK _sdk;
        internal ShareSDKUtils(ShareSDK sdk) { _sdk = sdk; }

        /// <summary>Shows the platform list; the person picks the first platform offered (WeChat when none are named).</summary>
        public void ShowPlatformList(int reqID, PlatformType[] platforms, ShareContent content, int x, int y)
        {
            Share("ShowPlatformList", reqID, platforms != null && platforms.Length > 0 ? platforms[0] : PlatformType.WeChat, content);
        }

        public void ShowShareContentEditor(int reqID, PlatformType platform, ShareContent content) { Share("ShowShareContentEditor", reqID, platform, content); }
        public void ShareContent(int reqID, PlatformType platform, ShareContent content) { Share("ShareContent", reqID, platform, content); }

        void Share(string call, int reqID, PlatformType platform, ShareContent content)
        {
            Hashtable shared = new Hashtable(content != null ? content.fields : new Hashtable());
            _sdk.Answer(call, MiniJSON.jsonEncode(shared), reqID, platform, () => _sdk.shareHandler, () => shared);
        }
    }

    public class ShareContent
    {
        internal readonly Hashtable fields = new Hashtable();
        public void SetText(string text) { fields["text"] = text; }
        public void SetTitle(string title) { fields["title"] = title; }
        public void SetTitleUrl(string url) { fields["titleUrl"] = url; }
        public void SetUrl(string url) { fields["url"] = url; }
        public void SetImageUrl(string url) { fields["imageUrl"] = url; }
        public void SetShareType(int type) { fields["shareType"] = type; }
    }

    /// <summary>JSON text of dictionaries, lists, strings, numbers, booleans and null.</summary>
    public static class MiniJSON
    {
        public static string jsonEncode(object json)
        {
            var sb = new StringBuilder();
            Write(sb, json);
            return sb.ToString();
        }

        static void Write(StringBuilder sb, object v)
        {
            if (v == null) sb.Append("null");
            else if (v is bool b) sb.Append(b ? "true" : "false");
            else if (v is string || v is char || v is Enum) Quote(sb, v.ToString());
            else if (v is IDictionary d)
            {
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry e in d)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    Quote(sb, e.Key.ToString());
                    sb.Append(':');
                    Write(sb, e.Value);
                }
                sb.Append('}');
            }
            else if (v is IEnumerable list)
            {
                sb.Append('[');
                bool first = true;
                foreach (object item in list)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    Write(sb, item);
                }
                sb.Append(']');
            }
            else if (v is float || v is double)
            {
                double g = Convert.ToDouble(v);
                sb.Append(double.IsFinite(g) ? ((IFormattable)v).ToString("R", CultureInfo.InvariantCulture) : "null");
            }
            else if (v.GetType().IsPrimitive || v is decimal) sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
            else Quote(sb, v.ToString());
        }

        static void Quote(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char ch in s)
            {
                int esc = "\"\\\n\r\t\b\f".IndexOf(ch);
                if (esc >= 0) sb.Append('\\').Append("\"\\nrtbf"[esc]);
                else if (ch < ' ') sb.Append("\\u").Append(((int)ch).ToString("x4"));
                else sb.Append(ch);
            }
            sb.Append('"');
        }
    }
}
