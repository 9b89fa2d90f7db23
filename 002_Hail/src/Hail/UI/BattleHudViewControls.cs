/*
 * Shows the buttons for watching a battle and turns each click into a call on the actions given to
 * Init; before Init the clicks only change the local state. The play and speed state lives here
 * and is not reset by Init.
 */
using System;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// The controls of a watched battle (replay, spectating): close, camera, play/pause and speed;
	/// a control with no action is hidden.
	/// </summary>
	public class BattleHudViewControls : MonoBehaviour
	{
		public enum ViewType { Replay }

		public class Config
		{
			public Action OnClose;
			public Action OnChangeCamera;
			public Action<bool> OnTogglePlay;
			public Action<float> OnChangeSpeed;
		}

		[SerializeField] private GameObject _PlayButton;
		[SerializeField] private GameObject _SpeedButton;
		/// <summary>
		/// Speed clicks step through this array and wrap, so it needs at least one entry; with the
		/// defaults, clicks send 2, 4, then 1 again.
		/// </summary>
		[SerializeField] private float[] _Speeds = { 1f, 2f, 4f };

		private Config _config;
		/// <summary>
		/// Starts true, so the first play click sends false.
		/// </summary>
		private bool _playing = true;
		private int _speedIndex;

		public ViewType Type { get; private set; }

		public void Init(ViewType type, Config config)
		{
			Type = type;
			_config = config ?? new Config();
			if (_PlayButton != null)
				_PlayButton.SetActive(_config.OnTogglePlay != null);
			if (_SpeedButton != null)
				_SpeedButton.SetActive(_config.OnChangeSpeed != null);
		}

		public void OnClickClose()
		{
			if (_config != null && _config.OnClose != null)
				_config.OnClose();
		}

		public void OnClickCamera()
		{
			if (_config != null && _config.OnChangeCamera != null)
				_config.OnChangeCamera();
		}

		public void OnClickPlay()
		{
			_playing = !_playing;
			if (_config != null && _config.OnTogglePlay != null)
				_config.OnTogglePlay(_playing);
		}

		public void OnClickSpeed()
		{
			_speedIndex = (_speedIndex + 1) % _Speeds.Length;
			if (_config != null && _config.OnChangeSpeed != null)
				_config.OnChangeSpeed(_Speeds[_speedIndex]);
		}
	}
}
