/*
 * Wraps the achievement endpoints of the game server, choosing the player or guild variant by a
 * flag. Both calls go through ClientManager's client and forward a transport error with a null
 * result. On success, the first returned quest is pushed into QuestManager as the active quest
 * before the callback runs. A claim also applies its reward drops to the client first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using Hail;
using BELNEZA.Client.Model;
using BELNEZA.Events;

namespace BELNEZA.Client.Service
{
	public class AchievementService
	{
		public AchievementService ()
		{
		}

		public void GetAchievements(bool isGuild, Action<ResponseError, AchievementsQuestsResponse> callback)
		{
			// The guild list needs the player's guild id from the current UserStat; the player
			// list sends an empty body.
			string endpoint = "/achievements";
			Dictionary<string,object> body = new Dictionary<string, object> ();
			if (isGuild)
			{
				endpoint = "/achievements/guild";
				body.Add("guildId", ClientManager.Instance.UserStat.GuildId);
			}

			ClientManager.Instance.Client.At(endpoint).Body(body).Get<OZResponseWrapper<AchievementsQuestsResponse>>((err, res) =>
			{
				if (err != null)
				{
					callback(err, null);
					return;
				}
				if (res != null && res.result != null && res.result.Quests != null && res.result.Quests.Count > 0)
				{
					QuestManager.Instance.UpdateActiveQuest(res.result.Quests[0], isGuild);
				}
				callback(null, res.result);
			});
		}

		public void ClaimAchievement(string id, bool isGuild, Action<ResponseError, ClaimQuestResponse> callback)
		{
			// Runs before the post, so it records the card ids held before this claim's drops are
			// applied by UpdateClientWithDrops.
			CardManager.Instance.StorePreviousCardIds ();
			ClaimAchievementRequest req = new ClaimAchievementRequest ();
			req.a_id = id;

			string endpoint = "/achievements/claim";
			if (isGuild)
			{
				endpoint = "/achievements/guild-claim";
			}

			ClientManager.Instance.Client.At(endpoint).Body(req).Post<OZResponseWrapper<ClaimQuestResponse>>((err, res) =>
			{
				if (err != null)
				{
					callback(err, null);
					return;
				}
				if(res.result != null && res.result.Rewards != null && res.result.Rewards.Drops != null)
				{
					// Drops are copied into a new List<IConsumable> because UpdateClientWithDrops
					// takes that list type.
					List<IConsumable> consumables = new List<IConsumable> ();
					for(int i = 0; i < res.result.Rewards.Drops.Count; i++)
					{
						consumables.Add(res.result.Rewards.Drops[i]);
					}

					Consumables.UpdateClientWithDrops (consumables, "placeholder");
				}

				if (res != null && res.result != null && res.result.Achievements != null && res.result.Achievements.Quests != null && res.result.Achievements.Quests.Count > 0)
				{
					QuestManager.Instance.UpdateActiveQuest(res.result.Achievements.Quests[0], isGuild);
				}
				callback(null, res.result);
			});
		}

		/// <summary>
		/// Each completed achievement gets a QUESTS notification. It gets a second one under
		/// DAILY_QUESTS when its ResetFreq is exactly "DAILY", and under STORY_QUESTS otherwise.
		/// </summary>
		private void UpdateAchievementNotifications(List<Achievement> achievements)
		{
			for (int i=0; i<achievements.Count; i++)
			{
				if (achievements [i].Completed)
				{
					NotificationsManager.Instance.StoreNewNotification (NotificationType.QUESTS, achievements[i].ID, null);
					// also shows in daily quests
					string resetFreq = achievements [i].GetAchievementData ().ResetFreq;
					if (!string.IsNullOrEmpty(resetFreq) && resetFreq.Equals("DAILY"))
					{
						NotificationsManager.Instance.StoreNewNotification (NotificationType.DAILY_QUESTS, achievements [i].ID, null);
					}
					else
					{
						NotificationsManager.Instance.StoreNewNotification (NotificationType.STORY_QUESTS, achievements [i].ID, null);
					}
				}
			}
		}
	}

	public class ClaimAchievementRequest
	{
		public string a_id;
	}

	public class AchievementsQuestsResponse
	{
		[Newtonsoft.Json.JsonProperty ("achievements")]
		public List<Achievement> Achievements;

		[Newtonsoft.Json.JsonProperty ("quests")]
		public List<Quest> Quests;
	}

	public class ClaimQuestResponse
	{
		[Newtonsoft.Json.JsonProperty ("rewards")]
		public ProductDropWrapper Rewards;

		[Newtonsoft.Json.JsonProperty ("achievements")]
		public AchievementsQuestsResponse Achievements;
	}
}
