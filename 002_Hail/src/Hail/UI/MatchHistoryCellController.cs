/*
 * Fills one scroll view cell of the match history from a MatchCellInfo. It shows the outcome text
 * and material, a match type icon, the trophy change, a relative timestamp, both players' profiles
 * and decks, the replay controls and a shortened match id. Watch and share clicks go back through
 * the config's callbacks with the cell's index, so the owner of the list decides what happens.
 * Tapping a player waits a frame and then fills the current profile tooltip with that player's
 * nickname.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class MatchHistoryCellController : ScrollViewCell
    {
        /// <summary>
        /// Per-cell data supplied by the list owner. Index is the value the watch and share
        /// callbacks receive.
        /// </summary>
        public class MatchCellInfo
        {
            public int Index;
            public MatchInfo matchInfo;
            public bool replayAvailable;
            public Action<int> OnClickWatch;
            public Action<int> OnClickShare;

            /// <summary>
            /// Compares the two scores: 1 for a win, 0 for a loss, 2 for a draw. For example, 3
            /// against 1 gives 1, and 2 against 2 gives 2.
            /// </summary>
            public int Outcome
            {
                get
                {
                    if (matchInfo.PlayerScore > matchInfo.OpponentScore)
                    {
                        return 1;
                    }

                    if (matchInfo.PlayerScore < matchInfo.OpponentScore)
                    {
                        return 0;
                    }
                    return 2;
                }
            }
        }


        [SerializeField] TextMeshProUGUI _OutcomeText;

        [SerializeField] Image _MatchIcon;
        [SerializeField] Image _MatchIconBg;
        [SerializeField] GameObject _TrophyIcon;
        [SerializeField] TextMeshProUGUI _TrophyDeltaText;
        [SerializeField] TextMeshProUGUI _TimestampText;

        [SerializeField] TextMeshProUGUI _PlayerScoreText;
        [SerializeField] UserInfoController _PlayerInfo;
        [SerializeField] PlayerDeckDisplayController _PlayerDeckDisplay;


        [SerializeField] TextMeshProUGUI _OpponentScoreText;
        [SerializeField] UserInfoController _OpponentInfo;
        [SerializeField] PlayerDeckDisplayController _OpponentDeckDisplay;

        [SerializeField] GameObject[] _ShowWhenReplayAvailable;
        [SerializeField] GameObject[] _ShowWhenReplayDisabled;
        
        [SerializeField] TextMeshProUGUI _MatchId;

        [SerializeField] MaterialPresetAnimation _OutcomeTextMaterial;

        /// <summary>
        /// Kept so the click handlers can reach the callbacks and player names after Init.
        /// </summary>
        MatchCellInfo _matchConfig;

        public void Init(MatchCellInfo matchConfig)
        {
            // Stored before the null check, so after a null config the watch and share handlers
            // find no config and do nothing.
            _matchConfig = matchConfig;

            if (matchConfig == null) return;


            string outcomeText = string.Empty;
            MaterialPresetAnimation.MaterialStyles material = MaterialPresetAnimation.MaterialStyles.DISABLED;

            // Outcome 0 shows defeat with the INVALID material, 2 shows draw with DISABLED, and
            // any other value shows victory with IDLE.
            if (_matchConfig.Outcome == 0)
            {
                outcomeText = LocalizationProvider.Localize("ID_GLOBAL_BATTLERESULTS_DEFEAT");
                material = MaterialPresetAnimation.MaterialStyles.INVALID;
            }
            else if (_matchConfig.Outcome == 2)
            {
                outcomeText = LocalizationProvider.Localize("ID_GLOBAL_BATTLERESULTS_DRAW");
                material = MaterialPresetAnimation.MaterialStyles.DISABLED;
            }
            else
            {
                outcomeText = LocalizationProvider.Localize("ID_GLOBAL_BATTLERESULTS_VICTORY");
                material = MaterialPresetAnimation.MaterialStyles.IDLE;
            }

            if (_OutcomeText != null)
            {
                _OutcomeText.text = outcomeText;

                if (_OutcomeTextMaterial != null)
                {
                    _OutcomeTextMaterial.SetTextMaterial(material);
                }
            }

            
            //Set the match type
            DataBattleMode modeToSet = BELNEZA.Client.Gamedata.DataBattleMode.REGULAR;
            // GameMode is parsed case-insensitively. An empty value, or a name that fails to
            // parse, leaves the mode at REGULAR, because the exception is swallowed.
            if (!string.IsNullOrEmpty(_matchConfig.matchInfo.GameMode))
            {
                try
                {
                    modeToSet = (DataBattleMode)Enum.Parse(typeof(DataBattleMode), _matchConfig.matchInfo.GameMode, true);
                }
                catch { }
            }

            bool isTournament = false;
            Sprite matchIcon = null;

            // Regular and FTE matches share the fight icon, and friendly matches get their own.
            // Any other mode counts as a tournament only if its TournamentId finds tournament
            // data, which then supplies the icon and an optional background.
            if (modeToSet == BELNEZA.Client.Gamedata.DataBattleMode.REGULAR || modeToSet == BELNEZA.Client.Gamedata.DataBattleMode.FTE)
            {
                matchIcon = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_battletype_fight");
            }
            else if (modeToSet == DataBattleMode.FRIENDLY)
            {
                matchIcon = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_friendlybattle");
            }
            else if (!string.IsNullOrEmpty(matchConfig.matchInfo.TournamentId))
            {
                TournamentData tournamentData = GamedataProvider.Gamedata.TournamentData.FindByPK(matchConfig.matchInfo.TournamentId);
                if (tournamentData != null)
                {
                    isTournament = true;

                    matchIcon = UIPrefabsManager.LoadSprite("Hail/CommonIcons/Tournaments/" + tournamentData.Icon);

                    if (_MatchIconBg != null)
                    {
                        if (!string.IsNullOrEmpty(tournamentData.BackgroundIcon))
                        {
                            _MatchIconBg.sprite = HailSpriteManager.Instance.GetSprite(tournamentData.BackgroundIcon);
                            _MatchIconBg.gameObject.SetActive(true);
                        }
                        else
                        {
                            _MatchIconBg.gameObject.SetActive(false);
                        }
                    }
                }
            }

            // Falls back to the fight icon when no icon was chosen, for example when the
            // tournament id is missing or matches no data.
            if (matchIcon == null)
            {
                matchIcon = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_battletype_fight");
            }

            if (_MatchIcon != null)
                _MatchIcon.sprite = matchIcon;

            // Non-tournament cells hide the background image.
            if (!isTournament && _MatchIconBg != null)
            {
                _MatchIconBg.gameObject.SetActive(false);
            }

            // The trophy change text is always set, but the text and the trophy icon are hidden
            // for tournament matches.
            TMProExtension.Text(_TrophyDeltaText, matchConfig.matchInfo.TrophyDelta.ToString());
            _TrophyDeltaText.gameObject.SetActive(!isTournament);
            _TrophyIcon.SetActive(!isTournament);

            // Timestamp is widened to long before it is multiplied by 1000, so the product is
            // computed in 64-bit arithmetic.
            TMProExtension.Text(_TimestampText, ChatMessage.GetTimeStampInDeltaTextFormat((long)matchConfig.matchInfo.Timestamp * 1000));

            //Player 1 (current player)
            TMProExtension.Text(_PlayerScoreText, matchConfig.matchInfo.PlayerScore.ToString());
            // The player's and the opponent's panels are filled the same way, and the info and
            // deck display fields are optional.
            UserInfoController.Config player1Config = new UserInfoController.Config();
            player1Config.Nickname = matchConfig.matchInfo.PlayerName;
            player1Config.GuildIcon = matchConfig.matchInfo.PlayerGuildIcon;
            player1Config.GuildName = matchConfig.matchInfo.PlayerGuildName;
            player1Config.Trophies = matchConfig.matchInfo.PlayerTrophies;
            if (_PlayerInfo != null)
            {
                _PlayerInfo.Init(player1Config);
            }
            if (_PlayerDeckDisplay != null)
            {
                _PlayerDeckDisplay.Init(matchConfig.matchInfo.PlayerCards
                                      , matchConfig.matchInfo.PlayerTowers
                                      , matchConfig.matchInfo.PlayerAbilities
                                      , string.Empty);
            }

            //Player 2 (opponent)
            TMProExtension.Text(_OpponentScoreText, matchConfig.matchInfo.OpponentScore.ToString());
            UserInfoController.Config player2Config = new UserInfoController.Config();
            player2Config.Nickname = matchConfig.matchInfo.OpponentName;
            player2Config.GuildIcon = matchConfig.matchInfo.OpponentGuildIcon;
            player2Config.GuildName = matchConfig.matchInfo.OpponentGuildName;
            player2Config.Trophies = matchConfig.matchInfo.OpponentTrophies;
            if (_OpponentInfo != null)
            {
                _OpponentInfo.Init(player2Config);
            }
            if (_OpponentDeckDisplay != null)
            {
                _OpponentDeckDisplay.Init(matchConfig.matchInfo.OpponentCards
                                        , matchConfig.matchInfo.OpponentTowers
                                        , matchConfig.matchInfo.OpponentAbilities
                                        , string.Empty);
            }

            // replayAvailable decides which of the two object groups is shown; the other group is
            // hidden.
            bool replayAvailable = matchConfig.replayAvailable;
            if(replayAvailable)
            {
                SetReplayAvailableState();
            }
            else
            {
                SetReplayDisabledState();
            }

            //Show match id
            string matchId = matchConfig.matchInfo.MatchId;
            // Ids of four characters or fewer leave the text unchanged, and ids of five to seven
            // characters are shown whole. Longer ids show only their last five characters after
            // "ID: ", so a twelve-character id ending in 12345 shows ID: 12345.
            if (_MatchId != null && !string.IsNullOrEmpty(matchId) && matchId.Length > 4)
            {
                if (matchId.Length>7)
                {
                    _MatchId.text = string.Format("ID: {0}", matchId.Substring(matchId.Length - 5, 5));
                }
                else
                {
                    _MatchId.text = matchId;
                }
            }
        }

        public void SetReplayDisabledState()
        {
            ToggleObjects(_ShowWhenReplayAvailable, false);
            ToggleObjects(_ShowWhenReplayDisabled, true);
        }

        public void SetReplayAvailableState()
        {
            ToggleObjects(_ShowWhenReplayAvailable, true);
            ToggleObjects(_ShowWhenReplayDisabled, false);
        }

        /// <summary>
        /// Null entries are skipped, but the array itself must be non-null.
        /// </summary>
        void ToggleObjects(GameObject[] objects, bool active)
        {
            for(int i = 0; i < objects.Length; i++)
            {
                if (objects[i] != null)
                {
                    objects[i].SetActive(active);
                }
            }
        }

        /// <summary>
        /// Does nothing if Init stored no config or the callback is unset. The same holds for
        /// OnClickShare.
        /// </summary>
        public void OnClickWatch()
        {
            if (_matchConfig != null && _matchConfig.OnClickWatch != null)
            {
                _matchConfig.OnClickWatch(_matchConfig.Index);
            }
        }

        public void OnClickShare()
        {
            if (_matchConfig != null && _matchConfig.OnClickShare != null)
            {
                _matchConfig.OnClickShare(_matchConfig.Index);
            }
        }

        public void OnClickPlayer1()
        {
            StartCoroutine(OnClickPlayerRoutine(true));
            
        }

        public void OnClickPlayer2()
        {
            StartCoroutine(OnClickPlayerRoutine(false));

        }

        /// <summary>
        /// Waits one frame before reading the current tooltip, so a tooltip opened during the
        /// click's frame is found. Only the nickname is filled, and this path needs Init to have
        /// stored a non-null config. If there is no tooltip or no profile component, the routine
        /// simply ends.
        /// </summary>
        IEnumerator OnClickPlayerRoutine(bool isPlayer1)
        {
            yield return null;

            GlobalTooltipController tooltip = GlobalTooltipController.CURRENT_TOOLTIP;
            if (tooltip == null)
            {
                yield break;
            }

            ProfileTooltipController profile = tooltip.GetComponent<ProfileTooltipController>();

            if (profile != null)
            {
                ProfileTooltipController.Config config = new ProfileTooltipController.Config();
                if (isPlayer1)
                {
                    config.Nickname = _matchConfig.matchInfo.PlayerName;
                }
                else
                {
                    config.Nickname = _matchConfig.matchInfo.OpponentName;
                }

                profile.Init(config);
            }
        }
    }
}
