using System;
using UnityEngine;

namespace Hail.UI
{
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
	}
}
