/*
 * A component whose Start is empty, so it performs no work.
 */
using NaughtyAttributes;
using UnityEngine;

public class BattleLayerScaler : MonoBehaviour 
{
	void Start () 
	{
	}
}
