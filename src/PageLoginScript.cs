/*
 * Signs a user in through ShareSDK and the app's login API, logging each step into the page's
 * "text" field. Start hooks the SDK callbacks and the buttons. The WeChat button asks the SDK for
 * the user's profile, and the SDK answers in OnGetUserInfoResultHandler. That handler turns the
 * profile and auth data into a ThirdPartyUserInfo and posts it to /api/login. A success fetches
 * the profile and shows the avatar; code 102 registers the user and then logs in again. Every
 * request subscription is tied to this component with AddTo, so it is dropped when the component
 * is destroyed.
 */
using UnityEngine;
using System.Collections;
using UniRx;
using VALBETOR.ARStory.JSONPOJO;
using FairyGUI;
using cn.sharesdk.unity3d;
public class PageLoginScript : FairyGUIPage
{
	/// <summary>
	/// Base address for every request in this class; each call appends its own path, such as
	/// "/api/login" or "/api/register".
	/// </summary>
	static string LoginApiUrl = AppConfig.LOGIN_API_URL;
	/// <summary>
	/// Looked up in Start. If the scene has no ShareSDK component, FindObjectOfType returns null
	/// and the handler assignments that follow throw.
	/// </summary>
	ShareSDK ssdk;

	public string temp_user_id;
	protected override void Start()
	{
		base.Start();
		// The callbacks must be assigned before any button can call GetUserInfo or share;
		// otherwise the SDK's results would not reach this page.
		ssdk = GameObject.FindObjectOfType<ShareSDK>();
		ssdk.showUserHandler = OnGetUserInfoResultHandler;
		ssdk.authHandler = OnAuthResultHandler;
		GComponent topBar = _mainView.GetChild("topBar").asCom;
		topBar.GetChild("btn_back").onClick.Set((e) =>
		{
			// Clicks that do not pass ClickFilter are dropped before navigation.
			if (!ClickFilter.Instance.check())
			{
				return;
			}
			this.GetComponentInParent<MainGUIScript>().BackPage(this);
		});
        _mainView.GetChild("btn_login_wx").asButton.onClick.Set(e => 
        {
            TestWechat();
        });
        // Resets the log area; MyLog appends to whatever text is already there.
        _mainView.GetChild("text").text = " ";
        ssdk.shareHandler = this.ShareResultHandler;
        _mainView.GetChild("btn_2").asButton.onClick.Set(e =>
        {

            ShareContent content = new ShareContent();
            content.SetText("this is a test string.");
            content.SetImageUrl("http://ww3.sinaimg.cn/mw690/be159dedgw1evgxdt9h3fj218g0xctod.jpg");
            content.SetTitle("test title");
            content.SetUrl("https://www.bejson.com/");
            content.SetShareType((int)ContentType.Webpage);
            // Opens the SDK's platform picker with the content built above; the outcome arrives in
            // ShareResultHandler.
            ssdk.shareSDKUtils.ShowPlatformList(1, null, content, 0, 0);

        });
    }
    /// <summary>
    /// On success it logs the result and auth info and shows a toast. On failure it reads the
    /// "stack" and "msg" keys of the result table. On cancel it logs and shows a toast.
    /// </summary>
    void ShareResultHandler(int reqID, ResponseState state, PlatformType type, System.Collections.Hashtable result)
    {
        if (state == ResponseState.Success)
        {
            MyLog("get user info result :");
            MyLog(MiniJSON.jsonEncode(result));

            MyLog("AuthInfo:" + MiniJSON.jsonEncode(ssdk.GetAuthInfo(type)));

            MyLog("Get userInfo success !Platform :" + type);
            FairyGUIUtil.ToastCenter("分享成功", 2);
        }
        else if (state == ResponseState.Fail)
        {
            MyLog("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
        }
        else if (state == ResponseState.Cancel)
        {
            MyLog("cancel !");
            FairyGUIUtil.ToastCenter("分享取消", 2);
        }
    }
    /// <summary>
    /// Appends one line per call, e.g. starting from " ", MyLog("a") gives " + a\n".
    /// </summary>
    void MyLog(string str)
    {
        GObject text = _mainView.GetChild("text");
        text.text = text.text + "+ " + str + "\n";
    }
    void ShowAvator(string str)
    {
        _mainView.GetChild("img").asLoader.url = str + " ";
    }
    /// <summary>
    /// Entry point of the login chain. On success, the raw result and the platform's auth info are
    /// both JSON-encoded and passed, with the mapped platform, to the converter. The resulting user
    /// info is then sent to Login.
    /// </summary>
    void OnGetUserInfoResultHandler(int reqID, ResponseState state, PlatformType type, System.Collections.Hashtable result)
	{

		MyLog("OnGetUserInfoResultHandler");

		if (state == ResponseState.Success)
		{
			MyLog("get user info result :");
			MyLog(MiniJSON.jsonEncode(result));

			MyLog("AuthInfo:" + MiniJSON.jsonEncode(ssdk.GetAuthInfo(type)));

			MyLog("Get userInfo success !Platform :" + type);
            VALBETOR.ARStory.User.ThirdPartyUserInfo userInfo = VALBETOR.ARStory.User.ThirdPartyUserInfoConverter.Convert(MiniJSON.jsonEncode(result),
                MiniJSON.jsonEncode(ssdk.GetAuthInfo(type)),
                GetPlatform(type));
            Login(userInfo);
		}
		else if (state == ResponseState.Fail)
		{
			MyLog("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
		}
		else if (state == ResponseState.Cancel)
		{
			MyLog("cancel !");
		}
	}
	/// <summary>
	/// Only logs the outcome and does not start a login. The result table is null-checked on
	/// success only; the failure branch indexes it directly.
	/// </summary>
	void OnAuthResultHandler(int reqID, ResponseState state, PlatformType type, System.Collections.Hashtable result)
	{
		MyLog("OnAuthResultHandler");

		if (state == ResponseState.Success)
		{
			if (result != null && result.Count > 0)
			{
				MyLog("authorize success !Platform :" + type + "result:" + MiniJSON.jsonEncode(result));
			}
			else
			{
				MyLog("authorize success !Platform :" + type);
			}
		}
		else if (state == ResponseState.Fail)
		{
			MyLog("fail! throwable stack = " + result["stack"] + "; error msg = " + result["msg"]);
		}
		else if(state == ResponseState.Cancel)
		{
			MyLog("cancel !");
		}
	}
	/// <summary>
	/// Each Test method only requests the profile; the answer comes back through
	/// OnGetUserInfoResultHandler. Start wires only TestWechat to a button.
	/// </summary>
	public void TestWeibo()
	{
		MyLog("TestWeibo");
		ssdk.GetUserInfo(PlatformType.SinaWeibo);
	}
	public void TestQQ()
	{
		MyLog("TestQQ");
		ssdk.GetUserInfo(PlatformType.QQ);
	}
	public void TestWechat()
	{
		MyLog("TestWechat");
		ssdk.GetUserInfo(PlatformType.WeChat);
	}
    /// <summary>
    /// Any SDK platform other than WeChat, SinaWeibo or QQ maps to UnKnown.
    /// </summary>
    private VALBETOR.ARStory.User.ThirdPartyPlatform GetPlatform(PlatformType type)
    {
        switch (type)
        {
            case PlatformType.WeChat:
                return VALBETOR.ARStory.User.ThirdPartyPlatform.Wechat;
            case PlatformType.SinaWeibo:
                return VALBETOR.ARStory.User.ThirdPartyPlatform.Weibo;
            case PlatformType.QQ:
                return VALBETOR.ARStory.User.ThirdPartyPlatform.QQ;
            default:
                return VALBETOR.ARStory.User.ThirdPartyPlatform.UnKnown;
        }
    }

    /// <summary>
    /// Posts action=login with the identity type and identifier. Code 0 builds a UserInfo from the
    /// returned user_id and token and fetches the profile. Code 102 registers the user. Any other
    /// code, and any network error, is only logged.
    /// </summary>
    private void Login(VALBETOR.ARStory.User.ThirdPartyUserInfo userInfo)
    {
        MyLog("Login start");
        WWWForm form = new WWWForm();
        form.AddField("action", "login");
        MyLog("1");
        form.AddField("identity_type", userInfo.GetLoginTypeInString());
        MyLog("identity_type:"+ userInfo.GetLoginTypeInString());
        MyLog("identifier:" + userInfo.UserId);
        form.AddField("identifier", userInfo.UserId);
        ObservableWWW.PostWWW(LoginApiUrl+"/api/login", form).Subscribe(
            rd => {
                MyLog("network complete!");
                string json = rd.text;
                MyLog(json);
                // JsonUtility leaves fields that are missing from the JSON at their defaults, so a
                // body without "code" parses as code 0.
                var result = JsonUtility.FromJson<APIResult<UserToken>>(json);
                if (result.code == 0) { 
                    MyLog("0：登录成功");
                    VALBETOR.ARStory.User.UserInfo user = new VALBETOR.ARStory.User.UserInfo(result.data.user_id, result.data.token);
                    GetUserInfo(user);
                }
                else if (result.code == 102)
                {
                    MyLog("102：请使用第三方信息注册");
                    Register(userInfo);
                }
                else
                {
                    MyLog("code:"+result.code);
                    MyLog("101：账号或密码错误(第三方登录不应该出现)");
                    MyLog("103：token无效(第三方登录不应该出现)");
                }

            },
            e => { MyLog("网络错误："+e); }
            ).AddTo(this);

    }
    /// <summary>
    /// Checks a stored user_id and token with action=verify. Code 0 and code 103 are only logged
    /// here, and request errors go to the Unity console instead of the page log.
    /// </summary>
    private void Login(VALBETOR.ARStory.User.UserInfo userInfo)
    {
        WWWForm form = new WWWForm();
        form.AddField("action", "verify");
        form.AddField("user_id", userInfo.UserId);
        form.AddField("token", userInfo.Token);
        ObservableWWW.PostWWW(LoginApiUrl + "/api/login", form).Subscribe(
            rd => {
                MyLog("network complete!");
                string json = rd.text;
                MyLog(json);
                var result = JsonUtility.FromJson<APIResult<UserToken>>(json);
                if (result.code == 0)
                {
                    MyLog("0：登录成功");
                }
                else if (result.code == 103)
                {
                    MyLog("103：token无效，提示重新登录");
                   
                }
                else{
                    MyLog("code: " + result.code);
                    MyLog("101：账号或密码错误(token验证不应该出现)");
                    MyLog("102：请使用第三方信息注册(token验证不应该出现)");
                }
            },
            e => { Debug.LogWarning(e); }
            ).AddTo(this);
    }
    /// <summary>
    /// Registers with the same identifier used for login. On code 0 it calls the third-party Login
    /// again, which is expected to return 0 this time and go on to GetUserInfo. Code 201 is logged,
    /// and other codes are ignored.
    /// </summary>
    private void Register(VALBETOR.ARStory.User.ThirdPartyUserInfo userInfo)
    {
        WWWForm form = new WWWForm();
        form.AddField("action", "login");
        form.AddField("identity_type", userInfo.GetLoginTypeInString());
        form.AddField("identifier", userInfo.UserId);
        form.AddField("user_name", userInfo.NickName);
        form.AddField("avatar", userInfo.Avatar);
        // Builds the "data" JSON by hand. Gender is inserted as it stands, while phone and email
        // are added only when non-empty and are quoted by MiniJSON, e.g. Gender 1 and Phone "123"
        // give {"gender":1,"phone":"123"}.
        form.AddField("data", "{\"gender\":"+ userInfo.Gender+
            (string.IsNullOrEmpty(userInfo.Phone) ? string.Empty :",\"phone\":"+MiniJSON.jsonEncode(userInfo.Phone))+
            (string.IsNullOrEmpty(userInfo.Email) ? string.Empty : ",\"email\":" + MiniJSON.jsonEncode(userInfo.Email))+
            "}");
        // Keeps the identifier of the latest registration attempt in a public field.
        temp_user_id = userInfo.UserId;
        ObservableWWW.PostWWW(LoginApiUrl + "/api/register", form).Subscribe(
            rd => {
                MyLog("network complete!");
                string json = rd.text;
                MyLog(json);
                var result = JsonUtility.FromJson<APIResult>(json);
                if (result.code == 0)
                {
                    MyLog("0：注册成功，请登录");
                    Login(userInfo);
                }
                else if (result.code == 201)
                {
                    MyLog("201：注册失败");
                }
            },
            e => { Debug.LogWarning(e); }
            ).AddTo(this);
    }
    private void GetUserInfo(VALBETOR.ARStory.User.UserInfo userInfo)
    {
        // User id and token travel in the URL path and query string.
        ObservableWWW.GetWWW(string.Format(LoginApiUrl + "/api/users/{0}/info?token={1}", userInfo.UserId, userInfo.Token)).Subscribe(
            rd => {
                MyLog("network complete!");
                string json = rd.text;
                MyLog("!!!!data:" + json);
                var result = JsonUtility.FromJson<APIResult<UserData>>(json);
                // Only code 0 updates the avatar; codes 301 and 398 are logged, and other codes
                // are ignored.
                if (result.code == 0)
                {
                    MyLog("0：获取信息成功");
                    ShowAvator(result.data.avatar);
                }
                else if (result.code == 301)
                {
                    MyLog("301：用户错误");
                }
                else if (result.code == 398)
                {
                    MyLog("398：token失效");
                   
                }
            },
            e => { Debug.LogWarning(e); }
            ).AddTo(this);
    }
}
