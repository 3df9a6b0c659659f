/*
 * Tracks a position along a chain of connected spline lanes as a TF parameter on the current lane.
 * Setting lane caches that lane's baked spline from its owning track. AdvancePosition and
 * UpdateClosestPosition move the parameter and cross onto the lane connected at the last control
 * point, which GetConnectedLane finds when needed. GetPosition, GetTangent and GetOrientation
 * sample the cached spline at the parameter.
 */
using UnityEngine;

public class TrackLane 
{
	public float lanePosition;
	public float laneStartingPosition;

	public TrackRefSpline		nextLane;
	/// <summary>
	/// TF on nextLane where the connection lands, taken from SegmentToTF.
	/// </summary>
	public float 				nextLaneStartingPosition;

	private TrackRefSpline		_lane;
	public TrackRefSpline lane
	{ 
		get{ return _lane;} 
		set
		{
			// Only a change of spline refreshes _laneBaked, so assigning the same lane again costs
			// nothing.
			if( _lane != value )
			{
				_lane = value;
				if( _lane != null )
				{
					_laneBaked = _lane.owner.owner.GetCachedSpline(_lane) as ICurvyBaked;
				} else {
					_laneBaked = null;
				}
			}
		}
	}

	private ICurvyBaked 		_laneBaked;
	public ICurvyBaked laneBaked {  get{ return _laneBaked;} }

	/// <summary>
	/// Works in distance: adds distance to the current spot and, if that passes the lane length,
	/// subtracts what was left on this lane and recurses onto the connected lane, or clamps to the
	/// end without one. E.g. length 10, at 8, advancing 5 carries 3 onto the next lane from its
	/// starting TF.
	/// </summary>
	public void AdvancePosition( float distance )
	{
		float laneDist = laneBaked.TFToDistance(lanePosition);

		if( laneDist + distance > lane.Length )
		{
			// we are over
			if( nextLane == null )
			{
				GetConnectedLane();
			}

			if( nextLane != null )
			{
				// can carry over
				// how much was left...
				distance -= ( lane.Length - laneDist );

				// change lane
				lane = nextLane;
				lanePosition = nextLaneStartingPosition;
				nextLane = null;
				AdvancePosition( distance );
			} else {
				// cant carry over, just set to end lane position
				lanePosition = 1;
			}
		} else {
			laneDist += distance;
			// convert back to t
			lanePosition = laneBaked.DistanceToTF(laneDist);
		}
	}

	public void UpdateClosestPosition( Vector3 position )
	{
		if( lane != null && lane.IsInitialized )
		{
			// The connection is looked up again when none is cached or the cached one is the
			// current lane.
			if( nextLane == null || nextLane == lane )
			{
				GetConnectedLane();
			}

			lanePosition = FindClosestLanePosition( position );

			// A result above 1 from FindClosestLanePosition means the nearest point is on
			// nextLane.
			if( lanePosition > 1.0f )
			{
				// we are over onto the next lane
				lane = nextLane;
				// E.g. 1.3 becomes 0.3 plus the connection's starting TF on the new lane.
				lanePosition --;
				lanePosition += nextLaneStartingPosition;
				GetConnectedLane();
			}
		}
	}

	public Vector3 GetPosition(float lookAhead = 0 )
	{
		if( !lane.IsInitialized )
		{
			lane.RefreshImmediately();
		}
		// lookAhead is a distance, turned into TF by dividing by the lane length.
		float t = lanePosition + (lookAhead / lane.Length);

		if( t > 1f )
		{
			if( nextLane == null )
			{
				GetConnectedLane();
			}

			if( nextLane != null )
			{
				// can carry over
				t --;

				// scale t
				t = (t * lane.Length) / nextLane.Length;

				return (nextLane.owner.owner.GetCachedSpline( nextLane ) as ICurvyBaked).Interpolate( t + nextLaneStartingPosition );
			} else {
				t = 1f;
			}
		}

		return laneBaked.Interpolate( t );
	}

	public Vector3 GetTangent()
	{
		if( lane != null )
		{
			return laneBaked.GetTangentFast( lanePosition );
		}

		return Vector3.zero;
	}

	public Quaternion GetOrientation()
	{
		if( lane != null )
		{
			return laneBaked.GetOrientationFast( lanePosition );
		}

		return Quaternion.identity;
	}

	public TrackBase GetTrack()
	{
		return lane.owner.owner;
	}

	public TrackNode GetTrackNode()
	{
		return lane.owner.owner.parentNode;
	}

	/// <summary>
	/// Reads the connection on the lane's last control point; nextLane stays unchanged when there
	/// is none.
	/// </summary>
	private void GetConnectedLane()
	{
		if( lane.ControlPoints != null && lane.ControlPoints.Count > 0 )
		{
			var seg = lane.ControlPoints[ lane.ControlPoints.Count - 1 ];

			// checkfrom this segment, if there are any connections.
			var connect = seg.Connection;
			if( connect != null )
			{
				// there is a connection, get the other side.
				var otherSeg = connect.Other;

				// find the spline the connection is from
				nextLane = otherSeg.Spline as TrackRefSpline;

				nextLaneStartingPosition = nextLane.SegmentToTF( otherSeg );
			}
		}
	}

	/// <summary>
	/// Returns the nearest TF on the current lane unless the point could lie on the next lane. When
	/// the connection starts at TF 0 or less, or the result reached 1, it also checks the next lane
	/// and returns 1 plus that TF if it is closer.
	/// </summary>
	private float FindClosestLanePosition( Vector3 position )
	{
		float result = this.laneBaked.GetNearestPointTFCatmulRom(position); 

		if ( null == nextLane )
			return result;

		if ( nextLaneStartingPosition > 0 && result < 1 )
			return result;

		if ( !nextLane.IsInitialized ) 
		{
			// force initialization
			nextLane.RefreshImmediately ();
		}
		ICurvyBaked nextLaneBaked = this.nextLane.owner.owner.GetCachedSpline (this.nextLane) as ICurvyBaked;
		float nextLaneResult = nextLaneBaked.GetNearestPointTFCatmulRom (position);

		Vector3 pos1 = this.laneBaked.InterpolateFast (result);
		Vector3 pos2 = this.nextLane.InterpolateFast (nextLaneResult);

		// Squared distances are enough to compare which point is closer.
		float dist1 = (pos1 - position).sqrMagnitude;
		float dist2 = (pos2 - position).sqrMagnitude;

		if ( dist1 < dist2 )
		{
			return result;
		}

		return 1f + nextLaneResult;
	}
}
