/*
 * Sets up the main scene. It locks portrait and binds ClickFilter to this object's MainGUIScript
 * in Awake. On first use, while PlayerPrefs "usage_first_index" is still 1, it opens Page_Video
 * over the current page with back disabled. When the video reaches its end, ShowTips clears the
 * flag, re-enables back, stops the player and pops the video page.
 */
using PoetryBookVideo.Assets.Scripts.Util;
using UnityEngine;
using UnityEngine.Video;

public class MainSceneInit : MonoBehaviour
{
    void Awake()
    {

        Screen.orientation = ScreenOrientation.Portrait;
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;

        ClickFilter.Instance.Init(GetComponent<MainGUIScript>());
    }

    void Start()
    {
        Screen.orientation = ScreenOrientation.Portrait;
        WindowTools.GetInstance().Recovery();
        if (PlayerPrefs.GetInt("usage_first_index", 1) == 1)
        {
            PageVideo.backable = false;
            PageVideo page = GetComponentInParent<MainGUIScript>().OpenNewPage(GetComponent<MainGUIScript>().GetCurTopPage(), "Page_Video",false) as PageVideo;
            page.mVideoPlayer.loopPointReached += ShowTips;
        }
    }

    private void ShowTips(VideoPlayer player)
    {
        if (PlayerPrefs.GetInt("usage_first_index", 1) != 1)
            return;
        PlayerPrefs.SetInt("usage_first_index", 0);
        PageVideo.backable = true;
        PageVideo videoPage = player.GetComponentInParent<PageVideo>();
        videoPage.mVideoPlayer.Stop();
        GetComponentInParent<MainGUIScript>().BackPage(videoPage);
    }
}
