/*
 * Fills one row of the guild perks list: level label, experience needed for that level, an
 * unlocked marker, and one widget per nonzero bonus in the perk. Init first destroys any widgets
 * already under the parent. The static GetPerkCount and GetCellSizeForPerkCount size a row from
 * the prefabs before any cell is bound. The count tests the same five bonuses as Init, so the
 * height matches the widgets created.
 */
using System;
using BELNEZA.Keystone.UI;
using TMPro;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using UnityEngine.UI;
using UnityEngine;

namespace Hail.UI
{
	public class GuildPerkCellController : ScrollViewCell
	{
		[SerializeField]
		private TextMeshProUGUI _levelLabel;

		[SerializeField]
		private TextMeshProUGUI _xpNeededLabel;

		[SerializeField]
		private Transform _widgetParent;

		[SerializeField]
		private global::UI.ToggleImageWidgetController _unlockedSprite;

		[SerializeField]
		private VerticalLayoutGroup _verticalGroup;

		private Action<PerksManager.GuildPerks> _onClickPerkCell;

		private PerksManager.GuildPerks _perk;

		public void Init(PerksManager.GuildPerks perk, int currentLevel, Action<PerksManager.GuildPerks> onClickPerkCell)
		{
			if (_widgetParent.childCount > 0)
			{
				// Unity defers Destroy to the end of the frame, so the loop can enumerate the
				// children and the old ones remain until then.
				foreach (Transform item in _widgetParent.transform)
				{
					Destroy(item.gameObject);
				}
			}
			if (_levelLabel != null)
			{
				_levelLabel.text = string.Format(LocalizationProvider.Localize("ID_GUILD_PERK_LEVEL"), perk.Level);
			}
			if (_xpNeededLabel != null)
			{
				// The label is left unchanged when there is no experience entry for this level.
				GuildExperienceData guildExperienceData = base.GamedataProvider.Gamedata.GuildExperience.FindByLevel(perk.Level);
				if (guildExperienceData != null)
				{
					int expRequired = guildExperienceData.ExpRequired;
					_xpNeededLabel.text = string.Format(LocalizationProvider.Localize("ID_GUILD_PERK_XP_NEEDED"), expRequired);
				}
			}
			// A perk counts as unlocked once the guild level reaches it, e.g. perk level 3 at
			// guild level 3 or higher.
			bool unlocked = perk.Level <= currentLevel;
			if (_unlockedSprite != null)
			{
				_unlockedSprite.Toggle(unlocked);
			}
			// Widgets follow a fixed order: XP, SC, quest items, free chests, card discount. Each
			// appears only when its value is nonzero or its list is non-empty.
			if (perk.XPIncrease != 0f)
			{
				AddPerkWidget(unlocked, perk.XPIncreaseDescription);
			}
			if (perk.SCIncrease != 0f)
			{
				AddPerkWidget(unlocked, perk.SCIncreaseDescription);
			}
			if (perk.QuestItemsIncrease != null && perk.QuestItemsIncrease.Count > 0)
			{
				AddPerkWidget(unlocked, perk.QuestItemsIncreaseDescription);
			}
			if (perk.FreeChestQty > 0)
			{
				AddPerkWidget(unlocked, perk.FreeChestQtyDescription);
			}
			if (perk.CardDiscount > 0f)
			{
				AddPerkWidget(unlocked, perk.CardDiscountDescription);
			}
			_perk = perk;
			_onClickPerkCell = onClickPerkCell;
		}

		private void AddPerkWidget(bool unlocked, string perkDescription)
		{
			GuildPerkWidgetController guildPerkWidgetController = UIPrefabsManager.Load<GuildPerkWidgetController>("Hail/2.0_MainHub/Guilds/GuildPerkWidget", false, false, false);
			guildPerkWidgetController.Init(unlocked, perkDescription);
			guildPerkWidgetController.transform.SetParent(_widgetParent, false);
		}

		public void OnClickPerkCell()
		{
			if (_onClickPerkCell != null)
			{
				_onClickPerkCell(_perk);
			}
		}

		public static Vector2 GetCellSizeForPerkCount(PerksManager.GuildPerks perk)
		{
			// Returned as 1 by 1 when the cell prefab fails to load; otherwise the width comes
			// from the prefab and the height is recomputed below.
			Vector2 result = new Vector2(1f, 1f);
			int perkCount = GetPerkCount(perk);
			float width = 260f;
			float height = 100f;
			float padding = 0f;
			float spacing = 0f;
			// Used only if the widget prefab cannot be loaded.
			float widgetHeight = 0.25f;
			GameObject cellPrefab = UIPrefabsManager.Load("Hail/2.0_MainHub/Guilds/GuildPerkCell", false, false, false, false);
			if (cellPrefab != null)
			{
				RectTransform cellRect = cellPrefab.GetComponent<RectTransform>();
				width = cellRect.sizeDelta.x;
				height = cellRect.sizeDelta.y;
				GuildPerkCellController cellController = cellPrefab.GetComponent<GuildPerkCellController>();
				if (cellController != null && cellController._verticalGroup != null)
				{
					padding = (float)cellController._verticalGroup.padding.top + (float)cellController._verticalGroup.padding.bottom;
					spacing = cellController._verticalGroup.spacing;
				}
				if (perkCount > 0)
				{
					GameObject widgetPrefab = UIPrefabsManager.Load("Hail/2.0_MainHub/Guilds/GuildPerkWidget", false, false, false, false);
					if (widgetPrefab != null)
					{
						RectTransform widgetRect = widgetPrefab.GetComponent<RectTransform>();
						widgetHeight = widgetRect.sizeDelta.y;
					}
				}
				// The height is padding plus the stacked widgets with spacing between them, and
				// replaces the prefab's height. For example, padding 10+10, three widgets of 40
				// and spacing 5 give 20 + 120 + 10 = 150. With no perks it is just the padding.
				float widgetsHeight = (perkCount > 0) ? (perkCount * widgetHeight + (perkCount - 1) * spacing) : 0f;
				height = padding + widgetsHeight;
				result = new Vector2(width, height);
			}
			return result;
		}

		/// <summary>
		/// Must test the same conditions as Init, or the computed row height won't match the
		/// widgets added.
		/// </summary>
		public static int GetPerkCount(PerksManager.GuildPerks perk)
		{
			int count = 0;
			if (perk.XPIncrease != 0f)
			{
				count++;
			}
			if (perk.SCIncrease != 0f)
			{
				count++;
			}
			if (perk.QuestItemsIncrease != null && perk.QuestItemsIncrease.Count > 0)
			{
				count++;
			}
			if (perk.FreeChestQty > 0)
			{
				count++;
			}
			if (perk.CardDiscount > 0f)
			{
				count++;
			}
			return count;
		}
	}
}
