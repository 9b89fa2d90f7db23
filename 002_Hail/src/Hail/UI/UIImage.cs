using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
	/// <summary>
	/// An Image that can also show a picture fetched from a URL (asyncSprite); the listeners
	/// registered run once the picture has arrived.
	/// </summary>
	public class UIImage : Image
	{
		string _asyncSprite;
		Action _onAsyncSpriteLoaded;

		public string asyncSprite
		{
			get { return _asyncSprite; }
			set
			{
				_asyncSprite = value;
				if (!string.IsNullOrEmpty(value) && isActiveAndEnabled) {
					StartCoroutine(LoadAsync(value));
				}
			}
		}

		public void RegisterOnAsyncSpriteLoaded(Action callback)
		{
			_onAsyncSpriteLoaded += callback;
		}

		IEnumerator LoadAsync(string url)
		{
			using (WWW www = new WWW(url)) {
				yield return www;
				if (!string.IsNullOrEmpty(www.error) || url != _asyncSprite) {
					yield break;
				}
				Texture2D texture = new Texture2D(1, 1) { name = url };
				sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			}
			Action callback = _onAsyncSpriteLoaded;
			_onAsyncSpriteLoaded = null;
			if (callback != null) {
				callback();
			}
		}
	}
}
