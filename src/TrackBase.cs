using ResourceMan;
using UnityEngine;

/// <summary>
/// The root of a track piece prefab. The alignment's first spline is the piece's centre line: its
/// length is the piece's length and layer objects are placed along it. The next piece joins at
/// outputConnections[0].
/// </summary>
public class TrackBase : MonoBehaviour
{
	public TrackCategory categories;
	public TrackAlignment alignment;
	public Transform[] outputConnections;

	public TrackNode parentNode { get { return GetComponent<TrackNode>(); } }

	public TrackRefSpline centreSpline { get { return alignment.splines[0]; } }

	public float length { get { return centreSpline.Length; } }

	public ICurvyBaked GetCachedSpline(TrackRefSpline pSpline)
	{
		if (!pSpline.IsInitialized)
		{
			pSpline.RefreshImmediately();
		}
		return pSpline;
	}

	public ClosestSplineResult FindClosestPointOnAlignment(Vector3 pPosition)
	{
		ClosestSplineResult result = new ClosestSplineResult();
		float bestSqr = float.MaxValue;
		TrackRefSpline[] splines = alignment.splines;
		for (int i = 0; i < splines.Length; i++)
		{
			float tf = splines[i].GetNearestPointTFCatmulRom(pPosition);
			float sqr = (splines[i].Interpolate(tf) - pPosition).sqrMagnitude;
			if (sqr < bestSqr)
			{
				bestSqr = sqr;
				result.spline = splines[i];
				result.tf = tf;
			}
		}
		return result;
	}
}
