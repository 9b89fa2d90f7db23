using System;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// Static helpers that swap two transforms by tweening each one to the other's position. Each
	/// transform is then reparented into the other's container.
	/// </summary>
	public class SwapUtility : MonoBehaviour
	{
		public interface ISwapable
		{
			Transform SwapTransform { get; }
			Transform SwapContainer { get; }
		}

		public class Swapable : MonoBehaviour, ISwapable
		{
			public Transform SwapTransform { get { return transform; } }
			public Transform SwapContainer { get { return transform.parent; } }
		}

		public static void SwapAnimated(Transform swapAreaTransform, ISwapable obj1, ISwapable obj2, float duration,
			Action onComplete = null, LeanTweenType tweenType = LeanTweenType.easeInBack)
		{
			Transform obj1Container = obj1.SwapContainer;
			Transform obj2Container = obj2.SwapContainer;

			//Move to swap area
			obj1.SwapTransform.SetParent(swapAreaTransform, true);
			obj2.SwapTransform.SetParent(swapAreaTransform, true);

			//Animate. Quick and dirty solution around missing callback distinction for array of tweeners.
			int count = 2;
			//Be careful to keep starting positions before first tween kicks of. It modifies positions.
			Vector3 pos1 = obj1.SwapTransform.position;
			Vector3 pos2 = obj2.SwapTransform.position;
			SwapAnimation(obj1.SwapTransform.gameObject, pos2, duration, 
				() =>
				{
					//Set the objects to its new containers
					obj1.SwapTransform.SetParent(obj2Container, true);
					count --;
					if (count <= 0 && onComplete != null) onComplete();
				}, tweenType);
			SwapAnimation(obj2.SwapTransform.gameObject, pos1, duration, 
				() =>
				{
					//Set the objects to its new containers
					obj2.SwapTransform.SetParent(obj1Container, true);
					count --;
					if (count <= 0 && onComplete != null) onComplete();
				}, tweenType);
		
		}

		public static void SwapAnimation(GameObject go, Vector3 end, float duration, Action onComplete, LeanTweenType tweenType = LeanTweenType.easeInBack )
		{
			LeanTween.move(go, end, duration).setEase(tweenType).setOnComplete(onComplete);
		}
	}
}
