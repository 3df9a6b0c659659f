using UnityEngine;
using EvneDor.HugoTrollRace2.FriendChase;

/// <summary>
/// A side tile on the save-me screen: two lines of text beside an icon sprite, or beside a friend's
/// picture when it shows the friend being chased.
/// </summary>
public class SaveMeTile : MonoBehaviour
{
	public UILabel m_TopLabel;
	public UILabel m_BottomLabel;
	public UISprite m_Icon;
	public UITexture m_Picture;

	public void InitWithSprite(string lTop, string lBottom, string lSpriteName)
	{
		SetText(lTop, lBottom);
		m_Picture.gameObject.SetActive(false);
		m_Icon.gameObject.SetActive(true);
		SingletonMonoBehaviour<UI>.Instance.SetSprite(m_Icon, lSpriteName);
	}

	public void InitWithFriendChase(string lTop, string lBottom, FriendChaseScore lFriend)
	{
		SetText(lTop, lBottom);
		m_Icon.gameObject.SetActive(false);
		m_Picture.gameObject.SetActive(true);
		StartCoroutine(FacebookLoginManager.LoadSocialNetworkProfilePictureAsync(lFriend.ImageUrl, m_Picture, null, "SaveMeTile"));
	}

	private void SetText(string lTop, string lBottom)
	{
		m_TopLabel.text = lTop;
		m_BottomLabel.text = lBottom;
		gameObject.SetActive(true);
	}
}
