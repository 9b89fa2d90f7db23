/*
 * Renders a character card from a CharConfig passed to SetConfig: icon, main text, cost, small
 * text, label, frame, animation state and an elite mod marker. SetConfig applies these in a fixed
 * order. The frame decides whether the legendary layout, with its sheen and other icon and frame
 * rects, is turned on. The atlas used depends on the sprite id, and the mod marker comes from the
 * card's model in gamedata.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Keystone.Services;
using TMPro;

namespace Hail.UI
{
	public class UICharacterCardView : UICardView
	{
		/// <summary>
		/// SetConfig casts every config to this type and uses it with no null check, so callers
		/// must pass a CharConfig.
		/// </summary>
		public class CharConfig : Config
		{
			public State State;
			public Color MainTextColor = Color.white;
			public string SmallText = string.Empty;
			public Color LabelColor = Color.white;
			public int Cost;
			public bool ShowLabel;
			public bool ShowCost = true;
			public int Rarity;
		}

		private const string CLIP_ACTIVE_STATE = "CardCharacterActive"; 
		private const string CLIP_INACTIVE_STATE = "CardCharacterInactive"; 

		/// <summary>
		/// Only ACTIVE and INACTIVE have animation clips; the other states just stop the animation.
		/// </summary>
		public enum State
		{
			ACTIVE, 
			INACTIVE, 
			LOCKED,
			NOT_FOUND,
			Mask,
			Default,
		}

		public PulseTextController PulseText { get { return _MainText; } }

		[SerializeField] private Animation _Animator;
		[SerializeField] private GameObject _CostObj;
		[SerializeField] private TextMeshProUGUI _CostText;
		[SerializeField] private TextMeshProUGUI _SmallText;
		[SerializeField] private Image _LabelImage;
		[SerializeField] private GameObject _SheenObject;
		[SerializeField] private RectTransform _ImageRect;
		[SerializeField] private RectTransform _FrameRect;
		[SerializeField] private GameObject _ModContainer;

		[SerializeField] private Vector4 _IconOffset;
		[SerializeField] private Vector2 _IconAnchorMin;
		[SerializeField] private Vector2 _IconAnchorMax;

		[SerializeField] private Vector4 _FrameOffset;
		[SerializeField] private Vector2 _FrameAnchorMin;
		[SerializeField] private Vector2 _FrameAnchorMax;

		/// <summary>
		/// Rarity index whose frame, card_frame_04, also matches the EndsWith("04") check used for
		/// frame ids.
		/// </summary>
		private const int LEGENDARY_RARITY = 3;

		public override void SetConfig(Config config)
		{
			// Stored first because SetState and SetModState read the config back from _config.
			_config = config;

			SetIcon(config.SpritePath);
			SetMainText(config.MainText);
			CharConfig charConfig = config as CharConfig;
			SetView(charConfig);
			SetState(charConfig.State);

			// An empty FramePath falls back to the frame for Rarity.
			if (string.IsNullOrEmpty(config.FramePath))
			{
				SetFrame(charConfig.Rarity);
			}
			else
			{
				SetFrame(config.FramePath);
			}

			SetModState();
		}

		/// <summary>
		/// Applies either the serialized legendary anchors and offsets or fixed default ones. x and
		/// y set the lower-left inset and z and w set the upper-right inset, so (10, 5, 10, 5)
		/// gives offsetMin (10, 5) and offsetMax (-10, -5).
		/// </summary>
		public void ToggleLegendaryLayout(bool on)
		{
			if (_SheenObject != null) _SheenObject.SetActive(on);

			if (_ImageRect != null)
			{
				Vector4 offset = _IconOffset;
				Vector2 anchorMin = _IconAnchorMin;
				Vector2 anchorMax = _IconAnchorMax;
				if (!on)
				{
					offset = Vector4.zero;
					anchorMin = new Vector2(0.05333467f, 0.1921033f);
					anchorMax = new Vector2(0.9372439f, 0.9545161f);
				}

				_ImageRect.anchorMin = anchorMin;
				_ImageRect.anchorMax = anchorMax;
				_ImageRect.offsetMin = new Vector2(offset.x, offset.y);
				_ImageRect.offsetMax = new Vector2(-offset.z, -offset.w);
			}

			if (_FrameRect != null)
			{
				Vector4 offset = _FrameOffset;
				Vector2 anchorMin = _FrameAnchorMin;
				Vector2 anchorMax = _FrameAnchorMax;
				if (!on)
				{
					// When the layout is off, the frame stretches over its whole parent with no
					// inset.
					offset = Vector4.zero;
					anchorMin = Vector2.zero;
					anchorMax = Vector2.one;
				}

				_FrameRect.anchorMin = anchorMin;
				_FrameRect.anchorMax = anchorMax;
				_FrameRect.offsetMin = new Vector2(offset.x, offset.y);
				_FrameRect.offsetMax = new Vector2(-offset.z, -offset.w);
			}
		}

		private string GetAtlas(string id)
		{
			string atlasName = "HailAtlas_CardArt";

			// Ids that contain card_tower use the second card-art atlas; all other ids use the
			// first.
			if (id.Contains("card_tower"))
			{
				atlasName = "HailAtlas_CardArt02";
            }
			return atlasName;
		}

		public override void SetIcon(string spriteId)
		{
			string atlasName = GetAtlas(spriteId);
			_Icon.sprite = HailSpriteManager.Instance.GetSprite(atlasName, spriteId);
		}

		public override void SetFrame(string frameId)
		{
			string atlas = "HailAtlas_CardFrames";
			if (_Frame != null)
			{
				_Frame.sprite = HailSpriteManager.Instance.GetSprite(atlas, frameId);
			}

			// A frame id ending in 04 turns the legendary layout on; null, empty and other ids
			// turn it off.
			if (!string.IsNullOrEmpty(frameId) && frameId.EndsWith("04"))
			{
				ToggleLegendaryLayout(true);
			}
			else 
			{
				ToggleLegendaryLayout(false);
			}
		}

		public void SetFrame(int rarity)
		{
			if (_Frame != null)
			{
				string spriteId = GetFrameIconForRarity(rarity);
				string atlas = "HailAtlas_CardFrames";
				_Frame.sprite = HailSpriteManager.Instance.GetSprite(atlas, spriteId);
			}

			ToggleLegendaryLayout(rarity == LEGENDARY_RARITY);
		}

		public static string GetFrameIconForRarity(int rarity)
		{
			// The number in the name is the rarity plus one: 0 gives card_frame_01 and 3 gives
			// card_frame_04. Rarity 9 and above gives suffixes such as card_frame_010.
			return "card_frame_0" + (rarity + 1);
		}

		public void SetView(CharConfig config)
		{
			if (_CostText != null)
				_CostText.text = config.Cost.ToString();
			if (_CostObj != null)
				_CostObj.SetActive(config.ShowCost);
			if (_MainText != null)
				_MainText.Color = config.MainTextColor;
			if (_SmallText != null)
				_SmallText.text = config.SmallText;

			if (_LabelImage != null)
			{
				_LabelImage.color = config.LabelColor;
				_LabelImage.gameObject.SetActive(config.ShowLabel);
			}
		}

		public void SetState(State state)
		{
			// Returns with no effect when the stored config is not a CharConfig; otherwise the new
			// state is saved on it.
			CharConfig config = GetConfig<CharConfig>();
			if (config == null)
			{
				return;
			}
			config.State = state;
			if (_Animator != null)
			{
				// The running clip is stopped first, so states without a clip leave the card with
				// no animation.
				_Animator.Stop();
				switch (state)
				{
					case State.ACTIVE:
						_Animator.Play(CLIP_ACTIVE_STATE);
						break;
					case State.INACTIVE:
						_Animator.Play(CLIP_INACTIVE_STATE);
						break;
				}
			}
		}

		private void SetModState()
		{
			if (_ModContainer == null) return;

			IGamedataProvider provider = BELNEZA.Keystone.Services.ServiceLocator.Get<IGamedataProvider>();
			if (provider == null || provider.Gamedata == null)
				return;

			// The card id is the sprite path without its first five characters, so card_archer
			// gives archer. A path shorter than five characters makes Substring throw.
			string cardId = _config.SpritePath.Substring(5);
			CardModel cardData = provider.Gamedata.Cards.GetCardModelByID(cardId);
			if (cardData == null) return;

			// The mod container shows only for elite cards; if the card id is not found, the
			// container stays as it was.
			_ModContainer.SetActive(cardData.IsElite);
		}
	}
}
