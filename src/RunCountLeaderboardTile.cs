/*
 * Fills one leaderboard row with a player's name, run count, score, rank text and profile picture,
 * and wires the row's collect and poke buttons. Both shorter Init overloads forward to the full
 * one. The first passes score 0 and a non-own row. The second takes the user, score and own-row
 * flag from a leaderboard entry and turns its position into rank text. The picture comes from an
 * image already on the user data or is fetched by a coroutine, and OnDestroy releases the picture
 * and stops this tile's coroutines.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class RunCountLeaderboardTile : LeaderboardTile 
{
    [SerializeField]
    UIButton m_CollectButton;
    [SerializeField]
    GameObject m_RunsPanel;
    [SerializeField]
    ClippedProgressBar m_Progress;

    [SerializeField]
    UIButton m_Poke;

    [SerializeField]
    UILabel m_RunCountLabel;
    

    #region Initialisation
    
    public virtual void Init(EvneDor.UserAccount.Common.BasicSocialUserInformation lData, int lRuns, string lRank, Color lRowColour, Color lRowFgColor, EventDelegate lOnCollect, EventDelegate lOnPoke, MonoBehaviour lCoroutineOwner = null)
    {
        Debug.LogError("You're running the old deprecated leaderboard code. this needs to be checked and removed.");
        Init(lData, lRuns, 0, lRank, lRowColour, lRowFgColor, lOnCollect, lOnPoke, false, lCoroutineOwner);
    }
    
    public virtual void Init(EvneDor.Leaderboards.Standard.LeaderboardEntry lLeaderboardData, int lRuns, int lPosition, Color lRowColour, Color lRowFgColour, EventDelegate lOnCollect, EventDelegate lOnPoke, MonoBehaviour lCoroutineOwner = null)
    {
        // A position of 3 becomes the rank text "3. ", which the full overload writes into
        // m_PlayerPos.
        Init(lLeaderboardData.User, lRuns, lLeaderboardData.Score, lPosition + ". ", lRowColour, lRowFgColour, lOnCollect, lOnPoke, lLeaderboardData.IsMe, lCoroutineOwner);
    }

    public virtual void Init(EvneDor.UserAccount.Common.BasicSocialUserInformation lData, int lRuns, int lScore, string lRank, Color lRowColour, Color lRowFgColor, EventDelegate lOnCollect, EventDelegate lOnPoke, bool lIsMe = false, MonoBehaviour lCoroutineOwner = null)
    {
        // With no owner given, the picture coroutine runs on this tile, so StopAllCoroutines in
        // OnDestroy can stop it; coroutines started on another owner are not stopped there.
        if (lCoroutineOwner == null)
        {
            lCoroutineOwner = this;
        }

        m_PlayerName.text = lData.DisplayName;
        m_PlayerName.color = lRowFgColor;
        if (m_RunCountLabel != null)
        {
            // The localised "Runs" string gets the run count as {0} and MaxRunCount (50) as {1},
            // so 12 runs can read like "12/50".
            m_RunCountLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation("Runs"),lRuns.ToString(),LeaderboardHelper.MaxRunCount.ToString());
            m_RunCountLabel.color = lRowFgColor;
        }
        if (m_ResultLabel != null)
        {
            m_ResultLabel.text = lScore.ToString();
        }
        
        if(m_PlayerPos != null)
        {
            m_PlayerPos.text = lRank;
            m_PlayerPos.color = lRowFgColor;
        }
        // The player's own row hides the collect button, runs panel and poke button. Other rows
        // hide only poke, so their collect button and runs panel keep their current active state.
        if(lIsMe)
        {
            m_CollectButton.gameObject.SetActive(false);
            m_RunsPanel.gameObject.SetActive(false);
            m_Poke.gameObject.SetActive(false);
        }
        else
        {
            m_Poke.gameObject.SetActive(false);
        }

        m_BackgroundSprite.color = lRowColour;
        gameObject.SetActive(true);

        UITexture loTexture = m_ProfilePicture;
        if (lData.Image != null)
        {
            loTexture.mainTexture = lData.Image;
        }
        else
        {
            lCoroutineOwner.StartCoroutine(FacebookLoginManager.LoadSocialNetworkProfilePictureAsync(lData.ImageUrl, loTexture,null, "RunCountLeaderboardTile"));
        }
        // The button name carries the user identifier and is reused as the badge identifier below,
        // so each row's badge is keyed to that user.
        m_CollectButton.name = string.Format("Collect_{0}", lData.Identifier);
        m_CollectButton.onClick.Add(lOnCollect);
        m_Poke.onClick.Add(lOnPoke);
        BadgeComponent badgeComp = m_CollectButton.GetComponent<BadgeComponent>();
        badgeComp.BadgeIdentifier = m_CollectButton.name;
    }

    /// <summary>
    /// Hides the collect button and runs panel without changing the run count label.
    /// </summary>
    public void RefreshUI(int lRuns)
    {
        m_CollectButton.gameObject.SetActive(false);
        m_RunsPanel.gameObject.SetActive(false);

        
    }

    #endregion
    #region Event Handlers

    public void OnDestroy()
    {
        // Releases the texture loaded into m_ProfilePicture before coroutines are stopped.
        FacebookLoginManager.DeleteProfielPicture(m_ProfilePicture);
        StopAllCoroutines();
    }
    #endregion
}
