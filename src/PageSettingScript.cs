/*
 * Shows and edits app settings. Start wires back, clear-cache, update-check, two carrier-network
 * toggles and contact items, and Load refreshes what they display each time the page loads. Load
 * reads the toggle fields that Start assigns, so it relies on Start having run first. The toggles
 * write straight into UserSetting, and the cache text is recomputed from PlayerInterface after
 * every clear.
 */
using DG.Tweening;
using FairyGUI;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using PoetryBookVideo.Assets.Scripts.Util;

public class PageSettingScript : FairyGUIPage
{
    private GComponent _mobileNetworkAudioToggle;
    private GComponent _mobileNetworkDownloadToggle;
    private GComponent _contentView;

    /// <summary>
    /// Caches the content container in which both Start and Load look up items.
    /// </summary>
    public override void InitUIView()
    {
        base.InitUIView();
        _contentView = _mainView.GetChild("content").asCom;
    }

    protected override void Start()
    {
        base.Start();

        GComponent topBar = _mainView.GetChild("topBar").asCom;
        
        topBar.GetChild("btn_back").onClick.Set(e =>
        {
            if (!ClickFilter.Instance.check())
            {
                return;
            }
            GetComponentInParent<MainGUIScript>().BackPage(this);
        });

        _contentView.GetChild("item_clear").onClick.Set(e =>
        {
            if (!ClickFilter.Instance.check())
            {
                return;
            }
                
            // The cache is cleared only after the dialog is confirmed, and the label then shows
            // the new size.
            FairyGUIUtil.DialogPage(this, string.Empty, "确定清除缓存吗？", () =>
            {
                var playerInterface = FindObjectOfType<ContentPlayerCreator>().GetComponent<PlayerInterface>();
                playerInterface.ClearCache();
                long _cacheSize = playerInterface.GetCacheSize();
                // Shows whole megabytes by integer division: 5,000,000 bytes gives 4882 KB and
                // then 4 MB.
                _contentView.GetChild("item_clear").asCom.GetChild("text").text = _cacheSize / 1024 / 1024 + " MB";
            }, null, "确定", "取消");
        });

        _contentView.GetChild("item_update").onClick.Set(e =>
        {
            if (!ClickFilter.Instance.check())
            {
                return;
            }
            var checkUpdate = FindObjectOfType<CheckUpdate>();
            if (checkUpdate != null)
            {
                FindObjectOfType<CheckUpdate>().CheckAppUpdate();
            }
            
        });

        _mobileNetworkAudioToggle = _contentView.GetChild("item1").asCom.GetChild("btn_radio").asCom;
        _mobileNetworkAudioToggle.onClick.Set(e =>
        {
            if (!ClickFilter.Instance.check())
            {
                return;
            }
            // Flips the controller between 0 and 1 and stores whether it is now 1: ~0 & 1 is 1
            // (on), and ~1 & 1 is 0 (off).
            UserSetting.DownLoadAudioInReachableViaCarrierDataNetwork = (_mobileNetworkAudioToggle.GetControllerAt(0).selectedIndex = ~_mobileNetworkAudioToggle.GetControllerAt(0).selectedIndex & 1) == 1;
        });

        _mobileNetworkDownloadToggle = _contentView.GetChild("item2").asCom.GetChild("btn_radio").asCom;
        _mobileNetworkDownloadToggle.onClick.Set(e =>
        {
            if (!ClickFilter.Instance.check())
            {
                return;
            }
            UserSetting.DownLoadResInReachableViaCarrierDataNetwork = (_mobileNetworkDownloadToggle.GetControllerAt(0).selectedIndex = ~_mobileNetworkDownloadToggle.GetControllerAt(0).selectedIndex & 1) == 1;
        });

        // The version label is Application.version with a V prefix.
        _contentView.GetChild("item_update").asCom.GetChild("text").text = "V"+ Application.version;
        // The remaining items show fixed contact texts and open a native or browser action on tap.
        _contentView.GetChild("item_qq").asCom.GetChild("text").text = "100000000";

        _contentView.GetChild("item_qq").asCom.onClick.Set(e =>
        {
            Native.JoinQQGroup("YOUR_QQ_GROUP_KEY");
        });
        _contentView.GetChild("item_contact").asCom.GetChild("text").text = "info@studio.example";

        _contentView.GetChild("item_contact").asCom.onClick.Set(e =>
        {
            Native.jumpToEmail("info@studio.example");
        });

        _contentView.GetChild("item_douyin").asCom.GetChild("text").text = "studio_channel";
        _contentView.GetChild("item_douyin").asCom.onClick.Set(e => {
            Application.OpenURL("http://video.example/studio_channel/");
        });
    }

    /// <summary>
    /// Syncs the toggle states from UserSetting, where index 1 means on, and refreshes the cache
    /// size each time the page loads.
    /// </summary>
    public override void Load()
    {
        _mobileNetworkAudioToggle.GetControllerAt(0).selectedIndex = UserSetting.DownLoadAudioInReachableViaCarrierDataNetwork ? 1 : 0;
        _mobileNetworkDownloadToggle.GetControllerAt(0).selectedIndex = UserSetting.DownLoadResInReachableViaCarrierDataNetwork ? 1 : 0;

        var playerInterface = FindObjectOfType<ContentPlayerCreator>().GetComponent<PlayerInterface>();
        long _cacheSize = playerInterface.GetCacheSize();
        _contentView.GetChild("item_clear").asCom.GetChild("text").text = _cacheSize / 1024 / 1024 + " MB";

        var checkUpdate = FindObjectOfType<CheckUpdate>();
        if (checkUpdate != null)
        {
            // The update dot is only ever turned on here; nothing on this page hides it again.
            if (checkUpdate.needToUpdate)
            {
                _contentView.GetChild("item_update").asCom.GetChild("point").visible = true;
            }
        }
    }
}
