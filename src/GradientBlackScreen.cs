/*
 * Fades the screen to black or back and runs a callback when the fade ends. With USE_FairyGUI set,
 * both directions hand the work and the callback to PageReadingBlack. Otherwise they set a target
 * alpha, and Update steps the RawImage and the tips image and text toward it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GradientBlackScreen : MonoBehaviour {
    public static bool USE_FairyGUI = true;

    private RawImage rawImage;
    public RawImage blackScreenTips;
    public Text blackScreenTipsText;
    private float alpha;

    const float alphaSpeed = 0.04f;

    private System.Action onCompleted;
    public MainGUIScript _MainGUIStript;
    public PageReadingBlack _Page_Reading_black;

    public void ToBlack(System.Action onCompleted)
    {
        this.onCompleted = onCompleted;
        if (USE_FairyGUI)
        {
            // If already black, no transition runs, so the callback runs at once.
            if (_Page_Reading_black.gameObject.activeSelf)
            {
                Debug.Log("已经暗屏了");
                if (onCompleted != null) onCompleted();
            }
            else
            {
                _Page_Reading_black.onCompleted = onCompleted;
                _Page_Reading_black.ToBlack();
            }
        }
        else
        {
            // Fetches the image on each call; Update does nothing until it has been fetched.
            rawImage = GetComponent<RawImage>();
            alpha = 1f;
        }
    }
    public void ToTransparent(System.Action onCompleted)
    {
        this.onCompleted = onCompleted;
        if (USE_FairyGUI)
        {
            // The callback is set even when already bright, where no transition runs, so it runs
            // at once.
            _Page_Reading_black.onCompleted = onCompleted;
            if (_Page_Reading_black.gameObject.activeSelf)
            {
                _Page_Reading_black.ToTransparent();
            }
            else
            {
                Debug.Log("已经亮屏了");
                if (onCompleted != null) onCompleted();
            }
        }
        else
        {
            rawImage = GetComponent<RawImage>();
            alpha = 0f;
        }
    }

    private void Update()
    {
        // In FairyGUI mode, fading and callbacks are handled by PageReadingBlack, so this loop
        // stays idle.
        if (USE_FairyGUI) { return; }
        if (rawImage)
        {
            float raw = rawImage.color.a;
            if (alpha != raw)
            {
                // Steps 0.04 per frame and snaps once within 0.06: starting from 0, alpha reaches
                // 0.96 on the 24th frame and is set to 1 there.
                raw += (alpha == 0f ? -alphaSpeed : alphaSpeed);
                if (Mathf.Abs(alpha - raw) <= 0.06)
                {
                    raw = alpha;
                }
                rawImage.color = new Color(0, 0, 0, raw);
                blackScreenTips.color = new Color(1, 1, 1, raw);
                blackScreenTipsText.color = blackScreenTips.color;

            }
            else if (onCompleted != null)
            {
                // The callback fires on the frame after the target is reached, only once, and is
                // cleared so later frames at rest do nothing.
                onCompleted();
                onCompleted = null;
            }
        }

    }

}
