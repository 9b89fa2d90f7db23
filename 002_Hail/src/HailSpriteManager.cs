using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out the sprites of the game's atlases by atlas and name, each made once and kept.
/// There is no art here, so a sprite is a blank one carrying its name.
/// </summary>
public partial class HailSpriteManager : MonoBehaviour
{
	const string DEFAULT_ATLAS = "HailAtlas_Global";

	public static HailSpriteManager Instance { get; private set; }

	readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

	void Awake()
	{
		Instance = this;
	}

	public Sprite GetSprite(string spriteName)
	{
		return GetSprite(DEFAULT_ATLAS, spriteName);
	}

	public Sprite GetSprite(string atlas, string spriteName)
	{
		if (string.IsNullOrEmpty(spriteName)) {
			return null;
		}
		string key = atlas + "/" + spriteName;
		Sprite sprite;
		if (!_sprites.TryGetValue(key, out sprite)) {
			sprite = Sprite.Create(new Texture2D(1, 1) { name = spriteName }, new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
			_sprites[key] = sprite;
		}
		return sprite;
	}
}
