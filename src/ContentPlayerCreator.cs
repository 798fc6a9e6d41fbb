/*
 * On Awake, picks a native player component on iPhone or Android and the plain ContentPlayer
 * elsewhere, then stores it in Player. On iPhone it also passes the player this GameObject's name.
 */
using EasyAR;
using PoetryBookVideo.Assets.Scripts.Util;
using UnityEngine;
using UniRx;


public class ContentPlayerCreator : MonoBehaviour
{
    private bool UseNativePlayer = true;
    public PlayerInterface Player;

    void initPlayerObject<T>()
        where T : MonoBehaviour, PlayerInterface
    {
        // Reuses a component already on the object and adds one only when none is found.
        Player = gameObject.GetComponent<T>();
        if ((T)Player == null)
        {
            gameObject.AddComponent<T>();
            Player = gameObject.GetComponent<T>();
        }
    }

    void Awake()
    {
        if (UseNativePlayer && Application.platform == RuntimePlatform.IPhonePlayer)
        {
            initPlayerObject<IOSContentPlayer>();
            ((IOSContentPlayer)Player).SetSendMessageObjName(gameObject.name);
        }
        else if (UseNativePlayer && Application.platform == RuntimePlatform.Android)
        {
            initPlayerObject<AndroidContentPlayer>();
        }
        else
        {
            initPlayerObject<ContentPlayer>();
        }
    }

}
