using UnityEngine;

/// <summary>A target a move hits.</summary>
public class FXHitData
{
	public GameObject target;
}

/// <summary>What a Hail move needs beyond its targets: the projectile's flight ticks and the team.</summary>
public class FXHailCustomInfo
{
	public int ProjectileTime;
	public int TeamId;
}
