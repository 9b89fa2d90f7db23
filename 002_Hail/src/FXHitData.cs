using UnityEngine;

/// <summary>One target a Move plays on.</summary>
public class FXHitData
{
	public GameObject target;
}
