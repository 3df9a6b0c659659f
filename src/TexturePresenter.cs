using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the theme's replacement textures presented (referenced, so they stay loaded and ready to
/// draw). With pReplace the textures presented before are let go.
/// </summary>
public class TexturePresenter : MonoBehaviour
{
	public List<Texture> presentedTextures = new List<Texture>();

	public void Present(List<Texture> pTextures, bool pReplace)
	{
		if (pReplace)
		{
			presentedTextures.Clear();
		}
		presentedTextures.AddRange(pTextures);
	}
}
