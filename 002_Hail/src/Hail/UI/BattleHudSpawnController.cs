using System;
using System.Collections.Generic;
using BELNEZA.Simulation;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// Places the selected card on the field: the pointer's screen position is cast from the battle
	/// camera onto the ground, snapped to the grid, and sent as the local player's spawn action.
	/// </summary>
	public class BattleHudSpawnController : MonoBehaviour
	{
		class Placement
		{
			public CardData Card;
			public int SlotIndex;
			public Vector3 World;
		}

		readonly Dictionary<string, Placement> _placements = new Dictionary<string, Placement>();

		public void StartUnitPlacement(CardData card, int slotIndex, bool atPointer = false, Vector3 screenPosition = default(Vector3))
		{
			if (card == null)
				return;
			Placement p = new Placement { Card = card, SlotIndex = slotIndex };
			if (atPointer)
				p.World = ScreenToGround(screenPosition);
			_placements[card.GetID()] = p;
		}

		public void UpdateUnitPosition(string cardId, Vector2 screenPosition)
		{
			Placement p;
			if (cardId != null && _placements.TryGetValue(cardId, out p))
				p.World = ScreenToGround(screenPosition);
		}

		public void CancelPlacement(string cardId)
		{
			if (cardId != null)
				_placements.Remove(cardId);
		}

		public void CancelAllPlacement()
		{
			_placements.Clear();
		}

		/// <summary>
		/// Spawns the placed card where the pointer was let go; answers false when it is not placed
		/// or the game is not running. A click with no card only ends the placements.
		/// </summary>
		public void ProcessClick(string cardId, Vector2 screenPosition, Action<bool> spawned)
		{
			Placement p;
			if (cardId == null || !_placements.TryGetValue(cardId, out p) || HailGame.Instance == null || AISystem.Instance == null || AISystem.Instance.MatchOver)
			{
				CancelAllPlacement();
				if (spawned != null)
					spawned(false);
				return;
			}
			_placements.Remove(cardId);
			IntVector2 grid;
			HailGame.WorldToGrid(ScreenToGround(screenPosition), out grid);
			HailGame.Instance.SendSpawnCardAction(p.Card, AISystem.TeamGoodGuys, grid, spawned);
		}

		/// <summary>Where the camera's ray through the screen point meets the ground (y = 0).</summary>
		static Vector3 ScreenToGround(Vector3 screen)
		{
			Camera cam = SuperCamManager.Instance != null && SuperCamManager.Instance.MainCamera != null ? SuperCamManager.Instance.MainCamera.Cam : null;
			if (cam == null)
				return Vector3.zero;
			Vector3 origin = cam.transform.position;
			Vector3 dir = cam.ScreenToWorldPoint(new Vector3(screen.x, screen.y, 1f)) - origin;
			if (Mathf.Abs(dir.y) < 1e-5f)
				return new Vector3(origin.x, 0f, origin.z);
			float t = -origin.y / dir.y;
			return origin + dir * t;
		}
	}
}
