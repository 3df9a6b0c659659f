using UnityEngine;

/// <summary>
/// A spline baked for fast lookups. TF is the normalised position along it (0 at the start, 1 at
/// the end); distance is measured along the spline.
/// </summary>
public interface ICurvyBaked
{
	float DistanceToTF(float pDistance);
	float TFToDistance(float pTF);
	Vector3 Interpolate(float pTF);
	Vector3 InterpolateFast(float pTF);
	Quaternion GetOrientationFast(float pTF);
	Vector3 GetTangentFast(float pTF);
	float GetNearestPointTFCatmulRom(Vector3 pPosition);
}
