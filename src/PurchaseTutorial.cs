using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The first-purchase tutorial: a fixed list of steps, each pointing at a button on a panel. A step
/// shows the blackout over the screen with a clone of its button on top, so only that button can be
/// pressed. The step reached is kept in the user settings; once past the last step the tutorial is
/// complete.
/// </summary>
public class PurchaseTutorial : UISingletonScreen<PurchaseTutorial>
{
	[System.Serializable]
	public class TutorialStep
	{
		public UIPanel panel;			//The panel the step happens on.
		public GameObject target;		//The button the player must press; cloned above the blackout.
		public List<EventDelegate> onStepStart = new List<EventDelegate>();	//Run when the step before it is done.
	}

	public const string kStepSetting = "PurchaseTutorialStep";

	public List<TutorialStep> m_Steps = new List<TutorialStep>();
	public GameObject blackoutPrefab;

	/// <summary>
	/// The clone of the current step's button, while the step is shown.
	/// </summary>
	[System.NonSerialized] public GameObject clone;

	protected override string m_ScreenName
	{
		get { return "PurchaseTutorial"; }
	}

	private int CurrentStepIndex
	{
		get
		{
			int lStep;
			SingletonMonoBehaviour<User>.Instance.GetSetting(kStepSetting, out lStep);
			return lStep;
		}
	}

	public TutorialStep GetCurrentStep()
	{
		return IsTutorialComplete() ? null : m_Steps[CurrentStepIndex];
	}

	public bool IsTutorialComplete()
	{
		return CurrentStepIndex >= m_Steps.Count;
	}

	/// <summary>
	/// Active from the first step shown until the last is done.
	/// </summary>
	public bool IsTutorialActive()
	{
		return !IsTutorialComplete() && (CurrentStepIndex > 0 || clone != null);
	}

	/// <summary>
	/// Shows the current step: the blackout, and the step's button cloned on top of it at the same place.
	/// </summary>
	public void SetupTutorialUI()
	{
		TutorialStep lStep = GetCurrentStep();
		if (lStep == null)
			return;

		if (clone != null)
			Destroy(clone);
		clone = NGUITools.AddChild(gameObject, lStep.target);
		clone.transform.position = lStep.target.transform.position;
		blackoutPrefab.SetActive(true);
	}

	/// <summary>
	/// Moves past the current step, hides its UI and starts the next step.
	/// </summary>
	public void NextStep()
	{
		if (IsTutorialComplete())
			return;

		if (clone != null)
		{
			Destroy(clone);
			clone = null;
		}
		blackoutPrefab.SetActive(false);
		SingletonMonoBehaviour<User>.Instance.IncrementSetting(kStepSetting, 1);
		if (!IsTutorialComplete())
			EventDelegate.Execute(GetCurrentStep().onStepStart);
	}
}
