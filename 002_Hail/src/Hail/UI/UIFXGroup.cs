/*
 * One render-texture stage: a camera renders the FX container into a RenderTexture, which is
 * created lazily at the first requested resolution and shared by every RawImage pointed at it.
 * UIFXManager places each group at its own Y offset. OnDestroy detaches the camera before
 * releasing and destroying the texture.
 */
namespace Hail.UI
{
	using UnityEngine;
	using UnityEngine.UI;
	
	public class UIFXGroup : MonoBehaviour
	{
		[SerializeField]
		private Camera UIFXCamera;
		
		[SerializeField]
		private GameObject FXContainer;
		
		private RenderTexture _renderTexture;
		
		private void OnDestroy()
		{
			if (this._renderTexture != null)
			{
				if (this.UIFXCamera != null && this.UIFXCamera.targetTexture == this._renderTexture)
				{
					this.UIFXCamera.targetTexture = null;
				}
				this._renderTexture.Release();
				Destroy(this._renderTexture);
				this._renderTexture = null;
			}
		}
		
		public GameObject GetFXContainer()
		{
			return this.FXContainer;
		}
		
		public void SetUpRenderTexture(Vector2 resolution)
		{
			if (this._renderTexture == null)
			{
				// Created only once, so later calls with another resolution reuse the first size;
				// the cast truncates, e.g. 256.7 becomes 256, and depth 0 means no depth buffer.
				this._renderTexture = new RenderTexture((int)resolution.x, (int)resolution.y, 0, RenderTextureFormat.ARGB32);
			}
			
			if (this.UIFXCamera.targetTexture != this._renderTexture)
			{
				this.UIFXCamera.targetTexture = this._renderTexture;
			}
		}
		
		public void SetRawImageTexture(UIFXController controller)
		{
			if (controller == null)
			{
				return;
			}
			
			RawImage image = controller.RawImage;
			if (image == null)
			{
				return;
			}
			
			this.SetUpRenderTexture(controller.TextureResolution);
			image.texture = _renderTexture;
		}
	}
}
