/*
 * Dims the window through WindowTools after 20 seconds without device movement or a screen tap,
 * and restores it on the next movement or tap. OnLostSomething starts a per-frame watch, and Start
 * calls it once. OnFoundSomething ends the watch and restores brightness. IsSaving keeps ToDark
 * and Recovery from repeating.
 */
using UnityEngine;
using PoetryBookVideo.Assets.Scripts.Util;
using System;
using UniRx;
using UnityEngine.UI;
public class EnergySaving : MonoBehaviour
{
    /// <summary>
    /// 20s 进入省电模式
    /// </summary>
    const float TIME_THRESHOLD = 20.0f;
    IDisposable RxDisposable;
    float NoMoveTime;
    bool IsSaving;
    public Text text;//test

    void Start()
    {
        OnLostSomething();
    }

    public void OnFoundSomething()
    {
        if (RxDisposable != null)
        {
            RxDisposable.Dispose();
            RxDisposable = null;
        }
        StopSaving();
    }

    public void OnLostSomething()
    {
        // An existing watch is kept as it is, so repeated calls don't reset the idle time.
        if (RxDisposable == null)
        {
            NoMoveTime = Time.realtimeSinceStartup;
            RxDisposable = Observable.EveryUpdate().Subscribe(_ =>
                      {
                          if (CheckMovement() || CheckClickScreen())
                          {
                              NoMoveTime = Time.realtimeSinceStartup;
                              StopSaving();
                          }
                          // Checked every frame once the threshold has passed, but StartSaving
                          // dims only once until StopSaving clears IsSaving.
                          if (Time.realtimeSinceStartup - NoMoveTime > TIME_THRESHOLD)
                          {
                              StartSaving();
                          }
                      }).AddTo(this);
        }
    }
    public void StartSaving()
    {
        if (!IsSaving)
        {
            WindowTools.GetInstance().ToDark();
            IsSaving = true;
        }


    }
    public void StopSaving()
    {
        if (IsSaving)
        {
            WindowTools.GetInstance().Recovery();
            IsSaving = false;
        }
    }
    /// <summary>
    /// 1 检查活动
    /// </summary>
    public bool CheckMovement()
    {
        // 记录当前三轴角度,与前一次记录的角度进行比较,相差超过一定阈值认为方向改变了
        Vector3 acceleration = Input.acceleration;
        //计算方向改变的大小
        Vector3 deltaAcceleration = acceleration - befor;
        deltaAcceleration.x = Mathf.Abs(deltaAcceleration.x);
        deltaAcceleration.y = Mathf.Abs(deltaAcceleration.y);
        deltaAcceleration.z = Mathf.Abs(deltaAcceleration.z);
        //数值越大，则需要摇晃幅度越大，稍等幅度越小就会被认为有摇晃
        float shakeValue = 0.06f;
        // The doubled threshold while dim means a larger shake is needed to wake the screen.
        if (IsSaving)
            shakeValue = 0.12f;
        //移动阈值是自己设定的
        if (deltaAcceleration.x > shakeValue || deltaAcceleration.y > shakeValue || deltaAcceleration.z > shakeValue)
        {
            // The baseline moves only when movement is detected, so slow drift adds up until one
            // axis differs by more than the threshold. From (0,0,-1) to (0.05,0,-0.93), the z
            // change of 0.07 counts when not saving but not while saving.
            befor = acceleration;
            return true;
        }
        return false;
    }
    Vector3 befor;
    /// <summary>
    /// 2 检查点击
    /// </summary>
    public bool CheckClickScreen()
    {
        if (Input.GetMouseButtonDown(0))
        {
            lastPos = Input.mousePosition;

        }
        if (Input.GetMouseButtonUp(0))
        {
            currentPos = Input.mousePosition;
            //判断当前坐标是否和最初的坐标有差距
            if ((currentPos - lastPos).sqrMagnitude < 12)
            {
                return true;
            }

        }
        return false;
    }

    Vector2 lastPos;
    Vector2 currentPos;
}
