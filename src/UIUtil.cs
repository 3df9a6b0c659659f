using UnityEngine;

/// <summary>
/// UI helpers: layers and panel depths over a hierarchy, and a score that counts up on screen.
/// </summary>
public static class UIUtil
{
	/// <summary>
	/// A number shown counting from its current value to its target, one unit every few frames.
	/// </summary>
	public class TimedIntScoreUpdate
	{
		private int m_FramesPerStep;
		private int m_StartScore;
		private int m_Current;
		private int m_Target;
		private int m_FrameCount;

		public TimedIntScoreUpdate(int lFramesPerStep, int lStartScore)
		{
			m_FramesPerStep = Mathf.Max(1, lFramesPerStep);
			m_StartScore = lStartScore;
			Reset();
		}

		public bool IsComplete
		{
			get { return m_Current == m_Target; }
		}

		public void Reset()
		{
			m_Current = m_Target = m_StartScore;
			m_FrameCount = 0;
		}

		/// <summary>
		/// Shows this value now; a count in progress starts from here.
		/// </summary>
		public void SetCurrentScore(int lScore)
		{
			m_Current = m_Target = lScore;
		}

		public void IncrementScore(int lAmount)
		{
			m_Target += lAmount;
		}

		public int GetCurrentValue()
		{
			return m_Current;
		}

		public void Update()
		{
			if (IsComplete || ++m_FrameCount < m_FramesPerStep)
				return;
			m_FrameCount = 0;
			m_Current += m_Target > m_Current ? 1 : -1;
		}
	}

	public static void SetLayerRecursive(GameObject lObject, int lLayer)
	{
		Generic.ForceLayer(lObject, lLayer);
	}

	/// <summary>
	/// Sets the depth of the panel and of every panel below it.
	/// </summary>
	public static void SetDepthRecursiveOnPanels(UIPanel lPanel, int lDepth)
	{
		UIPanel[] lPanels = lPanel.GetComponentsInChildren<UIPanel>(true);
		for (int i = 0; i < lPanels.Length; ++i)
		{
			lPanels[i].depth = lDepth;
		}
	}
}
