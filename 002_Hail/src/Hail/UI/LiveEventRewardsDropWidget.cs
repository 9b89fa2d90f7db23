/*
 * Shows one reward drop as a card, a chest or a plain item, and lets the player open details for
 * chests and cards. The static factories turn a reward key and amount into a ViewConfig, trying a
 * store product view first and the consumable item data otherwise. Init then picks exactly one of
 * the three views and sets up the button. Button interactivity decides which animation plays, and
 * that is applied from both Init and Start, because the animation is skipped while the object is
 * inactive.
 */
using System;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;

namespace Hail.UI
{
	public class LiveEventRewardsDropWidget : UIMonoBehaviour
	{
		public class ViewConfig
		{
			public string Id;
			public string IconPath;
			public string MainText;
			public ChestData Contents;
			public CardModel CardModel;
		}

		[SerializeField]
		private BELNEZA.Keystone.UI.ButtonBaseController _Button;

		[SerializeField]
		private Animation _Animation;

		[SerializeField]
		private RewardWidgetLayout _ItemView;

		[SerializeField]
		private RewardWidgetLayout _ChestView;

		[SerializeField]
		private UICharacterCardView _Card;

		[SerializeField]
		private Transform _TooltipOrigin;

		public const string ANIM_DEFAULT_VIEW = "EventRewardDropDefault";
		public const string ANIM_BUTTON_VIEW = "EventRewardDropButton";

		private ViewConfig _config;

		/// <summary>
		/// The card view wins whenever CardModel is set; otherwise an id containing "chest" picks
		/// the chest view, and anything else is shown as an item.
		/// </summary>
		public void Init(ViewConfig config)
		{
			_config = config;
			if (config.CardModel != null)
			{
				SetItemView(false);
				SetChestView(false);
				SetCardView(true);
			}
			else if (config.Id.Contains("chest"))
			{
				SetItemView(false);
				SetCardView(false);
				SetChestView(true);
			}
			else
			{
				SetCardView(false);
				SetChestView(false);
				SetItemView(true);
			}
			SetupButton(config);
		}

		private void SetCardView(bool show)
		{
			if (_Card == null)
			{
				return;
			}
			if (!show)
			{
				_Card.gameObject.SetActive(false);
				return;
			}

			_Card.gameObject.SetActive(true);
			// Unreleased cards swap their art for a fixed placeholder icon.
			var artIconPath = _config.CardModel.Icon; // card art
			if (_config.CardModel.AvailableDateType == CardModel.AvailableType.Unreleased)
			{
				// Unreleased
				artIconPath = "icon_card_unreleased";
			}
			var config = new UICharacterCardView.CharConfig();
			config.SpritePath = artIconPath;
			config.Cost = (int)_config.CardModel.Cost;
			config.Rarity = (int)_config.CardModel.Rarity;
			config.State = UICharacterCardView.State.ACTIVE;
			config.ShowLabel = true;

			// ShowLabel is always true here, so the label always gets the rarity's secondary color
			// and the amount with a plus: a MainText of "3" becomes "+3".
			if (config.ShowLabel)
			{
				config.LabelColor = UIColorsHelper.GetRarityColor(_config.CardModel.RarityType).SecondaryColor;
				config.MainText = "+" + _config.MainText;
			}
			_Card.SetConfig(config);
		}

		private void SetItemView(bool show)
		{
			if (!show)
			{
				_ItemView.SafeSetActive(false);
				return;
			}

			_ItemView.SafeSetActive(true);
			if (_ItemView.Icon != null)
			{
				// Sprite lookup falls back in order through the sprite manager, a direct load of
				// the path, then the path under the common icons folder; if all three fail, the
				// sprite ends up null.
				var icon = HailSpriteManager.Instance.GetSprite(_config.IconPath);
				if (icon == null)
				{
					icon = UIPrefabsManager.LoadSprite(_config.IconPath, false, false, false);
				}
				if (icon == null)
				{
					icon = UIPrefabsManager.LoadSprite("Hail/CommonIcons/" + _config.IconPath, false, false, false);
				}

				_ItemView.Icon.sprite = icon;
			}
			_ItemView.Text.Text(_config.MainText);
		}

		private void SetChestView(bool show)
		{
			if (!show)
			{
				_ChestView.SafeSetActive(false);
				return;
			}

			_ChestView.SafeSetActive(true);
			if (_ChestView.Icon != null)
			{
				var icon = HailSpriteManager.Instance.GetSprite(_config.IconPath);
				if (icon == null)
				{
					icon = UIPrefabsManager.LoadSprite(_config.IconPath, false, false, false);
				}
				if (icon == null)
				{
					icon = UIPrefabsManager.LoadSprite("Hail/CommonIcons/" + _config.IconPath, false, false, false);
				}

				_ChestView.Icon.sprite = icon;

				_ChestView.Text.Text(_config.MainText);
			}
		}

		private void SetupButton(ViewConfig config)
		{
			if (_Button != null)
			{
				// Only drops with chest contents or a card have anything to open on click.
				if (config.Contents != null || config.CardModel != null)
				{
					_Button.Interactable = true;
				}
				else
				{
					_Button.Interactable = false;
				}
				SetButtonView();
			}
		}

		private void Start()
		{
			SetButtonView();
		}

		private void SetButtonView()
		{
			// Skipped while the object is inactive; Start plays it again on first activation.
			if (!gameObject.activeInHierarchy)
			{
				// Don't attempt animation
				return;
			}

			if (_Animation != null)
			{
				if (_Button != null && _Button.Interactable)
				{
					_Animation.Play(ANIM_BUTTON_VIEW);
				}
				else
				{
					_Animation.Play(ANIM_DEFAULT_VIEW);
				}
			}
		}

		public void OnClick()
		{
			if (_config.Contents != null)
			{
				// The tooltip anchors at the tooltip origin if one is assigned, and at the widget
				// itself otherwise.
				var origin = _TooltipOrigin != null ? _TooltipOrigin.position : transform.position;
				ChestInfoTooltipController.OpenChestInfoTooltip(_config.Id, _config.Contents, origin, UILayer.DIALOGUE);
			}
			else if (_config.CardModel != null)
			{
				OnClickCard();
			}
		}

		public void OnClickCard()
		{
			// Unreleased cards open no info popup.
			if (_config.CardModel.AvailableDateType != CardModel.AvailableType.Unreleased)
			{
				var info = WindowsManager.Open<CardInfoPopupController>("Hail/3.0_DeckManagement/3.1_CardInfo", UILayer.POPUP, false);
				if (info != null)
				{
					info.Init(_config.CardModel, 1, false);
				}
			}
		}

		public static ViewConfig GetDropConfigForItem(GamedataKeyValueStringInteger reward)
		{
			var item = Consumables.FindItemByKey(reward.Key);
			var drop = new ProductDrop();
			drop.Key = reward.Key;
			drop.Quantity = reward.GetValue();
			// Type is only set when the key matches a consumable.
			if (item != null)
			{
				drop.Type = (int)item.ConsumableType();
			}

			var config = new ViewConfig();
			config.Id = reward.Key;
			config.MainText = drop.Quantity.ToString();
			if (drop.ConsumableType() == Consumables.Types.Card)
			{
				config.CardModel = ServiceLocator.Get<IGamedataProvider>().Gamedata.Cards.GetCardModelByID(drop.GetID());
			}
			else
			{
				config.IconPath = drop.GetIcon();
				config.Contents = null;
				if (drop.ConsumableType() == Consumables.Types.SoftCurrency || drop.ConsumableType() == Consumables.Types.HardCurrency)
				{
					// Soft and hard currency use a rewards variant of their icon, so an icon path
					// "x" becomes "x_rewards".
					config.IconPath += "_rewards";
				}
			}

			return config;
		}

		public static ViewConfig GetDropConfigForProduct(IStoreProductViewsProvider viewProvider, GamedataKeyValueStringInteger reward)
		{
			StoreProductView view = null;
			if (viewProvider != null)
			{
				view = viewProvider.GetViewForStoreProduct(reward.Key);

				// If no view matches the key, a league-specific view is tried by appending the
				// player's league index, so key "p" in league 2 looks up "p_2".
				if (view == null)
				{
					// Try to get league specific
					int eloIndex = (int)ServiceLocator.Get<IUserStatProvider>().UserStat.League;
					view = viewProvider.GetViewForStoreProduct(reward.Key + "_" + eloIndex);
				}
			}

			// Null tells the caller to fall back to the item factory.
			if (view == null)
			{
				return null;
			}

			var config = new ViewConfig();
			config.IconPath = view.Image;
			config.Id = view.ViewId;

			// Chest products carry their contents for the tooltip and show the localized view
			// name; other products show the view quantity.
			if (reward.Key.Contains("chest"))
			{
				var product = ProductsManager.Instance.GetProductById(view.ViewId);
				if (product != null)
				{
					var chest = ChestData.GetChestDataForProduct(product);
					if (chest != null)
					{
						config.Contents = chest;
					}
				}
				config.MainText = view.NameLoc;
			}
			else
			{
				config.MainText = view.Quantity.ToString();
			}

			return config;
		}
	}
}
