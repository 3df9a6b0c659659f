using UnityEngine;

/// <summary>
/// The root of a track layer prefab (lane items, base meshes or decorations). Each child is one
/// configuration, a set of track objects laid out for one kind of track piece.
/// </summary>
public class TrackLayer : MonoBehaviour
{
	public enum RangeType
	{
		Partial,	// a node counts as in range when any part of it is
	}

	public LayerCategory categoryFlags;
	public DecorationLevel decorationLevel;

	public Transform GetConfiguration(int pIndex)
	{
		return transform.GetChild(pIndex);
	}
}
