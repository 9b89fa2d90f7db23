/*
 * Keeps the client's copy of the player's gifts, news and current PvP season, refreshed from
 * /gifts, and handles claiming gifts and replying to guild invites. GetGiftsAndNews replaces the
 * cached lists and keeps NotificationsManager in step. It adds MAIL and NEWS entries for new ids
 * and clears entries the server no longer sends, so the badges follow the server. ClaimGift feeds
 * the gift's items and the server's drops into Consumables, then drops that gift's mail
 * notification. GetSortedPlayerSeasonRewards reads only the cached Gifts, so it reflects the last
 * successful fetch.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using UnityEngine;

namespace BELNEZA.Client.Service
{
    public class GiftService
    {
        public List<Gift> Gifts = new List<Gift>();
        public List<NewsData> News = new List<NewsData>();

        public PVPSeasonInfo CurrentSeason { get; private set; }

        public GiftService() { }

        public void GetGiftsAndNews(Action<ResponseError, GetGiftsResponse> callback)
        {
            ClientManager.Instance.Client.At("/gifts").Get<OZResponseWrapper<GetGiftsResponse>>((err, res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    // A null field in the result leaves the matching cache (Gifts, News or
                    // CurrentSeason) at its previous value rather than emptying it.
                    if (res != null)
                    {
                        if (res.result.Gifts != null)
                        {
                            // The cache holds the response's own list, not a copy.
                            Gifts = res.result.Gifts;

                            //sync up with the mail notifications
                            if (res.result.Gifts.Count > 0)
                            {
                                // A MAIL notification is added only for gift UIDs that have none
                                // yet, so fetching again does not re-mark seen gifts as new. While
                                // the list is non-empty, entries for gifts that have gone are left
                                // in place.
                                for (int i = 0; i < res.result.Gifts.Count; i++)
                                {
                                    if (NotificationsManager.Instance.GetNotificationForID(NotificationType.MAIL, res.result.Gifts[i].UID) != null)
                                    {
                                        continue;
                                    }

                                    NotificationsManager.Instance.StoreNewNotification(NotificationType.MAIL, res.result.Gifts[i].UID, true);
                                }
                            }
                            else
                            {
                                // An empty gift list is the one case where all MAIL notifications
                                // are cleared at once.
                                NotificationsManager.Instance.RemoveAllNotifications(NotificationType.MAIL);
                            }
                        }

                        if (res.result.NewsData != null)
                        {
                            News = res.result.NewsData;
                            // Sorts newest first by Timestamp. Because News is the same list
                            // object as res.result.NewsData, the loop below and the callback also
                            // see it in this order.
                            News.Sort((NewsData x, NewsData y) => {

                                if (x.Timestamp == y.Timestamp)
                                {
                                    return 0;
                                }

                                if (x.Timestamp < y.Timestamp)
                                    return 1;

                                return -1;
                            });

                            //sync up with the news notifications
                            if (res.result.NewsData.Count > 0)
                            {
                                // Collects every current news id so that notifications whose id is
                                // no longer served can be found and removed.
                                List<string> currentIds = new List<string>();
                                for (int i = 0; i < res.result.NewsData.Count; i++)
                                {
                                    currentIds.Add(res.result.NewsData[i]._id);
                                    if (NotificationsManager.Instance.GetNotificationForID(NotificationType.NEWS, res.result.NewsData[i]._id) != null)
                                    {
                                        continue;
                                    }

                                    NotificationsManager.Instance.StoreNewNotification(NotificationType.NEWS, res.result.NewsData[i]._id, true);
                                }

                                // Removal happens in a second pass, over a separate list, so the
                                // dictionary returned by the manager is not modified while it is
                                // being enumerated.
                                Dictionary<string, object> dicNewsNotif = NotificationsManager.Instance.GetNotificationsForType(NotificationType.NEWS);
                                List<string> notificationsForDelete = new List<string>();
                                foreach (var pair in dicNewsNotif)
                                {
                                    if (!currentIds.Contains(pair.Key))
                                    {
                                        notificationsForDelete.Add(pair.Key);
                                    }
                                }

                                for (int i = 0; i < notificationsForDelete.Count; i++)
                                {
                                    NotificationsManager.Instance.RemoveNotification(NotificationType.NEWS, notificationsForDelete[i]);
                                }
                            }
                            else
                            {
                                NotificationsManager.Instance.RemoveAllNotifications(NotificationType.NEWS);
                            }
                        }

                        if (res.result.SeasonInfo != null)
                        {
                            this.CurrentSeason = res.result.SeasonInfo;
                        }
                    }

                    callback(null, res.result);
                }
            );
        }

        /// <summary>
        /// Without a gift the body is sent empty, with no "gift_uid"; the success path then reads
        /// gift.Items and gift.UID.
        /// </summary>
        public void ClaimGift(Gift gift, Action<ResponseError, ClaimGiftResponse> callback)
        {   
            Dictionary<string, object> body = new Dictionary<string, object>();
            if (gift != null)
            {
                body["gift_uid"] = gift.UID;
            }

            ClientManager.Instance.Client.At("/gifts/claim").Body(body).Post<OZResponseWrapper<ClaimGiftResponse>>((err, res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    // The client is updated with the gift's own listed items plus any extra drops
                    // the server returns, all in a single batch.
                    List<IConsumable> consumablesToUpdate = new List<IConsumable>();

                    for (int i = 0; i < gift.Items.Count; i++)
                    {                    
                        consumablesToUpdate.Add(gift.Items[i]);
                    }

                    if ((res != null) && (res.result != null) && (res.result.drops != null))
                    {
                        for (int i = 0; i < res.result.drops.Count; i++)
                        {
                            consumablesToUpdate.Add(res.result.drops[i]);
                        }
                    }

                    // The "gift_claim" tag is passed along with the batch. The claimed gift stays
                    // in the Gifts cache until the next GetGiftsAndNews.
                    Consumables.UpdateClientWithDrops(consumablesToUpdate, "gift_claim");
                    NotificationsManager.Instance.RemoveNotification(NotificationType.MAIL, gift.UID);

                    callback(null, res.result);
                }
            );
        }

        /// <summary>
        /// Sends the accept flag and, when a gift is given, its UID; only the error, or null on
        /// success, reaches the callback.
        /// </summary>
        public void ReplyToGuildInvite(bool accept, Gift gift, Action<ResponseError> callback)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["accept"] = accept;
            if (gift != null)
            {
                body["gift_uid"] = gift.UID;
            }

            ClientManager.Instance.Client.At("/gifts/reply-to-guild-invite").Body(body).Post<BaseResponseWrapper>((err, res) =>
                {
                    if (err != null)
                    {
                        callback(err);
                        return;
                    }

                    callback(null);
                }
            );
        }
        
        /// <summary>
        /// Builds a new list holding only the cached gifts for which IsPvpSeasonGift is true,
        /// leaving Gifts itself unchanged.
        /// </summary>
        public List<Gift> GetSortedPlayerSeasonRewards()
        {
            //sort season gifts based on season id
            List<Gift> sortedGifts = new List<Gift>();
            for (int i = 0; i < Gifts.Count; i++)
            {
                if (!Gifts[i].IsPvpSeasonGift()) continue;
                
                sortedGifts.Add(Gifts[i]);
            }

            if (sortedGifts.Count > 0)
            {
                // Compares b to a, so seasons come out highest first: 3, 5, 4 becomes 5, 4, 3.
                // List.Sort is not stable, so gifts from the same season may come out in any
                // order.
                sortedGifts.Sort((Gift a, Gift b) =>
                {
                    return b.Payload.PvpSeason.CompareTo(a.Payload.PvpSeason);
                });
            }

            return sortedGifts;
        }
    }
}
