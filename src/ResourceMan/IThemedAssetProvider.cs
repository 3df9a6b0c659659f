namespace ResourceMan
{
	/// <summary>
	/// Hands out instances of ResMan assets, found through a theme context.
	/// </summary>
	public interface IThemedAssetProvider
	{
		bool TakeAsset(string pAssetPath, Context pThemeContext, out AssetToken pToken);
	}
}
