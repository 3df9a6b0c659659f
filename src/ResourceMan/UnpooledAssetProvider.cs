using UnityEngine;

namespace ResourceMan
{
	/// <summary>
	/// Instantiates a fresh copy for every request; returning the token destroys it.
	/// </summary>
	public class UnpooledAssetProvider : IThemedAssetProvider
	{
		public bool TakeAsset(string pAssetPath, Context pThemeContext, out AssetToken pToken)
		{
			GameObject prefab = ResMan.Instance.LoadObjectWithContext<GameObject>(pThemeContext, pAssetPath);
			if (prefab == null)
			{
				pToken = null;
				return false;
			}
			GameObject instance = (GameObject)Object.Instantiate(prefab);
			instance.SetActive(false);
			pToken = new AssetToken(instance, null);
			return true;
		}
	}
}
