using UnityEngine;

namespace Hail.UI {
	/// <summary>
	/// An object a pool hands out again: the prefab it was made from, and the calls made when it is
	/// taken from the pool and put back.
	/// </summary>
	public interface IPoolObject {
		string GetPrefabPath();
		Transform GetTransform();
		void OnReuse();
		void OnRelease();
	}
}
