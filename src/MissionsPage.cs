using UnityEngine;
using System;

/// <summary>
/// Shows the active mission groups and the player's level progress, and plays level-up effects and
/// awards a boss prize when the level reaches the score multiplier cap.
/// </summary>
class MissionsPage : MonoBehaviour
{
	[Header("-= Mission Cards =-")]
	[SerializeField]
	MissionGroupDisplay[]	m_CardGroups;

	[SerializeField]    
	bool					m_AllowSkip;

	[SerializeField][Header("-= Progress Related =-")]
	UILabel					m_LevelLabel;            // Label next to the Hugo icon
	[SerializeField]
	VariableSegmentedProgress	m_SegmentProgress;          // The progress bar
	[SerializeField]
	GameObject				m_DiceSprite;               // Hugo icon
	[SerializeField]
	GameObject				m_StarSprite;				// Hugo icon2
	[SerializeField]
	ParticleSystem			m_LevelUpParticles;      // Particle display when the character has levelled up

	[SerializeField][Header("-= Audio =-")]
	AudioClip				m_LevelUpAudio;				// Level up sound
	[SerializeField]
	AudioClip				m_PointIncreaseAudio;		// Point increase sound
	[SerializeField]
	AudioSource				m_Audio;                    // Audio Source to play the above on

	TweenScale				m_LevelTween;           // The tween to show the user has levelled up
	TweenColor				m_LevelColourTween;     // The tween to use to flash the background

	/// <summary>
	/// -1 means no level has been seen yet, so the first refresh never counts as a level up.
	/// </summary>
	private int				m_PrevKnownLevel	= -1;       // Previously known level
	/// <summary>
	/// -1 means no score has been seen yet, so the first refresh plays no point sound.
	/// </summary>
	private int				m_PrevKnownPoints	= -1;      // Previously known score

	protected virtual void OnEnable()
	{
        MissionGroup[]      lActiveMissions     = MissionManager.Instance.GetActiveMissions();
        // Walks the active groups, not the cards, so there must be at least as many card groups as
        // active mission groups or this throws.
        for (int xGroup = 0; xGroup < lActiveMissions.Length; ++xGroup)
        {
            m_CardGroups[xGroup].Init( lActiveMissions[xGroup].Missions, m_AllowSkip, true );
        }

		// Find our tweens
		m_LevelTween		= m_LevelLabel.GetComponent<TweenScale>();
		m_LevelColourTween	= m_LevelLabel.GetComponent<TweenColor>();

		// Change the onMissionComplete delegate to our function
		MissionManager.Instance.OnMissionComplete -= OnMissionComplete;
		MissionManager.Instance.OnMissionComplete += OnMissionComplete;

		// Update the display of the level and progress
		RefreshLevel( true );
	}

	void OnDisable()
	{
		MissionManager.Instance.OnMissionComplete -= OnMissionComplete;

		if( m_LevelUpParticles != null )
		{
			m_LevelUpParticles.Stop();
			m_LevelUpParticles.gameObject.SetActive( false );
		}
	}

	/// <summary>
	/// Only the group whose top card is the completed mission is updated; if no group matches,
	/// nothing changes.
	/// </summary>
	void OnMissionComplete( Mission lCompletedMission, Mission lNewQueuedMission )
	{
		for( int xGroup = 0; xGroup < m_CardGroups.Length; ++xGroup )
		{
			if( lCompletedMission == m_CardGroups[ xGroup ].GetTopMission() )
			{
				m_CardGroups[ xGroup ].PopTop();
				m_CardGroups[ xGroup ].PushNew( lNewQueuedMission );
				break;
			}
		}
	}

	/// <summary>
	/// Refreshes the display of level and progress, will also trigger effects when the user levels up
	/// </summary>
	/// <param name="lNoPrizeInitialization">If set to <c>true</c> this is being used to initialize all the values when opening a dialog, no effects or prizes will be shown to the user.</param>
	public void RefreshLevel( bool lNoPrizeInitialization = false )
	{
		// Below the cap the label shows the next multiplier, so level 2 shows "x3"; at the cap the
		// dice icon replaces the text.
		if( MissionManager.Instance.CurrentLevel < HugoController.Instance.m_maxScoreMultiplier )
		{
			m_DiceSprite.SetActive( false );
			if( m_StarSprite != null )
			{
				m_StarSprite.SetActive( true );
			}
			m_LevelLabel.gameObject.SetActive( true );
			m_LevelLabel.text = "x" + ( MissionManager.Instance.CurrentLevel + 1 ).ToString();
		}
		else
		{
			if( m_StarSprite != null )
			{
				m_StarSprite.SetActive( false );
			}
			m_DiceSprite.SetActive( true );
			m_LevelLabel.text = string.Empty;
		}

		if( !lNoPrizeInitialization )
		{
			if( m_PrevKnownPoints != -1 && MissionManager.Instance.CurrentScore > m_PrevKnownPoints )
			{
				if( m_Audio != null )
				{
					m_Audio.clip = m_PointIncreaseAudio;
					m_Audio.Play();
				}
			}

			// A score lower than the last one known is also treated as a level up, as points
			// restart after levelling.
			if( ( MissionManager.Instance.CurrentLevel > m_PrevKnownLevel && m_PrevKnownLevel != -1 )
				|| m_PrevKnownPoints > MissionManager.Instance.CurrentScore )
			{
				if( m_Audio != null )
				{
					m_Audio.clip = m_LevelUpAudio;
					m_Audio.Play();
				}

				if( m_LevelColourTween != null )
				{
					m_LevelColourTween.ResetToBeginning();
					m_LevelColourTween.PlayForward();
				}

				if( m_LevelTween != null )
				{
					m_LevelTween.ResetToBeginning();
					m_LevelTween.PlayForward();
				}

				if( m_LevelUpParticles != null )
				{
					m_LevelUpParticles.gameObject.SetActive( true );
					m_LevelUpParticles.Play();
				}

				// The boss prize goes to the rewards page if the goals menu is open, to the end
				// screen if that is open, and otherwise straight into the collected boxes.
				if( MissionManager.Instance.CurrentLevel >= HugoController.Instance.m_maxScoreMultiplier )
				{
					MysteryBox.PrizeInstance lPrize = MysteryBox.MysteryBoxManager.Instance.RandomPrize( MysteryBox.EMysteryBoxType.Tier1, MysteryBox.EMysteryBoxStyle.Boss );
					if( GoalsMenu.Instance.IsScreenActive )
					{
						MysteryBoxRewardsPage.Instance.AddPendingMysteryBoxPrize( lPrize );
						MysteryBoxRewardsPage.Instance.ShowMenu();
					}
					else if( GoalsEndScreen.Instance.IsScreenActive )
					{
						GoalsEndScreen.Instance.AddMissionPrize( lPrize );
					}
					else
					{
						HugoController.Instance.AddMysteryBoxCollected( lPrize );
					}
				}
			}
		}

		// Stored after the checks so the next refresh compares against this call's values.
		m_PrevKnownPoints	= MissionManager.Instance.CurrentScore;
		m_PrevKnownLevel	= MissionManager.Instance.CurrentLevel;

		m_SegmentProgress.SegmentCount	= MissionManager.Instance.PointsForCurrentLevel;
		m_SegmentProgress.Value			= MissionManager.Instance.CurrentScore;
	}

	public void PopMissionFromGroup( Mission lMission )
	{
		for( int xGroup = 0; xGroup < m_CardGroups.Length; ++xGroup )
		{
			if( m_CardGroups[ xGroup ].GetTopMission() == lMission )
			{
				m_CardGroups[ xGroup ].PopTop();
				return;
			}
		}

		Debug.LogError( "Unable to pop mission from group, mission did not appear as top mission on any group." );
	}
}
