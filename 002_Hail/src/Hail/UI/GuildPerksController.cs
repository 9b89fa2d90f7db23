/*
 * Lists every guild perk in a scroll view for the guild held by GuildTabController, marking those
 * its level has reached. Row heights come from GuildPerkCellController and are cached per index.
 * The cache is cleared and the view rebuilt on enable and on each ON_GUILD_LEVEL_UP event, which
 * is heard only while enabled.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.Services;
using BELNEZA.Client.Model;
using UnityEngine;

namespace Hail.UI
{
	public class GuildPerksController : UIMonoBehaviour, SimpleScrollView.ISimpleScrollViewDelegate
	{
		[SerializeField]
		private SimpleScrollView _ScrollView;

		[SerializeField]
		private GuildInfoGroupController _GuildInfo;

		private PerksManager _perksManager;

		private List<PerksManager.GuildPerks> _guildPerks;

		/// <summary>
		/// Row size per index; SetUI clears it so rows are measured again after a rebuild.
		/// </summary>
		private Dictionary<int, Vector2> _cellSizes = new Dictionary<int, Vector2>();

		private Guild _Guild
		{
			get
			{
				return GuildTabController.CurrentGuild;
			}
		}

		private void Awake()
		{
			_ScrollView.Delegate = this;
		}

		private void OnEnable()
		{
			if (_perksManager == null)
			{
				// Uses the registered PerksManager; if Get returns null, it creates and registers
				// one so later lookups get the same instance.
				PerksManager perksManager = ServiceLocator.Get<PerksManager>();
				if (perksManager == null)
				{
					perksManager = new PerksManager(GamedataProvider);
					ServiceLocator.Register<PerksManager>(perksManager);
				}
				_perksManager = perksManager;
			}
			GetPerksAvailable();
			SetUI(_Guild.Level);
			BELNEZA.Events.GameEventsManager.Instance.RegisterListener("ON_GUILD_LEVEL_UP", SetUI);
		}

		private void OnDisable()
		{
			BELNEZA.Events.GameEventsManager.Instance.UnregisterListener("ON_GUILD_LEVEL_UP", SetUI);
		}

		/// <summary>
		/// The event argument is ignored; the level is always read from the current guild.
		/// </summary>
		private void SetUI(object level)
		{
			_GuildInfo.Init(_Guild);
			_cellSizes.Clear();
			_ScrollView.SetDirty();
		}

		private void SelectPerk(PerksManager.GuildPerks perk)
		{
		}

		private void GetPerksAvailable()
		{
			_guildPerks = _perksManager.GetAllGuildPerks();
		}

		public int CellCount()
		{
			return _guildPerks.Count;
		}

		public string GetCellPath(int index)
		{
			return "Hail/2.0_MainHub/Guilds/GuildPerkCell";
		}

		public void SetCell(int index, ScrollViewCell cell)
		{
			GuildPerkCellController guildPerkCellController = cell.GetComponent<GuildPerkCellController>();
			if (guildPerkCellController != null)
			{
				// The current guild level decides which perks are drawn as unlocked.
				guildPerkCellController.Init(_guildPerks[index], _Guild.Level, SelectPerk);
			}
		}

		public Vector2 GetCellSize(int index)
		{
			if (!_cellSizes.ContainsKey(index))
			{
				_cellSizes.Add(index, GuildPerkCellController.GetCellSizeForPerkCount(_guildPerks[index]));
			}
			return _cellSizes[index];
		}
	}
}
