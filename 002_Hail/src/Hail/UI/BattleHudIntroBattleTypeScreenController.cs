/*
 * Fills the battle-type intro screen once in Awake from the current HailMode data; when that data
 * is null nothing is changed. The league shown starts as the player's league and is replaced by
 * any league whose LevelId matches the mode's LevelID. A regular battle also looks up a season
 * tier from the player's trophies. With a tier, the tier prefab takes the place of the mode icon;
 * without one, the icon comes from the mode type or an active tournament.
 */
using System;
using System.Collections.Generic;
using Hail.UI;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class BattleHudIntroBattleTypeScreenController : BattleHudIntroBaseScreenController
    {

        [SerializeField] private TextMeshProUGUI _LeagueNameText;
        [SerializeField] private TextMeshProUGUI _LeagueNumberText;
        [SerializeField] private Image _BattleModeIcon;
        [SerializeField] private Image _BattleModeIconBg;
        [SerializeField] private Transform _TierIcon;

        protected override void Awake() {
            base.Awake();

            HailMode.HailData data = (HailMode.HailData)GameModeManager.Instance.CurrentModeData;
            if (data != null) {

                PvpLeagueData pvpLeague = GamedataProvider.Gamedata.PvpLeaguesData.GetPlayerLeague();

                List<PvpLeagueData> leagues = GamedataProvider.Gamedata.PvpLeaguesData.Items;
                // Every league is scanned, so when several match, the last one wins.
                for (int i = 0; i < leagues.Count; i++) {
                    if (data.LevelID.Equals(leagues[i].LevelId)) {
                        pvpLeague = leagues[i];
                    }
                }

                if (_LeagueNameText != null) {
                    _LeagueNameText.text = LocalizationManager.Instance.Localize(pvpLeague.LocId);
                }
                if (_LeagueNumberText != null) {
                    _LeagueNumberText.text = string.Format(LocalizationManager.Instance.Localize("ID_GLOBAL_LEAGUE_FORMAT"), pvpLeague.Number);
                }

                SeasonTiersData tier = null;
                // A tier is looked up only for regular battles, so every other mode takes the mode
                // icon path.
                if (data.BattleMode == DataBattleMode.REGULAR) {
                    tier = GamedataProvider.Gamedata.SeasonTiersData.GetTierByTrophies(data.Player.Trophies);
                }

                if (_BattleModeIcon != null) {
                    if (tier == null) {
                        Sprite icon = null;
                        Sprite bg_icon = null;
                        // Regular and FTE battles get the fight icon and friendly battles get the
                        // friendly icon; any other mode is treated as a tournament.
                        if (data.BattleMode == DataBattleMode.REGULAR || data.BattleMode == DataBattleMode.FTE ) {
                            icon = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_battletype_fight");
                        } else if (data.BattleMode == DataBattleMode.FRIENDLY) {
                            icon = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_friendlybattle");
                        } 
                            //check tournament
                        else {
                            // The tournament ID comes from the mode data first, then from the
                            // manager's active tournament; an empty result or an unknown ID falls
                            // back to the fight icon.
                            string tourney_id = string.Empty;
                            if (!string.IsNullOrEmpty(data.TournamentGameDataId)) {
                                tourney_id = data.TournamentGameDataId;
                            } else if (TournamentManager.Instance != null && TournamentManager.Instance.Tournament != null) {
                                tourney_id = TournamentManager.Instance.Tournament.ActiveTournamentId;
                            }

                            if (!string.IsNullOrEmpty(tourney_id)) {
                                TournamentData tourneyData = GamedataProvider.Gamedata.TournamentData.FindByPK(tourney_id);
                                if (tourneyData != null) {
                                    // Tournament icons load from the common icons folder by name,
                                    // and a background is used only when one is named.
                                    icon = UIPrefabsManager.LoadSprite("Hail/CommonIcons/Tournaments/" + tourneyData.Icon, false, false);
                                    if (!string.IsNullOrEmpty(tourneyData.BackgroundIcon)) {
                                        bg_icon = HailSpriteManager.Instance.GetSprite(tourneyData.BackgroundIcon);
                                    }
                                } else {
                                    icon = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_battletype_fight");
                                }
                            }else{
                                icon = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_battletype_fight");
                            }
                        }

                        // A null sprite leaves whatever the image already shows.
                        if (icon != null) {
                            _BattleModeIcon.sprite = icon;
                        }

                        if (_BattleModeIconBg != null) {
                            // The background image is shown only when a tournament supplied one.
                            if (bg_icon == null) {
                                _BattleModeIconBg.gameObject.SetActive(false);
                            } else {
                                _BattleModeIconBg.sprite = bg_icon;
                                _BattleModeIconBg.gameObject.SetActive(true);
                            }
                        }
                    }else{//Tier icons handled inside Tier
                        // Both the mode icon and its background are hidden in this branch.
                        _BattleModeIcon.gameObject.SetActive(false);
                        if (_BattleModeIconBg != null) {
                            _BattleModeIconBg.gameObject.SetActive(false);
                        }
                    }
                }

                if (_TierIcon != null) {
                    if (tier != null) {
                        // The tier prefab is loaded by tier ID and fitted to _TierIcon; the
                        // container is shown even if the load returned null.
                        GameObject icon_root = UIPrefabsManager.Load("Hail/2.0_MainHub/Leagues/" + tier.Id, false, true);
                        if (icon_root != null) {
                            UIUtility.ExpandToParent(_TierIcon, (RectTransform)icon_root.transform);
                        }
                        _TierIcon.gameObject.SetActive(true);
                    } else {
                        _TierIcon.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}
