// Stand-in for the part NGUI's UIGrid and UITable share: the children they lay out, laid out at Start
// and on the Update after repositionNow is set, then onReposition is told.
using System.Collections.Generic;
using UnityEngine;

public abstract class UILayout : MonoBehaviour
{
	public delegate void OnReposition();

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

	public void Reposition()
	{
		Layout(GetChildList());
		if (onReposition != null)
		{
			onReposition();
		}
	}

	protected abstract void Layout(List<Transform> lList);
}
