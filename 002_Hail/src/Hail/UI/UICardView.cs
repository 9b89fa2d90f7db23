/*
 * Base card view that applies a Config holding a sprite path, frame ID and main text to its
 * optional icon, frame and text widgets. SetConfig stores the config first, then sets icon, frame
 * and text. SetIcon resolves the sprite and writes the resolved path back into the stored config.
 * Subclasses reach their own config type through GetConfig.
 */
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI {

    public class UICardView : MonoBehaviour
    {
        /// <summary>
        /// Creates an empty Config on first read, so callers never get null even before SetConfig.
        /// </summary>
        public Config config {
            get {
                if (_config == null) {
                    _config = new Config();
                }

                return _config;
            }

            private set {
                _config = value;
            }
        }
        
        [SerializeField] protected UIImage _Icon;
        [SerializeField] protected UIImage _Frame;
        [SerializeField] protected PulseTextController _MainText;

        protected Config _config = null;

        /// <summary>
        /// Returns null when the stored config is not of type T.
        /// </summary>
        public T GetConfig<T>() where T:Config {
            return config as T;
        }

        public virtual void SetConfig(Config config)
        {
            _config = config;
            // Because _config was assigned first, SetIcon's write to config.SpritePath lands in
            // the object the caller passed.
            SetIcon(config.SpritePath);
            SetFrame(config.FramePath);
            SetMainText(config.MainText);
        }

        private const string DEFAULT_SPRITE_PATH = "ui_bundle/Hail/CommonIcons/CardIcons/pf_icon_card_default";

        public virtual void SetIcon (string spriteId)
        {
            if (string.IsNullOrEmpty(spriteId))
            {
                return;
            }
            
            var sprite = HailSpriteManager.Instance.GetSprite(spriteId);
            if (sprite == null)
            {
                // Fallback when the sprite manager has no sprite: the ID gets the ui_bundle/
                // prefix, for example "icon_x" becomes "ui_bundle/icon_x", and the default card
                // icon is used if no such prefab exists.
                spriteId = "ui_bundle/" + spriteId;
                if (!UIPrefabsManager.PrefabExists(spriteId))
                {
                    spriteId = DEFAULT_SPRITE_PATH;
                }

                sprite = UIPrefabsManager.LoadSprite(spriteId, true);
            }

            // Records the resolved path: either the original ID, the prefixed one, or the default.
            config.SpritePath = spriteId;
            if (_Icon != null)
            {
                _Icon.sprite = sprite;
            }
        }

        public virtual void SetFrame(string frameId)
        {
            // An empty frame ID leaves whatever frame sprite the widget already has.
            if (string.IsNullOrEmpty(frameId))
            {
                return;
            }
            
            if (_Frame != null)
            {
                _Frame.sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_CardFrames", frameId);
            }
        }

        protected void SetMainText(string text)
        {
            if (_MainText != null)
            {
                // Reads config.MainText instead of the text parameter; SetConfig passes the same
                // value, so the results match there.
                _MainText.Text = config.MainText;
            }
        }

        public class Config
        {
            public string SpritePath = string.Empty;

            public string MainText = string.Empty;
            public string FramePath = string.Empty;
        }
    }


}
