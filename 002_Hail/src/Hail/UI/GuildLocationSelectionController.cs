/*
 * Popup that lists guild locations from game data in a scroll view. Choosing a row passes its
 * location to the callback given to Init and closes the popup. With anyOption set, a null entry
 * goes first, which GuildLocationCell shows as "any".
 */
using System;
using System.Collections.Generic;
using BELNEZA.Keystone.UI;
using TMPro;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using UnityEngine;

namespace Hail.UI
{
	public class GuildLocationSelectionController : WindowController, IScrollViewDelegate
	{
		[SerializeField]
		private ScrollView _ScrollView;

		private List<LocalizationData> _locationsAvailable = new List<LocalizationData>();

		private Action<LocalizationData> _onLocationSelected;

		private bool _anyOption;

		protected override void Awake()
		{
			_ScrollView.Delegate = this;
		}

		public void Init(Action<LocalizationData> onLocationSelected, bool anyOption = false)
		{
			_onLocationSelected = onLocationSelected;
			_anyOption = anyOption;
			GetLocationsAvailable();
			// Marks the scroll view dirty after the list is built, so rows are rebuilt from it.
			_ScrollView.SetDirty();
		}

		private void SelectLocation(LocalizationData selectedLocation)
		{
			if (_onLocationSelected != null)
			{
				_onLocationSelected(selectedLocation);
			}
			Close();
		}

		private void GetLocationsAvailable()
		{
			if (_anyOption)
			{
				// Null stands for the "any" choice and sits at index 0.
				_locationsAvailable.Add(null);
			}
			// Locations are appended after any existing entries; the list is not cleared here.
			for (int i = 0; i < GamedataProvider.Gamedata.GuildLocations.Items.Count; i++)
			{
				_locationsAvailable.Add(GamedataProvider.Gamedata.GuildLocations.Items[i]);
			}
		}

		int IScrollViewDelegate.CellCount()
		{
			return _locationsAvailable.Count;
		}

		string IScrollViewDelegate.GetCellPath(int index)
		{
			return "Hail/2.0_MainHub/Guilds/GuildLocationCell";
		}

		void IScrollViewDelegate.SetCell(int index, ScrollViewCell cell)
		{
			GuildLocationCell guildLocationCell = cell.GetComponent<GuildLocationCell>();
			if (guildLocationCell != null)
			{
				// Each cell gets SelectLocation as its click callback, so one click both reports
				// the choice and closes the popup.
				guildLocationCell.Init(_locationsAvailable[index], SelectLocation);
			}
		}
	}
}
