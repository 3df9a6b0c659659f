using UnityEngine;

/// <summary>
/// Moves along centre splines across linked track nodes, and follows offset curves.
/// </summary>
public static class TrackSplineWalker
{
	/// <summary>
	/// Walks pDelta (negative walks back) from pDistance along the spline, onto the centre splines of
	/// the nodes before or after where it runs off; stops at the end of the built track.
	/// </summary>
	public static void WalkSpline(TrackRefSpline pSpline, float pDistance, float pDelta, out TrackRefSpline pOutSpline, out float pOutDistance)
	{
		pOutSpline = pSpline;
		pOutDistance = pDistance + pDelta;
		TrackNode node = pSpline.owner.owner.parentNode;

		while (pOutDistance < 0 && node != null && node.parentNode != null)
		{
			node = node.parentNode;
			pOutSpline = node.trackInstance.centreSpline;
			pOutDistance += pOutSpline.Length;
		}
		while (pOutDistance > pOutSpline.Length && node != null && node.GetAnyChildNode() != null)
		{
			pOutDistance -= pOutSpline.Length;
			node = node.GetAnyChildNode();
			pOutSpline = node.trackInstance.centreSpline;
		}
		pOutDistance = Mathf.Clamp(pOutDistance, 0, pOutSpline.Length);
	}

	/// <summary>
	/// The sideways and up offsets of the curves at pDistance, and the rotation turning forwards
	/// (or backwards) along the path they draw. The look-ahead for the direction stays within
	/// pMaxDistance.
	/// </summary>
	public static void GetCurvePosRot(AnimationCurve pCurveX, AnimationCurve pCurveY, float pDistance, float pMaxDistance, bool pForwards, out Vector2 pPosition, out Quaternion pRotation)
	{
		const float kStep = 0.1f;
		pPosition = new Vector2(pCurveX.Evaluate(pDistance), pCurveY.Evaluate(pDistance));

		float next = Mathf.Min(pDistance + kStep, pMaxDistance);
		float previous = next - kStep;
		Vector3 direction = new Vector3(pCurveX.Evaluate(next) - pCurveX.Evaluate(previous), pCurveY.Evaluate(next) - pCurveY.Evaluate(previous), kStep);
		pRotation = Quaternion.LookRotation(pForwards ? direction : -direction);
	}
}
