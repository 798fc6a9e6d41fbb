/*
 * The start: builds each scene's objects with their components and the fields that the scene's
 * inspector sets, registers the scenes with the player, and hands it the Splash scene.
 */
using System;
using FairyGUI;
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
        Player.RegisterScene("DebugSetting", BuildDebugSetting);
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

    /// <summary>
    /// A GameObject holding a uGUI component.
    /// </summary>
    static T UI<T>(string name, Transform parent, bool active = true) where T : Component
    {
        var go = new GameObject(name);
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

        var toDebug = new GameObject("ToDebugSetting").AddComponent<ToDebugSetting>();
        toDebug.SettingButton = UI<Button>("SettingButton", toDebug.transform, false);
        UI<Button>("DisplayButton", toDebug.transform).onClick.AddListener(toDebug.DisplayButton);
    }

    static void BuildDebugSetting()
    {
        var debug = new GameObject("DebugSetting").AddComponent<DebugSetting>();
        debug.Panel = new GameObject("Panel");
        Transform p = debug.Panel.transform;
        p.SetParent(debug.transform);
        debug.Test_Field = UI<Toggle>("Test_Field", p);
        debug.CoverTime = UI<InputField>("CoverTime", p);
        debug.Channel = UI<Text>("Channel", p);
        debug.changeSourceButton = UI<Button>("changeSourceButton", p);
        debug.changeSourceText = UI<Text>("changeSourceText", debug.changeSourceButton.transform);
        debug.changeSourceButton.onClick.AddListener(debug.SwitchSource);
        UI<Button>("Close", p).onClick.AddListener(debug.Close);
    }
}
