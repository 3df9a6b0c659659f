using System;
using System.Linq;
using EvneDor.Store.Core;

/// <summary>
/// What the game reads off a store item besides its data: tags, art paths and the characters it
/// is for. Character items are named "&lt;Character&gt;Character_..." (any case), e.g.
/// "HugoCharacter_Hat" or "hugolinacharacter_adventurer_outfit"; other items suit every character.
/// </summary>
public static class StoreItemExtensions
{
	private static readonly eAvatar[] m_AllCharacters = new eAvatar[] { eAvatar.Hugo, eAvatar.Hugolina };

	/// <summary>
	/// MetaTag holds comma separated tags, e.g. "ShopTab_Coins,Bundle".
	/// </summary>
	public static string[] GetMetaTags(this StoreItem lItem)
	{
		if (string.IsNullOrEmpty(lItem.MetaTag))
		{
			return new string[0];
		}
		return lItem.MetaTag.Split(',').Select(lTag => lTag.Trim()).ToArray();
	}

	/// <summary>
	/// The atlas sprite of the item's kind, from the name's first part: "MysteryBox_Tier1" gives
	/// "Icon_Graphic_MysteryBox", "Coin_1" gives "Icon_Graphic_Coin".
	/// </summary>
	public static string GetSpriteName(this StoreItem lItem)
	{
		return "Icon_Graphic_" + lItem.Name.Split('_')[0];
	}

	public static string GetThumbnailPath(this StoreItem lItem)
	{
		return "Thumbnails/" + lItem.Name;
	}

	public static string GetGenericItemSpriteName(this StoreItem lItem)
	{
		return GetThumbnailPath(lItem);
	}

	public static string GetClothingItemTexturePath(this StoreItem lItem, int lCharacter)
	{
		return string.Format("Thumbnails/{0}/{1}", (eAvatar)lCharacter, lItem.Name);
	}

	public static string GetLocaleId(this StoreItem lItem)
	{
		return lItem.Name;
	}

	public static eAvatar[] GetCharacters(this StoreItem lItem)
	{
		string lPrefix = lItem.Name.Split('_')[0];
		eAvatar lCharacter;
		if (lPrefix.EndsWith("Character", StringComparison.OrdinalIgnoreCase)
			&& Enum.TryParse(lPrefix.Substring(0, lPrefix.Length - "Character".Length), true, out lCharacter))
		{
			return new eAvatar[] { lCharacter };
		}
		return m_AllCharacters;
	}

	public static bool CheckCharacter(this StoreItem lItem, string lCharacterName)
	{
		return lItem.GetCharacters().Any(lCharacter => lCharacter.ToString() == lCharacterName);
	}

	/// <summary>
	/// Items tagged "HighPerformance" are offered only on devices the PerformanceDetector rates high.
	/// </summary>
	public static bool CheckPerformance(this StoreItem lItem)
	{
		return !lItem.GetMetaTags().Contains("HighPerformance")
			|| PerformanceDetector.Instance.performanceLevel == PerformanceDetector.PerformanceLevel.HIGH;
	}
}
