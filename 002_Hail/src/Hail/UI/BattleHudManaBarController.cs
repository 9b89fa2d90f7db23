using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
	/// <summary>
	/// A side's mana: the whole points in the label and the bar, the part toward the next point
	/// filled over the fill time; the callback runs each time the mana changes.
	/// </summary>
	public class BattleHudManaBarController : MonoBehaviour
	{
		public const int MAX_MANA = 10;

		public class UpdateConfig
		{
			public HailGame.PlayerTags owner;
			public float currentMana;
			public float ticksPerMana;
		}

		[SerializeField] private TextMeshProUGUI _ManaText;
		[SerializeField] private Image _FillImage;

		private HailGame.PlayerTags _owner;
		private int _maxMana = MAX_MANA;
		private float _fillTime;
		private Action _onTick;

		public float currentMana { get; private set; }

		public void Init(HailGame.PlayerTags owner, int startMana, int maxMana, float fillTime, Action onTick)
		{
			_owner = owner;
			_maxMana = maxMana > 0 ? maxMana : MAX_MANA;
			_fillTime = fillTime;
			_onTick = onTick;
			SetMana(startMana);
		}

		public void UpdateManaBar(UpdateConfig config)
		{
			if (config == null || config.owner != _owner)
				return;
			if (config.ticksPerMana > 0f)
				_fillTime = config.ticksPerMana / 30f;
			SetMana(config.currentMana);
		}

		void SetMana(float mana)
		{
			currentMana = Mathf.Clamp(mana, 0f, _maxMana);
			if (_ManaText != null)
				_ManaText.text = Mathf.FloorToInt(currentMana).ToString();
			if (_FillImage != null)
				_FillImage.fillAmount = currentMana / _maxMana;
			if (_onTick != null)
				_onTick();
		}
	}
}
