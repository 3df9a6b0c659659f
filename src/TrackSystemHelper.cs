using UnityEngine;

/// <summary>
/// Helpers of the track system.
/// </summary>
public static class TrackSystemHelper
{
	/// <summary>
	/// Turns off the track system's gizmo drawing.
	/// </summary>
	public static bool hideTrackGizmos;

	/// <summary>
	/// The path of the mirror-image asset, named with Left and Right swapped. When the name has
	/// neither, the path itself comes out and false is returned.
	/// </summary>
	public static bool TryMirrorAssetPath(string pPath, out string pMirroredPath)
	{
		pMirroredPath = pPath;
		if (string.IsNullOrEmpty(pPath))
		{
			return false;
		}

		int nameStart = pPath.LastIndexOf('/') + 1;
		string name = pPath.Substring(nameStart);
		string mirrored = name.Contains("Left") ? name.Replace("Left", "Right") : name.Replace("Right", "Left");
		if (mirrored == name)
		{
			return false;
		}
		pMirroredPath = pPath.Substring(0, nameStart) + mirrored;
		return true;
	}

	/// <summary>
	/// The ColliderMeta on the collider's object or its nearest parent that has one.
	/// </summary>
	public static bool FindFirstColliderMetaData(Collider pCollider, out ColliderMeta pMeta)
	{
		pMeta = pCollider.GetComponentInParent<ColliderMeta>();
		return pMeta != null;
	}
}
