using UnityEngine;

/// <summary>
/// A leaderboard row's widgets: the player's name, position, picture, result and background.
/// </summary>
public class LeaderboardTile : MonoBehaviour
{
	[SerializeField]
	protected UILabel m_PlayerName;
	[SerializeField]
	protected UILabel m_PlayerPos;
	[SerializeField]
	protected UITexture m_ProfilePicture;
	[SerializeField]
	protected UILabel m_ResultLabel;
	[SerializeField]
	protected UISprite m_BackgroundSprite;
}
