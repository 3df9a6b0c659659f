using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A reference spline of a track piece: a polyline through control points given in the object's
/// local space. It is baked in local space, so it stays valid when the piece moves; lookups return
/// world positions and rotations.
/// </summary>
public class TrackRefSpline : MonoBehaviour, ICurvyBaked
{
	/// <summary>
	/// A control point. Connection links the spline's end to the start of another spline.
	/// </summary>
	public class Segment
	{
		public TrackRefSpline Spline;
		public int index;
		public SegmentConnection Connection;
	}

	public class SegmentConnection
	{
		public Segment Other;
	}

	[SerializeField] private Vector3[] m_Points = new Vector3[0];

	private List<Segment> m_ControlPoints;
	private float[] m_Distances;

	public TrackAlignment owner { get { return GetComponentInParent<TrackAlignment>(); } }

	public bool IsInitialized { get { return m_Distances != null; } }

	public List<Segment> ControlPoints
	{
		get
		{
			if (!IsInitialized)
			{
				RefreshImmediately();
			}
			return m_ControlPoints;
		}
	}

	public float Length
	{
		get
		{
			if (!IsInitialized)
			{
				RefreshImmediately();
			}
			return m_Distances[m_Distances.Length - 1];
		}
	}

	public void RefreshImmediately()
	{
		m_ControlPoints = new List<Segment>();
		m_Distances = new float[m_Points.Length];
		for (int i = 0; i < m_Points.Length; i++)
		{
			m_ControlPoints.Add(new Segment() { Spline = this, index = i });
			if (i > 0)
			{
				m_Distances[i] = m_Distances[i - 1] + Vector3.Distance(m_Points[i - 1], m_Points[i]);
			}
		}
	}

	public float SegmentToTF(Segment pSegment)
	{
		return Length > 0 ? m_Distances[pSegment.index] / Length : 0;
	}

	public float DistanceToTF(float pDistance)
	{
		return Length > 0 ? Mathf.Clamp01(pDistance / Length) : 0;
	}

	public float TFToDistance(float pTF)
	{
		return Mathf.Clamp01(pTF) * Length;
	}

	public Vector3 Interpolate(float pTF)
	{
		return transform.TransformPoint(LocalPoint(TFToDistance(pTF)));
	}

	public Vector3 InterpolateFast(float pTF)
	{
		return Interpolate(pTF);
	}

	public Vector3 GetTangentFast(float pTF)
	{
		int i = SegmentAt(TFToDistance(pTF));
		return transform.TransformDirection((m_Points[i + 1] - m_Points[i]).normalized);
	}

	public Quaternion GetOrientationFast(float pTF)
	{
		return Quaternion.LookRotation(GetTangentFast(pTF), transform.up);
	}

	/// <summary>
	/// TF of the point on the spline nearest to a world position.
	/// </summary>
	public float GetNearestPointTFCatmulRom(Vector3 pPosition)
	{
		if (!IsInitialized)
		{
			RefreshImmediately();
		}
		Vector3 local = transform.InverseTransformPoint(pPosition);
		float bestDistance = 0;
		float bestSqr = float.MaxValue;
		for (int i = 0; i < m_Points.Length - 1; i++)
		{
			Vector3 segment = m_Points[i + 1] - m_Points[i];
			float along = Mathf.Clamp01(Vector3.Dot(local - m_Points[i], segment) / segment.sqrMagnitude);
			float sqr = (m_Points[i] + segment * along - local).sqrMagnitude;
			if (sqr < bestSqr)
			{
				bestSqr = sqr;
				bestDistance = Mathf.Lerp(m_Distances[i], m_Distances[i + 1], along);
			}
		}
		return DistanceToTF(bestDistance);
	}

	private int SegmentAt(float pDistance)
	{
		if (!IsInitialized)
		{
			RefreshImmediately();
		}
		int i = 0;
		while (i < m_Points.Length - 2 && m_Distances[i + 1] < pDistance)
		{
			i++;
		}
		return i;
	}

	private Vector3 LocalPoint(float pDistance)
	{
		int i = SegmentAt(pDistance);
		float span = m_Distances[i + 1] - m_Distances[i];
		return Vector3.Lerp(m_Points[i], m_Points[i + 1], span > 0 ? (pDistance - m_Distances[i]) / span : 0);
	}
}
