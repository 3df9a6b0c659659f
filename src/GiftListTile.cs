/*
 * One gift-list row: Init starts loading the sender's avatar, formats a localised "sent you a
 * gift" label and adds the collect handler to the button. OnDestroy releases the avatar texture
 * and stops the load.
 */
using UnityEngine;
using EvneDor.HugoTrollRace2.Gifting;

public class GiftListTile : UnityEngine.MonoBehaviour
{
	[UnityEngine.SerializeField]
	UITexture	m_Avatar;

	[UnityEngine.SerializeField]
	UILabel 	m_Label;

	[UnityEngine.SerializeField]
	UIButton 	m_Button;

	public void Init(EvneDor.HugoTrollRace2.Gifting.GiftBulletin lData, EventDelegate lOnCollect)
	{
		// With null data the tile is left unchanged.
		if(lData != null) 
		{
			StartCoroutine(FacebookLoginManager.LoadSocialNetworkProfilePictureAsync(lData.Sender.ImageUrl, m_Avatar, null, "GiftListTile"));
			
			m_Label.text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.SentYouA), lData.Sender.DisplayName, LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Gift));

			m_Button.onClick.Add(lOnCollect);
		}
	}

	public void OnDestroy()
	{
		MoonBug.LogWarning("[UI]Destroying textures from leaderboard tile.", false);

		FacebookLoginManager.DeleteProfielPicture(m_Avatar);

		StopAllCoroutines();
	}
}
