/*
 * Offers users a newer store version. Start requests update data after a five-second delay and
 * shows the prompt page only if no prompt was dismissed during the cooldown. CheckAppUpdate does
 * the same on demand, with no delay or cooldown, and shows a toast with the outcome. Both choose a
 * platform link, decide through CheckNeedUpdate, and share the dismissal time that the cancel
 * button stores.
 */
using System;
using FairyGUI;
using UniRx;
using UnityEngine;

public class CheckUpdate : MonoBehaviour {
    public UIPanel page;
    /// <summary>
    /// Holds the last decision of CheckNeedUpdate and stays false until an answer arrives.
    /// </summary>
    [HideInInspector]
    public bool needToUpdate;

    private void Start() {
        APIFunction.Instance.GetUpdateData().Delay(TimeSpan.FromSeconds(5))
            .Subscribe(data => {
                // No update data means there is nothing to offer, so the page stays hidden.
                if (data == null) {
                    return;
                }
                string actionLink = null;
                // Only Android and iOS get a link. On other platforms actionLink stays null, and
                // CheckNeedUpdate returns false there anyway.
                switch (Application.platform) {
                    case RuntimePlatform.Android:
                        actionLink = data.apk_link;
                        break;
                    case RuntimePlatform.IPhonePlayer:
                        actionLink = data.appstore;
                        break;
                    default:
                        break;
                }
                needToUpdate = CheckNeedUpdate(data);
                if (needToUpdate) {
                    String lastCheckTime = PlayerPrefs.GetString("CheckUpdate.checktime", "0");
                    // The stored value is a file time. The default "0" maps to the file-time
                    // epoch, so the first check always shows the page. TimeSpan.Days counts whole
                    // days, so after a cancel the page returns only once at least two full days
                    // have passed.
                    if (lastCheckTime == null || (DateTime.Now - DateTime.FromFileTime(Int64.Parse(lastCheckTime))).Days > 1)
                    {
                        page.gameObject.SetActive(true);

                        var view = page.ui;
                        view.GetChild("title").text = data.title;
                        // Set replaces any earlier handler, so repeated checks do not stack click
                        // handlers.
                        view.GetChild("btn_sure").onClick.Set(e => {
                            Application.OpenURL(actionLink);
                            page.gameObject.SetActive(false);
                        });
                        view.GetChild("btn_cancel").onClick.Set(e =>
                        {
                            // Only cancelling records the time; accepting just opens the store
                            // link.
                            PlayerPrefs.SetString("CheckUpdate.checktime", DateTime.Now.ToFileTime() + "");
                            page.gameObject.SetActive(false);
                        });
                    }
                } else {
                    Debug.Log("最新版本无需更新");
                }
            }, e => {
                Debug.LogWarning(e.Message);
            }).AddTo(this);
    }

    public void CheckAppUpdate() {
        APIFunction.Instance.GetUpdateData()
            .Subscribe(data => {
                if (data == null) {
                    return;
                }
                string actionLink = null;
                switch (Application.platform) {
                    case RuntimePlatform.Android:
                        actionLink = data.apk_link;
                        break;
                    case RuntimePlatform.IPhonePlayer:
                        actionLink = data.appstore;
                        break;
                    default:
                        break;
                }
                needToUpdate = CheckNeedUpdate(data);
                if (needToUpdate) {
                    page.gameObject.SetActive(true);

                    var view = page.ui;
                    view.GetChild("title").text = data.title;
                    view.GetChild("btn_sure").onClick.Set(e => {
                        Application.OpenURL(actionLink);
                        page.gameObject.SetActive(false);
                    });
                    view.GetChild("btn_cancel").onClick.Set(e => {
                        PlayerPrefs.SetString("CheckUpdate.checktime", DateTime.Now.ToFileTime() + "");
                        page.gameObject.SetActive(false);
                    });
                } else {
                    FairyGUIUtil.ToastCenter("已是最新版本", 2);
                }
            }, e => {
                // Any error from the request is reported to the user as a network problem.
                FairyGUIUtil.ToastCenter("网络状态不太好，请稍候再试", 2);
                Debug.LogWarning(e.Message);
            }).AddTo(this);
    }

    /// <summary>
    /// Compares the store version with Application.version after both pass through
    /// StringUtils.RemoveNotNumber, segment by segment, treating missing segments as zero. Three
    /// segments are compared when the counts match and are at most three; otherwise as many as the
    /// longer version has.
    /// Example: local 1.2 against online 1.2.1 gives 1=1, 2=2, then 1&gt;0, so the result is true.
    /// Local 1.3 against online 1.2.9 stops at 2&lt;3 and returns false.
    /// </summary>
    private static bool CheckNeedUpdate(APIFunctionModel.UpdateData data) {
        string versionString = null;
        string localVersion = Application.version;
        bool hasNewVersion = false;
        switch (Application.platform) {
            case RuntimePlatform.Android:
                versionString = data.android_version;
                break;
            case RuntimePlatform.IPhonePlayer:
                versionString = data.ios_version;
                break;
            default:
                break;
        }
        if (versionString == null) {
            Debug.Log("不需要检查更新" + Application.platform);
            return false;
        } else {
            versionString = StringUtils.RemoveNotNumber(versionString);
            localVersion = StringUtils.RemoveNotNumber(localVersion);
            // Equal strings skip the loop, leaving the result false.
            if (!versionString.Equals(localVersion)) {
                string[] localVersions = localVersion.Split('.');
                string[] onlineVersions = versionString.Split('.');
                int versionLevelCount = 3;
                if (localVersions.Length != onlineVersions.Length || localVersions.Length > versionLevelCount) {
                    versionLevelCount = Math.Max(localVersions.Length, onlineVersions.Length);
                }
                for (int i = 0; i < versionLevelCount; i++) {
                    int onlineVersionSegment = onlineVersions.Length > i ? int.Parse(onlineVersions[i]) : 0;
                    int localVersionSegment = localVersions.Length > i ? int.Parse(localVersions[i]) : 0;
                    if (onlineVersionSegment > localVersionSegment) {
                        hasNewVersion = true;
                        break;
                    } else if (onlineVersionSegment < localVersionSegment) {
                        hasNewVersion = false;
                        break;
                    }
                }
            }
        }
        return hasNewVersion;
    }

    private void OnDestroy() {
    }
}
