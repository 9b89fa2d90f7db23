using UnityEngine;

/// <summary>
/// Owner of the images downloaded for news posts: ClearDLC lets the ones no screen still shows go.
/// Instance is null until one is in the scene, and callers check for that.
/// </summary>
public class AsyncImageLoaderManager : MonoBehaviour
{
	public static AsyncImageLoaderManager Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	public void ClearDLC()
	{
		Resources.UnloadUnusedAssets();
	}
}
