using UnityEngine;

/// <summary>
/// Returns the direct child with the given name, creating an empty one at the parent's origin when
/// there is none.
/// </summary>
public static class Transform_FindOrCreateChildTransform
{
	public static Transform FindOrCreateChildTransform(this Transform lParent, string lName)
	{
		Transform lChild = lParent.FindChild(lName);
		if (lChild == null)
		{
			lChild = new GameObject(lName).transform;
			Generic.ObjectAttach(lChild, lParent);
		}
		return lChild;
	}
}
