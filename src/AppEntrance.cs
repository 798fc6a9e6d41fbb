/*
 * Checks at startup whether the cover recognition data matches the online version, and queues a
 * download if it does not. The comparison runs on a thread-pool thread and returns either a
 * download unit or null. Only after that does control return to the main thread to enqueue the
 * unit.
 */
using System;
using FairyGUI;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using APIFunctionModel;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class AppEntrance : MonoBehaviour {

    private void Awake() {
        Application.targetFrameRate = 60;
    }

    void Start() {
        APIFunction.Instance.GetCover().ObserveOn(Scheduler.ThreadPool).Select(cover => {
            var resInfo = RecognitionResources.Get(ResourcesHelper.GetLocalCoverResInfo());
            // With no local record the version counts as "0", so any online version will differ
            // from it.
            var localVersion = resInfo != null ? resInfo.ResInfoVersion : "0";
            var onlineVersion = cover.version;
            DownloadUnit unit = null;
            if (resInfo == null || localVersion != onlineVersion) {
                resInfo = RecognitionResources.Get(new ResInfo() {
                    bookID = "Covers",
                    bookName = "封面",
                    resID = "0",
                    version = onlineVersion,
                    name = string.Empty,
                    urlPath = cover.path
                });
                resInfo.WriteResInfo();
            }
            // This check runs even when the versions matched, so an existing record that fails its
            // consistency check still gets a download.
            if (!resInfo.IsVersionConsistency()) {
                unit = new BookCheckResDownloadUnit("封面", resInfo, true);
            }
            return unit;
        }).ObserveOn(Scheduler.MainThread).Subscribe(unit => {
            if (unit != null) {
                DownloadManager.Instance.AddToDownloadList(unit, false);
            }
        }, e => {
            Debug.Log(e);
        });
    }

}
