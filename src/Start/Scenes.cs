/*
 * The start: builds each scene's objects with their components and the fields that the scene's
 * inspector sets, registers the scenes with the player, and hands it the Splash scene.
 */
using System;
using FairyGUI;
using EasyAR;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public static class Scenes
{
    public const string BUNDLE_ID = "cn.talnonex.reader";
    public const string VERSION = "1.2.0";

    public static void Main(string[] args)
    {
        Application.ProductIdentifier = BUNDLE_ID;
        Application.ProductVersion = VERSION;
        Player.RegisterScene("Splash", BuildSplash);
        Player.RegisterScene("Main", BuildMain);
        Player.RegisterScene("Reading", BuildReading);
        Resources.RegisterPrefab("RawImage", () => new GameObject("RawImage", typeof(RectTransform), typeof(RawImage)));
        Player.AddCommand("open", "<page> - opens a Main page over the current one, as a button wired in the scene would", page =>
        {
            MainGUIScript main = UnityEngine.Object.FindObjectOfType<MainGUIScript>();
            if (main == null || main.transform.Find(page) == null)
            {
                return false;
            }
            main.OpenNewPage(main.GetCurTopPage(), page);
            return true;
        });
        Player.Run("Splash");
    }

    /// <summary>
    /// A GameObject holding a UIPanel on a MainUI component.
    /// </summary>
    static GameObject Panel(string name, Transform parent, int sortingOrder, bool active)
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent);
        }
        var panel = go.AddComponent<UIPanel>();
        panel.packageName = "MainUI";
        panel.componentName = name;
        panel.sortingOrder = sortingOrder;
        go.SetActive(active);
        return go;
    }

    static T Page<T>(string name, Transform parent, bool active = false) where T : Component
    {
        return Panel(name, parent, 0, active).AddComponent<T>();
    }

    static void BuildSplash()
    {
        Panel("Splash", null, 0, true).AddComponent<Splash>();
    }

    static void BuildMain()
    {
        var root = new GameObject("MainGUI");
        var main = root.AddComponent<MainGUIScript>();
        root.AddComponent<MainSceneInit>();
        Transform t = root.transform;

        main.IndexPage = Page<PageIndexScript>("Page_Index", t, true);
        Page<PageStoreScript>("Page_Store", t);
        Page<PageClassifyScript>("Page_Classification", t);
        Page<PageCategoryScript>("Page_Category", t);
        Page<PageThemeScript>("Page_Theme", t);
        Page<PageTagScript>("Page_Tag", t);
        Page<PageDetailScript>("Page_Detail", t);
        Page<PageHolderDetailScript>("Page_Detail_Holder", t);
        Page<PageAudioPlayerScript>("Page_AudioPlayer", t);
        Page<PageSearchScript>("Page_Search", t);
        Page<PageSearchResultScript>("Page_Search_Result", t);
        Page<PageSettingScript>("Page_Setting", t);
        Page<PageScannerScript>("Page_Scanner", t);
        Page<PageScannerScript_Native>("Page_Scanner_Native", t);
        Page<PageLoginScript>("Page_Login", t);
        Page<PageMenuScript>("Page_Menu", t);
        Page<PageBookShelfScript>("Page_BookShelf_Search", t);

        PageVideo video = Page<PageVideo>("Page_Video", t);
        video.mVideoPlayer = video.gameObject.AddComponent<VideoPlayer>();
        video.mVideoPlayer.playOnAwake = false;
        video.mVideoPlayer.clip = Resources.Load<VideoClip>("Video/intro");

        Panel("Page_SwitchScene", t, 100, true).AddComponent<PageSwitchScene>();

        var services = new GameObject("Services");
        services.AddComponent<ContentPlayerCreator>();
        services.AddComponent<ChannelAnalysis>();
        services.AddComponent<AppStatusBar>();
        services.AddComponent<AppEntrance>();
        var update = services.AddComponent<CheckUpdate>();
        update.page = Panel("Page_Update", null, 200, false).GetComponent<UIPanel>();
    }

    static T Ui<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    static void BuildReading()
    {
        var root = new GameObject("MainGUI");
        var main = root.AddComponent<MainGUIScript>();
        Transform t = root.transform;
        PageReading reading = Page<PageReading>("Page_Reading", t, true);
        main.IndexPage = reading;
        PageVideo video = Page<PageVideo>("Page_Video", t);
        video.mVideoPlayer = video.gameObject.AddComponent<VideoPlayer>();
        video.mVideoPlayer.playOnAwake = false;
        video.mVideoPlayer.clip = Resources.Load<VideoClip>("Video/help");
        Panel("Page_SwitchScene", t, 100, true).AddComponent<PageSwitchScene>();
        PageReadingBlack black = Panel("PageReadingBlack", t, 50, true).AddComponent<PageReadingBlack>();

        var camera = new GameObject("CameraDevice").AddComponent<CameraDeviceBehaviour>();
        var render = new GameObject("RenderCamera").AddComponent<RenderCameraBehaviour>();
        // The render camera looks down from 1 unit above the targets, so a target fills about a third of the view.
        render.transform.position = new Vector3(0, 1, 0);
        new GameObject("Stage Camera", typeof(Camera), typeof(StageCamera));
        var easyAR = new GameObject("EasyAR", typeof(EasyARBehaviour)).AddComponent<DynamicLoadData>();
        easyAR.PageReadingBlack = black;

        Transform canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
        var tips = Ui<ColorQuadTips>("ColorQuadTips", canvas);
        tips.gameObject.AddComponent<Text>().text = "请将书页放在摄像头下方";
        tips._pageReading = reading;
        var gradient = Ui<GradientBlackScreen>("GradientBlackScreen", canvas);
        gradient.gameObject.AddComponent<RawImage>().color = new Color(0, 0, 0, 0);
        gradient.blackScreenTips = Ui<RawImage>("BlackScreenTips", gradient.transform);
        gradient.blackScreenTipsText = Ui<Text>("BlackScreenTipsText", gradient.transform);
        gradient.blackScreenTipsText.text = "点击屏幕继续阅读";
        gradient._MainGUIStript = main;
        gradient._Page_Reading_black = black;
        gradient.gameObject.SetActive(false);
        tips.gradientBlackScreen = gradient;
        var volumeTips = Ui<VolumeTips>("VolumeTips", canvas);
        volumeTips.gameObject.AddComponent<Text>();
        volumeTips.colorQuadTips = tips;
        video.mColorQuadTips = tips;
        video.mCameraDeviceBaseBehaviour = camera;

        // The frame that ResController copies onto a found target (found by name, so active); only its copies are drawn.
        var quad = new GameObject("Quad", typeof(MeshRenderer));
        quad.GetComponent<Renderer>().enabled = false;
        quad.AddComponent<ColorQuad>().colorQuadTips = tips;

        new GameObject("TipsController").AddComponent<TipsController>();
        var services = new GameObject("Services");
        services.AddComponent<EnergySaving>();
        reading.VolumeAdjust = services.AddComponent<VolumeAdjust>();
        services.AddComponent<AppStatusBar>();
        new GameObject("AudioPlayer").AddComponent<AudioPlayerControllerCreator>();
    }
}
