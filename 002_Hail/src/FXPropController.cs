using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The props a unit carries (weapons, banners); a prop that is not enabled stays hidden.
/// </summary>
public class FXPropController : MonoBehaviour
{
	[System.Serializable]
	public class FXProp
	{
		public GameObject prop;
		bool _propEnable;

		public bool propEnable
		{
			get { return _propEnable; }
			set
			{
				_propEnable = value;
				if (prop != null)
					prop.SetActive(value);
			}
		}
	}

	public List<FXProp> propList = new List<FXProp>();
}
