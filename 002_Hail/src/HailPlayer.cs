/*
 * Represents one side in a battle: its owner tag, slot, mana controller and card loadout. Init
 * wires these together and preloads what the equipped cards can put on screen. For each card's
 * first unit it registers spawn, death and movement audio and loads its character prefab. It also
 * loads the prefabs of any units it spawns, along with the move and event effects named by each
 * prefab's animator. Ready becomes true only after all preloading has been requested.
 */
using UnityEngine;
using System.Collections.Generic;

using Hail;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone;
using BELNEZA.Simulation;

public class HailPlayer : MonoBehaviour {
	public HailGame.PlayerTags Owner { get; private set; }
	public ManaController ManaControl { get; private set; }
	public LoadoutController Loadout { get; private set; }

	private int								_score;
	public int 								Objective;
	/// <summary>
	/// Stored values are clamped to 0..3, so setting 5 stores 3 and setting -1 stores 0.
	/// </summary>
	public SafeInt 							Score { get { return (SafeInt)_score; } set { _score = Mathf.Clamp((int)value, 0, 3); } }

	private List<UserCard> 					_cards = new List<UserCard>();
	
	public bool 							Ready { get; private set; }

	public int								Slot { get; private set; }
	
	public void Init (HailGame.PlayerTags owner, int playerSlot, List<UserCard> cards, List<UserCard> abilityCards, bool randomizeHand = true) {
		Owner = owner;

		_cards = cards;
		ManaControl = gameObject.AddComponent<ManaController>();
		// Slot is assigned before ManaControl.Init and the LoadoutController receive this player,
		// so both see the final slot.
		Slot = playerSlot;
		ManaControl.Init(this);
		Loadout = new LoadoutController(this, cards, abilityCards, randomizeHand);

		// Preload game sounds and character assets
		List<CardData> cardsEquipped = Loadout.GetCardsEquipped();
		for (int i = 0; i < cardsEquipped.Count; ++i) {
			// A card is skipped unless its first unit has a model naming a character.
			if (cardsEquipped[i].Units.Count <= 0 || cardsEquipped[i].Units[0] == null || cardsEquipped[i].Units[0].Model == null || cardsEquipped[i].Units[0].Model.Character == null)
				continue;

			string characterID = cardsEquipped[i].Units[0].Model.Character;
			string prefab = ActorManager.GetPrefabFromCharacter(cardsEquipped[i].Units[0].Model);
			AudioManager.Instance.RegisterSpawnAudio(characterID);
			AudioManager.Instance.RegisterDeathAudio(characterID);
			AudioManager.Instance.RegisterMovementAudio(characterID);

			PreloadCharacter(prefab);
			PreloadSecondaryPrefabs(cardsEquipped[i].Units[0].Data);
		}

		Ready = true;
	}

	/// <summary>
	/// Gathers the unit IDs this agent spawns on spawn, on death, directly and as custom units,
	/// keeping only the first occurrence of each. It then registers audio for each ID and preloads
	/// its prefab under the pf_chr_ prefix. With null data nothing is loaded and an empty list is
	/// returned.
	/// </summary>
	private List<string> PreloadSecondaryPrefabs(AgentData data) {
		List<string> ids = new List<string>();
		
		string baseId = "pf_chr_";

		if (data != null) {
			List<string> spawnOnSpawn = data.SpawnOnSpawnUnitID;
			for (int i = 0; i < spawnOnSpawn.Count; ++i) {
				if (!ids.Contains(spawnOnSpawn[i]))
					ids.Add(spawnOnSpawn[i]);
			}
			
			List<string> spawnOnDeath = data.SpawnOnDeathUnitID;
			for (int i = 0; i < spawnOnDeath.Count; ++i) {
				if (!ids.Contains(spawnOnDeath[i]))
					ids.Add(spawnOnDeath[i]);
			}
			
			List<string> spawnUnitID = data.SpawnUnitID;
			for (int i = 0; i < spawnUnitID.Count; ++i) {
				if (!ids.Contains(spawnUnitID[i]))
					ids.Add(spawnUnitID[i]);
			}
			 
			List<string> spawnCustomUnitID = data.SpawnCustomUnitID;
			for (int i = 0; i < spawnCustomUnitID.Count; ++i) {
				if (!ids.Contains(spawnCustomUnitID[i]))
					ids.Add(spawnCustomUnitID[i]);
			}
		}
						
		for (int i = 0; i < ids.Count; i++) {

			AudioManager.Instance.RegisterSpawnAudio(ids[i]);
			AudioManager.Instance.RegisterDeathAudio(ids[i]);
			AudioManager.Instance.RegisterMovementAudio(ids[i]);
			PreloadCharacter(baseId + ids[i]);
		}

		return ids;
	}

	public void PreloadCharacter(string id) {

		Dictionary<string, string> useBakedPrefabs = HailKeyframeManager.Instance.UseBakedMesh;
		string bundlePath = "Characters_Bundle/";
		// IDs listed in the keyframe manager's baked mesh table are loaded from the keyframe
		// bundle instead of the regular character bundle.
		if (useBakedPrefabs.ContainsKey(id))
			bundlePath = "CharactersKeyframe_Bundle/";
		
		GameObject charPrefab = AssetManager.Instance.LoadAsset(bundlePath + id + ".prefab", AssetManager.AssetStorage.TEMPORARY) as GameObject;

		if (charPrefab != null) {
			
			HailAnimator hailAnimator = charPrefab.GetComponent<HailAnimator>();

			if (hailAnimator!=null)
			{
				// Move effects are preloaded for every move set that names a prefab. Event effects
				// are preloaded only for responders with PlayEC set and an effect assigned.
				for (int i = 0; i < hailAnimator.AnimMoveSets.Count; ++i) {
					GameObject moveCharFX = hailAnimator.AnimMoveSets[i].MovePrefab;
					if (moveCharFX!=null)
					{
						FXManager.Instance.PreloadMove(moveCharFX.name, AssetManager.AssetStorage.TEMPORARY);
					}
				}

				for (int i = 0; i < hailAnimator.EventResponders.Count; ++i) {
					HailAnimator.AIEventResponder response = hailAnimator.EventResponders[i];
				
					if (response.PlayEC) {
						GameObject eventCharFX = hailAnimator.EventResponders[i].EC;
						if (eventCharFX != null) {
							FXManager.Instance.PreloadFX(eventCharFX.name, AssetManager.AssetStorage.TEMPORARY);
						}
					}
				}
			}
			if (UnitObjectRefManager.Instance)
				UnitObjectRefManager.Instance.RegisterGameObject(charPrefab);
		}
	}

	public void StartManaEscalation() {
		ManaControl.StartEscalation();
	}
}
