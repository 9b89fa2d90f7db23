/*
 * Tracks tower objectives and the score for both sides. Init wraps each tower object in a
 * HailGameObjective and subscribes to objective events. Each completed objective scores a point
 * for the side that did not own it. Completing a primary objective reports its owner through the
 * callback, unless the game is in sandbox mode.
 */
using UnityEngine;
using System.Collections.Generic;

public class HailObjectivesManager : MonoBehaviour {
	public static HailObjectivesManager Instance { get; private set; }
	public List<HailGameObjective> ActiveObjectives { get; private set; }

	public int PlayerScore { get; private set; }
	public int OpponentScore { get; private set; }

	private event System.Action<HailGame.PlayerTags> _onObjectivesComplete;

	public void Awake() {
		Instance = this;
	}
	
	public void Init(List<GameObject> towerObjs, System.Action<HailGame.PlayerTags> onObjectivesComplete) {
		// Each call adds the callback again, so calling Init twice would report completion twice.
		_onObjectivesComplete += onObjectivesComplete;
		ActiveObjectives = new List<HailGameObjective>();
		PlayerScore = 0;
		OpponentScore = 0;

		for (int i = 0; i < towerObjs.Count; ++i) {
			GameObject go = towerObjs[i];

			if (go == null)
				continue;

			HailGameObjective obj = go.AddComponent<HailGameObjective>();

			// Position decides ownership and rank. With six towers, indexes 0 to 2 belong to the
			// player and 3 to 5 to the opponent, and indexes 0 and 3 are primary. Null entries are
			// skipped but still use up their index.
			HailGame.PlayerTags tag = (i < 3) ? HailGame.PlayerTags.PLAYER : HailGame.PlayerTags.OPPONENT;
			HailGameObjective.ObjectivePriority priority = (i % 3 == 0) ? HailGameObjective.ObjectivePriority.PRIMARY : HailGameObjective.ObjectivePriority.SECONDARY;

			obj.Init(tag, priority);
			
			ActiveObjectives.Add(obj);
		}

		Hail.EventManager.Instance.RegisterListener<Hail.GameObjectiveEvent>(OnObjectiveEvent);
	}

	public void OnObjectiveEvent(Hail.GameObjectiveEvent e) {
		if (e == null || e.Objective == null)
			return;

		switch (e.EventType) {
		case Hail.GameObjectiveEvent.EventTypes.COMPLETE:
			if (e.Objective.Owner != HailGame.PlayerTags.PLAYER) {
				PlayerScore++;
			}
			else {
				OpponentScore++;
			}

			if (e.Objective.Priority == HailGameObjective.ObjectivePriority.PRIMARY && !HailGame.Instance.GameData.SandboxMode && _onObjectivesComplete != null)
				_onObjectivesComplete(e.Objective.Owner);
			break;
		}
	}

	public void OnDestroy() {
		Hail.EventManager.Instance.UnRegisterListener<Hail.GameObjectiveEvent>(OnObjectiveEvent);
	}
}
