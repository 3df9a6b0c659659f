/*
 * Shows one leaderboard entry as a row with the player's name and profile picture. Init sets the
 * name, using the localised "Me" text for the player's own entry when it has no display name, then
 * uses the entry's image or starts a download coroutine on the passed host behaviour. OnDestroy
 * releases the picture and stops the coroutines this row runs.
 */
using UnityEngine;
using EvneDor;
using EvneDor.Leaderboards.Standard;

public class GiftFriendRow : MonoBehaviour
{

	public UITexture m_ProfilePicture;
	public UILabel m_PlayerName;
    public UIButton button;

    Texture2D m_LoadedProfilePic;
    static Texture2D m_StaticTempTexture;

    LeaderboardEntry m_Data;



	internal void Init(LeaderboardEntry leaderboardEntry, string name, Color rowColour, Color rowFgColor, MonoBehaviour giftBoxPage)
	{
		if (giftBoxPage == null)
		{
			// With no host given, the row itself runs the download coroutine.
			giftBoxPage = this;
		}

		m_Data = leaderboardEntry;

		if (string.IsNullOrEmpty(m_Data.User.DisplayName) && m_Data.IsMe)
		{
            m_PlayerName.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Me.ToString());
		}
		else
		{
			m_PlayerName.text = m_Data.User.DisplayName;
		}

        m_PlayerName.color = rowFgColor;

        gameObject.SetActive(true);

        if (m_Data.Image != null)
        {
            m_ProfilePicture.mainTexture = leaderboardEntry.Image;
        }
        else
        {
            //Profile pic not (yet?) downloaded - can we start downloading it?
            if (giftBoxPage.gameObject.activeInHierarchy)
            {
                giftBoxPage.StartCoroutine(FacebookLoginManager.LoadSocialNetworkProfilePictureAsync(m_Data.User.ImageUrl, m_ProfilePicture, null, "GiftFriendRow"));
            }
        }
	}

    public void OnDestroy()
	{
        FacebookLoginManager.DeleteProfielPicture(m_ProfilePicture);
		// This stops only coroutines hosted by this row; a download started on another host keeps
		// running.
		StopAllCoroutines();
	}

}
