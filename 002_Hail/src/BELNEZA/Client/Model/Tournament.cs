/*
 * Holds the player's tournament state as read from JSON: the active tournament and its running
 * instance, the draft options, the card loadout, the win and loss record and the WinsClaimed map.
 * CopyTournament refreshes an existing object in place from a newly received one. GetData resolves
 * the active tournament's static definition from gamedata. The three public card getters split the
 * loadout by card type through one shared filter.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client.Model
{
	/// <summary>
	/// Model for the TournamentController that contains information about the tournament.
	/// </summary>
	public class Tournament
	{
		[JsonProperty ("a_id")]
		public string ActiveTournamentId;

		[JsonProperty ("i_id")]
		public string InstanceTournamentId;

		[JsonProperty ("available_tournaments")]
		public List<TournamentConfig> AvailableTournaments;

		[JsonProperty ("draft_card_options")]
		public List<string> DraftCardOptions;

		[JsonProperty ("loadout")]
		public List<UserCard> Loadout;

		[JsonProperty ("wins")]
		public int Wins;

		[JsonProperty ("losses")]
		public int Losses;

		[JsonProperty ("completed")]
		public bool Completed;

		[JsonProperty ("i_wins_claimed")]
		public Dictionary<string,int> WinsClaimed;

		public Tournament ()
		{
		}
		/// <summary>
		/// Takes every field from the incoming object, nulls included, except AvailableTournaments,
		/// which is kept when the incoming list is null. Lists and the dictionary are assigned by
		/// reference, so both objects share them afterwards.
		/// </summary>
		public void CopyTournament(Tournament tournament)
		{
			ActiveTournamentId = tournament.ActiveTournamentId;
			if(tournament.AvailableTournaments != null)
			{
				AvailableTournaments = tournament.AvailableTournaments;
			}
			InstanceTournamentId = tournament.InstanceTournamentId;
			DraftCardOptions = tournament.DraftCardOptions;
			Loadout = tournament.Loadout;
			Wins = tournament.Wins;
			Losses = tournament.Losses;
			Completed = tournament.Completed;
			WinsClaimed = tournament.WinsClaimed;
		}

		public TournamentData GetData ()
		{
			// Looks up by ActiveTournamentId, not InstanceTournamentId.
			return GamedataManager.Instance.Gamedata.TournamentData.FindByPK (ActiveTournamentId);
		}

		private enum CardTypes
		{ 
			TOWER, 
			SPECIAL,
			CARD
		}

		public List<UserCard> GetTowerCards()
		{
			return GetCardsForType (CardTypes.TOWER);
		}

		public List<UserCard> GetSpecialCards()
		{
			return GetCardsForType (CardTypes.SPECIAL);
		}

		public List<UserCard> GetRegularCards()
		{
			return GetCardsForType (CardTypes.CARD);
		}

		/// <summary>
		/// Returns null, not an empty list, when Loadout is null. CARD selects every card whose
		/// type is neither TOWER nor SPECIAL, so the three getters partition the loadout in loadout
		/// order.
		/// </summary>
		private List<UserCard> GetCardsForType(CardTypes cardType)
		{
			if (Loadout == null)
			{
				return null;
			}

			List<UserCard> cards = new List<UserCard> ();
			for (int i = 0; i < Loadout.Count; i++) 
			{
				switch (cardType)
				{
				case CardTypes.CARD:
					if (Loadout[i].Model.CardType != GameplayCommon.CardTypes.TOWER &&
						Loadout[i].Model.CardType != GameplayCommon.CardTypes.SPECIAL) 
					{
						cards.Add (Loadout[i]);
					}
					break;
				case CardTypes.TOWER:
					if (Loadout[i].Model.CardType == GameplayCommon.CardTypes.TOWER) 
					{
						cards.Add (Loadout[i]);
					}
					break;
				case CardTypes.SPECIAL:
					if (Loadout[i].Model.CardType == GameplayCommon.CardTypes.SPECIAL) 
					{
						cards.Add (Loadout[i]);
					}
					break;
				}
			}
			return cards;
		}
	}
}
