using System.Collections;
using System.Collections.Generic;
using ResourceMan;
using UnityEngine;

/**
*	@brief	Manages the a series of Diorama Bosses track progression and updates.
*/
[RequireComponent( typeof(TrackBuilderData) )]
public class BossTrackController : MonoBehaviour, ITrackController
{
	/// <summary>
	/// Lets another class choose the next piece; when set, the internal queue is bypassed entirely.
	/// </summary>
	public delegate TrackQueueItem NextTrackPieceHandler( BossTrackController controller );

	//	Builder
	public TrackBuilder				builder				{ get; private set; }
	public NextTrackPieceHandler	NextTrackPieceNeeded;
	/// <summary>
	/// Fixed-size cyclic queue of pending pieces, consumed from the front by GetNextFromQueue.
	/// </summary>
	public CyclicQueue<TrackQueueItem> queue			= new CyclicQueue<TrackQueueItem>( 16 );
	public TrackNode				currentNode			{ get { return builder.current; } }
	public float					objectRange			= 150;
	public float					assetRange			= 100;
	public int						m_TrackNodesAhead   = 3;
	public int						m_TrackNodesBehind  = 3;
	
	[SerializeField]
	private float					m_AssetPoolMultiplier = 2.0f;
	[SerializeField]
	private float					m_ObjectPoolMultiplier = 2.0f;
	
	/// <summary>
	/// Boss tracks resolve assets from both the Core and Boss themes.
	/// </summary>
	public static ResourceMan.Context kBossThemeContext = new ResourceMan.Context(new string[]{"Core", "Boss"});
	
	/// <summary>
	/// Runs track building and then pool warm-up as one coroutine; progress is reported as 0 to 0.5
	/// for the build and 0.5 to 1 for the pools.
	/// </summary>
	public IEnumerator Build(CoinStreamController pCoinStreamController, DecorationLevel pDecorationLevel, YieldTimer pTimer, System.Action<float> pOnProgress = null)
	{
		// Create a track builder
		builder	= new GameObject( name + " Builder" ).AddComponent<TrackBuilder>();
		builder.transform.parent		= transform;
		builder.transform.localPosition	= Vector3.zero;
		builder.data					= GetComponent<TrackBuilderData>();
		builder.Initialise(new MiderelTrackServiceProvider( pCoinStreamController, null ));


		List<IEnumerator> jobs = new List<IEnumerator>();
		
		Context[] themes = new Context[]{kBossThemeContext};
		
		IEnumerator buildJob = builder.BuildAll(
													kBossThemeContext, 
													themes,
													pDecorationLevel, 
													pTimer, 
													delegate(float pProgress){ if (pOnProgress != null) pOnProgress( pProgress * 0.5f ); });
		jobs.Add(buildJob);
		
		IEnumerator updatePoolsForThemesJob = builder.UpdatePoolsForThemes(	themes,
																			true,
																			true,
																			m_AssetPoolMultiplier,
																			m_ObjectPoolMultiplier,
																			pTimer,
																			delegate(float pProgress){ if (pOnProgress != null) pOnProgress( 0.5f + pProgress * 0.5f ); });
		jobs.Add(updatePoolsForThemesJob);

		//Unroll IEnumerators in sequence
		for(int iJob = 0; iJob < jobs.Count; ++iJob)
		{
			// Jobs run strictly in order because the pools are sized for the themes the build has
			// just set up.
			while(jobs[iJob].MoveNext())
			{
				// Steps run back to back within a frame until the timer asks for a yield,
				// spreading the load over frames.
				if (pTimer.ShouldYield())
				{
					yield return jobs[iJob].Current;
					pTimer.ResumedFromYield();
				}
			}
		}
	}




	public void DestroyAll()
	{
		if( builder ) {
			builder.DestroyAll();
			// Immediate destroy, so a following Build can create a fresh builder in the same
			// frame.
			DestroyImmediate( builder.gameObject );
			builder	= null;
		}
	}
	
	public void Reset()
	{
		// The queue is emptied before active tracks are culled so no stale piece is added back
		// afterwards.
		queue.Clear();
		builder.CullActiveTracks();
	}

	public void Update()
	{
		// Streaming only happens during the boss state.
		if( GameController.Instance.state != GameController.State.Boss )
			return;
		
		TrackNode trackNode = null;
		float outNormPos;
		builder.FindClosestNodeFast(FFEndlessRunnerBase<HugoController>.Instance.GetHugoCollisionFront().z, out trackNode, out outNormPos);
		
		// Ready track management with the current track info.
		if( trackNode == null ) {
			return;
		}
		// Track is topped up only when the player moves into another node, not on every frame.
		if( trackNode != builder.current ){
			if( trackNode ) {
				builder.SetCurrentNode( trackNode, m_TrackNodesBehind );
			}
			AddNodesAhead();
		}
	
		float currentTravel = builder.current.GetApproximateTravelInTrack( FFEndlessRunnerBase<HugoController>.Instance.m_HugoTransform.position );
		float lengthInTrack = builder.current.GetApproximateLengthFromTravelInTrack(currentTravel);
		
		// Decorations are updated over assetRange (100) and lane items over objectRange (150),
		// both measured from the player's length in the current node.
		float decorationRange = assetRange;
		float itemRange = objectRange;
		
		builder.current.UpdateNodeTree(	lengthInTrack, 
										itemRange, itemRange, decorationRange, decorationRange,
										TrackLayer.RangeType.Partial, TrackNode.LayerMgrFlags.All );
	}
	
	/// <summary>
	/// Tops up so that m_TrackNodesAhead pieces exist ahead; if FindLayersAhead already meets or
	/// exceeds it, nothing is added.
	/// </summary>
	public void AddNodesAhead()
	{
		// You'll want a loop that keeps adding track until you have at least n number of pieces on the builder and after.
		for(int nodesBuilt = m_TrackNodesAhead - builder.FindLayersAhead(); nodesBuilt > 0; --nodesBuilt)
		{
			TrackQueueItem trackQueueItem;				// Let's set up a temporary node to work with
			if (NextTrackPieceNeeded != null) {
				trackQueueItem = NextTrackPieceNeeded( this );	// Give an optional chance for other classes to mod this part of the logic
			}
			else {
				trackQueueItem = GetNextFromQueue();	// <- this is your code to grab the next track.
			}
			// A null item adds nothing; that pass still counts, so when the queue runs dry fewer
			// pieces are added.
			if( trackQueueItem != null ) {				// We got a track generated, let's add it
				builder.AddTrack( trackQueueItem );				// <- Add the track to build.
			}
		}
	}

	/**
	*	@brief	Grabs the next track in the queue, or null when the queue is empty.
	*/
	public TrackQueueItem GetNextFromQueue()
	{
		if( queue.count > 0 )
			return queue.PopFront();
		else
			return null;
	}
	
	public void AddDeathMetrics( Dictionary< string, string > metrics ) {
		Debug.LogError( "[TrackBuilder] AddDeathMetrics not implemented. Implement me Alex!" );
	}
	public void ResetLaneItems() {
	}
	public TrackNode FindActiveNodeWithTrack( TrackBase pTrackInstance ) {
		return builder.FindActiveNodeWithTrack( pTrackInstance );
	}
	/// <summary>
	/// Requires at least one active track; uses the first output connection of the last one.
	/// </summary>
	public Vector3 GetEndTrackPosition() {
		return builder.activeTracks[ builder.activeTracks.Count - 1 ].trackInstance.outputConnections[ 0 ].transform.position;
	}
}
