// Stand-in for NGUI's UITable: lays its children out in a table whose rows and columns fit the children's widgets.
using System.Collections.Generic;
using UnityEngine;

public class UITable : UILayout
{
	public enum Direction
	{
		Down,
		Up,
	}

	/// <summary>
	/// Children per row; 0 puts them all in one row.
	/// </summary>
	public int columns = 0;
	public Direction direction = Direction.Down;
	public Vector2 padding = Vector2.zero;

	/// <summary>
	/// Each column is as wide as its widest child and each row as tall as its tallest, plus padding on every side.
	/// </summary>
	protected override void Layout(List<Transform> lList)
	{
		int lColumns = columns > 0 ? columns : Mathf.Max(1, lList.Count);
		int lRows = lList.Count > 0 ? (lList.Count + lColumns - 1) / lColumns : 0;
		Bounds[] lBounds = new Bounds[lList.Count];
		float[] lWidths = new float[lColumns];
		float[] lHeights = new float[lRows];

		for (int i = 0; i < lList.Count; ++i)
		{
			lBounds[i] = NGUIMath.CalculateRelativeWidgetBounds(lList[i], lList[i]);
			Vector3 lScale = lList[i].localScale;
			lBounds[i] = new Bounds(Vector3.Scale(lBounds[i].center, lScale), Vector3.Scale(lBounds[i].size, lScale));
			lWidths[i % lColumns] = Mathf.Max(lWidths[i % lColumns], lBounds[i].size.x);
			lHeights[i / lColumns] = Mathf.Max(lHeights[i / lColumns], lBounds[i].size.y);
		}

		float lY = 0f;
		for (int lRow = 0; lRow < lRows; ++lRow)
		{
			float lX = 0f;
			for (int lColumn = 0; lColumn < lColumns; ++lColumn)
			{
				int i = lRow * lColumns + lColumn;
				if (i >= lList.Count)
				{
					break;
				}
				Vector3 lPosition = lList[i].localPosition;
				lPosition.x = lX + padding.x - lBounds[i].min.x;
				if (direction == Direction.Down)
				{
					lPosition.y = -lY - padding.y - lBounds[i].max.y;
				}
				else
				{
					lPosition.y = lY + padding.y - lBounds[i].min.y;
				}
				lList[i].localPosition = lPosition;
				lX += lWidths[lColumn] + padding.x * 2f;
			}
			lY += lHeights[lRow] + padding.y * 2f;
		}
	}
}
