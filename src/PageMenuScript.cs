/*
 * Menu page with three buttons, each gated by ClickFilter: one goes back, one shows the size of
 * the player's cache, and one clears the cache and shows the size that remains.
 */
using FairyGUI;

public class PageMenuScript : FairyGUIPage
{
	protected override void Start()
	{
		base.Start();
		_mainView.GetChild("cancel").onClick.Set(e =>
		{
            if (!ClickFilter.Instance.check())
            {
                return;
            }
		    this.GetComponentInParent<MainGUIScript>().BackPage(this);
		});
		_mainView.GetChild("n32").onClick.Set(e =>
		{
            if (!ClickFilter.Instance.check())
            {
                return;
            }

            long size = UnityEngine.Object.FindObjectOfType<ContentPlayerCreator>().GetComponent<PlayerInterface>().GetCacheSize();
            // Two integer divisions convert bytes to whole megabytes and drop the remainder, e.g.
            // 5,767,168 bytes shows "5 MB".
            FairyGUIUtil.Toast("size: "+size/1024/1024 + " MB", 2);
        });
		_mainView.GetChild("n37").onClick.Set(e =>
		{
            if (!ClickFilter.Instance.check())
            {
                return;
            }

            UnityEngine.Object.FindObjectOfType<ContentPlayerCreator>().GetComponent<PlayerInterface>().ClearCache();
            long size = UnityEngine.Object.FindObjectOfType<ContentPlayerCreator>().GetComponent<PlayerInterface>().GetCacheSize();
            // This size is shown in raw bytes, unlike the one shown by the other button.
            FairyGUIUtil.Toast("size:" + size, 2);

        });
    }
}
