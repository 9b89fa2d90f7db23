/*
 * Builds the stat rows of the player info popup under this object's transform from one cell
 * prefab. The loaded cell becomes the first row, and each later row is cloned from it with
 * Instantiate and then given its own label and value. Rows appear in the order they are created,
 * and each Init call adds seven of them.
 */
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;

namespace Hail.UI
{
    public class PlayerInfoStatsSectionController : UIMonoBehaviour
    {
        private Transform _container
        {
            get { return transform; }
        }

        public void Init(UserProfileResponse userProfile)
        {
            // The loaded cell is reparented here and used as the first row, for total wins,
            // instead of being kept aside as a template.
            var originalPrefab = UIPrefabsManager.Load<NameValueViewController>("Hail/2.0_MainHub/Guilds/PlayerInfoStatCell");
            originalPrefab.transform.SetParent(_container, false);

            NameValueViewController participants = originalPrefab;
            participants.Init(LocalizationProvider.Localize("ID_PLAYER_STATS_TOTAL_WINS"), userProfile.UserPVP.TotalWins);

            // Favorite Card
            var favoriteCardName = string.Empty;
            // An empty or unknown card id leaves the favourite card value as an empty string.
            if (!string.IsNullOrEmpty(userProfile.FavoriteCardId))
            {
                var card = GamedataProvider.Gamedata.Cards.GetCardModelByID(userProfile.FavoriteCardId);
                if (card != null)
                {
                    favoriteCardName = card.GetLocalizedName();
                }
            }
            // Each clone copies the first cell after its Init, but it is set up again with its own
            // label and value on the next line.
            NameValueViewController favoriteCard = Object.Instantiate(originalPrefab, _container, false);
            favoriteCard.Init(LocalizationProvider.Localize("ID_PLAYER_STATS_FAVOURITE_CARD"), favoriteCardName);

            // 3 star wins
            NameValueViewController threeStarWins = Object.Instantiate(originalPrefab, _container, false);
            threeStarWins.Init(LocalizationProvider.Localize("ID_PLAYER_STATS_3_STARS"), (int)userProfile.Stat.TotalThreeStarWins);

            // Cards Found
            NameValueViewController cardsFound = Object.Instantiate(originalPrefab, _container, false);
            // Shows collected over total, for example "45/100", counting the profile's cards
            // against the full collection.
            cardsFound.Init(LocalizationProvider.Localize("ID_PLAYER_STATS_CARDS_FOUND"), 
                            string.Format("{0}/{1}", CardManager.Instance.GetCollectedCountForCollection(userProfile.Cards), CardManager.Instance.GetTotalCardCollectionCount()));

            // Highest Trophies
            NameValueViewController highestTrophies = Object.Instantiate(originalPrefab, _container, false);
            highestTrophies.Init(LocalizationProvider.Localize("ID_PLAYER_STATS_HIGHEST_TROPHIES"), userProfile.UserPVP.HighestTrophies);

            // Total Donations
            NameValueViewController totalDonations = Object.Instantiate(originalPrefab, _container, false);
            totalDonations.Init(LocalizationProvider.Localize("ID_PLAYER_STATS_TOTAL_DONATIONS"), (int)userProfile.Stat.Donations);

            var tournamentStats = userProfile.Stat.TournamentStats;
            // Missing tournament stats show as zero wins instead of failing.
            if (tournamentStats == null)
            {
                tournamentStats = new TournamentStats()
                {
                    Wins = 0,
                    Entries = 0
                };
            }

            // Tournament wins
            NameValueViewController clanChampions = Object.Instantiate(originalPrefab, _container, false);
            clanChampions.Init(LocalizationProvider.Localize("ID_PLAYER_STATS_TOURNAMENT_WINS"), tournamentStats.Wins);
        }
    }
}
