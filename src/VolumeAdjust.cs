/*
 * Turns vertical drags into system volume changes through WindowTools. Once a drag has gone on
 * longer than offsetTime, the vertical movement is measured in inches. Moving up raises the volume
 * and moving down lowers it. Setting cancelOnce swallows one such step.
 */
using PoetryBookVideo.Assets.Scripts.Util;
using UnityEngine;

public class VolumeAdjust : MonoBehaviour
{
    private Vector2 lastPos;

    private Vector2 currentPos;

    private float timer;

    public float offsetTime = 0.01f;

    public bool cancelOnce;
    
    
    void OnGUI()
    {
        Event currentEvent = Event.current;
        if (currentEvent.type == EventType.MouseDown)
        {
            lastPos = Event.current.mousePosition;
            currentPos = Event.current.mousePosition;
            timer = 0;
        }
        else if (currentEvent.type == EventType.MouseDrag)
        {
            currentPos = Event.current.mousePosition;
            timer += Time.deltaTime;
            // Movement is applied in steps rather than on every drag event.
            if (timer > offsetTime)
            {
                float dis = 0;
                // GUI y grows downward, so a smaller y means the pointer moved up.
                if (currentPos.y < lastPos.y)
                {
                    // A third of the distance in inches: 120 px at 400 dpi is 0.3 in, giving
                    // 0.099, which is above the 0.03 threshold.
                    dis = 0.33f * GetInch(lastPos.y - currentPos.y);
                    if (dis > 0.03 && !cancelOnce)
                    {
                        WindowTools.GetInstance().IncreaseVolume(dis);
                    }
                }
                else if (currentPos.y > lastPos.y)
                {
                    dis = 0.33f * GetInch(currentPos.y - lastPos.y);
                    if (dis > 0.03 && !cancelOnce)
                    {
                        WindowTools.GetInstance().DescreaseVolume(dis);
                    }
                }

                if (cancelOnce)
                {
                    cancelOnce = false;
                }
                // lastPos moves on even for a suppressed or too-small step, so that movement is
                // never applied later.
                lastPos = currentPos;
                timer = 0;
            }
        }
    }

    private float GetInch(float px)
    {
        // Screen.dpi is 0 when unknown; 400 is used instead.
        if (Screen.dpi <= 0)
        {
            return px / 400;
        }
        return px / Screen.dpi;
    }
}
