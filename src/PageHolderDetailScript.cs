/*
 * Shows the detail page for one goods item, fetched by the public id. Load requests the goods
 * through APIFunction, copies six fields into a new CurItem and calls LoadData. LoadData fills the
 * cover and texts and binds the video and shop buttons. Start wires handlers that need no data,
 * such as the tips overlay toggle, the shop list cancel and the video help page. OnClose cancels
 * the cover load and disposes the request.
 */
using System;
using APIFunctionModel;
using DG.Tweening;
using FairyGUI;
using FairyGUI.Utils;
using UniRx;
using UnityEngine;

public class PageHolderDetailScript : FairyGUIPage
{
	/// <summary>
	/// Must be set before Load, which sends it as a string.
	/// </summary>
	public int id;

	public APIFunctionModel.GoodsData CurItem { get; set; }

	private IDisposable _loadDisposable;

	protected override void Start()
	{
		base.Start();
		GComponent ui = GetComponent<UIPanel>().ui;
		GComponent gComponent = (GComponent)ui.GetChild("topBar");
		gComponent.GetChild("btn_back").onClick.Set(delegate
		{
			if (ClickFilter.Instance.check())
			{
				Debug.Log("!!!!!!!!!!!!");
				GetComponentInParent<MainGUIScript>().BackPage(this);
			}
		});
		// Toggles controller c1 between index 0 and index 1.
		gComponent.GetChild("btn_tips").onClick.Set(delegate
		{
			if (ClickFilter.Instance.check())
			{
				Controller controller = ui.GetController("c1");
				if (controller.selectedIndex == 1)
				{
					controller.selectedIndex = 0;
				}
				else
				{
					controller.selectedIndex = 1;
				}
			}
		});
		// Closes the overlay. Because the key defaults to 1 when missing, the first dismissal
		// stores 0.
		ui.GetChild("tips_cancel").onTouchBegin.Add(delegate
		{
			Controller controller = ui.GetController("c1");
			controller.selectedIndex = 0;
			if (PlayerPrefs.GetInt("usage_first_detail_holder", 1) == 1)
			{
				PlayerPrefs.SetInt("usage_first_detail_holder", 0);
			}
		});
		ui.GetChild("btn_play").onClick.Set(delegate
		{
			if (ClickFilter.Instance.check())
			{
				NavigationPage.GotoReadingScene(this);
			}
		});
		ui.GetChild("shop_cancel").onClick.Set(delegate
		{
			if (ClickFilter.Instance.check())
			{
				// Pooled shop rows are released when the shop overlay closes.
				GList shopList = ui.GetChild("list_buy").asCom.GetChild("list_shop").asList;
				shopList.RemoveChildrenToPool();
				shopList.itemPool.Clear();
				Controller controller = ui.GetController("c1");
				controller.selectedIndex = 0;
			}
		});
		ui.GetChild("btn_video_help").onClick.Set(delegate
		{
			if (ClickFilter.Instance.check())
			{
				Controller controller = ui.GetController("c1");
				controller.selectedIndex = 0;
				GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Video", true);
			}
		});
		gComponent.onClick.Set(delegate
		{
			ui.GetChild("detail_part").asCom.scrollPane.posY = 0f;
		});
	}

	public override void Load()
	{
		base.Load();
		ShowLoading(true);
		// The request is kept so that closing the page drops it, and a late result does not call
		// LoadData on the closed page.
		_loadDisposable = APIFunction.Instance.GetGoodsData(id + string.Empty).Subscribe(delegate(APIFunctionModel.GoodsData data)
		{
			CurItem = new APIFunctionModel.GoodsData();
			CurItem.id = data.id;
			CurItem.name = data.name;
			CurItem.cover = data.cover;
			CurItem.text1 = data.text1;
			CurItem.text2 = data.text2;
			CurItem.purchase = data.purchase;
			LoadData();
			ShowLoading(false);
		}, delegate(Exception e)
		{
			Debug.LogWarning(e);
			PageCheckIsNoNetWork();
		});
	}

	private void LoadData()
	{
		GComponent ui = GetComponent<UIPanel>().ui;
		GComponent detailPart = ui.GetChild("detail_part").asCom;
		detailPart.GetChild("img").asCom.GetChild("icon").asLoader.url = CurItem.cover;
		detailPart.GetChild("text1").asTextField.text = CurItem.name;
		detailPart.GetChild("text2").asTextField.text = CurItem.text1;
		detailPart.GetChild("text3").asTextField.text = CurItem.text2;
		detailPart.GetChild("btn_play").onClick.Clear();
		// The in-content play button resets the overlay and opens Page_Video.
		detailPart.GetChild("btn_play").onClick.Set(delegate
		{
			if (ClickFilter.Instance.check())
			{
				Controller controller = ui.GetController("c1");
				controller.selectedIndex = 0;
				GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Video", true);
			}
		});
		ui.GetChild("btn_shop").onClick.Set(delegate
		{
			// Offline taps only show the tip. Otherwise the purchase url opens through the system.
			switch (Application.internetReachability)
			{
			case NetworkReachability.NotReachable:
				FairyGUIUtil.NoInternetTips(2);
				break;
			default:
				if (ClickFilter.Instance.check())
				{
					Application.OpenURL(CurItem.purchase);
				}
				break;
			}
		});
	}

	public override void OnClose()
	{
		base.OnClose();
		CancelLoad();
		if (_loadDisposable != null)
		{
			_loadDisposable.Dispose();
		}
	}

	private void CancelLoad()
	{
		// Stops the cover image from loading any further after the page closes.
		GComponent ui = GetComponent<UIPanel>().ui;
		((MyGLoader)ui.GetChild("detail_part").asCom.GetChild("img").asCom.GetChild("icon").asLoader).Cancel();
	}

	/// <summary>
	/// On Android the Escape key acts as back, filtered like taps.
	/// </summary>
	private void Update()
	{
		if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape) && ClickFilter.Instance.check())
		{
			GetComponentInParent<MainGUIScript>().BackPage(this);
		}
	}
}
