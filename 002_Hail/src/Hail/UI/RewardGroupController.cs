/*
 * Fills a container with reward widgets for a battle result, each loaded from the same prefab and
 * reparented into _Container, so the order on screen follows the order of creation. The game-type
 * Init adds a replay button first when the type is REPLAY, then one widget per reward, then a
 * chest-slots-full notice if requested. The other Init adds only the reward widgets. A replay
 * click builds replay data from the current game and switches modes through a transition.
 */
using Hail;

using System.Collections.Generic;

using UnityEngine;



using BELNEZA.Client.Gamedata;



namespace Hail.UI
{
    public class RewardGroupController : BELNEZA.Keystone.UI.UIMonoBehaviour
    {
        [SerializeField]
        private GameObject _ResultsLabel;
        [SerializeField]
        private Transform _Container;


        public void Init(HailGame.GameTypes gameType, List<IConsumable> rewards, bool showChestFull)
        {
            if (_ResultsLabel != null)
            {
                // The results label is shown only when there is at least one reward. The replay
                // button does not affect it.
                _ResultsLabel.SetActive(rewards != null && rewards.Count > 0);
            }

            if(gameType == HailGame.GameTypes.REPLAY)
            {
                RewardWidgetController replayWidget = UIPrefabsManager.Load<RewardWidgetController>("Hail/1.0_Battle/RewardWidget");

                replayWidget.Init(new RewardWidgetController.ViewConfig()
                {
                    IconPath = "icon_button_play",
                    MainText = LocalizationProvider.Localize("ID_GLOBAL_REPLAY"),
                    OnClick = OnClickReplay
                });
                // Passing false for worldPositionStays keeps the prefab's local layout inside the
                // container instead of its world placement.
                replayWidget.transform.SetParent(_Container, false);
            }

            // With no rewards, neither reward widgets nor the chest-full notice are added. A
            // REPLAY game still keeps the replay button created above.
            if (rewards == null || rewards.Count <= 0)
            {
                return;
            }

            CreateRewards(rewards);

            if (showChestFull)
            {
                // This notice has no OnClick, so RewardWidgetController leaves it
                // non-interactable.
                RewardWidgetController chestFullWidget = UIPrefabsManager.Load<RewardWidgetController>("Hail/1.0_Battle/RewardWidget");
                chestFullWidget.Init(new RewardWidgetController.ViewConfig()
                {
                    IconPath = "icon_chestfull",
                    MainText = LocalizationProvider.Localize("ID_GLOBAL_CHEST_SLOTS_FULL"),
                });
                chestFullWidget.transform.SetParent(_Container, false);
            }
        }

        public void Init(List<IConsumable> rewards)
        {
            if (_ResultsLabel != null)
            {
                _ResultsLabel.SetActive(rewards != null && rewards.Count > 0);
            }

            if (rewards == null || rewards.Count <= 0)
            {
                return;
            }

            CreateRewards(rewards);
        }

        private void CreateRewards(List<IConsumable> rewards)
        {
            for (int i = 0; i < rewards.Count; i++)
            {
                // Rewards whose ID contains star_chest_ are skipped, so the number of widgets can
                // be lower than rewards.Count.
                if (rewards[i].GetID().Contains("star_chest_"))
                {
                    continue;
                }

                RewardWidgetController rewardWidget = UIPrefabsManager.Load<RewardWidgetController>("Hail/1.0_Battle/RewardWidget");
                rewardWidget.Init(rewards[i]);
                rewardWidget.transform.SetParent(_Container, false);
            }
        }
        private void OnClickReplay()
        {
            HailMode.HailData data = null;
            HailMode.HailData gameData = HailGame.Instance.GameData;

            if (gameData != null)
            {
                // Later steps work on the object returned by Clone, with its commands rebuilt from
                // its own ReplayCommands list.
                data = gameData.Clone();
                HailReplayManager.CreateCommandsFromList(ref data, data.ReplayCommands);
            }

            if (data != null)
            {
                // The HailMode switch is deferred until the transition mode calls OnReady.
                System.Action OnConfigureModeData = () =>
                {
                    GameModeManager.Instance.SetMode(GameModeManager.GameModeType.HailMode, data);
                };
                TransitionMode.Config config = new TransitionMode.Config() { OnReady = OnConfigureModeData };

                GameModeManager.Instance.SetMode(GameModeManager.GameModeType.TransitionMode, config);
            }
            else
            {
                // Reached only when there is no current game data. The callout appears at this
                // widget's position.
                GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_ERROR_REPLAY_NOT_AVAILABLE"),
                    this.gameObject.transform.position, "Hail/0.0_Global/HudTextCallout", null);
            }
        }
    }
}
