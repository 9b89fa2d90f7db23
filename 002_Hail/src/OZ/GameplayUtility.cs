using System;
using System.Collections;
using UnityEngine;
using BELNEZA.Client;

namespace OZ
{
	/// <summary>
	/// Gameplay helpers: delayed calls that survive scene changes, and stat growth over card levels.
	/// </summary>
	public static class GameplayUtility
	{
		static MonoBehaviour _runner;

		public static void Initialize()
		{
			if (_runner == null) {
				GameObject go = new GameObject("GameplayUtility");
				UnityEngine.Object.DontDestroyOnLoad(go);
				_runner = go.AddComponent<DelayRunner>();
			}
		}

		/// <summary>Calls back after the given seconds, on the given behaviour or (null) on the utility's own.</summary>
		public static Coroutine Delay(MonoBehaviour owner, float seconds, Action callback)
		{
			Initialize();
			return (owner != null ? owner : _runner).StartCoroutine(DelayRoutine(seconds, callback));
		}

		static IEnumerator DelayRoutine(float seconds, Action callback)
		{
			yield return new WaitForSeconds(seconds);
			if (callback != null) {
				callback();
			}
		}

		/// <summary>From baseValue at level 1 up to maxValue at the common cards' top level.</summary>
		public static int CalculateCharacterStatGrowth(int baseValue, int maxValue, int level)
		{
			return CalculateCompanionStatGrowth(baseValue, maxValue, (int)global::GameplayCommon.RarityTypes.Common, level);
		}

		/// <summary>From baseValue at level 1 up to maxValue at the top level of the card's rarity.</summary>
		public static int CalculateCompanionStatGrowth(int baseValue, int maxValue, int rarity, int level)
		{
			int maxLevel = GamedataManager.Instance.Gamedata.CardLevelRequirements.MaxLevelForRarity((global::GameplayCommon.RarityTypes)rarity);
			if (maxLevel <= 1) {
				return baseValue;
			}
			float t = Mathf.Clamp01((level - 1) / (float)(maxLevel - 1));
			return Mathf.RoundToInt(baseValue + (maxValue - baseValue) * t);
		}

		class DelayRunner : MonoBehaviour
		{
		}
	}
}
