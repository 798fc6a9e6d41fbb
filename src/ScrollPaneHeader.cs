/*
 * The pull-down header of a list's scroll pane (ui://MainUI/PullToRefreshHeader), registered by
 * MyDropRefresh. Its controller c1 shows the state: 0 idle, 1 pulled far enough to refresh,
 * 2 refreshing, 3 done. While the user pulls, the pane sizes the header to the distance pulled.
 */
using FairyGUI;

public class ScrollPaneHeader : GComponent
{
    private Controller _c1;

    public override void ConstructFromXML(System.Xml.Linq.XElement xml)
    {
        base.ConstructFromXML(xml);
        _c1 = GetController("c1");
        onSizeChanged.Add(OnSizeChanged);
    }

    /// <summary>
    /// True once pulled down to the header's full height.
    /// </summary>
    public bool ReadyToRefresh
    {
        get { return _c1.selectedIndex == 1; }
    }

    public void SetRefreshStatus(int status)
    {
        _c1.selectedIndex = status;
    }

    private void OnSizeChanged()
    {
        // Only the idle and ready states follow the pull; refreshing and done wait for SetRefreshStatus.
        if (_c1.selectedIndex < 2)
        {
            _c1.selectedIndex = height >= sourceHeight ? 1 : 0;
        }
    }
}
