/*
 * Rebuilds a row of card slots from its config each time Init runs: one slot per card, parented
 * under the container in list order.
 */
using System.Collections.Generic;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// A collection row: one card slot per card of its config, from the config's slot prefab.
	/// </summary>
	public class LoadoutCardRowController : ScrollViewCell
	{
		public class Config : CardCollectionScrollViewController.CellConfig
		{
			/// <summary>
			/// An empty list leaves the row empty.
			/// </summary>
			public List<UserCard> CardConfigs = new List<UserCard>();
			public string CardSlotPrefabPath = "Hail/Cards/CharacterCardSlot";

			public Config()
			{
				CellType = CellTypes.CardRow;
			}
		}

		[SerializeField] private Transform _Container;

		public void Init(Config config, LoadoutSlotController.ISlotEventListener listener)
		{
			// Destroy takes effect at the end of the frame, so the old slots sit beside the new
			// ones until then.
			for (int i = _Container.childCount - 1; i >= 0; i--)
			{
				Destroy(_Container.GetChild(i).gameObject);
			}
			foreach (UserCard card in config.CardConfigs)
			{
				LoadoutSlotController slot = UIPrefabsManager.Load<LoadoutSlotController>(config.CardSlotPrefabPath);
				slot.transform.SetParent(_Container, false);
				slot.Init(card, listener);
			}
		}
	}
}
