/*
 * Drives one emote bubble, which shows either a text or an icon, each with its own intro and outro
 * clip.
 */
using UnityEngine;
using TMPro;
using BELNEZA.Keystone;

namespace Hail.UI
{
	public class UserEmoteController : MonoBehaviour
	{
		private const string TEXT_ANIM_IN = "EmotesTextIntro";
		private const string TEXT_ANIM_OUT = "EmotesTextOutro";
		private const string ICON_ANIM_IN = "EmotesAnimIntro";
		private const string ICON_ANIM_OUT = "EmotesAnimOutro";

		[SerializeField] private Animation _TextAnim = null;
		[SerializeField] private Animation _IconAnim = null;
		[SerializeField] private TextMeshProUGUI _Text = null;
		[SerializeField] private Transform _IconGroup = null;
		private GameObject _iconPrefab = null;

		public void ResetAnim()
		{
			// Sampling both intros at time 0 returns both parts to their start pose.
			_TextAnim.SampleAtTime(TEXT_ANIM_IN, 0f);
			_IconAnim.SampleAtTime(ICON_ANIM_IN, 0f);
		}

		public void StopAnim()
		{
			_TextAnim.Stop();
			_IconAnim.Stop();
			ResetAnim();
		}

		public void SetText(string text)
		{
			if (_Text != null)
			{
				_Text.text = text;
			}
		}

		public void SetIcon(string prefab)
		{
			// Only one icon instance exists at a time; the previous one is destroyed before the
			// new one is loaded.
			if (_iconPrefab != null)
			{
				Destroy(_iconPrefab);
			}

			_iconPrefab = UIPrefabsManager.Load("Hail/1.0_Battle/Emotes/" + prefab, false);
			// Passing false keeps the prefab's local layout under the group.
			_iconPrefab.transform.SetParent(_IconGroup, false);
		}

		public void ShowEmote(bool isText)
		{
			if (isText)
			{
				_TextAnim.Play(TEXT_ANIM_IN);
			}
			else
			{
				_IconAnim.Play(ICON_ANIM_IN);
			}
		}

		public void HideEmote(bool isText)
		{
			if (isText)
			{
				_TextAnim.Play(TEXT_ANIM_OUT);
			}
			else
			{
				_IconAnim.Play(ICON_ANIM_OUT);
			}
		}
	}
}
