/*
 * Sends user-settings and FTE checkpoint requests to the server through
 * ClientManager.Instance.Client and hands results back by callback. The fetch and FTE methods pass
 * the response's UserSettings on success, or the error with null. FTEChooseCard also grants the
 * chosen card locally once the server accepts, while SaveOptions and CompleteRateMyApp send their
 * request and ignore the reply.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;

namespace BELNEZA.Client.Service
{
	public class UserSettingsService
	{
		public UserSettingsService()
		{

		}

		public void GetSettings(Action<ResponseError, UserSettings> callback)
		{
			ClientManager.Instance.Client.At("/settings")
									.Get<OZResponseWrapper<UserSettings>>((err, res) => {
				// On failure the callback gets the error and null settings, so callers must check
				// the error first.
				if (err != null)
				{
					callback(err, null);
					return;
				}
					
				callback(null, res.result);
			});
		}

		/// <summary>
		/// Complete the FTE checkpoint.
		/// </summary>
		/// <param name="fte_id">Checkpoint identifier.</param>
		/// <param name="callback">Callback.</param>
		public void CompleteFTECheckpoint(string fte_id, Action<ResponseError, UserSettings> callback)
		{
			Dictionary<string, object> requestData = new Dictionary<string, object>();
			// The checkpoint id is sent under the key fte_id, and the reply's settings are passed
			// on.
			requestData["fte_id"] = fte_id;

			ClientManager.Instance.Client.At("/fte/checkpoint")
			                             .Body(requestData)
			                             .Post<OZResponseWrapper<UserSettings>>((err, res) => 
			{
					if (err != null)
					{
						callback(err, null);
						return;
					}
					
					callback(err, res.result);
				});
		}

		public void BatchUpdateFTE(List<string> fteList, Action<ResponseError, UserSettings> callback)
		{
			Dictionary<string, object> requestData = new Dictionary<string, object>();
			// The whole list goes out in one request under fte_list, so an empty list still makes
			// a call.
			requestData["fte_list"] = fteList;
			ClientManager.Instance.Client.At("/fte/batchUpdateFte")
			                             .Body(requestData)
			                             .Post<OZResponseWrapper<UserSettings>>((err, res) => {
					if (err != null)
					{
						callback(err, null);
						return;
					}

					callback(err, res.result);
				});


		}

		public void FTEChooseCard(string cardId, Action<ResponseError> callback)
		{
			Dictionary<string, object> requestData = new Dictionary<string, object>();
			requestData["card_id"] = cardId;
			// The card ids are stored before the request is sent, so they reflect the cards held
			// before this choice.
			CardManager.Instance.StorePreviousCardIds();

			ClientManager.Instance.Client.At("/fte/choose-card")
			                             .Body(requestData)
			                             .Post<BaseResponseWrapper>((err, res) => {

			    if (err != null)
			    {
					callback(err);
					return;
				}

				// The amount comes from the fte_choose_card_amount constant, or 0 if it is absent.
				// With a constant of 3, UpdateCardAmounts gets {cardId: 3}.
				int cardAmount = GamedataManager.Instance.Gamedata.Constants.GetIntConstant("fte_choose_card_amount", 0);
				Dictionary<string, int> addedCardDictionary = new Dictionary<string, int>();
				addedCardDictionary.Add(cardId, cardAmount);
				CardManager.Instance.UpdateCardAmounts(addedCardDictionary);
				callback(null);
			});
		}

		/// <summary>
		/// Saves the options.
		/// </summary>
		/// <param name="settings">Settings holding the options.</param>
		public void SaveOptions(UserSettings settings)
		{
			Dictionary<string, object> requestData = new Dictionary<string, object>();
			// Only the Options part of the settings is sent.
			requestData["options"] = settings.Options;
			
			ClientManager.Instance.Client.At("/settings/options")
			                              .Body(requestData)
			                              .Post<OZResponseWrapper<UserSettings>>((err, res) => {
				// Errors are dropped here, since there is no callback to report them.
				if (err != null)
				{
					return;
				}
			});
		}

		public void CompleteRateMyApp(UserSettings settings)
		{
			// The flag is set locally before the request and stays true even if the request fails.
			settings.RateMyAppComplete = true;

			ClientManager.Instance.Client.At("/settings/rate-my-app")
			                              .Background()
			                              .Get<OZResponseWrapper<UserSettings>>((err, res) => {
				if (err != null)
				{
					return;
				}
			});
		}
	}
}
