/*
 * The start: builds each scene's objects with their components and the fields that the scene's
 * inspector sets, registers the scenes with the player, and hands it the Splash scene.
 */
using System;
using FairyGUI;
using UnityEngine;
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
        Scanner(Page<PageScannerScript>("Page_Scanner", t));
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

    /// <summary>
    /// The scanner page's objects: FairyGUI's stage camera, and the hidden scanner object whose
    /// canvas shows the webcam's picture in a RawImage under the page.
    /// </summary>
    static void Scanner(PageScannerScript page)
    {
        var stage = new GameObject("Stage Camera", typeof(StageCamera));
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
        image.GetComponent<RectTransform>().sizeDelta = new Vector2(1080, 1440);
        page.Image = image.AddComponent<UnityEngine.UI.RawImage>();
        page.fit = image.AddComponent<UnityEngine.UI.AspectRatioFitter>();
        page.fit.aspectMode = UnityEngine.UI.AspectRatioFitter.AspectMode.WidthControlsHeight;
        page.scannerObj.SetActive(false);
    }
}
