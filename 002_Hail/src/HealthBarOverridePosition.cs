using UnityEngine;

/// <summary>
/// Placed on an actor's health bar anchor, this sets the anchor's local y offset by the bar owner's
/// side when the bar starts.
/// </summary>
public class HealthBarOverridePosition : MonoBehaviour
{
	// When placed on a transform that will serve as a healthbar anchor, these additionally parameters
	// can be manually set as the local y-offset for this health bar on update.
	public float EnemyOffset;
	public float PlayerOffset;
}
