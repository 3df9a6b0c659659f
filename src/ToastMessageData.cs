using UnityEngine;
using EvneDor.Store.Core;

/// <summary>
/// One toast: its text, an optional icon (a sprite name or a texture) and an optional sound played
/// when it shows.
/// </summary>
public class ToastMessageData
{
	public string m_Message;
	public string m_SpriteName;
	public Texture m_Texture;
	public AudioPoolClip m_Sound;

	public static ToastMessageData CreateMessage(string lMessage, string lSpriteName = null, Texture lTexture = null, AudioPoolClip lSound = null)
	{
		return new ToastMessageData { m_Message = lMessage, m_SpriteName = lSpriteName, m_Texture = lTexture, m_Sound = lSound };
	}

	/// <summary>
	/// A store item toast shows the item's thumbnail.
	/// </summary>
	public static ToastMessageData CreateStoreItem(string lMessage, StoreItem lItem, AudioPoolClip lSound = null)
	{
		return CreateMessage(lMessage, null, Resources.Load<Texture2D>(lItem.GetThumbnailPath()), lSound);
	}

	/// <summary>
	/// lDisplayWord is the word as shown (with colour tags for the letters still to find).
	/// </summary>
	public static ToastMessageData CreateDailyWord(string lDisplayWord, string lWord, string lSpriteName = null, AudioPoolClip lSound = null)
	{
		return CreateMessage(lDisplayWord, lSpriteName, null, lSound);
	}
}
