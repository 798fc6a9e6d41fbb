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
        // Identifier and version are set before any scene is registered or run, and Player.Run
        // comes last, after every scene, the RawImage prefab and the command are in place.
        Application.ProductIdentifier = BUNDLE_ID;
        Application.ProductVersion = VERSION;
        // Each name is paired with a builder below; Splash is the one started at the end.
        Player.RegisterScene("Splash", BuildSplash);
        Player.RegisterScene("Main", BuildMain);
        Player.RegisterScene("Test", BuildTest);
        Player.RegisterScene("DebugSetting", BuildDebugSetting);
        Player.RegisterScene("Reading", BuildReading);
        // Each call of the factory makes a fresh GameObject with only a RectTransform and a
        // RawImage.
        Resources.RegisterPrefab("RawImage", () => new GameObject("RawImage", typeof(RectTransform), typeof(RawImage)));
        // The handler returns false and does nothing when no MainGUIScript exists or its root has
        // no child with that name; in Reading, "open Page_Store" fails because only Page_Reading,
        // Page_Video, Page_SwitchScene and PageReadingBlack sit under MainGUI.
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
    /// A GameObject holding a UIPanel on a component of the package (MainUI unless named).
    /// </summary>
    static GameObject Panel(string name, Transform parent, int sortingOrder, bool active, string package = "MainUI")
    {
        var go = new GameObject(name);
        // A null parent leaves the panel at the scene root, as with Splash and Page_Update.
        if (parent != null)
        {
            go.transform.SetParent(parent);
        }
        var panel = go.AddComponent<UIPanel>();
        panel.packageName = package;
        // The GameObject name doubles as the package component's name, so a panel is always named
        // after what it shows.
        panel.componentName = name;
        panel.sortingOrder = sortingOrder;
        go.SetActive(active);
        return go;
    }

    static T Page<T>(string name, Transform parent, bool active = false) where T : Component
    {
        // Pages sort at order 0 and start inactive unless asked; the page script sits on the same
        // GameObject as its UIPanel.
        return Panel(name, parent, 0, active).AddComponent<T>();
    }

    /// <summary>
    /// A GameObject holding a uGUI component.
    /// </summary>
    static T UI<T>(string name, Transform parent, bool active = true) where T : Component
    {
        // The RectTransform comes with the object, and active is set before AddComponent, so on an
        // inactive object the component's Awake waits until it is activated.
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent);
        go.SetActive(active);
        return go.AddComponent<T>();
    }

    static void BuildSplash()
    {
        Panel("Splash", null, 0, true).AddComponent<Splash>();
    }

    static void BuildMain()
    {
        var root = new GameObject("MainGUI");
        // Every page below is a child of this root, which is what the open command searches.
        var main = root.AddComponent<MainGUIScript>();
        root.AddComponent<MainSceneInit>();
        Transform t = root.transform;

        // Page_Index is the only page built active, and it is handed to MainGUIScript as its index
        // page.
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
        Scanner(Page<PageScannerScript>("Page_Scanner", t));
        Page<PageScannerScript_Native>("Page_Scanner_Native", t);
        Page<PageLoginScript>("Page_Login", t);
        Page<PageMenuScript>("Page_Menu", t);
        Page<PageBookShelfScript>("Page_BookShelf_Search", t);

        PageVideo video = Page<PageVideo>("Page_Video", t);
        // The intro clip is assigned from Resources but doesn't start, since playOnAwake is off.
        video.mVideoPlayer = video.gameObject.AddComponent<VideoPlayer>();
        video.mVideoPlayer.playOnAwake = false;
        video.mVideoPlayer.clip = Resources.Load<VideoClip>("Video/intro");

        // Order 100 draws the scene-switch panel over the order-0 pages; Page_Update at 200 draws
        // above both.
        Panel("Page_SwitchScene", t, 100, true).AddComponent<PageSwitchScene>();

        var services = new GameObject("Services");
        services.AddComponent<ContentPlayerCreator>();
        services.AddComponent<ChannelAnalysis>();
        services.AddComponent<AppStatusBar>();
        services.AddComponent<AppEntrance>();
        new GameObject("ShareSDK").AddComponent<cn.sharesdk.unity3d.ShareSDK>();
        var update = services.AddComponent<CheckUpdate>();
        // Page_Update is a root panel, not under MainGUI, so the open command can't reach it;
        // CheckUpdate holds it through its page field.
        update.page = Panel("Page_Update", null, 200, false).GetComponent<UIPanel>();

        var toDebug = new GameObject("ToDebugSetting").AddComponent<ToDebugSetting>();
        // SettingButton starts inactive while DisplayButton is active and calls DisplayButton on
        // click; both are children of ToDebugSetting.
        toDebug.SettingButton = UI<Button>("SettingButton", toDebug.transform, false);
        UI<Button>("DisplayButton", toDebug.transform).onClick.AddListener(toDebug.DisplayButton);
    }

    static void BuildDebugSetting()
    {
        var debug = new GameObject("DebugSetting").AddComponent<DebugSetting>();
        // All the controls below are children of this Panel object, which DebugSetting holds.
        debug.Panel = new GameObject("Panel");
        Transform p = debug.Panel.transform;
        p.SetParent(debug.transform);
        debug.Test_Field = UI<Toggle>("Test_Field", p);
        debug.CoverTime = UI<InputField>("CoverTime", p);
        debug.Channel = UI<Text>("Channel", p);
        debug.changeSourceButton = UI<Button>("changeSourceButton", p);
        // The label is a child of the button it names.
        debug.changeSourceText = UI<Text>("changeSourceText", debug.changeSourceButton.transform);
        debug.changeSourceButton.onClick.AddListener(debug.SwitchSource);
        UI<Button>("Close", p).onClick.AddListener(debug.Close);
    }

    /// <summary>
    /// The test scene: the preset book list and its detail on the Test package's views, the login
    /// test with the user name it shows, BookUI, a NetworkImage, and a VideoPlayerController. No code
    /// calls its PlayVideo and an inspector's button can't pass it a list, so two buttons play
    /// Video/intro twice, from Resources and as files; a double tap stops it (its Update).
    /// </summary>
    static void BuildTest()
    {
        // The Test package is added and MyGLoader set before the panels that name the Test package
        // are created.
        UIPackage.AddPackage("FairyGUI/Test");
        UIObjectFactory.SetLoaderExtension(typeof(MyGLoader));
        var books = new GameObject("Books").transform;
        Panel("BookList", books, 0, true, "Test").AddComponent<BookList>();
        // BookDetail starts hidden under the same Books root as BookList.
        Panel("BookDetail", books, 0, false, "Test").AddComponent<BookDetail>();
        new GameObject("ShareSDK").AddComponent<cn.sharesdk.unity3d.ShareSDK>();
        new GameObject("TestGetThirdPartyInfo").AddComponent<TestGetThirdPartyInfo>();
        new GameObject("BookUI").AddComponent<BookUI>();

        var canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        var login = new GameObject("login-panel");
        login.transform.SetParent(canvas.transform);
        UI<Text>("UserName", login.transform);
        // The avatar URL is the test login server's base address plus /img/avatar.png.
        UI<Image>("NetworkImage", canvas.transform).gameObject.AddComponent<NetworkImage>().imageUrl = AppConfig.TEST_LOGIN_API_URL + "/img/avatar.png";

        var video = new GameObject("Video");
        // Both players are kept from starting by themselves; the VideoPlayerController on the same
        // object drives them.
        video.AddComponent<VideoPlayer>().playOnAwake = false;
        video.AddComponent<AudioSource>().playOnAwake = false;
        var controller = video.AddComponent<VideoPlayerController>();
        // An absolute path into the project's Resources folder, for the file mode that the second
        // button asks for with true; the first button passes Resources names without extension.
        string clip = Application.dataPath + "/Resources/Video/intro.mp4";
        UI<Button>("PlayVideo", canvas.transform).onClick.AddListener(() => controller.PlayVideo(new[] { "Video/intro", "Video/intro" }));
        UI<Button>("PlayVideoFiles", canvas.transform).onClick.AddListener(() => controller.PlayVideo(new[] { clip, clip }, true));
    }

    /// <summary>
    /// The scanner page's objects: FairyGUI's stage camera, and the hidden scanner object whose
    /// canvas shows the webcam's picture in a RawImage under the page.
    /// </summary>
    static void Scanner(PageScannerScript page)
    {
        var stage = new GameObject("Stage Camera", typeof(StageCamera));
        // The stage camera object gets StageCamera at creation and its Camera afterwards, cleared
        // to a solid color.
        page.stageCamera = stage.AddComponent<Camera>();
        page.stageCamera.clearFlags = CameraClearFlags.SolidColor;
        page.scannerObj = new GameObject("Scanner");
        page.Audio = page.scannerObj.AddComponent<AudioSource>();
        var cam = new GameObject("Canvas Camera");
        cam.transform.SetParent(page.scannerObj.transform);
        page.CanvasCamera = cam.AddComponent<Camera>();
        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        canvas.transform.SetParent(page.scannerObj.transform);
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = page.CanvasCamera;
        var image = new GameObject("RawImage", typeof(RectTransform));
        image.transform.SetParent(canvas.transform);
        // The starting size is 1080 by 1440, a 3:4 portrait; with WidthControlsHeight the fitter
        // then sets the height from the width and its aspect ratio.
        image.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, 1440);
        page.Image = image.AddComponent<UnityEngine.UI.RawImage>();
        page.fit = image.AddComponent<UnityEngine.UI.AspectRatioFitter>();
        page.fit.aspectMode = UnityEngine.UI.AspectRatioFitter.AspectMode.WidthControlsHeight;
        // Deactivated last, after its children exist, so the canvas, its camera and the image
        // start hidden with it.
        page.scannerObj.SetActive(false);
    }

    static void BuildReading()
    {
        var root = new GameObject("MainGUI");
        var main = root.AddComponent<MainGUIScript>();
        Transform t = root.transform;
        PageReading reading = Page<PageReading>("Page_Reading", t, true);
        // In Reading, Page_Reading is both the only page built active and the index page.
        main.IndexPage = reading;
        PageVideo video = Page<PageVideo>("Page_Video", t);
        video.mVideoPlayer = video.gameObject.AddComponent<VideoPlayer>();
        video.mVideoPlayer.playOnAwake = false;
        // The same PageVideo setup as in Main, but with the help clip.
        video.mVideoPlayer.clip = Resources.Load<VideoClip>("Video/help");
        Panel("Page_SwitchScene", t, 100, true).AddComponent<PageSwitchScene>();
        // Order 50 draws the black panel between the pages at 0 and the scene switch at 100; this
        // one instance also goes to DynamicLoadData and GradientBlackScreen.
        PageReadingBlack black = Panel("PageReadingBlack", t, 50, true).AddComponent<PageReadingBlack>();

        var camera = new GameObject("CameraDevice").AddComponent<CameraDeviceBehaviour>();
        var render = new GameObject("RenderCamera").AddComponent<RenderCameraBehaviour>();
        // The render camera looks down from 1 unit above the targets, so a target fills about a third of the view.
        render.transform.position = new Vector3(0, 1, 0);
        new GameObject("Stage Camera", typeof(Camera), typeof(StageCamera));
        // EasyARBehaviour is added at creation and DynamicLoadData afterwards, on the same object.
        var easyAR = new GameObject("EasyAR", typeof(EasyARBehaviour)).AddComponent<DynamicLoadData>();
        easyAR.PageReadingBlack = black;

        Transform canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
        var tips = UI<ColorQuadTips>("ColorQuadTips", canvas);
        tips.gameObject.AddComponent<Text>().text = "请将书页放在摄像头下方";
        tips._pageReading = reading;
        var gradient = UI<GradientBlackScreen>("GradientBlackScreen", canvas);
        // The black screen's RawImage starts fully transparent, and the object is deactivated only
        // after its child tips and references are set.
        gradient.gameObject.AddComponent<RawImage>().color = new Color(0, 0, 0, 0);
        gradient.blackScreenTips = UI<RawImage>("BlackScreenTips", gradient.transform);
        gradient.blackScreenTipsText = UI<Text>("BlackScreenTipsText", gradient.transform);
        gradient.blackScreenTipsText.text = "点击屏幕继续阅读";
        gradient._MainGUIStript = main;
        gradient._Page_Reading_black = black;
        gradient.gameObject.SetActive(false);
        tips.gradientBlackScreen = gradient;
        var volumeTips = UI<VolumeTips>("VolumeTips", canvas);
        volumeTips.gameObject.AddComponent<Text>();
        // ColorQuadTips is the shared link: VolumeTips, PageVideo and ColorQuad all point at it,
        // and it points back at the reading page and the black screen.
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
        // The reading page gets the same VolumeAdjust that sits on Services.
        reading.VolumeAdjust = services.AddComponent<VolumeAdjust>();
        services.AddComponent<AppStatusBar>();
        // On its own object, AudioPlayerControllerCreator picks the narration player in its Awake.
        new GameObject("AudioPlayer").AddComponent<AudioPlayerControllerCreator>();
    }
}
