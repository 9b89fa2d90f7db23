/*
 * Wraps the tournament endpoints: fetch, join, draft a card, claim rewards and quit. Every method
 * sends a GET through ClientManager.Instance.Client, unwraps OZResponseWrapper, and calls back
 * with either the error and a null payload or a null error and the result. Most return the updated
 * Tournament, while the two claim calls return a TournamentClaimRewardResponse.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;

namespace BELNEZA.Client.Service
{
	public class TournamentService
	{
		public TournamentService(){}

		public void GetTournament(System.Action<ResponseError, Tournament> callback)
		{
			ClientManager.Instance.Client.At("/tournament/get")
				.Get<OZResponseWrapper<Tournament>>(
					(ResponseError err, OZResponseWrapper<Tournament> res) => {
						if (err != null)
						{
							callback(err, null);
							return;
						}

						callback(null, res.result);
					}
				);
		}

		/// <summary>
		/// Builds the body with Dictionary.Add on a fresh dictionary, attaches it to a GET as
		/// DraftCard does, and sends the freeToken flag as free_token.
		/// </summary>
		public void JoinTournament(string id, bool freeToken, System.Action<ResponseError, Tournament> callback)
		{
			Dictionary<string, object> request = new Dictionary<string, object>();
			request.Add("tournament_id", id);
			request.Add("free_token", freeToken);

			ClientManager.Instance.Client.At("/tournament/join")
				.Body(request)
				.Get<OZResponseWrapper<Tournament>>(
					(ResponseError err, OZResponseWrapper<Tournament> res) => {
						if (err != null)
						{
							callback(err, null);
							return;
						}

						callback(null, res.result);
					}
				);
		}

		/// <summary>
		/// Sends only card_id; the answer is the whole updated Tournament, not just the drafted
		/// card.
		/// </summary>
		public void DraftCard(string cardId, System.Action<ResponseError, Tournament> callback)
		{
			Dictionary<string, object> request = new Dictionary<string, object>();
			request.Add("card_id", cardId);

			ClientManager.Instance.Client.At("/tournament/draft-card")
				.Body(request)
				.Get<OZResponseWrapper<Tournament>>(
					(ResponseError err, OZResponseWrapper<Tournament> res) => {
						if (err != null)
						{
							callback(err, null);
							return;
						}

						callback(null, res.result);
					}
				);
		}

		/// <summary>
		/// ClaimReward and ClaimOneTimeReward take no arguments and differ only in path.
		/// </summary>
		public void ClaimReward(System.Action<ResponseError, TournamentClaimRewardResponse> callback)
		{
			ClientManager.Instance.Client.At("/tournament/claim")
				.Get<OZResponseWrapper<TournamentClaimRewardResponse>>(
					(ResponseError err, OZResponseWrapper<TournamentClaimRewardResponse> res) => {
						if (err != null)
						{
							callback(err, null);
							return;
						}

						callback(null, res.result);
					}
				);
		}

		public void QuitTournament(System.Action<ResponseError, Tournament> callback)
		{
			ClientManager.Instance.Client.At("/tournament/quit")
				.Get<OZResponseWrapper<Tournament>>(
					(ResponseError err, OZResponseWrapper<Tournament> res) => {
						if (err != null)
						{
							callback(err, null);
							return;
						}

						callback(null, res.result);
					}
				);
		}

		public void ClaimOneTimeReward(System.Action<ResponseError, TournamentClaimRewardResponse> callback)
		{
			ClientManager.Instance.Client.At("/tournament/claim-one-time-reward")
				.Get<OZResponseWrapper<TournamentClaimRewardResponse>>(
					(ResponseError err, OZResponseWrapper<TournamentClaimRewardResponse> res) => {
						if (err != null)
						{
							callback(err, null);
							return;
						}

						callback(null, res.result);
					}
				);
		}

	}

	/// <summary>
	/// Claim result pairing the refreshed tournament with the drops, which arrive under the key
	/// drops as a ProductDropWrapper.
	/// </summary>
	public class TournamentClaimRewardResponse
	{
		[JsonProperty("tournament")]
		public Tournament Tournament;

		[JsonProperty("drops")]
		public ProductDropWrapper DropWrapper;
	}
}
