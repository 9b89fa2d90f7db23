/*
 * Shows a guild chat cell for a shared match replay: the two players, their guilds, a view count,
 * and an icon chosen from the match's game mode or tournament. Init caches the payload's
 * MatchInfo. The info, watch and profile handlers then read that cached value, and the info and
 * watch handlers return early when none is cached.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using System.Collections;
using BELNEZA.Client.Model;
using TMPro;
using BELNEZA.Handler;
using BELNEZA.Client.Gamedata;

namespace Hail.UI {
    public class GuildChatShareReplayController : GuildChatCellBaseController {
        [SerializeField] Text _Player1Name;
        [SerializeField] Text _Player1Guild;
        [SerializeField] Text _Player2Name;
        [SerializeField] Text _Player2Guild;
        [SerializeField] Text _Views;

        [SerializeField] Image _MatchIcon;
        [SerializeField] Image _MatchIconBg;
        [SerializeField] Image _MatchVSIcon;
        [SerializeField] Image _MatchVSIconBg;




        /// <summary>
        /// Set from the payload's MatchData on each Init that gets past the null check. It is read
        /// by every click handler.
        /// </summary>
        private MatchInfo _matchInfo;

        public override void Init (ChatMessage message) {
            // A missing message or payload returns before base.Init, so the cell is left as it
            // was.
            if (message == null || message.Payload == null) {
                return;
            }
            base.Init (message);

            _matchInfo = message.Payload.MatchData;
            // Without match data the base cell is set up, but no icons, names or view count are
            // filled in.
            if (_matchInfo == null) {

                return;
            }
       

            Sprite icoSprite = null;
            Sprite bgIconSp = null;
            // REGULAR is kept when GameMode is empty or fails to parse. Enum.Parse is
            // case-insensitive here, so "friendly" and "FRIENDLY" both match, and an unknown name
            // is absorbed by the empty catch.
            DataBattleMode battleMode = DataBattleMode.REGULAR;

            if (!string.IsNullOrEmpty(_matchInfo.GameMode)) {
                try {
                    battleMode = (DataBattleMode)Enum.Parse(typeof(DataBattleMode), _matchInfo.GameMode, true);
                }
                catch {

                }
            }

            // Regular and FTE matches share the fight icon and friendly matches get their own.
            // Only other modes look up a tournament by TournamentId, which supplies an icon loaded
            // by path and an optional background sprite.
            if (battleMode == DataBattleMode.REGULAR || battleMode == DataBattleMode.FTE) {
                icoSprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_battletype_fight");
            }
            else if (battleMode == DataBattleMode.FRIENDLY) {
                icoSprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_friendlybattle");
            }
            else if (!string.IsNullOrEmpty(_matchInfo.TournamentId)) {
                TournamentData tData = GamedataProvider.Gamedata.TournamentData.FindByPK(_matchInfo.TournamentId);
                if (tData != null) {
                    icoSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/Tournaments/" + tData.Icon, false, false, false);

                    if (!string.IsNullOrEmpty(tData.BackgroundIcon)) {
                        bgIconSp = HailSpriteManager.Instance.GetSprite(tData.BackgroundIcon);
                    }
                }
            }

            // Falls back to the fight icon when no tournament was found or its icon did not load.
            if (icoSprite == null) {
                icoSprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_battletype_fight");
            }

            if (_MatchIcon != null) {
                _MatchIcon.sprite = icoSprite;
            }

            if (_MatchVSIcon != null) {
                _MatchVSIcon.sprite = icoSprite;
            }

            // The background images are shown only when a tournament supplied a background sprite.
            // Otherwise they are hidden rather than left in their previous state.
            if (_MatchIconBg != null) {
                if (bgIconSp != null) {
                    _MatchIconBg.sprite = bgIconSp;
                    _MatchIconBg.gameObject.SetActive(true);
                }
                else {
                    _MatchIconBg.gameObject.SetActive(false);
                }
            }

            if (_MatchVSIconBg != null) {
                if (bgIconSp != null) {
                    _MatchVSIconBg.sprite = bgIconSp;
                    _MatchVSIconBg.gameObject.SetActive(true);
                }
                else {
                    _MatchVSIconBg.gameObject.SetActive(false);
                }
            }
                
                _Player1Name.text = User.GetDisplayName(_matchInfo.PlayerName);
                _Player1Guild.text = _matchInfo.PlayerGuildName;

                _Player2Name.text = User.GetDisplayName(_matchInfo.OpponentName);
                _Player2Guild.text = _matchInfo.OpponentGuildName;

                // The view count comes from the payload's ReplayViews, not from the match info.
                _Views.text = string.Format(LocalizationProvider.Localize("ID_GLOBAL_VIEW_COUNT"), message.Payload.ReplayViews);
        }

        public void OnClickInfo () {
            if (_matchInfo == null) {
                return;
            }
            BattleResultsPopupController popup = WindowsManager.Open<BattleResultsPopupController> ("Hail/2.0_MainHub/Guilds/6.1.2.2_BattleResult", UILayer.POPUP);
            popup.Init (_matchInfo);
        }

        public void OnClickWatch () {
            if (_matchInfo == null) {
                return;
            }

            // Besides match, guild, message and player ids, these options also carry the match's
            // TournamentId.
            ReplayOptions options = new ReplayOptions () {
                MatchId = _matchInfo.MatchId,
                GuildId = ClientManager.Instance.UserStat.GuildId,
                MessageId = _message.Timestamp,
                UserId = _matchInfo.PlayerID,
                TournamentId = _matchInfo.TournamentId
            };
            HailReplayManager.StartReplay (options, string.Empty);
        }

        public void OnClickShowPlayer1 () {
            StartCoroutine(ShowProfileRoutine(true));
        }

        public void OnClickShowPlayer2 () {
            StartCoroutine(ShowProfileRoutine(false));
        }

        /// <summary>
        /// Player 1 puts the match's PlayerName into the profile tooltip, and player 2 puts its
        /// OpponentName.
        /// </summary>
        IEnumerator ShowProfileRoutine (bool isPlayer1) {
            // Wait a single frame. For some reason immediately calling getting the tooltip will not return the instance within the same frame;
            yield return null;

            // Reads whichever tooltip is current after the one-frame wait; if none is open, the
            // routine simply ends.
            GlobalTooltipController tooltip = GlobalTooltipController.CURRENT_TOOLTIP;
            if (tooltip == null) {
                yield break;
            }

            ProfileTooltipController profile = tooltip.GetComponent<ProfileTooltipController>();
            if (profile != null) {
                ProfileTooltipController.Config config = new ProfileTooltipController.Config();
                if (isPlayer1) {
                    config.Nickname = _matchInfo.PlayerName;
                }
                else {
                    config.Nickname = _matchInfo.OpponentName;
                }
                profile.Init (config);
            }

        }
    }
}
