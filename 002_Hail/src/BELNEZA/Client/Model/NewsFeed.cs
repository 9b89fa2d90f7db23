/*
 * Loads the news feed from a bundled Resources text asset named "news", deserializes it, and syncs
 * notification state from it. NewsData and NewsDataPayload are the JSON shapes of each entry and
 * its payload. After parsing, each news id not yet known to NotificationsManager is stored as a
 * new NEWS notification. An empty list clears all NEWS notifications instead.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Newtonsoft.Json;

using BELNEZA.Events;

namespace BELNEZA.Client.Model
{
    public class NewsFeed
    {
        #region Properties

        [JsonProperty( "news" )]
        public List<NewsData> News;

        #endregion


        /// <summary>
        /// Returns null when the asset cannot be loaded. Otherwise it returns the parsed feed after
        /// syncing notifications, even when the feed's news list is null.
        /// </summary>
        public static NewsFeed GetNewsFeed( string userId )
        {
            TextAsset asset = Resources.Load("news") as TextAsset;

            if ( asset == null ) {
                return null;
            }

            NewsFeed news = JsonConvert.DeserializeObject<NewsFeed>(asset.text);

            if ( news != null ) {
                StoreNewsNotifications(news.News);
            }

            return news;
        }

        private static void StoreNewsNotifications(List<NewsData> newsList)
        {
            if ( newsList == null ) {
                return;
            }

            if ( newsList.Count > 0 ) {
                for ( int i = 0; i < newsList.Count; i++ ) {
                    // Looking up an existing notification first means that loading the feed again
                    // does not re-store ids that are already known, so their stored state is kept.
                    // Notifications for ids missing from a non-empty feed are left in place.
                    if ( NotificationsManager.Instance.GetNotificationForID(NotificationType.NEWS, newsList[i]._id) == null ) {
                        NotificationsManager.Instance.StoreNewNotification(NotificationType.NEWS, newsList[i]._id, true);
                    }
                }
            } else {
                // Only a present but empty list clears NEWS notifications; a null list returns
                // earlier and leaves them as they were.
                NotificationsManager.Instance.RemoveAllNotifications(NotificationType.NEWS);
            }
        }
    }

    public class NewsData
    {
        #region Properties

        [JsonProperty( "_id" )]
        public string _id;

        [JsonProperty( "name" )]
        public string Name;

        [JsonProperty( "type" )]
        public string NewsType;

        [JsonProperty( "category" )]
        public string Category;

        [JsonProperty( "title" )]
        public string Title;

        [JsonProperty( "desc" )]
        public string Description;

        [JsonProperty( "msg" )]
        public string Message;

        [JsonProperty( "img" )]
        public string Image;

        [JsonProperty( "icon" )]
        public string Icon;

        [JsonProperty( "timestamp" )]
        public Int64 Timestamp;

        [JsonProperty( "widget_style" )]
        public string WidgetStyle;

        [JsonProperty( "label" )]
        public string Label;

        [JsonProperty( "is_pinned" )]
        public bool IsPinned;

        [JsonProperty( "payload" )]
        public NewsDataPayload Payload;

        #endregion
    }

    public class NewsDataPayload
    {
        #region Properties

        [JsonProperty( "pin_priority" )]
        public int PinPriority;

        [JsonProperty( "buttons" )]
        public Dictionary<string, string> Buttons;

        [JsonProperty( "timer" )]
        public Int64 Timer;

        [JsonProperty( "ad_layout" )]
        public string VisualAdLayout;

        [JsonProperty( "product" )]
        public string ProductId;

        [JsonProperty( "cell_link" )]
        public string CellLink;

        [JsonProperty( "season" )]
        public int Season;

        #endregion
    }
}
