/*
 * Rate-limits UI clicks for the whole app: check() refuses a click while the bound MainGUIScript
 * is switching pages, or within 0.25 s of real time after the last accepted click.
 */
using UnityEngine;

public class ClickFilter
{
    private static ClickFilter _instance;
    private MainGUIScript _MainGUIStript;
    private ClickFilter() { }

    public static ClickFilter Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new ClickFilter();
            }
            return _instance;
        }
    }

    private float time;
    public void Init(MainGUIScript MainGUIStript)
    {
        _MainGUIStript = MainGUIStript;
    }

    public bool check()
    {
        if (_MainGUIStript.IsSwitching)
        {
            Debug.Log("页面切换中，不可点击");
            return false;
        }

        // Only accepted clicks move the timestamp, so rapid repeated taps cannot extend the
        // lockout.
        if ((Time.realtimeSinceStartup - time > 0.25f))
        {
            time = Time.realtimeSinceStartup;
            return true;
        }
        else
        {
            Debug.Log("点击间隔中。。。");
            return false;
        }
    }

}
