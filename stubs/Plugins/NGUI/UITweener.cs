// Stand-in for NGUI's UITweener: the base of the tweens. While enabled it moves its factor from 0 to 1
// (or back) over duration seconds after delay, samples the subclass at that factor, and on reaching the
// end disables itself and runs onFinished with UITweener.current set.
using System.Collections.Generic;
using AnimationOrTween;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	/// <summary>
	/// The tween whose onFinished delegates are running; null otherwise.
	/// </summary>
	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mStarted = false;
	float mStartTime = 0f;
	float mSign = 1f;
	float mFactor = 0f;

	protected void Update()
	{
		float lDelta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		float lTime = ignoreTimeScale ? Time.unscaledTime : Time.time;

		if (!mStarted)
		{
			mStarted = true;
			mStartTime = lTime + delay;
		}
		if (lTime < mStartTime)
		{
			return;
		}

		mFactor += duration > 0f ? mSign * lDelta / duration : mSign;

		if (style == Style.Loop)
		{
			if (mFactor > 1f)
			{
				mFactor -= Mathf.Floor(mFactor);
			}
			else if (mFactor < 0f)
			{
				mFactor -= Mathf.Floor(mFactor);
			}
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mSign = -mSign;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mSign = -mSign;
			}
		}

		if (style == Style.Once && (duration <= 0f || (mSign > 0f && mFactor >= 1f) || (mSign < 0f && mFactor <= 0f)))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);
			enabled = false;

			UITweener lBefore = current;
			current = this;
			try
			{
				EventDelegate.Execute(onFinished);
			}
			finally
			{
				current = lBefore;
			}
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	public void AddOnFinished(EventDelegate.Callback del)
	{
		AddOnFinished(new EventDelegate(del));
	}

	/// <summary>
	/// Adds the delegate unless an equal one is already there.
	/// </summary>
	public void AddOnFinished(EventDelegate del)
	{
		if (!onFinished.Contains(del))
		{
			onFinished.Add(del);
		}
	}

	public void RemoveOnFinished(EventDelegate del)
	{
		onFinished.Remove(del);
	}

	/// <summary>
	/// Applies the tween at factor (0 = from, 1 = to), eased by method.
	/// </summary>
	public void Sample(float factor, bool isFinished)
	{
		float lValue = Mathf.Clamp01(factor);
		switch (method)
		{
		case Method.EaseIn:
			lValue = lValue * lValue;
			break;
		case Method.EaseOut:
			lValue = 1f - (1f - lValue) * (1f - lValue);
			break;
		case Method.EaseInOut:
			lValue = lValue * lValue * (3f - 2f * lValue);
			break;
		}
		OnUpdate(lValue, isFinished);
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void PlayReverse()
	{
		Play(false);
	}

	public void Play(bool forward)
	{
		mSign = forward ? 1f : -1f;
		enabled = true;
	}

	/// <summary>
	/// Goes back to the start of the current direction (from when playing forward, to when reversed) and restarts the delay.
	/// </summary>
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mSign < 0f ? 1f : 0f;
		Sample(mFactor, false);
	}

	public virtual void SetStartToCurrentValue()
	{
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}
