using BELNEZA.Client.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
	/// <summary>
	/// The settings popup: music and sound on or off. The options are applied to the audio at once
	/// and saved on the server through SettingsManager, which loads them again at the next start.
	/// </summary>
	public class SettingsPopupController : WindowController
	{
		[SerializeField]
		private Toggle _MusicToggle;

		[SerializeField]
		private Toggle _SoundToggle;

		public void Init()
		{
			Options options = SettingsManager.Instance.Settings.Options;
			_MusicToggle.isOn = options.musicVol > Mathf.Epsilon;
			_SoundToggle.isOn = options.sfxVol > Mathf.Epsilon;
			_MusicToggle.onValueChanged.AddListener(OnMusicChanged);
			_SoundToggle.onValueChanged.AddListener(OnSoundChanged);
		}

		private void OnMusicChanged(bool on)
		{
			Options options = SettingsManager.Instance.Settings.Options;
			options.musicVol = on ? 1f : 0f;
			options.ambienceVol = options.musicVol;
			SetVolume(AudioManager.AudioType.MUSIC, options.musicVol);
			SetVolume(AudioManager.AudioType.AMBIENCE, options.ambienceVol);
			SetVolume(AudioManager.AudioType.AMBIENCEFX, options.ambienceVol);
			SettingsManager.Instance.SaveOptions();
		}

		private void OnSoundChanged(bool on)
		{
			Options options = SettingsManager.Instance.Settings.Options;
			options.sfxVol = on ? 1f : 0f;
			SetVolume(AudioManager.AudioType.SFX, options.sfxVol);
			SetVolume(AudioManager.AudioType.UI, options.sfxVol);
			SetVolume(AudioManager.AudioType.SFX_IMPORTANT, options.sfxVol);
			SettingsManager.Instance.SaveOptions();
		}

		private static void SetVolume(AudioManager.AudioType type, float volume)
		{
			if (AudioManager.Instance != null)
			{
				AudioManager.Instance.SetVolume(type, volume);
			}
		}
	}
}
