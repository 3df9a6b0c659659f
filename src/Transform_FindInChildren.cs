using UnityEngine;

/// <summary>
/// Depth-first search of the whole hierarchy under a transform for a child with the given name.
/// Returns null when there is none.
/// </summary>
public static class Transform_FindInChildren
{
	public static Transform FindInChildren(this Transform lTransform, string lName)
	{
		for (int i = 0; i < lTransform.childCount; i++)
		{
			Transform lChild = lTransform.GetChild(i);
			if (lChild.name == lName)
				return lChild;

			Transform lFound = FindInChildren(lChild, lName);
			if (lFound != null)
				return lFound;
		}
		return null;
	}
}
