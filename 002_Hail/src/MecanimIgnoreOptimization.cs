/*
 * Component with no fields or behaviour; attaching it runs no code.
 */
using UnityEngine;

public class MecanimIgnoreOptimization : MonoBehaviour 
{	
	public MecanimIgnoreOptimization()
	{
	}
}
