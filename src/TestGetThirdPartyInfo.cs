/*
 * Runs a third-party login test through ShareSDK. A Test method asks the SDK for a platform's user
 * info, and OnGetUserInfoResultHandler turns that reply and the platform's auth info into a
 * ThirdPartyUserInfo, then starts the Login coroutine. Login posts the identity to /api/login. On
 * code 0 it fetches the profile and shows the user name; on code 102 it registers the identity and
 * then logs in again. Start must run before any Test method, because it finds the SDK object and
 * installs both result handlers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using VALBETOR.ARStory.JSONPOJO;
using VALBETOR.ARStory.User;
using cn.sharesdk.unity3d;
using UnityEngine;
using UnityEngine.Networking;

public class TestGetThirdPartyInfo : MonoBehaviour
{
    /// <summary>
    /// Every request URL is built by appending a path to this base.
    /// </summary>
    private static string LoginApiUrl = AppConfig.TEST_LOGIN_API_URL;

    private ShareSDK ssdk;

    void Start()
    {

        // Takes the first ShareSDK in the scene; the Test methods call it directly.
        ssdk = FindObjectOfType<ShareSDK>();
        ssdk.showUserHandler = OnGetUserInfoResultHandler;
        ssdk.authHandler = OnAuthResultHandler;
    }

    /// <summary>
    /// On success, both the result table and the SDK's stored auth info for the same platform are
    /// re-encoded to JSON, because the converter takes JSON strings.
    /// </summary>
    void OnGetUserInfoResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {
        Debug.Log("OnGetUserInfoResultHandler");
        if (state == ResponseState.Success)
        {
            Debug.Log("get user info result :");
            Debug.Log(MiniJSON.jsonEncode(result));

            Debug.Log("Get userInfo success !Platform :" + type);
            ThirdPartyUserInfo thirdPartyUserInfo = ThirdPartyUserInfoConverter.Convert(
                MiniJSON.jsonEncode(result),
                MiniJSON.jsonEncode(ssdk.GetAuthInfo(type)),
                GetPlatform(type)
                );
            StartCoroutine(Login(thirdPartyUserInfo));
        }
        else if (state == ResponseState.Fail)
        {
            // A failure result is expected to carry "stack" and "msg" entries.
            Debug.Log("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
        }
        else if (state == ResponseState.Cancel)
        {
            Debug.Log("cancel !");
        }
    }


    void OnAuthResultHandler(int reqID, ResponseState state, PlatformType type, Hashtable result)
    {
        Debug.Log("OnAuthResultHandler");
        if (state == ResponseState.Success)
        {
            // A successful auth may come with a null or empty table, so the JSON is logged only
            // when there are entries.
            if (result != null && result.Count > 0)
            {
                Debug.Log("authorize success !Platform :" + type + "result:" + MiniJSON.jsonEncode(result));
            }
            else
            {
                Debug.Log("authorize success !Platform :" + type);
            }
        }
        else if (state == ResponseState.Fail)
        {
            Debug.Log("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
        }
        else if (state == ResponseState.Cancel)
        {
            Debug.Log("cancel !");
        }
    }

    
    public void TestWeibo()
    {
        Debug.Log("TestWeibo");
        ssdk.GetUserInfo(PlatformType.SinaWeibo);
    }

    public void TestQQ()
    {
        Debug.Log("TestQQ");
        ssdk.GetUserInfo(PlatformType.QQ);
    }

    public void TestWechat()
    {
        Debug.Log("TestWechat");
        ssdk.GetUserInfo(PlatformType.WeChat);
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Any platform other than these three becomes UnKnown, which Convert does not map to a user.
    /// </summary>
    ThirdPartyPlatform GetPlatform(PlatformType type)
    {
        switch (type)
        {
            case PlatformType.WeChat:
                return ThirdPartyPlatform.Wechat;
            case PlatformType.SinaWeibo:
                return ThirdPartyPlatform.Weibo;
            case PlatformType.QQ:
                return ThirdPartyPlatform.QQ;
            default:
                return ThirdPartyPlatform.UnKnown;
        }
    }

    /// <summary>
    /// Sends action=login with identity_type and identifier. Code 0 yields a user id and token that
    /// are passed to GetUserInfo, and code 102 leads to Register. The nested steps are yielded, so
    /// the request is disposed only after they finish.
    /// </summary>
    IEnumerator Login(ThirdPartyUserInfo userInfo)
    {
        Debug.Log("Login start");

        // 先根据第三方账号登录
        WWWForm formData = new WWWForm();
        formData.AddField("action", "login");
        Debug.Log("1");
        Debug.Log(userInfo);
        formData.AddField("identity_type", userInfo.GetLoginTypeInString());
        Debug.Log("identity_type:" + userInfo.GetLoginTypeInString());
        Debug.Log("identifier:" + userInfo.UserId);
        formData.AddField("identifier", userInfo.UserId);
        var www = UnityWebRequest.Post(LoginApiUrl + "/api/login", formData);
        Debug.Log("2");
        // The coroutine resumes only after the request has completed or failed.
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log("网络错误：" + www.error);
        }
        else
        {
            Debug.Log("network complete!");

            string data = www.downloadHandler.text;
            APIResult<UserToken> userToken = JsonUtility.FromJson<APIResult<UserToken>>(data);
            if (userToken.code == 0)
            {
                // Login success
                Debug.Log("0：登录成功");
                UserInfo user = new UserInfo(userToken.data.user_id, userToken.data.token);
                // 显示用户名
                yield return GetUserInfo(user);

            }
            else if (userToken.code == 102)
            {
                Debug.Log("102：请使用第三方信息注册");
                // 进行注册
                // 此处只是为了测试注册
                yield return Register(userInfo);

            }
            else
            {
                Debug.Log(userToken.code);
                Debug.Log("101：账号或密码错误(第三方登录不应该出现)");
                Debug.Log("103：token无效(第三方登录不应该出现)");
            }
        }
        www.Dispose();
    }

    /// <summary>
    /// Checks a saved user id and token with action=verify: code 0 means valid and 103 means the
    /// token is no longer accepted.
    /// </summary>
    IEnumerator Login(UserInfo userInfo)
    {
        WWWForm formData = new WWWForm();
        formData.AddField("action", "verify");
        formData.AddField("user_id", userInfo.UserId);
        formData.AddField("token", userInfo.Token);
        var www = UnityWebRequest.Post(LoginApiUrl + "/api/login", formData);
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log("网络错误：" + www.error);
        }
        else
        {
            Debug.Log("network complete!");

            string data = www.downloadHandler.text;
            APIResult<UserToken> userToken = JsonUtility.FromJson<APIResult<UserToken>>(data);
            if (userToken.code == 0)
            {
                // Login success
                Debug.Log("0：登录成功");
            }
            else if (userToken.code == 103)
            {
                Debug.Log("103：token无效，提示重新登录");
            }
            else
            {
                Debug.Log(userToken.code);
                Debug.Log("101：账号或密码错误(token验证不应该出现)");
                Debug.Log("102：请使用第三方信息注册(token验证不应该出现)");
            }
        }
    }

    /// <summary>
    /// Sends the identity together with nickname and avatar, plus a "data" field built by hand as a
    /// JSON object.
    /// </summary>
    IEnumerator Register(ThirdPartyUserInfo userInfo)
    {
        // 注册
        WWWForm formData = new WWWForm();
        formData.AddField("action", "login");
        formData.AddField("identity_type", userInfo.GetLoginTypeInString());
        formData.AddField("identifier", userInfo.UserId);
        formData.AddField("user_name", userInfo.NickName);
        formData.AddField("avatar", userInfo.Avatar);
        formData.AddField("data", "{\"gender\":" + userInfo.Gender +
        (string.IsNullOrEmpty(userInfo.Phone) ? string.Empty : ",\"phone\":" + MiniJSON.jsonEncode(userInfo.Phone)) +
        (string.IsNullOrEmpty(userInfo.Email) ? string.Empty : ",\"email\":" + MiniJSON.jsonEncode(userInfo.Email)) + "}");
        var www = UnityWebRequest.Post(LoginApiUrl + "/api/register", formData);
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            Debug.Log("network complete!");
            string data = www.downloadHandler.text;
            Debug.Log(data);
            // Only the code matters here, so the envelope is parsed without a payload type.
            APIResult registerResult = JsonUtility.FromJson<APIResult>(data);
            if (registerResult.code == 0)
            {
                Debug.Log("0：注册成功，请登录");
                // After a successful register, the same identity goes back through Login, now as a
                // registered account.
                yield return Login(userInfo);
            }
            else if (registerResult.code == 201)
            {
                Debug.Log("201：注册失败");
            }
        }
        www.Dispose();
    }

    IEnumerator GetUserInfo(UserInfo userInfo)
    {
        // LoginApiUrl is joined into the format string itself, so {0} and {1} are replaced by user
        // id and token in the query string.
        UnityWebRequest www = UnityWebRequest.Get(
            string.Format(LoginApiUrl + "/api/users/{0}/info?token={1}",
            userInfo.UserId, userInfo.Token)
            );
        yield return www.SendWebRequest();

        if (www.isNetworkError || www.isHttpError)
        {
            Debug.Log(www.error);
        }
        else
        {
            Debug.Log("network complete!");

            string data = www.downloadHandler.text;
            Debug.Log(data);
            // 此处只示范显示昵称
            APIResult<UserData> userData = JsonUtility.FromJson<APIResult<UserData>>(data);
            if (userData.code == 0)
            {
                // 获取用户信息成功
                Debug.Log("0：获取信息成功");
                // Looks up the Text by its full hierarchy path, so renaming or moving that object
                // breaks this lookup.
                GameObject.Find("Canvas/login-panel/UserName")
                    .GetComponent<UnityEngine.UI.Text>()
                    .text = userData.data.user_name;
            }
            else if (userData.code == 301)
            {
                Debug.Log("301：用户错误");
            }
            else if (userData.code == 398)
            {
                Debug.Log("398：token失效");
            }
        }

        www.Dispose();
    }

}
