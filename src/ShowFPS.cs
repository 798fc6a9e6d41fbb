/*
 * Shows the frame rate in the top-left corner, measured over half-second spans.
 */
using UnityEngine;

public class ShowFPS : MonoBehaviour
{
    private const float UPDATE_INTERVAL = 0.5f;

    private float _spanStart;
    private int _frames;
    private float _fps;

    void Start()
    {
        // Real time, so changing Time.timeScale doesn't skew the rate.
        _spanStart = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Counts frames until half a second has passed, then divides by the real span: 31 frames over
    /// 0.52 s gives about 59.6.
    /// </summary>
    void Update()
    {
        _frames++;
        float elapsed = Time.realtimeSinceStartup - _spanStart;
        if (elapsed >= UPDATE_INTERVAL)
        {
            _fps = _frames / elapsed;
            _frames = 0;
            _spanStart = Time.realtimeSinceStartup;
        }
    }

    void OnGUI()
    {
        GUI.Label(new Rect(10, 10, 200, 40), "FPS " + _fps.ToString("0.0"));
    }
}
