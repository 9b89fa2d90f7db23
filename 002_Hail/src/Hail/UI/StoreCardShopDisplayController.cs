/*
 * Keeps the card shop's store view in step with the player's guild. It listens for guild level-up
 * and guild-change events from Start until OnDestroy, and each event, like each InternalInit pass,
 * recomputes the discount label. InternalInit builds the cells once through the base class and
 * afterwards only re-initializes the existing cells with fresh products. The intro override also
 * plays the shopkeeper's intro animation, which then rolls into idle.
 */
namespace Hail.UI
{
	using BELNEZA.Events;
	using BELNEZA.Keystone;
	using BELNEZA.Keystone.Services;
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	using TMPro;

	//------------------------------------------------------------------

	public class StoreCardShopDisplayController : StoreDisplayController
	{
		private const string ANIM_SHOPKEEPER_INTRO = "Shopkeeper_Intro";
		private const string ANIM_SHOPKEEPER_IDLE = "Shopkeeper_idle";

		[SerializeField] private Animation	_ShopkeeperAnim;
		[SerializeField] private GameObject	_DiscountLabel;
		[SerializeField] private TextMeshProUGUI _DiscountText;

		// Use this for initialization
		void Start()
		{
			// The same method references are passed to UnregisterListener in OnDestroy, so both
			// pairs must be kept matched.
			GameEventsManager.Instance.RegisterListener("ON_GUILD_LEVEL_UP", this.SetDiscountText);
			GameEventsManager.Instance.RegisterListener("ON_GUILD_PLAYER_GUILD_CHANGE", this.SetDiscountText);
		}
		
		//------------------------------------------------------------
		// StoreDisplayController overrides
		//------------------------------------------------------------

		override protected void SortProducts(List<StoreProduct> products)
		{
			// No sorting.
		}
		
		//------------------------------------------------------------
		
		override protected IEnumerator InternalInit(ViewConfig config)
		{
			// An empty container means the first build, which the base class performs; otherwise
			// the existing cells are reused rather than rebuilt.
			if (_CellContainer.childCount <= 0)
			{
				yield return base.InternalInit(config);
			}
			else
			{
				// Data has been refreshed, update the cells
				for (var i = 0; i < _CellContainer.childCount; i++)
				{
					// Cell i receives config.Products[i], so Products must hold at least as many
					// entries as there are children; a child without a cell component is skipped
					// but still uses up its index.
					StoreBaseCellController c = _CellContainer.GetChild(i).GetComponent<StoreBaseCellController>();
					if (c != null)
					{
						c.Init(config.Products[i]);
					}
				}
			}

			SetDiscountText();

			yield return null;
		}

		private void SetDiscountText()
		{
			int guildIdLevel = (int)ServiceLocator.Get<IUserStatProvider>().UserStat.GuildLevel;
			PerksManager perksManager = ServiceLocator.Get<PerksManager>();
			if (perksManager == null)
			{
				// A PerksManager built here is registered, so later calls and other users of the
				// locator find this instance.
				perksManager = new PerksManager(GamedataProvider);
				ServiceLocator.Register(perksManager);
			}
			// -1 stands for no discount. A fraction such as 0.15 is shown as 15 through the *100
			// below. Any value of 0 or less hides the label and leaves the previous text
			// unchanged.
			float userCardDiscount = -1;
			if (perksManager != null)
			{
				userCardDiscount = perksManager.GetUserCardDiscount(guildIdLevel);
			}

			if (userCardDiscount > 0 && _DiscountText != null)
			{
				_DiscountText.text = string.Format(LocalizationProvider.Localize("ID_STORE_CARD_SHOP_GUILD_DISCOUNT_FORMAT"), userCardDiscount * 100);
			}
			if (_DiscountLabel != null)
			{
				_DiscountLabel.SetActive(userCardDiscount > 0);
			}
		}

		//------------------------------------------------------------

		override public void OnIntroToStore()
		{
			base.OnIntroToStore();

			// Play anim of the shopkeeper.
			if (_ShopkeeperAnim != null) {
				StartCoroutine(_ShopkeeperAnim.PlayWithCallback(ANIM_SHOPKEEPER_INTRO, () => {
					// Once anim is done, if it didn't change to something else, change to the idle animation.
					_ShopkeeperAnim.Play(ANIM_SHOPKEEPER_IDLE);
				}));
			}
		}

		void OnDestroy()
		{
			GameEventsManager.Instance.UnregisterListener("ON_GUILD_LEVEL_UP", this.SetDiscountText);
			GameEventsManager.Instance.UnregisterListener("ON_GUILD_PLAYER_GUILD_CHANGE", this.SetDiscountText);
		}
	}
}
