// Stand-in for NGUI's UIGrid: lays its children out in fixed-size cells, in rows or columns.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UILayout
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	public Transform GetChild(int index)
	{
		List<Transform> lList = GetChildList();
		return index < lList.Count ? lList[index] : null;
	}

	/// <summary>
	/// Places child i in cell (i % maxPerLine, i / maxPerLine), going right and down (or down and right when Vertical).
	/// </summary>
	protected override void Layout(List<Transform> lList)
	{
		for (int i = 0; i < lList.Count; ++i)
		{
			int lAlong = maxPerLine > 0 ? i % maxPerLine : i;
			int lAcross = maxPerLine > 0 ? i / maxPerLine : 0;
			Vector3 lPosition = lList[i].localPosition;
			if (arrangement == Arrangement.Horizontal)
			{
				lPosition.x = cellWidth * lAlong;
				lPosition.y = -cellHeight * lAcross;
			}
			else
			{
				lPosition.x = cellWidth * lAcross;
				lPosition.y = -cellHeight * lAlong;
			}
			lList[i].localPosition = lPosition;
		}
	}
}
