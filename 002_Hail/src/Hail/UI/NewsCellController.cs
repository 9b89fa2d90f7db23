/*
 * Fills one news-feed cell from a NewsData: localized title, optional label, description and
 * category, date, picture, new badge and an icon for the link type. Init stores the data and the
 * tap callback and fills every assigned field. OnEnable reactivates the cell's button and
 * refreshes a visible badge. OnClickRead hands the data back to the owner.
 */
using System;
using UnityEngine;
using TMPro;
using BELNEZA.Keystone.Services;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using UI;
using BELNEZA.Events;

namespace Hail.UI
{
    public class NewsCellController : ScrollViewCell
    {
        [SerializeField]
        private TextMeshProUGUI _Title;
        
        [SerializeField]
        private CanvasGroup _LabelGroup;
        
        [SerializeField]
        private TextMeshProUGUI _Label;
        
        [SerializeField]
        private TextMeshProUGUI _Type;

        [SerializeField]
        private TextMeshProUGUI _Description;

        [SerializeField]
        private TextMeshProUGUI _Date;

        [SerializeField]
        private UIImage         _Image;
        
        [SerializeField]
        private UIImage         _LinkIcon;

        [SerializeField]
        private GameObject      _NewBadge;

        private NewsData _data;

        private Action<NewsData> _onClickRead;

        private ButtonBaseController _button;

        private void Awake() {
            // May be null when the cell has no ButtonBaseController; OnEnable checks for this.
            _button = this.GetComponent<ButtonBaseController>();
        }

        private void OnEnable()
        {
            if (_button != null)
            {
                _button.SetState(ButtonState.ACTIVE, true);
            }

            if(_data != null)
            {
                // Refreshes only while the badge is shown, so a post already marked seen is not
                // re-badged here.
                if(_NewBadge != null && _NewBadge.activeSelf) {
                    UpdateNotification();
                }
            }
        }
        
        public void Init(NewsData news, Action<NewsData> onClickRead)
        {
            _onClickRead = onClickRead;
            _data = news;

            if (_Title != null)
            {
                _Title.text = LocalizationProvider.Localize(_data.Title);
            }

            if (_Label != null)
            {
                // An empty label fades the group to alpha 0 but keeps its layout space. The label
                // text is left unchanged.
                if (string.IsNullOrEmpty(_data.Label)) {
                    if (_LabelGroup != null) {
                        _LabelGroup.alpha = 0;
                    }
                }
                else {
                    if (_LabelGroup != null) {
                        _LabelGroup.alpha = 1;
                    }
                    _Label.text = LocalizationProvider.Localize(_data.Label);
                }
            }
            
            if (_Description != null)
            {
                _Description.text = LocalizationProvider.Localize(_data.Description);
            }
            
            if (_Type != null) {
                // The category is appended to a key, e.g. Category "EVENT" gives
                // "ID_NEWS_TYPE_EVENT".
                _Type.text = LocalizationProvider.Localize("ID_NEWS_TYPE_" +_data.Category);
            }

            if (_Date != null)
            {
                DateTime epoch = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                DateTime now = epoch.AddSeconds(ClientManager.Instance.GetUTCTime());
                DateTime theDate = epoch.AddSeconds(_data.Timestamp);
                // Days counts whole days, so a post 7 days and 23 hours old still shows relative
                // text and one 8 days old shows a date.
                if(now.Subtract(theDate).Days > 7) {
                    var cultureInfo = ClientManager.Instance.GetCultureInfo();
                    if(cultureInfo != null) {
                        // "MMMM d" gives the full month name and the day without a leading zero,
                        // e.g. "March 5".
                        _Date.text = ClientManager.Instance.GetLocalTimeByUTCTimestamp(_data.Timestamp).ToString("MMMM d", cultureInfo);
                    }
                    else {
                        _Date.text = ClientManager.Instance.GetLocalTimeByUTCTimestamp(_data.Timestamp).ToString("MMMM d");
                    }
                }
                else {
                    // The timestamp is in seconds and is multiplied by 1000 to give milliseconds.
                    _Date.text =  BELNEZA.Client.Service.ChatMessage.GetTimeStampInDeltaTextFormat(_data.Timestamp * 1000);
                }
            }
            
            if(!string.IsNullOrEmpty(_data.Icon))
            {
                // Tries the sprite manager first, then resources under Hail/CommonIcons. If
                // neither finds it, the previous picture stays.
                Sprite sprite = HailSpriteManager.Instance.GetSprite(_data.Icon);
                if(sprite == null) {
                    sprite = UIPrefabsManager.LoadSprite(string.Format("Hail/CommonIcons/{0}", _data.Icon));
                }
                if(_Image != null && sprite != null)
                {
                    _Image.sprite = sprite;
                }
            }
            else
            {
                if(_Image != null)   {
                    _Image.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/News/pf_icon_news_default");
                }
            }
            
            UpdateNotification();
            SetLinkType();
        }

        private void UpdateNotification() {
            if(_NewBadge != null) {
                var isNew = NotificationsManager.Instance.GetNotificationForID(NotificationType.NEWS, _data._id);
                // With no stored notification the badge keeps its current state.
                if(isNew != null) {
                    bool notify = (bool)isNew;
                    _NewBadge.SetActive(notify);
                }
            } 
        }

        private void SetLinkType() {
            if(_LinkIcon != null) {
                string link = NewsFeedController.GetNewsCellLink(_data);
                if(!string.IsNullOrEmpty(link)) {
                    // The "http" prefix also covers "https" links. Any other non-empty link gets
                    // the client-link icon, and no link gets the news-popup icon.
                    if (link.StartsWith("http")) {
                        _LinkIcon.sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_externallink");
                    }
                    else {
                        _LinkIcon.sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_clientlink");
                    }
                }
                else {
                    _LinkIcon.sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_newspopup");
                }
            }
        }
        
        public void OnClickRead()
        {
            // With no callback a tap does nothing.
            if(_onClickRead != null)
            {
                _onClickRead(_data);
            }
        }
    }
}
