using UnityEngine;

/// <summary>
/// The post effects of the battle camera (the super camera). Its processed frame can be copied
/// into a texture, which the UI blurs behind popups.
/// </summary>
[RequireComponent(typeof(Camera))]
public class PostEffectsController : MonoBehaviour
{
	public void CopyToRenderTexture(RenderTexture target)
	{
		Graphics.Blit(null, target);
	}
}
