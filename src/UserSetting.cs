/*
 * Controls permission to download over mobile data: two flags persisted in PlayerPrefs as 1 or 0,
 * and two static flags that last only for the current run.
 */
using UnityEngine;

public class UserSetting
{
    public static bool DownLoadAudioInReachableViaCarrierDataNetwork
    {
        get
        {
            // A missing key defaults to 0, so both persisted permissions start out false.
            return PlayerPrefs.GetInt("DownLoadAudioInReachableViaCarrierDataNetwork", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("DownLoadAudioInReachableViaCarrierDataNetwork", value ? 1 : 0);
        }
    }
    //移动数据下载资源（图片，视频，音频）
    public static bool DownLoadResInReachableViaCarrierDataNetwork
    {
        get
        {
            return PlayerPrefs.GetInt("DownLoadResInReachableViaCarrierDataNetwork", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("DownLoadResInReachableViaCarrierDataNetwork", value ? 1 : 0);
        }
    }
    //移动数据下载资源（图片，视频）,一次有效，不记忆
    public static bool DownLoadResInReachableViaCarrierDataNetworkThisTime = false;

    /// <summary>
    /// Like the flag above, this is a plain static field that resets to false on every launch and
    /// is never saved.
    /// </summary>
    public static bool DownLoadAudioInReachableViaCarrierDataNetworkThisTime = false;
    
}
