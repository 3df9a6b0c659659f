/*
 * Runs the end-of-run screen that plays out the missions completed in the last run, one card at a
 * time. ShowMenu loads the completed list and fills the card display, ShowMenu_InvokeNextFrame
 * plays the intro tween, and IntroComplete starts processing. Processing is a callback chain: each
 * card tweens its point balls, then an optional gem, and the card is popped; the slide-out event
 * starts the next card. The State field gates every callback, so once _ProcessingComplete sets
 * Complete, pending tween and slide callbacks do nothing. Next lets the player skip each stage and
 * hands queued mystery-box prizes on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using MysteryBox;

public class GoalsEndScreen : EndFlowPage<GoalsEndScreen>
{
	private enum State
	{
		Intro,
		ProcessMissions,
		Complete,
	}

	/// <summary>
	/// Moves only forward (Intro, ProcessMissions, Complete) until ShowMenu resets it to Intro.
	/// </summary>
	private State m_State = State.Intro;
	[SerializeField] private MissionsPage m_MissionPage;
	[SerializeField] private TweenPosition m_ActiveMissionsTween;
	[SerializeField] private TweenPosition m_CompletedTween;
	[SerializeField] private MissionGroupDisplay m_CompletedDisplay;
	[SerializeField] private GemsContainer m_GemContainer;
	[SerializeField] private AudioSource m_GemAudio;
	[SerializeField] private GameObject m_GemEffect;
	List<Mission> m_CompletedMissions = null;
	int m_PrevLevel = 0;
	/// <summary>
	/// Set just before a card is popped, so that only the slide that follows a pop continues the
	/// chain.
	/// </summary>
	bool m_ExpectingCardSlideEvent = false;
	/// <summary>
	/// Counts balls and the gem tweened for the front mission; ProcessNext resets it to 0. For a
	/// 3-point mission with a gem it goes 1, 2, 3 for the balls and 4 for the gem.
	/// </summary>
	int m_PointCounter = 0;
	MissionCard m_PointTweeningCard = null;
	private VariableSegmentedProgress m_SegmentProgress;

	private List<PrizeInstance> m_PendingPrizes = new List<PrizeInstance>();

	protected override string m_ScreenName
	{
		get { return "GoalsEndFlowInner"; }
	}

	public override void ShowMenu()
	{
		base.ShowMenu();

		m_PrevLevel = MissionManager.Instance.CurrentLevel;

		m_SegmentProgress = GetComponentInChildren<VariableSegmentedProgress>();

		if (m_ActiveMissionsTween != null)
		{
			m_ActiveMissionsTween.gameObject.SetActive(false);
		}

		if (m_CompletedTween != null)
		{
			m_CompletedTween.gameObject.SetActive(false);
		}

		// The Mission objects get their names changed below, e.g. index 2 gets the suffix "_2".
		m_CompletedMissions = MissionManager.Instance.GetCompletedLastRun();
		if (m_CompletedMissions != null
		    && m_CompletedMissions.Count > 0)
		{
			for (int i = 0; i < m_CompletedMissions.Count; ++i)
			{
				Mission mission = m_CompletedMissions[i];
				mission.m_Name = mission.m_Name + "_" + i;
			}
			// At most 8 cards are shown at once, even if more missions were completed.
			int visible = Mathf.Min(m_CompletedMissions.Count, 8);
			m_CompletedDisplay.SetVisibleLimit(visible);
			m_CompletedDisplay.gameObject.SetActive(true);
			// Removing before adding keeps the handler subscribed only once when the screen is
			// shown again.
			m_CompletedDisplay.OnCardSlideComplete -= _CardSlideComplete;
			m_CompletedDisplay.OnCardSlideComplete += _CardSlideComplete;
			m_CompletedDisplay.Init(m_CompletedMissions.ToArray(), false, true);
		}

		m_ExpectingCardSlideEvent = false;
		m_State = State.Intro;
	}

	public override void ShowMenu_InvokeNextFrame()
	{
		base.ShowMenu_InvokeNextFrame();
		if (m_CompletedMissions != null
			&& m_CompletedMissions.Count > 0)
		{
			if (m_ActiveMissionsTween != null)
			{
				m_ActiveMissionsTween.enabled = false;
				m_ActiveMissionsTween.ResetToBeginning();
			}

			if (m_CompletedTween != null)
			{
				m_CompletedTween.enabled = true;
				m_CompletedTween.ResetToBeginning();
				m_CompletedTween.PlayForward();
				m_CompletedTween.gameObject.SetActive(true);
			}
		}
		else
		{
			// With nothing to play, this goes straight to Complete and shows the active missions.
			_ProcessingComplete();
		}
	}

	public override void HideMenu()
	{
		base.HideMenu();
		if (m_CompletedDisplay != null)
		{
			m_CompletedDisplay.transform.DestroyChildren();
		}
		m_CompletedMissions = null;
		m_PointTweeningCard = null;
	}

	public override bool NeedToShow()
	{
		List<Mission> completedThisRun = MissionManager.Instance.GetCompletedLastRun();
		// Unlike ShowMenu, this does not check for a null list.
		return completedThisRun.Count > 0;
	}

	public void IntroComplete()
	{
		if (m_CompletedTween != null)
		{
			m_CompletedTween.enabled = false;
			// Snaps the tween to its end position, so a skip during the intro leaves the panel in
			// place.
			m_CompletedTween.transform.localPosition = m_CompletedTween.to;
		}
		StartCoroutine(_StartProcessing());
	}

	IEnumerator _StartProcessing()
	{
		// The Intro check means only the first call starts processing; repeated skips just yield.
		if (m_State == State.Intro)
		{
			m_State = State.ProcessMissions;
			yield return new WaitForSeconds(0.25f);
			ProcessNext();
		}
		else
		{
			yield return null;
		}
	}

	public void ProcessNext()
	{
		m_PointCounter = 0;
		if (m_CompletedMissions != null
			&& m_CompletedMissions.Count > 0)
		{
			// The front card matches m_CompletedMissions[0], since both are removed together when
			// a card is popped.
			m_PointTweeningCard = m_CompletedDisplay.TopCard;
			if (m_PointTweeningCard == null)
			{
				DebugLog("ERROR Completed mission exist but we have no cards on display.");
				_ProcessingComplete();
				return;
			}

			_AnimatePoint();
		}
		else
		{
			_ProcessingComplete();
		}
	}

	private void _AnimatePoint()
	{
		DebugLog("_AnimatePoint");

		if (m_State == State.Complete)
		{
			return;
		}

		GameObject ballGo = m_PointTweeningCard.GetPointBall();
		if (ballGo == null)
		{
			// If the card has no ball, nothing is tweened and no callback arrives, so the chain
			// stops here.
			Debug.Log("Has ball? " + (ballGo != null) + "  counter = " + m_PointCounter + "    MisisonPoints = " + m_PointTweeningCard.MissionData.GetPoints());
		}
		else
		{
			MissionPointBall ball = ballGo.GetComponent<MissionPointBall>();
			ball.TweenPoint(new EventDelegate(_PointAnimationComplete));

			m_PointCounter++;
		}
	}

	private void _AnimateGem(GameObject lGem)
	{
		if (m_GemContainer != null)
		{
			if (m_State == State.Complete)
			{
				return;
			}

			m_PointCounter++;
			GameObject gemGraphic = lGem;
			MissionPointBall gemMPB = gemGraphic.GetComponent<MissionPointBall>();
			gemMPB.TweenPoint(new EventDelegate(_PointAnimationComplete));
		}
		else
		{
			m_PointCounter++;
			_PointAnimationComplete();
		}
	}

	private void _PointAnimationComplete()
	{
		DebugLog("_PointAnimationComplete");

		if (m_State == State.Complete)
		{
			return;
		}

		// Every ball adds one to the mission score. The gem step, where the counter is points + 1,
		// adds none.
		if (m_PointCounter != m_CompletedMissions[0].GetPoints() + 1)
		{
			MissionManager.Instance.IncreaseMissionScore(1);
		}
		m_MissionPage.RefreshLevel(false);

		if (m_PointCounter >= m_CompletedMissions[0].GetPoints())
		{
			DebugLog("We're done with points.");
			GameObject gemGO = null;
			// Counter at points + 1 means the gem has just landed: the bonus is awarded and the
			// effect is turned off and on to restart it.
			if (m_PointCounter == m_CompletedMissions[0].GetPoints() + 1)
			{
				MissionManager.Instance.AwardBonus(m_CompletedMissions[0]);
				m_GemAudio.Play();
				if (m_GemEffect != null)
				{
					m_GemEffect.SetActive(false);
					m_GemEffect.SetActive(true);
				}
			}
			else if (m_PointCounter == m_CompletedMissions[0].GetPoints())
			{
				// Counter at exactly points means the balls are done. If the card has a gem, it is
				// tweened next and this method runs again at points + 1.
				gemGO = m_PointTweeningCard.GetGem();
			}

			if (gemGO != null)
			{
				_AnimateGem(gemGO);
			}
			else
			{
				DebugLog("Popping mission.");
				m_CompletedDisplay.OnCardSlideComplete -= _CardSlideComplete;
				m_CompletedDisplay.OnCardSlideComplete += _CardSlideComplete;
				m_ExpectingCardSlideEvent = true;
				m_CompletedDisplay.PopTop();
				m_CompletedMissions.RemoveAt(0);

				if (MissionManager.Instance.CurrentLevel > m_PrevLevel)
				{
					m_PrevLevel = MissionManager.Instance.CurrentLevel;
				}

				// The last card gets no slide callback here, so ProcessNext runs directly and,
				// with an empty list, reaches _ProcessingComplete.
				if (m_CompletedMissions.Count == 0)
				{
					DebugLog("We're done with missions to!");
					ProcessNext();
				}
			}
		}
		else
		{
			_AnimatePoint();
		}
	}


	private void _CardSlideComplete()
	{
		DebugLog("_CardSlideComplete");
		if (m_State == State.Complete || !m_ExpectingCardSlideEvent)
		{
			return;
		}
		m_ExpectingCardSlideEvent = false;
		ProcessNext();
	}

	private void _ProcessingComplete()
	{
		if (m_State == State.Complete)
		{
			return;
		}

		if (m_CompletedMissions != null
		    && m_CompletedMissions.Count > 0)
		{
			for (int i = 0; i < m_CompletedMissions.Count; ++i)
			{
				if (m_CompletedMissions[i] == null)
				{
					continue;
				}
				MissionManager.Instance.PostGameComplete(m_CompletedMissions[i]);
				Mission mission = m_CompletedMissions[i];
				MissionManager.Instance.AwardBonus(mission);
				// Adds only the points not yet animated. For a 5-point mission with 2 balls done,
				// this adds 3. The counter is then zeroed, so each later mission adds its full
				// points.
				MissionManager.Instance.IncreaseMissionScore(m_CompletedMissions[i].GetPoints() - m_PointCounter);
				m_PointCounter = 0;
				m_MissionPage.RefreshLevel(false);
			}

			m_CompletedDisplay.transform.DestroyChildren();

			m_MissionPage.RefreshLevel(false);	// Final update, to make sure we're accurate before transition
			m_CompletedMissions.Clear();
		}
		
		if (m_CompletedTween != null)
		{
			m_CompletedTween.gameObject.SetActive(false);
		}

		if (m_ActiveMissionsTween != null)
		{
			m_ActiveMissionsTween.gameObject.SetActive(true);
			m_ActiveMissionsTween.PlayForward();
		}
		// Set last, so every pending tween or slide callback returns early from now on.
		m_State = State.Complete;
	}

	public override void Next()
	{
		DebugLog("Next called (skip screen clicked) current state = " + m_State);
		// Each press moves one stage: an Intro press runs the intro, a ProcessMissions press
		// finishes all missions at once, and a Complete press leaves the screen.
		switch (m_State)
		{
			case State.Intro:
			{
				IntroComplete();
				break;
			}
			case State.ProcessMissions:
			{
				_ProcessingComplete();
				break;
			}
			case State.Complete:
			{
				DebugLog("Clearing up remaining missions.");
				MissionManager.Instance.ClearSessionList();
				MissionManager.Instance.ResetSessionProgress();
				DebugLog("Calling base next.");
				base.Next();
				// Prizes go to the rewards page only if it is not already in the screen stack;
				// otherwise they stay queued here.
				if (m_PendingPrizes.Count > 0
					&& !UIScreen.IsScreenInStack(UISingletonScreen<MysteryBoxRewardsPage>.Instance))
				{
					DebugLog("Mysterybox required, inserting into flow.");
					for (int i = 0; i < m_PendingPrizes.Count; ++i)
					{
						UISingletonScreen<MysteryBoxRewardsPage>.Instance.AddPendingMysteryBoxPrize(m_PendingPrizes[i]);
					}
					m_PendingPrizes.Clear();
					UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
				}
				break;
			}
		}
	}

	public void AddMissionPrize(PrizeInstance lPrize)
	{
		m_PendingPrizes.Add(lPrize);
	}

	/// <summary>
	/// Discards its message, so only the Debug.Log call in _AnimatePoint writes output.
	/// </summary>
	public static void DebugLog(string lMessage)
	{
	}
}
