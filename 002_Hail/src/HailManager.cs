using UnityEngine;
using System.Collections;

public class HailManager : MonoBehaviour
{
	// Use this for initialization
	public virtual IEnumerator Init () {
		yield break;
	}
}
