/*
 * One row in the location picker. It shows a location's localized name, or the "any" text when the
 * location is null, and hands that same location back to the picker's callback when clicked.
 */
using System;
using BELNEZA.Keystone.UI;
using TMPro;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using UnityEngine;

namespace Hail.UI
{
	public class GuildLocationCell : ScrollViewCell
	{
		[SerializeField]
		private TextMeshProUGUI _locationName;

		private Action<LocalizationData> _onClickLocation;

		private LocalizationData _location;

		public void Init(LocalizationData locationData, Action<LocalizationData> onClickLocation)
		{
			_location = locationData;
			_onClickLocation = onClickLocation;
			if (_locationName != null)
			{
				if (locationData == null)
				{
					_locationName.text = LocalizationProvider.Localize("ID_GLOBAL_ANY");
				}
				else
				{
					_locationName.text = LocalizationManager.Instance.Localize(locationData.Text);
				}
			}
		}

		public LocalizationData GetLocation()
		{
			return _location;
		}

		/// <summary>
		/// Passes the stored location to the callback; it is null for the "any" row.
		/// </summary>
		public void OnClickLocation()
		{
			if (_onClickLocation != null)
			{
				_onClickLocation(_location);
			}
		}
	}
}
