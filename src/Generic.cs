/*
 * Extension methods on Transform and GameObject that reparent and reset objects, destroy or hide
 * their children, and set a layer down a whole hierarchy.
 */
using UnityEngine;

/// <summary>
/// GameObject and Transform utilities.
/// </summary>
public static class Generic
{
	//Parent the object and place it at the parent's origin.
	public static void ObjectAttach(this Transform lChild, Transform lParent)
	{
		// Assigning parent keeps the world position, so the local reset that follows is what puts
		// the child at the parent's origin with unit scale.
		lChild.parent = lParent;
		ObjectLocalReset(lChild);
	}

	public static void ObjectReset(this Transform lTransform)
	{
		// Position and rotation are set in world space, but scale can only be set locally, so it
		// becomes one relative to the parent.
		lTransform.position = Vector3.zero;
		lTransform.rotation = Quaternion.identity;
		lTransform.localScale = Vector3.one;
	}

	public static void ObjectLocalReset(this Transform lTransform)
	{
		lTransform.localPosition = Vector3.zero;
		lTransform.localRotation = Quaternion.identity;
		lTransform.localScale = Vector3.one;
	}

	public static void DestroyChildren(this GameObject lGameObject)
	{
		DestroyChildren(lGameObject.transform);
	}

	public static void DestroyChildren(this Transform lTransform)
	{
		// Object.Destroy takes effect at the end of the frame, so the children still count in
		// childCount while this loop runs.
		for (int i = lTransform.childCount - 1; i >= 0; i--)
		{
			Object.Destroy(lTransform.GetChild(i).gameObject);
		}
	}

	public static void HideChildren(this Transform lTransform)
	{
		for (int i = 0; i < lTransform.childCount; i++)
		{
			lTransform.GetChild(i).gameObject.SetActive(false);
		}
	}

	//Set the layer on the object and everything below it.
	public static void ForceLayer(this GameObject lGameObject, int lLayer)
	{
		lGameObject.layer = lLayer;
		Transform lTransform = lGameObject.transform;
		for (int i = 0; i < lTransform.childCount; i++)
		{
			// Recursion reaches every descendant, depth first, not just direct children.
			ForceLayer(lTransform.GetChild(i).gameObject, lLayer);
		}
	}
}
