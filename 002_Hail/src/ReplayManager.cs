using UnityEngine;

/// <summary>
/// Holds the replay being watched while its battle plays (HailReplayManager does the fetching).
/// </summary>
public partial class ReplayManager : MonoBehaviour
{
	public static ReplayManager Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}
}
