/*
 * Client for the card and deck endpoints. Each method sends one request through ClientManager's
 * client and passes its callback either the transport error with no result or the unwrapped result
 * from the response wrapper.
 */
using UnityEngine;
using System;
using BELNEZA.Client.Model;
using System.Collections.Generic;

namespace BELNEZA.Client.Service
{
	public class CardService
	{
		public CardService ()
		{
		}

		public void GetUserCards(Action<ResponseError, Card> callback)
		{
			ClientManager.Instance.Client.At("/user/cards").Get<OZResponseWrapper<Card>>((err, res) =>
			{
				if (err != null)
				{
					callback(err, null);
					return;
				}
				
				callback(null, res.result);
			});
		}

		public void GetUserDecks(Action<ResponseError, Deck> callback)
		{
			ClientManager.Instance.Client.At("/user/decks").Get<OZResponseWrapper<Deck>>((err, res) =>
			{
				if (err != null)
				{
					callback(err, null);
					return;
				}				
				callback(null, res.result);
			});
		}

		/// <summary>
		/// Posts the whole deck object; the callback gets only the error, or null on success.
		/// </summary>
		public void UpdateUserDecks(Deck userDeck, Action<ResponseError> callback)
		{
			ClientManager.Instance.Client.At("/user/update-decks").Body(userDeck).Post<BaseResponseWrapper>((err, res) =>
			{
				if (err != null)
				{
					callback(err);
					return;
				}				
				callback(null);
			});
		}

		public void UpdateUserSelectedDeck(int selectedDeck, Action<ResponseError> callback)
		{
			Dictionary<string,object> d = new Dictionary<string, object> ();
			d["selected_deck"]= selectedDeck;
			ClientManager.Instance.Client.At("/user/update-selected-deck").Body(d).Post<BaseResponseWrapper>((err, res) =>
			{
				if (err != null)
				{
					callback(err);
					return;
				}				
				callback(null);
			});
		}

		/// <summary>
		/// Only the card's ID is sent; the callback gets the UserCard returned by the server rather
		/// than the one passed in.
		/// </summary>
		public void LevelUpCard(UserCard card, Action<ResponseError, UserCard> callback)
		{
			Dictionary<string,object> body = new Dictionary<string, object> ();
			body ["id"] = card.ID;
						
			ClientManager.Instance.Client.At("/user/cards/level-up").Body(body).Post<OZResponseWrapper<UserCard>>((err, res) =>
			{
				if (err != null)
				{
					callback(err, null);
					return;
				}				
				callback(null, res.result);
			});	
		}
	}
}
