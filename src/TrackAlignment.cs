using UnityEngine;

/// <summary>
/// The reference splines of a track piece (its lanes); owner is the piece they belong to.
/// </summary>
public class TrackAlignment : MonoBehaviour
{
	public TrackBase owner { get { return GetComponentInParent<TrackBase>(); } }

	public TrackRefSpline[] splines { get { return GetComponentsInChildren<TrackRefSpline>(true); } }
}
