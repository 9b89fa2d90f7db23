using UnityEngine;

/// <summary>A projectile of a move; after the match it is told to keep to the frame update.</summary>
public class FXProjectileTest : MonoBehaviour
{
	public bool forceStandardUpdate;
}
