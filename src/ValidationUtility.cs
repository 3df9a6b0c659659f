using UnityEngine;

/// <summary>
/// Checks on data set up in the scene. A failed check throws a ValidationException.
/// </summary>
public static class ValidationUtility
{
	public interface IValidatable
	{
	}

	//Every mesh filter and skinned mesh under the object must have a mesh.
	public static void CheckMissingMeshes(GameObject lGameObject)
	{
		MeshFilter[] lFilters = lGameObject.GetComponentsInChildren<MeshFilter>(true);
		for (int i = 0; i < lFilters.Length; i++)
		{
			if (lFilters[i].sharedMesh == null)
				throw new ValidationException("Missing mesh on " + lFilters[i].name, lGameObject);
		}

		SkinnedMeshRenderer[] lSkinned = lGameObject.GetComponentsInChildren<SkinnedMeshRenderer>(true);
		for (int i = 0; i < lSkinned.Length; i++)
		{
			if (lSkinned[i].sharedMesh == null)
				throw new ValidationException("Missing mesh on " + lSkinned[i].name, lGameObject);
		}
	}
}
