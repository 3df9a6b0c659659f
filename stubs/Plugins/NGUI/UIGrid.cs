// Stand-in for NGUI's UIGrid: lays its children out in fixed-size cells, in rows or columns.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public delegate void OnReposition();

	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	public OnReposition onReposition;

	/// <summary>
	/// Set to lay the children out on the next Update.
	/// </summary>
	public bool repositionNow = false;

	protected void Start()
	{
		Reposition();
	}

	protected void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	/// <summary>
	/// The children taking part in the layout, in hierarchy order.
	/// </summary>
	public List<Transform> GetChildList()
	{
		List<Transform> lList = new List<Transform>();
		Transform lTransform = transform;
		for (int i = 0; i < lTransform.childCount; ++i)
		{
			Transform lChild = lTransform.GetChild(i);
			if (!hideInactive || lChild.gameObject.activeSelf)
			{
				lList.Add(lChild);
			}
		}
		return lList;
	}

	public Transform GetChild(int index)
	{
		List<Transform> lList = GetChildList();
		return index < lList.Count ? lList[index] : null;
	}

	/// <summary>
	/// Places child i in cell (i % maxPerLine, i / maxPerLine), going right and down (or down and right when Vertical).
	/// </summary>
	public void Reposition()
	{
		List<Transform> lList = GetChildList();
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
		if (onReposition != null)
		{
			onReposition();
		}
	}
}
