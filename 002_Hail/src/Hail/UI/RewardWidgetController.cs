/*
 * Renders a reward widget either as one icon-and-text entry or as a list of such entries, and can
 * act as a button. Each Init first produces ViewConfig values, given directly by the caller or
 * built from IConsumable rewards by GetConfigForReward, and then fills the matching layout. Only
 * the ViewConfig overload can leave the widget interactable, and only when OnClick is set. Sprites
 * are looked up in two atlases before falling back to a direct load. RewardWidgetLayout holds the
 * Image and text references that both layouts fill.
 */
using System.Collections.Generic;

using BELNEZA.Client.Gamedata;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace Hail.UI
{
    public class RewardWidgetController : BELNEZA.Keystone.UI.ButtonBaseController
    {
        /// <summary>
        /// Display data for one entry. IconPath is a sprite name resolved by GetSprite, MainText is
        /// shown as given, and OnClick is used only by Init(ViewConfig).
        /// </summary>
        public class ViewConfig
        {
            public string IconPath;
            public string MainText;
            public System.Action OnClick;
        }



        [SerializeField]
        private RewardWidgetLayout _SingleRewardLayout;
        [SerializeField]
        private RewardWidgetLayout _ListRewardLayout;
        [SerializeField]
        private Transform _Container;

        public void Init(ViewConfig config)
        {
            SetupSingleView(config);
            SetupButton(config);
        }

        public void Init(IConsumable reward)
        {
            ViewConfig config = GetConfigForReward(reward);
            SetupSingleView(config);
            // Reward entries are display-only, so clicks are disabled.
            Interactable = false;
        }

        public void Init(List<IConsumable> rewards)
        {
            List<ViewConfig> configs = new List<ViewConfig>();

            for(int i = 0; i < rewards.Count; i++)
            {
                configs.Add(GetConfigForReward(rewards[i]));
            }

            SetupMultipleView(configs);
            Interactable = false;
        }

        private ViewConfig GetConfigForReward(IConsumable reward)
        {
            ViewConfig config = new ViewConfig();
            BELNEZA.Client.Consumables.Types type = reward.ConsumableType();
            string uniqueName = reward.GetID();

            // IDs containing pvp_chest_ are shown as chests, whatever type the consumable reports.
            if (uniqueName.Contains("pvp_chest_"))
            {
                type = BELNEZA.Client.Consumables.Types.Chest;
            }

            switch (type)
            {
                case BELNEZA.Client.Consumables.Types.Chest:
                    config.IconPath = reward.GetIcon();
                    if (uniqueName.Contains("tutorial"))
                    {
                        config.MainText = LocalizationProvider.Localize("ID_CHEST_TUTORIAL_LEAGUE");
                    }
                    else
                    {
                        // The text after the last underscore becomes the chest name argument. For
                        // an ID ending in _gold, result is gold. With no underscore, LastIndexOf
                        // returns -1 and the whole ID is used.
                        int index = uniqueName.LastIndexOf('_');
                        string result = uniqueName.Substring(index + 1);
                        config.MainText = string.Format(LocalizationProvider.Localize("ID_CHEST_NAME_FORMAT"), result);
                    }
                    break;
                case BELNEZA.Client.Consumables.Types.SoftCurrency:
                    // Currency uses the _rewards variant of its icon name and prefixes the
                    // quantity with a plus sign, so 50 is shown as +50.
                    config.IconPath = reward.GetIcon() + "_rewards";
                    config.MainText = "+" + reward.GetQuantity();
                    break;
                case BELNEZA.Client.Consumables.Types.HardCurrency:
                    config.IconPath = reward.GetIcon() + "_rewards";
                    config.MainText = "+" + reward.GetQuantity();
                    break;
                default:
                    config.IconPath = reward.GetIcon();
                    // Other types show the bare quantity with no plus sign.
                    config.MainText = reward.GetQuantity().ToString();
                    break;
            }

            return config;
        }
        private void SetupButton(ViewConfig config)
        {
            if (config.OnClick != null)
            {
                this.Interactable = true;
                // The lambda captures config, so the callback set at Init time is the one run on
                // each click.
                onClick.AddListener(() => { config.OnClick(); });
            }
            else
            {
                this.Interactable = false;
            }
        }

        private void SetupSingleView(ViewConfig config)
        {
            if (_SingleRewardLayout != null && _Container != null)
            {
                // The single layout is an existing object moved into _Container, not a copy.
                // Nothing is shown if either reference is unassigned.
                _SingleRewardLayout.transform.SetParent(_Container.transform, false);
                if (_SingleRewardLayout.Icon != null)
                {
                    _SingleRewardLayout.Icon.sprite = GetSprite(config.IconPath);
                }

                if (_SingleRewardLayout.Text != null)
                {
                    _SingleRewardLayout.Text.text = config.MainText;
                }
                _SingleRewardLayout.gameObject.SetActive(true);
            }
        }
        private Sprite GetSprite(string spritePath)
        {
            // The lookup order is the card-art atlas, then the global atlas, then
            // UIPrefabsManager.LoadSprite. A null from all three is assigned as is.
            Sprite sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_CardArt", spritePath);
            if (sprite == null)
            {
                sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", spritePath);

                if (sprite == null)
                {
                    sprite = UIPrefabsManager.LoadSprite(spritePath);
                }
            }

            return sprite;
        }
        private void SetupMultipleView(List<ViewConfig> configs)
        {
            if (_ListRewardLayout != null && _Container != null)
            {
                for (int i = 0; i < configs.Count; i++)
                {
                    // Unlike the single view, each config gets a fresh instance of the list layout
                    // template.
                    RewardWidgetLayout rewardLayout = Instantiate(_ListRewardLayout, _Container, false);
                    if (rewardLayout.Icon != null)
                    {
                        rewardLayout.Icon.sprite = GetSprite(configs[i].IconPath);
                    }

                    if (rewardLayout.Text != null)
                    {
                        rewardLayout.Text.text = configs[i].MainText;
                    }

                    rewardLayout.gameObject.SetActive(true);
                }
            }
        }
    }

    public class RewardWidgetLayout : MonoBehaviour
    {
        public Image Icon;
        public TMPro.TextMeshProUGUI Text;
    }
}
