/*
 * Every two seconds, asks WindowTools for the system volume. While WindowTools reports silence, it
 * shows a turn-on-sound tip through FairyGUIUtil and calls colorQuadTips.Recovery each time;
 * otherwise it hides the tip. AddTo ties the timer to this component's lifetime.
 */
using System;
using PoetryBookVideo.Assets.Scripts.Util;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class VolumeTips : MonoBehaviour
{
    public ColorQuadTips colorQuadTips;

    private Text tipsText;

    void Start()
    {
        tipsText = GetComponent<Text>();
        WindowTools.GetInstance().GetSystemVolume();
        Observable.Interval(TimeSpan.FromSeconds(2)).Subscribe(a =>
        {
            WindowTools tools = WindowTools.GetInstance();
            tools.GetSystemVolume();
            if (tools.CheckIsSilent())
            {
                FairyGUIUtil.VolumeTips(true,"请开启声音");
                colorQuadTips.Recovery();
            }
            else
            {
                FairyGUIUtil.VolumeTips(false,string.Empty);
            }
        }).AddTo(this);
    }
}
