/*
 * Shows the duplicates other players donated toward a card. Init lists each donor with their
 * amount and sets the card view to its count before the donations. Once the window's intro
 * finishes, flying icons go from the names to the bar, while a coroutine animates the bar and
 * counter up to the current count. Close passes the stored callback to the base close.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using OTitaniumCore.Utils;
using BELNEZA.Client.Model;
using System;

namespace Hail.UI
{
	public class DonationsReceivedNotificationController : WindowController 
	{
		[SerializeField] float _TotalBarAnimationTime		= 1.0f;
		[SerializeField] LoadoutSlotController _CardController = null;
		[SerializeField] LoadoutSlotProgressBarController _CardProgressBar = null;
		[SerializeField] PulseTextController _BarText		= null;
		[SerializeField] TextMeshProUGUI _ReceivedText		= null;
		[SerializeField] TextMeshProUGUI _NamesText			= null;

		UserCard _userCard;
		int _previousAccumulated;
		Action _onClose;

		/// <summary>
		/// Lines take the form "x3 Name", one per donor, in dictionary enumeration order. The total
		/// feeds both the "+N" label and the starting count.
		/// </summary>
		public void Init(string cardId, Dictionary<string, int> donors, Action onClose = null)
		{
			_onClose = onClose;
			string donorsText = string.Empty;
			int total = 0;
			foreach(string key in donors.Keys)
			{
				int amount = donors[key];
				total += amount;

				donorsText += "x"+amount+" "+key+"\n";
			}
			_ReceivedText.text = "+"+total;
			_NamesText.text = donorsText;

			_userCard = CardManager.Instance.GetUserCardById(cardId);
			if(_userCard == null) return;

			// Recovers the count before donations and clamps it at zero. Accumulated 10 with total
			// 4 gives 6. Accumulated 2 with total 4 gives 0.
			_previousAccumulated = _userCard.Accumulated - total ;
			if(_previousAccumulated < 0) _previousAccumulated = 0;
			// A copy is displayed so the real card keeps its current count. The animation later
			// counts up to that value.
			UserCard prevCard = BELNEZA.Client.Model.UserCard.CopyCard(_userCard);
			prevCard.Accumulated = _previousAccumulated;
			_CardController.Init(prevCard, null);
		}

		protected override void OnWindowIntroComplete ()
		{
			base.OnWindowIntroComplete ();

			if(_userCard != null)
			{
				FlyingIconSpawnerController particlesController = UIPrefabsManager.Load<FlyingIconSpawnerController>("Hail/0.0_Global/FlyingObjectSpawner");
				WindowsManager.AddToCanvas(particlesController.gameObject, UILayer.DIALOGUE);

				// This can be lower than the donated total when the starting count was clamped to
				// zero.
				int amountGained= _userCard.Accumulated - _previousAccumulated;
				particlesController.SpawnObjects(amountGained, _NamesText.transform.position, _BarText.transform.position, "Hail/CommonIcons/PVP/pf_icon_pvp_star_chest", null, null, -1f, 0.1f, "_donatedcard");

				StartCoroutine(AnimateRoutine());
				
			}
		}

		/// <summary>
		/// Runs only when Init found the card, because OnWindowIntroComplete checks _userCard
		/// first.
		/// </summary>
		IEnumerator AnimateRoutine()
		{
			int targetDuplicates		= _userCard.Accumulated;
			int maxDuplicates			= GamedataProvider.Gamedata.CardLevelRequirements.RequiredDuplicatesForLevel((_userCard.Level+1), _userCard.Model.RarityType);
			if(_CardProgressBar != null)
			{
				_CardProgressBar.Animate(	targetDuplicates,
					maxDuplicates,
					LoadoutSlotProgressBarController.BarState.None,
					() => {}, _TotalBarAnimationTime);
			}
			
			// Both counters start at maxDuplicates, so the first frame almost always differs and
			// writes the text.
			float timer						= 0.0f;
			int currentAmount				= maxDuplicates;
			int lastAmount					= maxDuplicates;

			int maxLevel					= GamedataProvider.Gamedata.CardLevelRequirements.MaxLevelForRarity(_userCard.Model.RarityType);
			int cost						= GamedataProvider.Gamedata.CardCostRequirements.RequiredSoftCurrencyForLevel((_userCard.Level+1), _userCard.Model.RarityType);

			while(timer <= _TotalBarAnimationTime)
			{
				timer += Time.deltaTime;
				// Mathf.Lerp clamps its factor to 1, so the final frame past the duration shows
				// exactly the target. From 6 to 10 over 1s, halfway shows 8.
				currentAmount = (int)Mathf.Lerp(_previousAccumulated, targetDuplicates, timer / _TotalBarAnimationTime);
				if(currentAmount != lastAmount)
				{
					// The text and bar state change only when the whole number changes, not on
					// every frame.
					if(_BarText != null) _BarText.SetText (currentAmount+"/"+maxDuplicates, false);
					if(_CardController != null) _CardController.SetBarState(_userCard.Level, maxLevel, currentAmount, maxDuplicates, cost);
				}
				lastAmount = currentAmount;
				yield return null;
			}
		}

		public override void Close ()
		{
			base.Close(_onClose);
		}
	}
}
