using System.Collections.Generic;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// A collection row: one card slot per card of its config, the spare slots hidden.
	/// </summary>
	public class LoadoutCardRowController : ScrollViewCell
	{
		public class Config : CardCollectionScrollViewController.CellConfig
		{
			public List<UserCard> CardConfigs = new List<UserCard>();

			public Config()
			{
				CellType = CellTypes.CardRow;
			}
		}

		[SerializeField] private LoadoutSlotController[] _Slots;

		public void Init(Config config, LoadoutSlotController.ISlotEventListener listener)
		{
			for (int i = 0; i < _Slots.Length; i++)
			{
				bool used = i < config.CardConfigs.Count;
				_Slots[i].gameObject.SetActive(used);
				if (used)
				{
					_Slots[i].Init(config.CardConfigs[i], listener);
				}
			}
		}
	}
}
