namespace ResourceMan
{
	/// <summary>
	/// A point on a track's alignment: the spline and the TF on it.
	/// </summary>
	public class ClosestSplineResult
	{
		public TrackRefSpline spline;
		public float tf;
	}
}
