/*
 * Contains the mailbox tab and its list cell. MailboxController acts as the scroll view delegate,
 * choosing a guild-invite or normal cell by gift type and binding each cell to the GiftService
 * list. Opening a cell either shows a season results popup or swaps the list for the gift or
 * letter view. Claiming sends the gift to the server, plays a reveal for any drops, then removes
 * the gift and refreshes the list. When the list empties after a removal, gifts are fetched again
 * from the server before the list is redrawn.
 */
using UnityEngine;
using BELNEZA.Keystone.UI;
using Hail.UI;
using System;
using System.Collections.Generic;
using BELNEZA.Client.Model;
using BELNEZA.Client;
using BELNEZA.Events;

namespace Hail.UI
{
	public class MailboxCellController : ScrollViewCell
	{
		public TMPro.TextMeshProUGUI SubjectLabel;
		public TMPro.TextMeshProUGUI DateLabel;
		public TMPro.TextMeshProUGUI FromLabel;
		public UnityEngine.UI.Image MailIcon;
		public GameObject NewBadge;

		Gift _gift;
		Action<Gift> _onOpenMessage;
		ButtonBaseController _button;

		void Awake()
		{
			_button = GetComponent<ButtonBaseController>();
		}

		void OnEnable()
		{
			if(_button != null)
				_button.SetState(ButtonState.ACTIVE);
		}

		/// <summary>
		/// The icon is the gift icon when the gift carries items, otherwise the mail icon.
		/// </summary>
		public void Init(Gift gift, Action<Gift> onOpenMessage)
		{
			_gift 			= gift;
			_onOpenMessage 	= onOpenMessage;
			
			SubjectLabel.text 	= _gift.Subject;
			FromLabel.text 		= LocalizationProvider.Localize("ID_10_MAIL_FROM") +" "+_gift.From;
			DateLabel.text 		= _gift.FormattedTimestamp();
			
			Sprite iconSprite 	= MailIcon.sprite;
			if(_gift.Items != null && _gift.Items.Count > 0)
			{
				iconSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/News/pf_icon_news_gift");
			}
			else
			{
				iconSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/News/pf_icon_news_mail");
			}
			MailIcon.sprite = iconSprite;
			// The badge is changed only when a MAIL notification exists for this UID. Otherwise it
			// keeps its current state. The stored value is read as a bool.
			object hasNotification 	= NotificationsManager.Instance.GetNotificationForID(NotificationType.MAIL, _gift.UID);
			if (hasNotification != null)
			{
				bool hasNewBadge = (bool)hasNotification;
				NewBadge.SetActive(hasNewBadge);
			}
		}

		/// <summary>
		/// Stores false under the gift UID, so the badge stays hidden the next time the cell is
		/// set. This happens only when the badge was showing.
		/// </summary>
		public void RemoveNotification()
		{
			if(NewBadge.activeSelf)
			{
				NewBadge.SetActive(false);
				NotificationsManager.Instance.StoreNewNotification(NotificationType.MAIL, _gift.UID, false);
			}
		}

		public void OnOpenMessage()
		{
			RemoveNotification();
			if(_onOpenMessage != null)
				_onOpenMessage(_gift);
		}
	}

	public class MailboxController : TabViewCell, IScrollViewDelegate
	{
		[SerializeField] ScrollView _ScrollView 		= null;
		[SerializeField] MailboxLetterController _LetterView 	= null;
		[SerializeField] MailboxGiftLetterController _GiftsView = null;
		[SerializeField] GameObject _LoadingWidget 		= null;
		[SerializeField] GameObject _NoMailObject 		= null;

		PopupTopBarContainer _topBar					= null;
		Action<bool> _onOpenReadView;
		
		/// <summary>
		/// Returns the GiftService list itself, so every Remove below changes that shared list.
		/// </summary>
		public List<Gift> Gifts
		{
			get
			{
				if (ClientManager.Instance != null)
					return ClientManager.Instance.GiftService.Gifts;
				return null;
			}
		}

		public void Init(PopupTopBarContainer topBar, Action<bool> readViewOpen)
		{
			_onOpenReadView = readViewOpen;
			_topBar = topBar;
		}

		void Awake()
		{
			// The delegate is set before Refresh, so SetDirty draws from this controller's
			// CellCount and SetCell.
			_ScrollView.Delegate 	= this;
			Refresh();
		}

		void OnEnable()
		{
			GameEventsManager.Instance.RegisterListener("ON_MESSAGING_UPDATE", LoadGifts);
		}

		void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener("ON_MESSAGING_UPDATE", LoadGifts);
		}

		/// <summary>
		/// Handles the messaging update event but refreshes only while the list is null or empty. A
		/// non-empty list is left as is.
		/// </summary>
		void LoadGifts()
		{
			if(Gifts == null || Gifts.Count <= 0)
			{
				if(_LoadingWidget != null) _LoadingWidget.SetActive(true);
				Refresh();
			}
		}

		void Start()
		{
			if(_LetterView != null) _LetterView.gameObject.SetActive(false);
			if(_ScrollView != null) _ScrollView.gameObject.SetActive(true);
			_NoMailObject.SetActive( Gifts == null || Gifts.Count <= 0);
		}

		public void Refresh()
		{
			_ScrollView.SetDirty();
			_NoMailObject.SetActive(Gifts == null || Gifts.Count <= 0);
			if(_LoadingWidget != null) _LoadingWidget.SetActive(false);
		}
		
		/// <summary>
		/// Brings the list back from either read view and reports false to the read-view callback.
		/// </summary>
		public void OnClickBack()
		{
			if(_LetterView != null) _LetterView.gameObject.SetActive(false);
			if(_GiftsView != null) _GiftsView.gameObject.SetActive(false);
			if(_ScrollView != null) _ScrollView.gameObject.SetActive(true);
			if(_onOpenReadView != null) _onOpenReadView(false);
		}


		void ShowSeasonResultsMessage(Gift gift)
		{
			SeasonResultsPopupController popup = WindowsManager.Open<SeasonResultsPopupController>("Hail/5.0_Messaging/SeasonsResults");
			// When the popup finishes, the gift is dropped from the list. If none remain, gifts
			// are fetched again before the empty marker and list are updated.
			popup.Init(gift, ()=>
			{
				Gifts.Remove(gift);
				if(Gifts.Count <= 0)
				{
					WindowsManager.ShowLoading(LoadingViewType.SERVER);
					ClientManager.Instance.GiftService.GetGiftsAndNews((getError, result)=>
					{
						WindowsManager.HideLoading(LoadingViewType.SERVER);
						_NoMailObject.SetActive(Gifts.Count <= 0);
						_ScrollView.SetDirty();
					});
				}
				else
				{
					_NoMailObject.SetActive(Gifts.Count <= 0);
					_ScrollView.SetDirty();
				}
			});
		}

		void OnOpenMessage(Gift gift)
		{
			// Season gifts take their own popup path and skip the read-view callback.
			if(gift.IsPvpSeasonGift())
			{
				ShowSeasonResultsMessage(gift);
				return;
			}

			Product product = ProductsManager.Instance.GetProductById(gift.ProductId);
			// A known product or any items opens the gift view. Anything else opens the plain
			// letter view.
			if (product != null || (gift.Items != null && gift.Items.Count>0))
			{
				if (_GiftsView != null)
				{
					_GiftsView.gameObject.SetActive(true);
					_GiftsView.Init(gift, ClaimMessage);
				}
			}
			else
			{
				if (_LetterView != null)
				{
					_LetterView.gameObject.SetActive(true);
					_LetterView.Init(gift, ClaimMessage);
				}
			}

			if (_ScrollView != null) _ScrollView.gameObject.SetActive(false);
			if (_onOpenReadView != null) _onOpenReadView(true);
		}
		
		void ClaimMessage(Gift gift, Action onClaimed)
		{
			if (_topBar != null)
			{
				// The top bar is locked while the claim is in flight and unlocked in the response
				// whatever its outcome. On an error nothing else runs and the gift stays in the
				// list.
				_topBar.LockUpdates(true, true);
				_topBar.LockInput(true);
			}

			// Stored before the claim, while the card IDs still reflect the state before the
			// claim.
			CardManager.Instance.StorePreviousCardIds();
			WindowsManager.ShowLoading(LoadingViewType.SERVER);
			ClientManager.Instance.GiftService.ClaimGift(gift, (err, res) =>
				{

					WindowsManager.HideLoading(LoadingViewType.SERVER);
					if(_topBar != null)
					{
						_topBar.LockUpdates(false, false);
						_topBar.LockInput(false);
					}
					if (err != null) return;


					// Shows drop effects, removes the gift, then runs updateAction to close the
					// read view and redraw. When this claim empties the list, updateAction waits
					// for a server refetch.
					Action claim = ()=>
					{
						WindowsManager.ShowLoading(LoadingViewType.INVISIBLE, true, true);
						ShowClaimedDrops(gift.Items, ()=>{
							_topBar.LockUpdates(false, true);
							WindowsManager.HideLoading(LoadingViewType.INVISIBLE);
						});

						Gifts.Remove(gift);

						Action updateAction = () => 
						{
							if (onClaimed != null) 
								onClaimed();
							OnClickBack();
							_NoMailObject.SetActive(Gifts.Count <= 0);
							_ScrollView.SetDirty();
						};

						if(Gifts.Count > 0)
						{
							updateAction();
						}
						else
						{
							WindowsManager.ShowLoading(LoadingViewType.SERVER);
							ClientManager.Instance.GiftService.GetGiftsAndNews(
								(getError, result)=>
								{
									WindowsManager.HideLoading(LoadingViewType.SERVER);
									updateAction();
								});
						}
					};
					
					// With drops, claim runs only after the treasure reveal completes. Without
					// drops, it runs at once.
					if (res.drops != null && res.drops.Count > 0)
					{
						//Call Reveal Animation
						List<TreasureRevealController.TreasureConfig> TreasureConfigs = new List<TreasureRevealController.TreasureConfig>();
						for (int i = 0; i < res.drops.Count; i++)
						{
							TreasureRevealController.TreasureConfig config = new TreasureRevealController.TreasureConfig(res.drops[i]);
							TreasureConfigs.Add(config);
						}
						TreasureRevealController.TreasureRevealConfig revealConf = new TreasureRevealController.TreasureRevealConfig();
						revealConf.Treasures = TreasureConfigs;
						revealConf.SortTreasures = true;
						revealConf.ChestId = gift.ProductId;
						revealConf.OnComplete = ()=>
							{
								claim();
							};

						WindowsManager.HideLoading(LoadingViewType.UI);		
						TreasureRevealController popup = WindowsManager.Open<TreasureRevealController>("Hail/2.0_MainHub/2.2.2_ChestOpening");
						popup.Init(revealConf);
					}
					else
					{
						claim();
					}
				});
		}

		void OnRemoveGuildInvite(Gift gift)
		{
			// Redraws only when the gift was actually in the list.
			if(Gifts == null) return;

			if(Gifts.Remove(gift)) 
			{
				_NoMailObject.SetActive(Gifts.Count <= 0);
				_ScrollView.SetDirty();
			}
		}
		
		public void ShowClaimedDrops(List<GiftItem> gifts, Action callback)
		{
			// Effects start from the gift view's claim button when it has one, otherwise from this
			// tab.
			Vector3 pos = _GiftsView.ClaimButton == null ? this.transform.position : _GiftsView.ClaimButton.transform.position;
			// With items, the "claimed" callout plays first and then the drop effects, which end
			// in callback. Without items, callback runs at once.
			if(gifts != null && gifts.Count >0)
			{
				GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_10_MAIL_CLAIMED"), 
				                                     pos, 
				                                     "Hail/0.0_Global/HudTextCallout",
				                                     ()=>
				                                     {
						                                    DropFx.ShowFXForDrops(_topBar, DropFx.CreateFxConfigsForDrops(gifts), pos, callback);
				                                     });
			}
			else if(callback != null)
			{
				callback();
			}
		}
		
		#region IScrollViewDelegate implementation
		public int CellCount()
		{
			if(Gifts == null) return 0;
			return Gifts.Count;
		}
		
		public string GetCellPath(int index)
		{
			if(IsGiftGuildInvite(index))
				return "Hail/5.0_Messaging/MailboxCell_ClanInvite";

			return "Hail/5.0_Messaging/MailboxCell";
		}

		
		/// <summary>
		/// Each kind of gift is bound with its own callback. Guild invites get OnRemoveGuildInvite
		/// and other gifts get OnOpenMessage. Nothing is bound if the cell lacks the expected
		/// component.
		/// </summary>
		public void SetCell(int index, ScrollViewCell cell)
		{
			if (IsGiftGuildInvite (index))
			{
				MailboxGuildInviteController _cell = cell.GetComponent<MailboxGuildInviteController>();
				if(_cell != null)
				{
					_cell.Init(Gifts[index], OnRemoveGuildInvite);
				}
			}
			else
			{
				MailboxCellController _cell = cell.GetComponent<MailboxCellController>();
				if(_cell != null)
				{
					_cell.Init(Gifts[index], OnOpenMessage);
				}
			}
		}

		bool IsGiftGuildInvite(int index)
		{
			// An out-of-range index, a null gift or a null type counts as not an invite, so
			// GetCellPath returns the normal cell.
			if(Gifts == null || index < 0 || index >= Gifts.Count || Gifts[index] == null || Gifts[index].Type == null) return false;
			return Gifts[index].Type.Equals ("guild_invite");
		}
		#endregion
	}
}
