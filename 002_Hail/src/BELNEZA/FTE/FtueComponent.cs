using UnityEngine;

namespace BELNEZA.FTE
{
	/// <summary>
	/// Marks an object that a tutorial step points at, by its id; widgets made from one prefab
	/// give each copy its own id.
	/// </summary>
	public class FtueComponent : MonoBehaviour
	{
		[SerializeField]
		private string _Id;

		public string Id
		{
			get { return _Id; }
		}

		public void SetId(string id)
		{
			_Id = id;
		}
	}
}
