/*
 * Collects the fields for a new guild, checks the player's soft currency against a configured
 * creation cost, and sends a create request to the guild service. Awake loads the length limits,
 * the cost and the guild-type labels once. The badge and region are filled in by callbacks from
 * the selection popups opened by OnBrowseBadge and OnBrowseLocation. While the component is
 * enabled, the create button's label and text style refresh whenever user stats change. A player
 * short of currency is sent to an upsell popup, whose callback retries creation if the balance now
 * covers the cost.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Service;
using BELNEZA.Keystone;
using TMPro;

namespace Hail.UI
{
	public class GuildCreateController : UIMonoBehaviour
	{
		// References
		[SerializeField] private ButtonBaseController _CreateButton;
		[SerializeField] private ButtonBaseController _ChangeBadgeButton;
		[SerializeField] private TextInputController _GuildName;
		[SerializeField] private TextInputController _GuildDescription;
		[SerializeField] private ArrowListSelectorController _GuildType;
		[SerializeField] private ArrowNumberSelectorController _RequiredTrophies;
		[SerializeField] private Image _BadgeIcon;
		[SerializeField] private TextMeshProUGUI _GuildLocation;

		private const string GUILD_ICON_PATH = "Hail/CommonIcons/GuildIcons/";

		private int _createCost;
		private string _iconSelected;
		private BELNEZA.Client.Gamedata.LocalizationData _locationSelected;
		/// <summary>
		/// Maps the position in the guild-type selector to the value stored in the request, so the
		/// selector can work with plain indexes.
		/// </summary>
		private Dictionary<int, int> _guildTypeDict = new Dictionary<int, int>();

		private void Awake()
		{
			int maxLengthName = BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetGuildNameMaxLength();
			_GuildName.SetMaxText(maxLengthName);
            int maxLengthDesc = BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetGuildDescriptionLength();
			_GuildDescription.SetMaxText(maxLengthDesc);

			_createCost = GamedataProvider.Gamedata.Constants.GetConstantIntByID("guild_create_cost");
			List<string> labels = new List<string>();
			int dictionaryKey = 0;

			// Labels and dictionary keys are added in the same loop, so selector index n always
			// maps to the n-th value returned by Enum.GetValues; index 0, for example, maps to the
			// hash code of the first enum value.
			foreach (BELNEZA.Client.Model.GuildTypes type in Enum.GetValues(typeof(BELNEZA.Client.Model.GuildTypes)))
			{
					labels.Add(LocalizationManager.Instance.Localize("ID_GUILD_TYPE_"+type.ToString()));
					_guildTypeDict.Add(dictionaryKey, type.GetHashCode());
					dictionaryKey++;
			}

			_GuildType.Init(labels, string.Empty);

			int maxRequiredTrophies = BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetIntConstant("guild_requirements_max_trophies", 5000);
			_RequiredTrophies.Init(0, maxRequiredTrophies);
			// The label starts on the international region, which matches the "INTL" fallback that
			// OnClickCreate uses while no region has been chosen.
			_GuildLocation.text = LocalizationProvider.Localize("ID_GUILD_REGION_INTL");
		}

		/// <summary>
		/// Refreshes immediately so the button reflects the current balance, then again on each
		/// stats update until the component is disabled.
		/// </summary>
		private void OnEnable()
		{
			SetCreateButtonState();
			BELNEZA.Events.GameEventsManager.Instance.RegisterListener("USER_STATS_UPDATED", SetCreateButtonState);
		}

		private void OnDisable()
		{
			BELNEZA.Events.GameEventsManager.Instance.UnregisterListener("USER_STATS_UPDATED", SetCreateButtonState);
		}

		public void OnClickCreate()
		{
			if ( BELNEZA.Client.ClientManager.Instance == null )
			{
				return;
			}

			// The comparison is inclusive: with a cost of 500, a balance of 500 proceeds while 499
			// opens the upsell.
			if (BELNEZA.Client.ClientManager.Instance.UserStat.SoftCurrency >= _createCost)
			{
				//Prepare the request
				BELNEZA.Client.Model.Guild guild = new BELNEZA.Client.Model.Guild();

				guild.Name = _GuildName.GetCurrentText();
				guild.Icon = _iconSelected;
				guild.Message = _GuildDescription.GetCurrentText();
				guild._guildType = _guildTypeDict[_GuildType.GetCurrentIndex()];
				guild.MinPoints = _RequiredTrophies.GetCurrentAmount();
				if (_locationSelected == null)
				{
					guild.Region = "INTL";
				}
				else
				{
					guild.Region = _locationSelected.ID;
				}

				// The loading view is hidden in the callback on both success and error. An error
				// simply ends the flow here, and only success broadcasts the guild-change event.
				WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false);

				BELNEZA.Client.ClientManager.Instance.GuildService.CreateGuild(guild, (err, result) =>
				{
					WindowsManager.HideLoading(LoadingViewType.SERVER);
					if (err != null)
					{
						return;
					}
					BELNEZA.Events.GameEventsManager.Instance.BroadcastMessage("ON_GUILD_PLAYER_GUILD_CHANGE");
				});
			}
			else
			{
				//Open other currency store
				UpsellPopupController upsell = WindowsManager.Open<UpsellPopupController>("Hail/4.0_Store/4.3_Upsell", UILayer.POPUP);
				// The callback rechecks the balance before calling OnClickCreate again, so closing
				// the upsell without enough currency does not reopen it.
				upsell.Init(UpsellPopupController.UpsellState.UseOtherCurrency, true, _createCost, ()=>
				{
					//close the upsell and retry the create guild action
					if(_createCost <= BELNEZA.Client.ClientManager.Instance.UserStat.SoftCurrency)
					{
						OnClickCreate();
					}
				});
			}
		}

		public void OnBrowseBadge()
		{
			GuildBadgeSelectionController guildBadgeSelection = WindowsManager.Open<GuildBadgeSelectionController>("Hail/2.0_MainHub/Guilds/6.3.1_SelectBadge", UILayer.POPUP);
			guildBadgeSelection.Init(SelectIcon);
		}

		public void OnBrowseLocation()
		{
			GuildLocationSelectionController locationScreen = WindowsManager.Open<GuildLocationSelectionController>("Hail/2.0_MainHub/Guilds/6.3.1_SelectRegion", UILayer.POPUP);
			locationScreen.Init(SelectLocation, false);
		}

		private void SelectIcon(string iconId)
		{
			// The id is kept even when no sprite loads, so the request still carries the chosen
			// badge while the preview keeps its previous image.
			_iconSelected = iconId;
			Sprite sprite = UIPrefabsManager.LoadSprite(GUILD_ICON_PATH + iconId);
			if ( sprite != null )
			{
				_BadgeIcon.sprite = sprite;
			}
		}

		private void SelectLocation(BELNEZA.Client.Gamedata.LocalizationData location)
		{
			_locationSelected = location;
			_GuildLocation.text = LocalizationManager.Instance.Localize(location.Text);
		}

		private void SetCreateButtonState()
		{
			if ( _CreateButton != null )
			{
				_CreateButton.SetText( string.Format(LocalizationProvider.Localize("ID_GUILD_CREATE_COST"), _createCost));
				// The button stays active whatever the balance. Only the text material signals
				// whether the player can afford it, and a click still goes through OnClickCreate's
				// currency check.
				_CreateButton.SetState( ButtonState.ACTIVE );

				if ( BELNEZA.Client.ClientManager.Instance != null && BELNEZA.Client.ClientManager.Instance.UserStat.SoftCurrency >= _createCost)
				{
					_CreateButton.SetTextMaterial(MaterialPresetAnimation.MaterialStyles.IDLE);
				}
				else
				{
					_CreateButton.SetTextMaterial(MaterialPresetAnimation.MaterialStyles.INVALID);
				}
			}
		}
	}
}
