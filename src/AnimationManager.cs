using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a character's legacy Animation clips by name: at once, cross-faded, or queued to start
/// when the clip playing has finished, and answers what is playing.
/// </summary>
public class AnimationManager : MonoBehaviour
{
	public enum ePLayType
	{
		Play,			//Start at once, stopping the others.
		CrossFade,		//Fade in over the others.
		Queue,			//Start when the others have finished.
		CrossFadeQueue,	//Fade in as the others finish.
	}

	/// <summary>
	/// A clip with its "_In" and "_Out" parts, played together as one move.
	/// </summary>
	public class AnimationGrouping
	{
		private AnimationState[] m_States;

		public AnimationGrouping(Animation lAnimation, string lName)
		{
			m_States = new AnimationState[] { lAnimation[lName], lAnimation[lName + "_In"], lAnimation[lName + "_Out"] };
		}

		public void SetAnimGroupSpeed(float lSpeed)
		{
			for (int i = 0; i < m_States.Length; ++i)
			{
				if (m_States[i] != null)
					m_States[i].speed = lSpeed;
			}
		}
	}

	public Animation m_Animation;

	private string m_Current = string.Empty;
	private Queue<KeyValuePair<string, bool>> m_Queued = new Queue<KeyValuePair<string, bool>>();	//Clip, cross-fade.

	/// <summary>
	/// The clip last started.
	/// </summary>
	public string CurrentAnimation
	{
		get { return m_Current; }
	}

	/// <summary>
	/// Takes the Animation to drive: the given one, else the first found under this object.
	/// </summary>
	public void PreLoadAnimation(Animation lAnimation = null)
	{
		m_Animation = lAnimation != null ? lAnimation : GetComponentInChildren<Animation>();
	}

	public void PlayAnimation(string lName, bool lQueued = false)
	{
		PlayAnimation(lQueued ? ePLayType.CrossFadeQueue : ePLayType.CrossFade, lName);
	}

	public void PlayAnimationInstant(string lName)
	{
		PlayAnimation(ePLayType.Play, lName);
	}

	public void PlayAnimationQueued(string lName)
	{
		PlayAnimation(ePLayType.Queue, lName);
	}

	public void PlayAnimation(ePLayType lType, string lName)
	{
		if (lType == ePLayType.Queue || lType == ePLayType.CrossFadeQueue)
		{
			m_Queued.Enqueue(new KeyValuePair<string, bool>(lName, lType == ePLayType.CrossFadeQueue));
			return;
		}
		m_Queued.Clear();
		StartClip(lName, lType == ePLayType.CrossFade);
	}

	private void StartClip(string lName, bool lCrossFade)
	{
		if (lCrossFade)
			m_Animation.CrossFade(lName);
		else
			m_Animation.Play(lName);
		m_Current = lName;
	}

	/// <summary>
	/// Starts the next queued clip once the current one has finished.
	/// </summary>
	void Update()
	{
		if (m_Queued.Count == 0 || m_Animation.IsPlaying(m_Current))
			return;
		KeyValuePair<string, bool> lNext = m_Queued.Dequeue();
		StartClip(lNext.Key, lNext.Value);
	}

	public void Stop()
	{
		m_Animation.Stop();
		m_Queued.Clear();
	}

	public AnimationGrouping FindAnimation(string lName)
	{
		return m_Animation[lName] != null ? new AnimationGrouping(m_Animation, lName) : null;
	}

	public AnimationState GetAnimationState(string lName)
	{
		return m_Animation[lName];
	}

	public float GetAnimationLength(string lName)
	{
		return m_Animation[lName].length;
	}

	public float AnimationTime(string lName)
	{
		return m_Animation[lName].time;
	}

	public bool IsPlaying(string lName)
	{
		return m_Animation.IsPlaying(lName);
	}

	public bool IsPlayingAnyAnim()
	{
		return m_Animation.isPlaying;
	}

	/// <summary>
	/// Whether the clip or one of its parts ("_In", "_Out") is playing.
	/// </summary>
	public bool IsPlayingTypeOf(string lName)
	{
		return m_Animation.IsPlaying(lName) || m_Animation.IsPlaying(lName + "_In") || m_Animation.IsPlaying(lName + "_Out");
	}
}
