using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Client.Model;

/// <summary>
/// Keeps a reference to the unit prefabs a battle uses, from the two players' cards, so they stay
/// loaded for the battle.
/// </summary>
public partial class UnitObjectRefManager : MonoBehaviour
{
	public static UnitObjectRefManager Instance { get; private set; }

	readonly List<string> _cardIds = new List<string>();
	readonly List<GameObject> _objects = new List<GameObject>();

	void Awake()
	{
		Instance = this;
	}

	public void Initialize(List<UserCard> playerCards, List<UserCard> opponentCards)
	{
		_cardIds.Clear();
		_objects.Clear();
		AddCards(playerCards);
		AddCards(opponentCards);
	}

	void AddCards(List<UserCard> cards)
	{
		if (cards == null) {
			return;
		}
		for (int i = 0; i < cards.Count; i++) {
			if (cards[i] != null && !_cardIds.Contains(cards[i].ID)) {
				_cardIds.Add(cards[i].ID);
			}
		}
	}

	public void RegisterGameObject(GameObject go)
	{
		if (go != null && !_objects.Contains(go)) {
			_objects.Add(go);
		}
	}
}
