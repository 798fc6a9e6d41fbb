/*
 * Shows the detail page of one book item and keeps its shelf and download controls current.
 * SetData2 stores the item's type and id, Load requests the item through DetailData.Get, and
 * LoadData draws it and wires every button that needs the item. The fetched item sits in _curItem,
 * and the handlers read it from there. Downloads run on the item itself: StartDownLoad starts one,
 * and CheckDownloadState ties the item's state and progress callbacks to the download button.
 * OnClose detaches those callbacks, disposes pending subscriptions and blanks the UI so the page
 * can be reused.
 */
using System;
using DG.Tweening;
using FairyGUI;
using UniRx;
using UnityEngine;

public class PageDetailScript : FairyGUIPage
{
	/// <summary>
	/// Set by Load's success callback and read by the handlers wired in LoadData; it stays null
	/// until the first request succeeds.
	/// </summary>
	private DetailData _curItem;

	/// <summary>
	/// Designed height of text3. It is captured on the first LoadData, while still zero, so each
	/// later load can reset the intro field before cropping it.
	/// </summary>
	private float _original_TextDetailHeight;

	/// <summary>
	/// Designed height of btn_text_more. It is restored when the button is needed and replaced by
	/// zero when the intro fits.
	/// </summary>
	private float _original_BtnMoreTextHeight;

	/// <summary>
	/// Type and id stored by SetData2 for the next Load. StartDownLoad also uses them as the shelf
	/// key.
	/// </summary>
	private int _loadType;

	private int _loadID;

	/// <summary>
	/// Frame poll that hides the loading spinner. It is disposed once it succeeds, when the request
	/// fails, when Load runs again and on close.
	/// </summary>
	private IDisposable _showLoadingCheck;

	/// <summary>
	/// Pending detail request. It is disposed before a new Load and on close, so an older result
	/// cannot overwrite _curItem.
	/// </summary>
	private IDisposable _detailLoadDisposable;

	/// <summary>
	/// Becomes true only after LoadData has run. The spinner poll waits for it, not just for
	/// _curItem.
	/// </summary>
	private bool _isLoadDataFinish = false;

	/// <summary>
	/// Cropped intro ending in "...", saved so the collapsed state can be restored after the text
	/// is expanded.
	/// </summary>
	private string afterCropText;

	private IDisposable _downloadStateCheck;

	/// <summary>
	/// Wires only handlers that need no loaded data; LoadData binds the item-specific ones on each
	/// load. Most taps first pass ClickFilter.Instance.check().
	/// </summary>
	protected override void Start()
	{
		base.Start();
		GComponent gComponent = (GComponent)_mainView.GetChild("topBar");
		gComponent.GetChild("btn_back").onClick.Set(delegate
		{
			if (ClickFilter.Instance.check())
			{
				base.GetComponentInParent<MainGUIScript>().BackPage(this);
			}
		});
		// Index 0 of controller c1 is the state the page resets to. Other handlers move c1
		// elsewhere, for example to 3 from the update-available download button.
		_mainView.GetChild("shop_cancel").onClick.Set(delegate
		{
			if (ClickFilter.Instance.check())
			{
				Controller controller = _mainView.GetController("c1");
				controller.selectedIndex = 0;
			}
		});
		_mainView.GetChild("btn_sound").onClick.Set(delegate
		{
			if (ClickFilter.Instance.check())
			{
				// Taps that arrive before the detail request has succeeded are ignored. The
				// book-level audio url is paired with id -1, while the unit list passes each
				// unit's own id.
				if (_curItem != null)
				{
					_curItem.CurShouldPlayAudioUrl = _curItem.network_audio;
					_curItem.CurShouldPlayAudioID = -1;
					toAudioPage();
				}
			}
		});
		_mainView.GetChild("btn_play").onClick.Set(delegate
		{
			if (ClickFilter.Instance.check())
			{
				NavigationPage.GotoReadingScene(this);
			}
		});
		// Tapping the top bar scrolls the detail content back to the top.
		gComponent.onClick.Set(delegate
		{
			GComponent detailPart = _mainView.GetChild("detail_part").asCom;
			detailPart.scrollPane.posY = 0f;
		});
	}

	/// <summary>
	/// The caller must set _curItem's CurShouldPlayAudioUrl and CurShouldPlayAudioID first. The
	/// item is handed to the sibling Page_AudioPlayer, the overlay is reset, that page is opened
	/// and the book is added to the shelf with the flag true.
	/// </summary>
	private void toAudioPage()
	{
		Controller controller = _mainView.GetController("c1");
		PageAudioPlayerScript audioPlayerPage = base.transform.parent.Find("Page_AudioPlayer").GetComponent<PageAudioPlayerScript>();
		audioPlayerPage.CurItem = _curItem;
		controller.selectedIndex = 0;
		GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_AudioPlayer", true);
		MyDataStore.Instance.AddBookShelf(string.Empty + _curItem.id, _curItem.type, true);
	}

	/// <summary>
	/// Only stores the target, because the request happens in Load. Call it before the page loads.
	/// </summary>
	public void SetData2(int type, int id)
	{
		_loadType = type;
		_loadID = id;
	}

	public void SetData2(DetailType type, int id)
	{
		SetData2((int)type, id);
	}

	/// <summary>
	/// Returns false and leaves the text alone when it fits the field's height. Otherwise it
	/// lengthens a prefix from 92 characters, each time with "..." appended, until the rendered
	/// text overflows. It then steps back one character, so a first overflow at 120 leaves 119
	/// characters plus "...". It returns true whenever the full text overflowed, even when the loop
	/// makes no cut.
	/// </summary>
	private bool Crop_Text(GTextField t)
	{
		string text = t.text;
		if (t.textHeight > t.height)
		{
			for (int i = 92; i < text.Length; i++)
			{
				t.text = text.Substring(0, i) + "...";
				if (t.textHeight > t.height)
				{
					t.text = text.Substring(0, i - 1) + "...";
					Debug.Log("次数" + i + "结果：！！！ " + t.text);
					break;
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Shows the spinner, resets the overlay and replaces any pending request before asking for the
	/// item. On failure it logs the error, lets PageCheckIsNoNetWork handle the page and stops the
	/// spinner poll.
	/// </summary>
	public override void Load()
	{
		base.Load();
		ShowLoading(true);
		_isLoadDataFinish = false;
		_mainView.GetController("c1").selectedIndex = 0;
		if (_detailLoadDisposable != null)
		{
			_detailLoadDisposable.Dispose();
			_detailLoadDisposable = null;
		}
		// AddTo(this) also ends the subscription when this component is destroyed.
		_detailLoadDisposable = DetailData.Get(_loadType, _loadID).Subscribe(delegate(DetailData dd)
		{
			_curItem = dd;
			LoadData();
			_isLoadDataFinish = true;
		}, delegate(Exception ex)
		{
			Debug.LogWarning(ex);
			PageCheckIsNoNetWork();
			if (_showLoadingCheck != null)
			{
				_showLoadingCheck.Dispose();
				_showLoadingCheck = null;
			}
		}).AddTo(this);
		// Drops a poll left from an earlier Load, so that only one poll runs at a time.
		if (_showLoadingCheck != null)
		{
			_showLoadingCheck.Dispose();
			_showLoadingCheck = null;
		}
		// Polls every 10 frames. The spinner is hidden only when the data has been applied and
		// ResStatus is no longer CHECKING, so it waits for both the request and the resource-status
		// check.
		_showLoadingCheck = Observable.IntervalFrame(10).Subscribe(delegate
		{
			Debug.Log("check" + (_curItem == null));
			if (_curItem != null && _curItem.ResStatus != DetailData.AudioResStatus.CHECKING && _isLoadDataFinish)
			{
				ShowLoading(false);
				if (_showLoadingCheck != null)
				{
					_showLoadingCheck.Dispose();
					_showLoadingCheck = null;
				}
			}
		}).AddTo(this);
	}

    /// <summary>
    /// true collapses the intro: it shows the saved cropped text with the arrow at 0 degrees. false
    /// expands it: it shows the full introduction with the button turned 180 degrees. Both set the
    /// field height to the text height so the scroll content resizes, and both replace the button's
    /// handler with one that flips to the other state.
    /// </summary>
    private void SwitchMoreBtnStatus(bool showMoreBtn)
    {
        GComponent gComponent = _mainView.GetChild("detail_part").asCom;
        GTextField gTextField = gComponent.GetChild("text3").asTextField;
        GButton gButton = gComponent.GetChild("btn_text_more").asButton;
        if (showMoreBtn)
        {
            gButton.height = _original_BtnMoreTextHeight;
            gButton.rotation = 0f;
            gTextField.text = afterCropText;
            gTextField.height = gTextField.textHeight;
            gButton.onClick.Set(delegate
            {
                if (ClickFilter.Instance.check())
                {
                    SwitchMoreBtnStatus(false);
                }
            });
        }
        else
        {
            // Concatenating with string.Empty turns a null introduction into an empty string.
            gTextField.text = _curItem.introduction + string.Empty;
            gTextField.height = gTextField.textHeight;
            gButton.rotation = 180f;
            gButton.onClick.Set(delegate
            {
                if (ClickFilter.Instance.check())
                {
                    SwitchMoreBtnStatus(true);
                }
            });
        }
    }

	/// <summary>
	/// Draws _curItem into detail_part and binds every item-dependent handler. Because onClick.Set
	/// replaces any earlier handler, repeated loads do not stack them.
	/// </summary>
	private void LoadData()
	{
		GComponent gComponent = _mainView.GetChild("detail_part").asCom;
		gComponent.GetChild("img").asCom.GetChild("icon").asLoader.url = _curItem.cover;
		gComponent.GetChild("text1").asTextField.text = _curItem.name;
		gComponent.GetChild("text2").asTextField.text = _curItem.copyright;
		GTextField textDetail = gComponent.GetChild("text3").asTextField;
		GButton btnMore = gComponent.GetChild("btn_text_more").asButton;
		// Read before the intro text is assigned, so the value is the layout height and not a
		// text-driven one.
		if (_original_TextDetailHeight == 0f)
		{
			_original_TextDetailHeight = textDetail.height;
		}
		if (_original_BtnMoreTextHeight == 0f)
		{
			_original_BtnMoreTextHeight = btnMore.height;
		}
		textDetail.text = _curItem.introduction;
		// SwitchMoreBtnStatus resized this field for the previous item, so it goes back to the
		// designed height before Crop_Text compares against it.
		textDetail.height = _original_TextDetailHeight;
		if (Crop_Text(textDetail))
		{
			afterCropText = textDetail.text;
			SwitchMoreBtnStatus(true);
		}
		else
		{
			// The intro fits, so the more button collapses to zero height and loses its handler.
			btnMore.height = 0f;
			btnMore.onClick.Clear();
		}
		gComponent.GetChild("text4").asTextField.text = _curItem.info;
		GObject scoreObj = gComponent.GetChild("score");
		// The score block is shown only when a score object with a non-empty value exists.
		if (_curItem.score != null && !StringUtils.IsEmpty(_curItem.score.value))
		{
			scoreObj.visible = true;
			scoreObj.asCom.GetChild("text1").asTextField.text = _curItem.score.value;
			scoreObj.asCom.GetChild("text2").asTextField.text = _curItem.score.name;
		}
		else
		{
			scoreObj.visible = false;
		}
		UpdateBtn();
		// An empty unit list also gets zero height, so it takes no space in the scroll content.
		if (_curItem.list.Count <= 0)
		{
			gComponent.GetChild("title_list").visible = false;
			gComponent.GetChild("list").visible = false;
			gComponent.GetChild("list").height = 0f;
		}
		else
		{
			gComponent.GetChild("title_list").visible = true;
			gComponent.GetChild("list").visible = true;
			gComponent.GetChild("title_list").asTextField.text = "分册（" + _curItem.list.Count + "）";
			GList unitList = gComponent.GetChild("list").asList;
			// Items pooled for the previous book are removed and the pool is emptied, so every row
			// is built fresh.
			unitList.RemoveChildrenToPool();
			unitList.itemPool.Clear();
			for (int i = 0; i < _curItem.list.Count; i++)
			{
				GComponent item = unitList.AddItemFromPool("ui://MainUI/ListItem5").asCom;
				item.GetChild("text_num").asTextField.text = (i + 1) + string.Empty;
				item.GetChild("img").asCom.GetChild("icon").asLoader.url = _curItem.list[i].thumb;
				item.GetChild("text1").asTextField.text = _curItem.list[i].name;
				// Copied into locals so each closure keeps its own unit's url and id. A lambda
				// capturing the shared loop variable i would see only its final value.
				string soundUrl = _curItem.list[i].network_audio;
				int unitId = _curItem.list[i].id;
				item.GetChild("btn_sound").onClick.Set(delegate
				{
					if (ClickFilter.Instance.check())
					{
						_curItem.CurShouldPlayAudioUrl = soundUrl;
						_curItem.CurShouldPlayAudioID = unitId;
						toAudioPage();
					}
				});
			}
			// Sizes the list to hold all its rows, with a cap too large to be reached, so the list
			// itself needs no scrolling.
			unitList.ResizeToFit(100000);
		}
		gComponent.GetChild("btn_buy").onClick.Set(delegate
		{
			// The network is checked before ClickFilter, so an offline tap only shows the
			// no-internet tip.
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				FairyGUIUtil.NoInternetTips(2);
			}
			else if (ClickFilter.Instance.check())
			{
				GoToBrowserShop(_curItem.purchase);
				// Opening the shop also adds the book to the shelf. The check runs before the add,
				// so the collect toast shows only for a book that was not on the shelf yet.
				bool onShelf = MyDataStore.Instance.CheckAlreadyExistBookShelf(string.Empty + _curItem.id, _curItem.type);
				MyDataStore.Instance.AddBookShelf(string.Empty + _curItem.id, _curItem.type, true);
				if (!onShelf)
				{
					ShowCollectTips(true);
				}
				UpdateBtn();
			}
		});
		// The option overlay: update resets c1 and starts a download, delete opens the confirm
		// dialog, and cancel only resets c1.
		GComponent optionList = _mainView.GetChild("list_option").asCom;
		optionList.GetChild("btn_update").onClick.Set(delegate
		{
			Controller controller = _mainView.GetController("c1");
			controller.selectedIndex = 0;
			StartDownLoad();
		});
		optionList.GetChild("btn_delete").onClick.Set(PopDeleteDialog);
		optionList.GetChild("btn_cancel").onClick.Set(delegate
		{
			Controller controller = _mainView.GetController("c1");
			controller.selectedIndex = 0;
		});
		GComponent tagPart = gComponent.GetChild("tag_part").asCom;
		GList tagList = tagPart.GetChild("tag_list").asList;
		GTextField tagTitle = tagPart.GetChild("title").asTextField;
		// With no tags the whole tag part collapses to zero height.
		if (_curItem.TagList == null || _curItem.TagList.Count <= 0)
		{
			tagList.visible = false;
			tagTitle.visible = false;
			tagList.ResizeToFit(0);
			tagPart.height = 0f;
		}
		else
		{
			tagList.visible = true;
			tagTitle.visible = true;
			// A fixed height of 80 holds the single inline tag row.
			tagPart.height = 80f;
			tagList.RemoveChildrenToPool();
			tagList.itemPool.Clear();
			// SetAndCutBookItemTag fills the inline row. When it returns true, the more button is
			// shown and the full tags page is filled with every tag.
			if (GComUtil.SetAndCutBookItemTag(tagList, _curItem.TagList, this))
			{
				tagPart.GetChild("btn_more").visible = true;
				tagPart.GetChild("btn_more").onClick.Set(delegate
				{
					if (ClickFilter.Instance.check())
					{
						_mainView.GetTransition("showtags").Play();
					}
				});
				GComponent tagsPage = _mainView.GetChild("tags_page").asCom;
				tagsPage.GetChild("topBar").asCom.GetChild("btn_back").onClick.Set(delegate
				{
					if (ClickFilter.Instance.check())
					{
						_mainView.GetTransition("hidetags").Play();
					}
				});
				tagsPage.GetChild("topBar").asCom.GetChild("title").text = "标签";
				GList tagsPageList = tagsPage.GetChild("list").asList;
				tagsPageList.RemoveChildrenToPool();
				tagsPageList.itemPool.Clear();
				for (int j = 0; j < _curItem.TagList.Count; j++)
				{
					GComponent tagItem = tagsPageList.AddItemFromPool("ui://MainUI/page_tags_item").asCom;
					tagItem.GetChild("text").asTextField.text = _curItem.TagList[j].name;
					// Copied per iteration so each item's handler opens its own tag.
					DetailData.Tag tag = _curItem.TagList[j];
					tagItem.onClick.Set(delegate
					{
						if (ClickFilter.Instance.check())
						{
							PageTagScript pageTag = base.transform.parent.Find("Page_Tag").GetComponent<PageTagScript>();
							pageTag.TagId = tag.id;
							pageTag.TagName = tag.name;
							GetComponentInParent<MainGUIScript>().OpenNewPage(this, "Page_Tag", true);
							// Puts the tags page back at x 4500, the same position ClearUI uses,
							// while the tag page opens.
							_mainView.GetChild("tags_page").x = 4500f;
						}
					});
				}
			}
			else
			{
				tagPart.GetChild("btn_more").visible = false;
			}
			tagList.ResizeToFit(100000);
		}
		// Frees assets that are no longer referenced after the previous item's images were
		// replaced.
		Resources.UnloadUnusedAssets();
	}

    private void ShowCollectTips(bool show)
	{
		FairyGUIUtil.ToastCollect(1);
	}

	/// <summary>
	/// Refreshes both the add/play pair and the download button. It is called after every shelf or
	/// download change.
	/// </summary>
	private void UpdateBtn()
	{
		UpdatePlayBtn();
		UpdateDownloadIcon(_mainView);
	}

	/// <summary>
	/// Shelf membership decides which of btn_add and btn_play is visible. Add puts the book on the
	/// shelf with the flag false, refreshes the buttons and shows the collect toast.
	/// </summary>
	private void UpdatePlayBtn()
	{
		if (MyDataStore.Instance.CheckAlreadyExistBookShelf(_curItem.id + string.Empty, _curItem.type))
		{
			_mainView.GetChild("btn_add").visible = false;
			_mainView.GetChild("btn_play").visible = true;
		}
		else
		{
			_mainView.GetChild("btn_add").visible = true;
			_mainView.GetChild("btn_play").visible = false;
		}
		_mainView.GetChild("btn_add").onClick.Set(delegate
		{
			MyDataStore.Instance.AddBookShelf(_curItem.id + string.Empty, _curItem.type, false);
			UpdateBtn();
			ShowCollectTips(true);
		});
	}

	/// <summary>
	/// After confirmation, the download button shows state 6 and stops taking touches while
	/// DeleteRes runs on the thread pool. The result is observed on the main thread because the
	/// handlers touch UI.
	/// </summary>
	private void PopDeleteDialog(EventContext e)
	{
		Controller controller = _mainView.GetController("c1");
		controller.selectedIndex = 0;
		FairyGUIUtil.DialogPage(this, "确定删除吗？", "删除该图书音频等资源。", delegate
		{
			GComponent gComponent = ((GComponent)_mainView.GetChild("detail_part")).GetChild("btn_download").asCom;
			gComponent.GetController("c1").SetSelectedIndex(6);
			gComponent.touchable = false;
			_curItem.DeleteRes().SubscribeOn(Scheduler.ThreadPool).ObserveOnMainThread()
				.Subscribe(delegate(DetailData b)
				{
					// Each of ContentPlayer, IOSContentPlayer and AndroidContentPlayer is cleared
					// only if its BookItem equals this item.
					ContentPlayer contentPlayer = UnityEngine.Object.FindObjectOfType<ContentPlayer>();
					if (contentPlayer != null && _curItem.Equals(contentPlayer.BookItem))
					{
						contentPlayer.Clear();
					}
					IOSContentPlayer iOSContentPlayer = UnityEngine.Object.FindObjectOfType<IOSContentPlayer>();
					if (iOSContentPlayer != null && _curItem.Equals(iOSContentPlayer.BookItem))
					{
						iOSContentPlayer.Clear();
					}
					AndroidContentPlayer androidContentPlayer = UnityEngine.Object.FindObjectOfType<AndroidContentPlayer>();
					if (androidContentPlayer != null && _curItem.Equals(androidContentPlayer.BookItem))
					{
						androidContentPlayer.Clear();
					}
					UpdateBtn();
					FairyGUIUtil.ToastCenter("已删除图书音频等资源", 1);
				}, delegate(Exception ex)
				{
					ShowLoading(false);
					UpdateBtn();
				});
		}, null, "确定", "取消");
	}

	/// <summary>
	/// The button is first made untouchable and stripped of handlers, so it does nothing until the
	/// state is known. If a download task is already running, control passes to CheckDownloadState.
	/// </summary>
	private void UpdateDownloadIcon(GComponent ui)
	{
		GComponent downloadBtn = ui.GetChild("detail_part").asCom.GetChild("btn_download").asCom;
		downloadBtn.GetChild("process").asProgress.value = _curItem.Progress * 100f;
		downloadBtn.touchable = false;
		downloadBtn.onClick.Clear();
		if (_curItem.CheckDownloadingTask())
		{
			CheckDownloadState(ui);
			return;
		}
		// COMPLETE: state 2, and a tap opens the delete dialog. NODOWNLOAD: state 0, and a tap
		// downloads. CAN_UPDATE: state 3 with a red dot, and a tap sets page controller c1 to 3.
		// Any other state leaves the button untouchable.
		_curItem.GetDownloadState().Subscribe(delegate(DetailData.AudioResStatus resState)
		{
			if (resState == DetailData.AudioResStatus.COMPLETE)
			{
				Debug.Log("资源已下载且都是最新");
				downloadBtn.GetController("c1").SetSelectedIndex(2);
				downloadBtn.GetChild("process").asProgress.value = _curItem.Progress * 100f;
				downloadBtn.touchable = true;
				downloadBtn.onClick.Set(PopDeleteDialog);
			}
			else if (resState == DetailData.AudioResStatus.NODOWNLOAD || resState == DetailData.AudioResStatus.CAN_UPDATE)
			{
				Debug.Log("需下载资源：" + _curItem.undownloadUnitList.Count);
				if (resState == DetailData.AudioResStatus.NODOWNLOAD)
				{
					Debug.Log("显示下载按钮");
					downloadBtn.GetController("c1").SetSelectedIndex(0);
					downloadBtn.touchable = true;
					downloadBtn.onClick.Set(delegate
					{
						// Adds the book to the shelf with the flag true, but only while the button
						// is still in state 0.
						if (downloadBtn.GetController("c1").selectedIndex == 0)
						{
							MyDataStore.Instance.AddBookShelf(string.Empty + _curItem.id, _curItem.type, true);
						}
						StartDownLoad();
					});
				}
				else
				{
					Debug.Log("显示下载带红点按钮");
					downloadBtn.GetController("c1").SetSelectedIndex(3);
					downloadBtn.touchable = true;
					downloadBtn.onClick.Set(delegate
					{
						Controller controller = _mainView.GetController("c1");
						controller.selectedIndex = 3;
					});
				}
			}
		}, delegate(Exception ex)
		{
			Debug.Log(ex);
		}).AddTo(this);
	}

	/// <summary>
	/// With no network it shows a tip and returns. On mobile data, when neither permission flag is
	/// set, it asks and returns. "Always allow" sets the stored flag and "allow this time" sets the
	/// session flag, and both then call StartDownLoad again, which now passes the check.
	/// </summary>
	private void StartDownLoad()
	{
		switch (Application.internetReachability)
		{
		case NetworkReachability.NotReachable:
			FairyGUIUtil.NoInternetTips(2);
			return;
		case NetworkReachability.ReachableViaCarrierDataNetwork:
			if (!UserSetting.DownLoadResInReachableViaCarrierDataNetworkThisTime && !UserSetting.DownLoadResInReachableViaCarrierDataNetwork)
			{
				FairyGUIUtil.Dialog3Page(this, string.Empty, "当前无WiFi，是否允许用流量下载？", delegate
				{
					UserSetting.DownLoadResInReachableViaCarrierDataNetwork = true;
					StartDownLoad();
				}, delegate
				{
					UserSetting.DownLoadResInReachableViaCarrierDataNetworkThisTime = true;
					StartDownLoad();
				}, null, "总是允许", "允许本次");
				return;
			}
			break;
		}
		// Starts the download, then lets CheckDownloadState follow its progress.
		_curItem.StartDownload();
		CheckDownloadState(_mainView);
		// A book that is not on the shelf yet is added once and the collect toast is shown.
		if (!MyDataStore.Instance.CheckAlreadyExistBookShelf(string.Empty + _loadID, _loadType))
		{
			MyDataStore.Instance.AddBookShelf(string.Empty + _loadID, _loadType, false);
			ShowCollectTips(true);
		}
		UpdateBtn();
		// A missing PlayerPrefs key reads as 0, so the tip shows after each download until
		// tips_cancel stores 1.
		if (PlayerPrefs.GetInt("PageDetailScript.tips") == 0)
		{
			GObject tips = _mainView.GetChild("detail_part").asCom.GetChild("tips");
			tips.visible = true;
			GObject tipsCancel = _mainView.GetChild("tips_cancel");
			tipsCancel.visible = true;
			tipsCancel.onClick.Set(delegate
			{
				_mainView.GetChild("detail_part").asCom.GetChild("tips").visible = false;
				tipsCancel.visible = false;
				PlayerPrefs.SetInt("PageDetailScript.tips", 1);
			});
		}
	}

	/// <summary>
	/// While a download runs, the button cancels it. The item's callbacks are single delegates
	/// assigned with =, so each call replaces the earlier ones. Waiting shows state 4, Downloading
	/// shows 1, and Complete calls UpdateBtn to read the final state.
	/// </summary>
	private void CheckDownloadState(GComponent ui)
	{
		GComponent downloadBtn = ui.GetChild("detail_part").asCom.GetChild("btn_download").asCom;
		downloadBtn.touchable = true;
		downloadBtn.onClick.Set(delegate
		{
			_curItem.StopDownLoad();
			_curItem.StopDownloadStateCheck();
			Debug.Log("点击了取消下载");
			UpdateBtn();
		});
		Debug.Log("启动下载情况检查");
		_curItem.OnResDownloadStateChanged = delegate(DetailData.ResDownloadingState state)
		{
			if (state == DetailData.ResDownloadingState.Waiting)
			{
				downloadBtn.GetController("c1").SetSelectedIndex(4);
			}
			else if (state == DetailData.ResDownloadingState.Paused)
			{
				// Paused shows state 5, and a tap resumes the download under the same network
				// rules as StartDownLoad. Here ContinueDownLoad is called directly, not
				// StartDownLoad.
				downloadBtn.GetController("c1").SetSelectedIndex(5);
				downloadBtn.onClick.Set(delegate
				{
					Debug.Log("点击了继续下载");
					switch (Application.internetReachability)
					{
					case NetworkReachability.NotReachable:
						FairyGUIUtil.NoInternetTips(2);
						break;
					case NetworkReachability.ReachableViaCarrierDataNetwork:
						if (!UserSetting.DownLoadResInReachableViaCarrierDataNetworkThisTime && !UserSetting.DownLoadResInReachableViaCarrierDataNetwork)
						{
							FairyGUIUtil.Dialog3Page(this, string.Empty, "当前无WiFi，是否允许用流量下载？", delegate
							{
								UserSetting.DownLoadResInReachableViaCarrierDataNetwork = true;
								_curItem.ContinueDownLoad();
								UpdateBtn();
							}, delegate
							{
								UserSetting.DownLoadResInReachableViaCarrierDataNetworkThisTime = true;
								_curItem.ContinueDownLoad();
								UpdateBtn();
							}, null, "总是允许", "允许本次");
						}
						else
						{
							_curItem.ContinueDownLoad();
							UpdateBtn();
						}
						break;
					default:
						_curItem.ContinueDownLoad();
						UpdateBtn();
						break;
					}
				});
			}
			else if (state == DetailData.ResDownloadingState.Downloading)
			{
				downloadBtn.GetController("c1").SetSelectedIndex(1);
			}
			else if (state == DetailData.ResDownloadingState.Complete)
			{
				UpdateBtn();
			}
		};
		// Progress arrives as a fraction and is shown on a 0 to 100 scale.
		_curItem.OnResDownloadProgressChanged = delegate(float progress)
		{
			downloadBtn.GetChild("process").asProgress.value = progress * 100f;
		};
		_curItem.StartDownloadStateCheck();
	}

	/// <summary>
	/// Another page may have changed the shelf or the download, so the buttons are refreshed on
	/// return.
	/// </summary>
	public override void OnBack()
	{
		base.OnBack();
		UpdateBtn();
	}

	/// <summary>
	/// Image loads are cancelled first. The item's callbacks are then cleared, so a download that
	/// keeps running no longer updates this page's widgets. After that the poll and the request are
	/// disposed, and the UI is blanked last.
	/// </summary>
	public override void OnClose()
	{
		base.OnClose();
		CancelLoad();
		if (_downloadStateCheck != null)
		{
			_downloadStateCheck.Dispose();
		}
		if (_curItem != null)
		{
			_curItem.StopDownloadStateCheck();
			_curItem.OnResDownloadStateChanged = null;
			_curItem.OnResDownloadProgressChanged = null;
			_curItem.onDownloadComplete = null;
		}
		if (_showLoadingCheck != null)
		{
			_showLoadingCheck.Dispose();
			_showLoadingCheck = null;
		}
		if (_detailLoadDisposable != null)
		{
			_detailLoadDisposable.Dispose();
			_detailLoadDisposable = null;
		}
		ClearUI();
	}

	/// <summary>
	/// Cancels the cover load and each unit thumbnail load, but only where the loader is a
	/// MyGLoader.
	/// </summary>
	private void CancelLoad()
	{
        object icon = ((GComponent)((GComponent)_mainView.GetChild("detail_part")).GetChild("img")).GetChild("icon");
        if (icon is MyGLoader)
        {
            ((MyGLoader)icon).Cancel();
        }
        GList unitList = _mainView.GetChild("detail_part").asCom.GetChild("list").asList;
        foreach (GObject child in unitList.GetChildren())
        {
            icon = child.asCom.GetChild("img").asCom.GetChild("icon");
            if (icon is MyGLoader)
            {
                ((MyGLoader)icon).Cancel();
            }
        }
    }

	/// <summary>
	/// Resets the page for reuse: the tags page returns to x 4500, scrolling goes to the top, texts
	/// are blanked with a space, the unit list is emptied and progress is set to zero.
	/// </summary>
	private void ClearUI()
	{
		_mainView.GetChild("tags_page").x = 4500f;
		GComponent gComponent = _mainView.GetChild("detail_part").asCom;
		gComponent.scrollPane.SetPosY(0f, false);
		gComponent.scrollPane.onScroll.Clear();
		gComponent.GetChild("img").asCom.GetChild("icon").asLoader.url = null;
		gComponent.GetChild("text1").asTextField.text = " ";
		gComponent.GetChild("text2").asTextField.text = " ";
		gComponent.GetChild("text3").text = " ";
		GList unitList = _mainView.GetChild("detail_part").asCom.GetChild("list").asList;
		unitList.RemoveChildrenToPool();
		unitList.itemPool.Clear();
		gComponent.GetChild("title_list").visible = false;
		gComponent.GetChild("list").visible = false;
		GComponent downloadBtn = _mainView.GetChild("detail_part").asCom.GetChild("btn_download").asCom;
		downloadBtn.GetChild("process").asProgress.value = 0.0;
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Opens the url in the in-app WebBrowser. GoToBrowserShop hands its url to the system through
	/// Application.OpenURL.
	/// </summary>
	public static void GoToBrowserSound(string url)
	{
		WebBrowser.Open(url, string.Empty);
	}

	public static void GoToBrowserShop(string url)
	{
		Application.OpenURL(url);
	}
}
