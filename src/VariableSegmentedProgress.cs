using UnityEngine;

/// <summary>
/// A progress bar split into SegmentCount segments, of which Value are filled.
/// </summary>
public class VariableSegmentedProgress : MonoBehaviour
{
	public UIBasicSprite m_Fill;
	public UILabel m_Label;	//Optional "Value/SegmentCount" text.

	private int m_SegmentCount = 1;
	private int m_Value = 0;

	public int SegmentCount
	{
		set { m_SegmentCount = Mathf.Max(1, value); Refresh(); }
	}

	public int Value
	{
		set { m_Value = value; Refresh(); }
	}

	private void Refresh()
	{
		m_Fill.fillAmount = (float)m_Value / m_SegmentCount;
		if (m_Label != null)
			m_Label.text = string.Format("{0}/{1}", Mathf.Min(m_Value, m_SegmentCount), m_SegmentCount);
	}
}
