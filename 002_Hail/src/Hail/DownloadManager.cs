/*
 * Downloads images over HTTP and turns them into centered sprites, either handing the sprite to a
 * callback or assigning it to a UI Image. Both paths run as coroutines on one lazily created
 * manager object. Relative ids are joined onto a base address, while fullPath uses the id as the
 * URL. Only the callback path reads and fills the texture cache, keyed by the id's file name.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.Networking;

namespace Hail
{
	public class DownloadManager: MonoBehaviour
	{        
		private static DownloadManager _instance;

		private static string HAIL_DEV_URL = "https://assets-dev.example/";
		private static string HAIL_CLOUDFRONT_URL = "https://assets-cdn.example/";

		public static DownloadManager Instance
		{
			get
			{
				// Reuses an object named download_manager if present, else creates one that is not
				// saved with the scene in the editor.
				if (_instance == null)
				{
					GameObject go = GameObject.Find("download_manager");
					if (go == null)
					{
						go = new GameObject("download_manager");
						go.hideFlags = HideFlags.DontSaveInEditor;
						_instance = go.AddComponent<DownloadManager>();
					}
					else
					{
						_instance = go.GetComponent<DownloadManager>();
					}
					return _instance;
				}

				return _instance;
			}
		}
			//============================================================
		//======================= Texture To Sprite ==================
		//============================================================

		public void DownloadTextureToSprite(string imageId, System.Action<Sprite> onSpriteDownloaded, bool fullPath = false)
		{
			StartCoroutine(TextureToImageRoutine(imageId, onSpriteDownloaded, fullPath));
		}
	
		IEnumerator TextureToImageRoutine(string imageId, System.Action<Sprite> onSpriteDownloaded, bool fullPath)
		{
			string url = imageId;

			if(!fullPath)
            {
				// Relative ids are resolved against the CDN base, while the Image variant below
				// uses the dev base only in development builds.
				url = HAIL_CLOUDFRONT_URL + imageId;
            }
			

			// The cache key is only the file name, so ids a/icon.png and b/icon.png share one
			// entry.
			Texture2D texture = CacheManager.Instance.LoadTexture(System.IO.Path.GetFileName(imageId));

			UnityWebRequest request = null;
			if (texture == null)
			{
				request = UnityWebRequest.GetTexture(url);
			yield return request.Send();
				// On a network error the callback gets null, so callers must handle a missing
				// sprite.
				if (request.isError)
				{
					if (onSpriteDownloaded != null)
					{
						onSpriteDownloaded(null);
					}

					request.Dispose();

					yield break;
				}
				texture = DownloadHandlerTexture.GetContent(request);

				if (texture == null)
				{
					if (onSpriteDownloaded != null)
					{
						onSpriteDownloaded(null);
					}

					request.Dispose();

					yield break;
				}

				// Clamp stops edge pixels from sampling the opposite edge; the texture is cached
				// only after a successful decode.
				texture.wrapMode = TextureWrapMode.Clamp;
				CacheManager.Instance.SaveTextureToCache(texture, System.IO.Path.GetFileName(imageId));
			}
			
			Rect rect = new Rect(0f, 0f, texture.width, texture.height);
			Vector2 pivot = new Vector2(0.5f, 0.5f);
			Sprite sprite = Sprite.Create(texture, rect, pivot);

			if (onSpriteDownloaded != null)
			{
				onSpriteDownloaded(sprite);
			}

			// request stays null on a cache hit, hence the guard.
			if (request != null)
			{
				request.Dispose();
			}
		}

		//============================================================
		//======================= Texture To Image ==================
		//============================================================

		public void DownloadTextureToImage(string imageId, Image image, bool fullPath = false)
		{

			StartCoroutine(TextureToImageRoutine(imageId, image, fullPath));
		}

		IEnumerator TextureToImageRoutine(string imageId, Image image, bool fullPath)
		{
			string url = imageId;

			if (!fullPath)
			{
				// Debug builds fetch from the development base, release builds from the CDN base.
				url = (Debug.isDebugBuild ? HAIL_DEV_URL : HAIL_CLOUDFRONT_URL) + imageId;
			}

			UnityWebRequest request = UnityWebRequest.GetTexture(url);
            yield return request.Send();
           
            // Failures here are silent: the Image keeps its previous sprite.
            if (request.isError)
			{
				request.Dispose();

				yield break;
			}

			Texture2D texture = DownloadHandlerTexture.GetContent(request);

			if (texture == null)
			{
				request.Dispose();

				yield break;
			}

			texture.wrapMode = TextureWrapMode.Clamp;

			// Checked after the download, so an Image destroyed while waiting is caught before
			// assignment.
			if (image == null)
			{
				request.Dispose();

				yield break;
			}

			Rect rect = new Rect(0f, 0f, texture.width, texture.height);
			Vector2 pivot = new Vector2(0.5f, 0.5f);
			Sprite sprite = Sprite.Create(texture, rect, pivot);

			image.sprite = sprite;
			request.Dispose();
		}
	}
}
