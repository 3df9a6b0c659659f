/*
 * Drives an endless runner track. It owns a TrackBuilder holding the active track nodes, a cyclic
 * queue of TrackQueueItems waiting to be built, and a stack of states updated each frame. Create
 * makes the component and sets its data, and Awake prepares the random source, state stack, queue
 * constructor and queue. Build then creates the coin stream controller, service provider, speed
 * curve, builder and states, so members that touch builder, serviceProvider or the states need
 * Build to have run first. Each Update adds a theme-scaled difficulty distance and updates the
 * states, and the distance helpers walk parent and child node chains from the runner to convert
 * between raw lengths, difficulty distances and track positions.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using ResourceMan;


public class EndlessTrackController : MonoBehaviour, ITrackController { 

	
	// - - - - - Static Methods and Consts - - - - -

	
	public static EndlessTrackController Create(EndlessTrackControllerData data)
	{
		// AddComponent runs Awake at once on the new active object, before _data is assigned, so
		// Awake must not read _data.
		EndlessTrackController endlessTrackController = new GameObject("EndlessTrackController").AddComponent<EndlessTrackController>();
		endlessTrackController._data = data;
		return endlessTrackController;
	}


	// - - - - - private Methods and Consts - - - - -


	private const int kMaxScratchSize = 512; // Must be AT LEAST double the actual maximum number of track items we can theoretically queue in a single request.
	/// <summary>
	/// InitialiseQueue builds trackQueue with this capacity, and EnqueueTestTracks stops adding
	/// once count reaches it.
	/// </summary>
	private const int kMaxQueueSize = 128; // Must be AT LEAST 8 larger than the maximum nodes we'd like to show ahead


	// - - - - - Public Members - - - - -

	// References

	public EndlessState endlessState { get; private set; }
	public ThemeSelectState themeSelectState { get; private set; }
	public ThemeLoadState themeLoadState { get; private set; }
	public BossExitState bossExitState { get; private set; }

	public MiderelTrackServiceProvider serviceProvider { get; private set; }


	/// <summary>
	/// Accumulated in UpdateHugoDistance from the runner's velocity delta times the current node's
	/// theme scale. The Delta property holds only the last frame's increment, which is zero when
	/// the runner is not running.
	/// </summary>
	public float HugoDifficultyDistance { get { return _hugoDistanceDifficulty; } }
	public float HugoDifficultyDistanceDelta { get { return _hugoDistanceDifficultyDelta; } }


	public EndlessTrackControllerData data { get { return _data; } }
	public TrackBuilderData builderData { get { return data.builderData; } } 
	public EndlessThemePackage themePackage
	{
		get { return _themePackage; }
		private set { _themePackage = value; }
	}

	public int trackQueueCount { get { return trackQueue.count; }  }

	public TrackQueueItem GetTrackQueueItem(int pIndex)
	{
		return trackQueue[pIndex];
	}

	public TrackNode currentNode { get { return builder.current; } }
	public TrackBuilder builder 
	{ 
		get { return _builder; }
		private set { _builder = value; }
	}

	/// <summary>
	/// Created lazily if the property is read while _rand is still null, so callers get a generator
	/// even before Awake has run.
	/// </summary>
	public System.Random rand 
	{
		get
		{
			if (_rand == null)
				_rand = new System.Random();
			
			return _rand;
		}
	}

	[SerializeField] public AnimationCurve distanceSpeedCurve;

	[SerializeField] private EndlessTrackControllerData _data;
	[SerializeField] [Header("- Debug Internal -")] private EndlessStateStack stateStack;
	[SerializeField] private EndlessThemePackage _themePackage;
	[EnumFlags(typeof(TrackNode.LayerMgrFlags))] [SerializeField] public TrackNode.LayerMgrFlags layersEnabled = TrackNode.LayerMgrFlags.All;


	[SerializeField] public CyclicQueue<TrackQueueItem> trackQueue;
	public QueueConstructor queueConstructor;


	[SerializeField] private TrackBuilder _builder;
	private System.Random _rand;
	/// <summary>
	/// Sums the unscaled velocity deltas so debug builds can compare it with the runner's own
	/// DistanceUnscaled.
	/// </summary>
	private float _hugoDistanceSanity;	// Used for debug validation
	private float _hugoDistanceDifficulty;
	private float _hugoDistanceDifficultyDelta;
	/// <summary>
	/// Largest gap above 10 seen between the sanity sum and the runner's distance.
	/// </summary>
	private float _sanityHugoDistanceDifferenceMax;

	
	private void Awake ()
	{	
		// Seeded from the seconds field of the current time, which is a value from 0 to 59.
		_rand = new System.Random(System.DateTime.Now.Second);
		stateStack = new EndlessStateStack();

		// The queue constructor gets its scratch size here, once per component, and is reused by
		// every enqueue call.
		queueConstructor = new QueueConstructor(kMaxScratchSize);
		InitialiseQueue();
	}
	
	
	private void OnEnable()
	{
		// debugMiniOverview is static, so enabling any controller hides the mini overview for all
		// of them.
		debugMiniOverview.show = false;	
	}
	
	
	private void OnDisable ()
	{
		
	}


	// - - - - - Debug - - - - - 
	private static DebugWin debugProps = new DebugWin();
	private static DebugMiniOverview debugMiniOverview = new DebugMiniOverview();

	private int funcId_EndlessOverview = -1; 
	private int funcId_LogAssetLoadTimes = -1;
	
	private class DebugWin
	{
		public Rect window;
		public bool expanded;
		public bool showQueue;
		public bool show;
	}
	
	private class DebugMiniOverview
	{
		public Rect window;
		public bool show = true;
	}
	
	
	private void ToggleDebugWindow()
	{
		DebugWin d = debugProps;
		d.show = !d.show;
	}
	
	
	/// <summary>
	/// Dispatches by window id: 0 draws the full overview, 1 draws the mini overview, and any other
	/// id draws nothing.
	/// </summary>
	private void DrawWindow(int pWindowId)
	{
		switch(pWindowId)
		{
		case 0 : DrawOverview();
			break;
		
		case 1: DrawMiniOverview();
			break;
		}
	}
	
	
	private void DrawOverview()
	{
		GUILayout.Label("Zone: " + endlessState.zoneDimIdx);
		GUILayout.Label("Distance: "+FFEndlessRunnerBase<HugoController>.Instance.Distance.ToString("f1"));
		GUILayout.Label("DistanceUnscaled: "+FFEndlessRunnerBase<HugoController>.Instance.DistanceUnscaled.ToString("f1"));
		GUILayout.Label("DifficultyDistance: "+HugoDifficultyDistance.ToString("f1"));
		GUILayout.Label("Base Speed: " + FFEndlessRunnerBase<HugoController>.Instance.TargetVelocity.ToString("f1") );
		GUILayout.Label("Modified Speed: " + FFEndlessRunnerBase<HugoController>.Instance.CurrentVelocity.ToString("f1"));
		
		if (currentNode != null)
		{
			// A non-zero error means the node's stored speed and the runner's target velocity
			// disagree.
			float errorCheck = currentNode.speed - FFEndlessRunnerBase<HugoController>.Instance.TargetVelocity;
			GUILayout.Label(string.Format("Current Node Speed: {0} Error:{1}", currentNode.speed.ToString("f1"), errorCheck.ToString("f1")) );
		}
		
		GUILayout.Space(5);
		GUILayout.BeginVertical("Box");
		GUILayout.Label("Distance In Theme: "+ SingletonMonoBehaviour<GameController>.Instance.stats.distanceInTheme.ToString("f1"));
		if (GUILayout.Button("Reset Distance to VegasNight"))
			endlessState.ResetDistanceInTheme();
		
		GUILayout.EndVertical();
		
		// nodeNow becomes the current node's parent and nodePrev that node's parent, so the three
		// boxes show current, previous and the one before it.
		TrackNode nodeNow = null;
		TrackNode nodePrev = null;
		GUILayout.BeginVertical("Box");
		if(currentNode)
		{
			GUILayout.Label("Current Node:");
			GUILayout.Label("Theme: " + currentNode.themeContext);
			GUILayoutDrawNodeDifficultyInfo(currentNode, debugProps.expanded);
			nodeNow = currentNode.parentNode;
			
		}
		else
		{
			GUILayout.Label("(None)");
		}
		GUILayout.EndVertical();
		
		GUILayout.BeginVertical("Box");
		if(nodeNow)
		{
			GUILayout.Label("Previous Node:");
			GUILayoutDrawNodeDifficultyInfo(nodeNow, debugProps.expanded);
			nodePrev = nodeNow.parentNode;
		}
		else
		{
			GUILayout.Label("None");
		}
		GUILayout.EndVertical();
		
		GUILayout.BeginVertical("Box");
		if(nodePrev)
		{
			GUILayout.Label("PrevPrev Node:");
			GUILayoutDrawNodeDifficultyInfo(nodePrev, debugProps.expanded);
		}
		else
		{
			GUILayout.Label("None");
		}
		GUILayout.EndVertical();
		
		
		// Lists the nodes ahead by following each first child, numbered from 0, and then continues
		// the numbering into the queue until the number passes 5. For example, with four nodes
		// ahead (0 to 3), queue items 4 and 5 are shown and the loop breaks at 6.
		if (debugProps.showQueue)
		{
			GUILayout.Label("Ahead:");
			
			int j = 0;
			TrackNode node = currentNode.childNodes[0];
			while(node != null)
			{
				TrackNodeLayerMgr mgrNode = node.GetLayerMgr(TrackNode.LayerMgrId.LaneItem);
				string laneName=String.Empty;
				if (mgrNode.layerMeta!=null) // base track = no meta file
				{
					laneName = ResMan.PrettyAssetName (mgrNode.layerMeta.layerPath);
				}
				GUILayout.Label("" +(j++) +" "+  laneName);
				
				node = node.childNodes[0];
			}
			
			
			for(int i=0; i<trackQueue.count; i++)
			{
				if (j > 5)
					break;
				
				GUILayout.Label("" +(j++) +" "+  ResMan.PrettyAssetName (trackQueue[i].laneitem));
			}
		}
		
		if (GUILayout.Button("Toggle Queue"))
		{
			debugProps.showQueue = !debugProps.showQueue;
			// Shrinking the height lets the layout window resize to its new contents instead of
			// keeping its old size.
			debugProps.window.height = 1;
		}
		
		if (GUILayout.Button("Toggle Expanded"))
		{
			debugProps.expanded = !debugProps.expanded;
			debugProps.window.height = 1;
		}
		
		GUILayout.Space(4);
		if (GUILayout.Button("Close"))
		{
			debugProps.show = false;
		}
		
		
		GUI.DragWindow();
	}


	
	private void DrawMiniOverview()
	{
		int indexOfCurrentNode = -1;
		// Linear search for builder.current among the active tracks. The index stays -1 if it is
		// absent, and then neither line is drawn.
		for (int i=0; i<builder.activeTracks.Count; i++)
		{
			if (builder.activeTracks[i] == builder.current)
			{
				indexOfCurrentNode = i;
			}
		}
		
		if (indexOfCurrentNode!=-1)
		{
			GUILayout.Label("Now: "+ GetBriefTrackInfo(builder.activeTracks[indexOfCurrentNode]), GUILayout.MinWidth(300));
			
			if (indexOfCurrentNode>0)
			{
				// A previous entry exists only when the current node is not the first active
				// track.
				GUILayout.Label("Prev: "+ GetBriefTrackInfo(builder.activeTracks[indexOfCurrentNode-1]) );
			}
		}

		// The top state of the stack adds its own lines below the node summary.
		if (currentState != null)
			currentState.DrawMiniOverview();

		GUI.DragWindow();
	}

	
	
	
	
	/// <summary>
	/// Always shows the speed and, when the lane layer has a cache, its categories. Expanded mode
	/// adds the track prefab and theme and lists all three layers, while the compact mode lists
	/// only the lane item layer.
	/// </summary>
	private void GUILayoutDrawNodeDifficultyInfo(TrackNode node, bool expanded)
	{
		GUILayout.Label("Track Speed: "+ node.speed.ToString("f1") +" " );
		TrackNodeLayerMgr lane = node.GetLayerMgr(TrackNode.LayerMgrId.LaneItem);
		
		if(lane.layerTrackCache != null)
		{
			GUILayout.Label("Categories: " + lane.layerTrackCache.sourceLayer.categoryFlags);
		}
		
		if (expanded)
		{
			GUILayout.Label("Track:      " + ResMan.PrettyAssetName(node.parentPool.trackPrefabInfo.trackPrefabPath));
			GUILayout.Label("Theme:      " + node.themeContext);
		}
		if (expanded)
		{
			// Pre-decrement from 3 visits layer ids 2, 1 and 0 in that order.
			int i = 3;
			while(--i>=0)
			{
				TrackNodeLayerMgr mgr = node.GetLayerMgr((TrackNode.LayerMgrId)i);
				if (mgr.layerTrackCache != null)
				{
					GUILayout.Label(  PrettyLayerAndConfig(mgr) );
				}
				else
				{
					GUILayout.Label("None");
				}
			}
		}
		else
		{
			if (lane.layerTrackCache != null)
			{
				GUILayout.Label( PrettyLayerAndConfig(lane) );
			}
			else
			{
				GUILayout.Label("None");
			}
		}
	}
	
	
	/// <summary>
	/// Returns the first layer, checking ids 2, 1, 0, that has both a track cache and meta. It
	/// returns "None" for a null node or when no layer qualifies.
	/// </summary>
	private string GetBriefTrackInfo(TrackNode pNode)
	{
		if(pNode != null)
		{
			int i = 3;
			while(--i>=0)
			{
				TrackNodeLayerMgr mgr = pNode.GetLayerMgr((TrackNode.LayerMgrId)i);
				if (mgr.layerTrackCache != null && mgr.layerMeta!=null)
				{
					return PrettyLayerAndConfig(mgr);
				}
			}
		}
		
		return "None";
	}
	
	
	private string PrettyLayerAndConfig(TrackNodeLayerMgr pLayerMgr)
	{
		// Produces "source layer name - configuration name", reading the configuration at the
		// layer's config index from its prefab.
		return( string.Format("{0} - {1}", ResMan.PrettyAssetName(pLayerMgr.layerTrackCache.sourceLayerPath), pLayerMgr.layerMeta.layerPrefab.GetConfiguration(pLayerMgr.layerConfigIdx).name ));
	}
	

	// - - - - - Initialisation - - - - - 

	private void InitialiseQueue()
	{
		// Replaces the queue with a new empty one, so any queued items are dropped rather than
		// cleared in place.
		trackQueue = new CyclicQueue<TrackQueueItem>(kMaxQueueSize);
	}

	/// <summary>
	/// Sets up everything the per-frame and distance code depends on, then forwards the builder's
	/// build coroutine one step per yield.
	/// </summary>
	public IEnumerator Build(EndlessThemePackage pThemePackage, DecorationLevel pDecorationLevel, YieldTimer pTimer, Action<float> pOnProgress = null)
	{

		// The coin stream controller is parented under this object and handed to the service
		// provider that the builder is initialised with.
		CoinStreamController coinStreamController = Instantiate(data.coinStreamPrefab.gameObject).GetComponent<CoinStreamController>();
		coinStreamController.transform.parent = transform;

		serviceProvider = new MiderelTrackServiceProvider(coinStreamController, this);

		themePackage = pThemePackage;

		distanceSpeedCurve = data.timeSpeedCurve.CreateSpeedDistanceCurve(100);

		// The builder's range values and data must be set before Initialise, which receives the
		// service provider created above.
		builder = new GameObject(name + " Builder").AddComponent<TrackBuilder>();
		builder.transform.parent = transform;
		builder.transform.localPosition = Vector3.zero;
		builder.transform.localRotation = Quaternion.identity;
		builder.assetRangeAhead = data.assetRangeAhead;
		builder.assetRangeBehind = data.assetRangeBehind;
		builder.objectRangeAhead = data.objectRangeAhead;
		builder.objectRangeBehind = data.objectRangeBehind;

		builder.data = builderData;
		builder.Initialise(serviceProvider);

		// States are created only after the builder exists, because they are initialised with this
		// controller.
		CreateStates();


		// Begin build
		IEnumerator buildCoroutine = builder.BuildAll(pThemePackage.coreThemeContext, pThemePackage.GetUniqueContextUsage(), pDecorationLevel, pTimer, pOnProgress);

		// Every inner step is yielded outward, and the timer is told after each resume.
		while (buildCoroutine.MoveNext())
		{
			yield return buildCoroutine.Current;
			pTimer.ResumedFromYield ();
		}
	}

	public IEnumerator UpdatePoolsForTheme(int pThemeId, bool pUnloadUnusedAssets, YieldTimer pTimer, Action<float> pOnProgress = null)
	{
		// The transition context comes first, followed by the contexts the chosen theme adds.
		List<Context> themeContexts = new List<Context>();
		
		themeContexts.Add( themePackage.transitionThemeContext );
		themePackage.themes[pThemeId].AddThemeContextUsage(ref themeContexts);
		
		IEnumerator updateCoroutine = builder.UpdatePoolsForThemes(themeContexts, pUnloadUnusedAssets, false, data.assetPoolMultiplier, data.objectPoolMultiplier, pTimer, pOnProgress);
		
		// Unlike Build, inner steps keep running within one frame until the timer says to yield,
		// so several steps can finish before control returns.
		while (updateCoroutine.MoveNext())
		{
			if (pTimer.ShouldYield())
			{
				yield return updateCoroutine.Current;
				pTimer.ResumedFromYield ();
			}
		}
	}

	public void CullAllActiveTracks()
	{
		builder.CullActiveTracks(); 
	}

	/// <summary>
	/// The builder object is destroyed immediately and the reference nulled, so Build must run
	/// again before builder-based members are used.
	/// </summary>
	public void DestroyAll()
	{
		if (builder)
		{
			builder.DestroyAll();
			DestroyImmediate(builder.gameObject);

			builder = null;
		}

		DestroyQueue();
	}

	public void DestroyQueue()
	{
		InitialiseQueue();
	}


	/// <summary>
	/// Needs serviceProvider from Build. Coins are returned and active tracks culled first, and the
	/// stack is cleared before its states are destroyed and recreated. The queue and the runner
	/// distances then start from empty and zero.
	/// </summary>
	public void Reset()
	{
		MoonBug.Log("[Endless] Reset");

		serviceProvider.coinStreamController.ReturnAllCoinStreams();

		CullAllActiveTracks();
		
		stateStack.ClearStates();

		// Destroy is deferred to the end of the frame, while CreateStates makes new objects at
		// once, so old and new state objects briefly coexist.
		DestroyStates();
		CreateStates();
		
		InitialiseQueue();

		ResetHugoDistance();
	}

	
	public void DestroyLaneItems(float pRangeAhead, float pRangeBehind, float pOffsetFromHugo, TrackNodeLayerMgr.DestroyType pDestroyType, TrackLayer.RangeType pRangeType)
	{
		// The fraction of the current node the runner's collision front has covered is turned into
		// a length. Adding pOffsetFromHugo gives the offset passed on, and only the lane item
		// layer is affected.
		float travelInTrack = builder.current.GetApproximateTravelInTrack(FFEndlessRunnerBase<HugoController>.Instance.GetHugoCollisionFront());
		float rangeOffset = builder.current.GetApproximateLengthFromTravelInTrack(travelInTrack) + pOffsetFromHugo;
		builder.current.DestroyViewsInRangeFromTreeRoot(rangeOffset, pRangeAhead, pRangeBehind, pRangeType, TrackNode.LayerMgrFlags.LaneItem, pDestroyType);
	}

	public void ResetLaneItems()
	{
		// Returns the lane item view objects of every active node, leaving the other layers alone.
		for (int activeTrackIdx = 0; activeTrackIdx < builder.activeTracks.Count; activeTrackIdx++)
		{
			TrackNode node = builder.activeTracks[activeTrackIdx];
			TrackNodeLayerMgr laneMgr = node.GetLayerMgr(TrackNode.LayerMgrId.LaneItem);
			laneMgr.ReturnAllViewObjects();
		}
	}

	public TrackNode GetNextTrackNode()
	{
		if (currentNode != null)
		{
			// Get the Path A (always on) node as PathSplitter currently unused
			return currentNode.childNodes[0];
		}
		return null;
	}

	
	/// <summary>
	/// Starts from the runner's raw distance for RawDistance, or from the difficulty distance for
	/// any other type. It adds what remains of the active tracks ahead and the length of every
	/// queued item. For example, raw 1000 with 250 left ahead and 400 queued gives 1650.
	/// </summary>
	public float FindDistanceAtEndOfQueue(eDistanceType pDistanceType)
	{
		float distance;
		if (pDistanceType == eDistanceType.RawDistance)
			distance = FFEndlessRunnerBase<HugoController>.Instance.DistanceUnscaled;
		else
			distance = HugoDifficultyDistance;

		if (builder.current != null)
		{
			distance += FindLengthFromHugoToEndOfActiveTracks(pDistanceType);
		}
		distance += FindLengthInQueue(pDistanceType);

		return distance;
	}
	
	
	/// <summary>
	/// Sums each queued item's approximate length for the given distance type, and gives 0 for an
	/// empty queue.
	/// </summary>
	public float FindLengthInQueue(eDistanceType pDistanceType)
	{
		float length = 0.0f;
		
		for (int trackIndex = 0; trackIndex < trackQueue.count; trackIndex++)
		{
			length += trackQueue[trackIndex].GetApproxLength(pDistanceType);
		}
		return length;
	}
	
	
	public float FindLengthInActiveTracks(eDistanceType pDistanceType)
	{
		float length = 0.0f;
		
		for (int trackIndex = 0; trackIndex < builder.activeTracks.Count; trackIndex++)
		{
			length += builder.activeTracks[trackIndex].GetApproxLength(pDistanceType);
		}
		return length;
	}
	
	
	/// <summary>
	/// The covered fraction of the current node plus the length of every ancestor. For example,
	/// 0.25 of a 40-long node with parents of 30 and 50 gives 10 + 80 = 90.
	/// </summary>
	public float FindLengthFromHugoToStartOfActiveTracks(eDistanceType pDistanceType)
	{
		float travelInTrack = builder.current.GetApproximateTravelInTrack(FFEndlessRunnerBase<HugoController>.Instance.GetHugoCollisionFront());
		
		float length = builder.current.GetApproxLength() * travelInTrack;
		
		TrackNode parentTrack = builder.current.parentNode;
		while (parentTrack != null)
		{
			length += parentTrack.GetApproxLength(pDistanceType);
			parentTrack = parentTrack.parentNode;
		}

		return length;
	}
	
	
	/// <summary>
	/// The uncovered fraction of the current node plus every descendant reached by GetAnyChildNode.
	/// For example, 0.25 covered of a 40-long node with one child of 20 gives 30 + 20 = 50.
	/// </summary>
	public float FindLengthFromHugoToEndOfActiveTracks(eDistanceType pDistanceType)
	{
		float travelInTrack = builder.current.GetApproximateTravelInTrack(FFEndlessRunnerBase<HugoController>.Instance.GetHugoCollisionFront());

		float length = builder.current.GetApproxLength(pDistanceType) * (1.0f - travelInTrack);

		TrackNode childTrack = builder.current.GetAnyChildNode();
		while (childTrack != null)
		{
			length += childTrack.GetApproxLength(pDistanceType);
			childTrack = childTrack.GetAnyChildNode();
		}

		return length;
	}
	
	
	/// <summary>
	/// Finds the node and fraction of travel where absolute raw length pLength falls, measured from
	/// the runner. Returns false with a null node when the chain of children (ahead) or parents
	/// (behind) ends first.
	/// </summary>
	public bool FindDistanceInTrack(float pLength, eDistanceType pDistanceType, out TrackNode pTrackNode, out float pTravelInTrack)
	{
		float travelInTrack = builder.current.GetApproximateTravelInTrack(FFEndlessRunnerBase<HugoController>.Instance.GetHugoCollisionFront());

		// Positive when pLength lies ahead of the runner, zero or negative when at or behind it.
		float distance = pLength - FFEndlessRunnerBase<HugoController>.Instance.DistanceUnscaled ;
		TrackNode track = builder.current;
		
		if (distance > 0.0f)
		{
			// Only the uncovered part of the current node counts first, and later nodes count in
			// full.
			float lengthInTrack = (1.0f-travelInTrack) * track.GetApproxLength(pDistanceType);

			while(true)
			{
				if (distance <= lengthInTrack)
				{
					pTrackNode = track;
					// For example, a 40-long node at travel 0.25 leaves 30. A target 20 ahead
					// fits, giving 1 - (30 - 20) / 40 = 0.75, which is the same as 0.25 + 20/40.
					pTravelInTrack = 1.0f - (lengthInTrack - distance)/track.GetApproxLength(pDistanceType);
					return true;
				}
			
				distance -= lengthInTrack;
				
				track = track.GetAnyChildNode();
				if (track != null)
				{
					lengthInTrack = track.GetApproxLength(pDistanceType);
				}
				else
				{
					// We didn't locate the length from our current position
					pTrackNode = null;
					pTravelInTrack = 0.0f;
					return false;
				}
			}
		}
		else
		{
			// For lengths behind the runner, distance is zero or negative and grows toward zero as
			// node lengths are added, walking back through the parents.
			float lengthInTrack = travelInTrack * track.GetApproxLength(pDistanceType);
			
			while(true)
			{
				if (-distance <= lengthInTrack)
				{
					pTrackNode = track;
					// For example, travel 0.5 of a 40-long node gives 20 behind. A target 5 behind
					// (distance -5) gives (20 - 5) / 40 = 0.375.
					pTravelInTrack = (lengthInTrack + distance)/track.GetApproxLength(pDistanceType);
					return true;
				}
				
				distance += lengthInTrack;
				
				track = track.parentNode;
				if (track != null)
				{
					lengthInTrack = track.GetApproxLength(pDistanceType);
				}
				else
				{
					// We didn't locate the length from our current position
					pTrackNode = null;
					pTravelInTrack = 0.0f;
					return false;
				}
			}
		}
	}
	
	
	private void ValidateAssetsExistInThemes()
	{
		// Ensure each of the assets appears in at least one context
		builder.themedLayerMatrices.RunValidation();
	}


	/// <summary>
	/// The state at the top of the stack, which is the one the mini overview asks to draw.
	/// </summary>
	public EndlessStateBase currentState  { get { return stateStack.Peek (); } }

	public bool IsStateActive(EndlessStateBase pState)
	{
		return stateStack.Contains (pState);
	}


	/// <summary>
	/// Keeps every state made by CreateState so DestroyStates can destroy their objects.
	/// </summary>
	private List<EndlessStateBase> allStates = new List<EndlessStateBase>();

	/// <summary>
	/// Each state is created and then initialised with this controller and the shared stack. The
	/// theme select and boss exit states also receive bend limits taken from the endless state
	/// data.
	/// </summary>
	private void CreateStates()
	{
		endlessState = CreateState<EndlessState>();
		endlessState.Initialise(this, stateStack, data.endlessStateData);
		themeSelectState = CreateState<ThemeSelectState>();
		themeSelectState.Initialise(this, stateStack, data.themeTransitionStateData, data.endlessStateData.maxTrackBendXZ, data.endlessStateData.maxTrackBendYZ);
		bossExitState = CreateState<BossExitState>();
		bossExitState.Initialise(this, stateStack, data.bossExitStateData, data.endlessStateData.maxTrackBendYZ);
		themeLoadState = CreateState<ThemeLoadState>();
		themeLoadState.Initialise(this, stateStack, data.themeLoadStateData);
	}

	private T CreateState<T>() where T : EndlessStateBase
	{
		// Finds or creates the "States" child each call, so every state object ends up under one
		// parent.
		Transform structure = Transform_FindOrCreateChildTransform.FindOrCreateChildTransform(transform, "States");		
		T state = new GameObject(typeof(T).Name).AddComponent<T>();
		state.transform.parent = structure;
		allStates.Add(state);
		return state;
	}

	private void DestroyStates()
	{
		for(int i=0; i<allStates.Count; i++)
		{
			Destroy(allStates[i].gameObject);
		}
		allStates.Clear();

		endlessState = null;
		themeSelectState = null;
		bossExitState = null;
		themeLoadState = null;
	}

	/// <summary>
	/// Does nothing until the builder has active tracks and the runner exists. Distance is updated
	/// before the states, so the states see this frame's values.
	/// </summary>
	private void Update()
	{
		if (builder == null || builder.activeTracks.Count == 0)
		{
			return;
		}
		
		if(FFEndlessRunnerBase<HugoController>.Instance == null)
		{
			return;
		}
		
		UpdateHugoDistance();

		stateStack.UpdateStates ();
	}

	public float EvaluateSpeedAtDistance(float pDistance)
	{
		return distanceSpeedCurve.Evaluate(pDistance);
	}

	/// <summary>
	/// The same curve used for queued items, read at the runner's current difficulty distance.
	/// </summary>
	public float GetHugoTargetVelocity()
	{
		return distanceSpeedCurve.Evaluate(HugoDifficultyDistance);
	}
	
	
	/// <summary>
	/// Starts from the runner's raw and difficulty distances and walks children (target ahead) or
	/// parents (target at or behind) node by node. It returns false if the chain ends first,
	/// leaving pDificultyDistance at the partial sum.
	/// </summary>
	public bool ConvertRawDistanceToDifficultyDistance(float pRawDistance, out float pDificultyDistance)
	{
		float rawDistanceAtCurNodeEnd = FFEndlessRunnerBase<HugoController>.Instance.DistanceUnscaled;
		pDificultyDistance = _hugoDistanceDifficulty;
		
		TrackNode curNode = builder.current;
		float travelInTrack = curNode.GetApproximateTravelInTrack(FFEndlessRunnerBase<HugoController>.Instance.GetHugoCollisionFront());
		
		if (pRawDistance > rawDistanceAtCurNodeEnd)
		{
			// We're in the future
			rawDistanceAtCurNodeEnd -= curNode.GetApproxLength() * travelInTrack;
			pDificultyDistance -= curNode.GetApproxLengthDifficultyScaled() * travelInTrack;
			
			while(curNode != null)
			{
				if (rawDistanceAtCurNodeEnd+curNode.GetApproxLength() > pRawDistance )
				{
					float distInTrackToConvert = pRawDistance - rawDistanceAtCurNodeEnd;
					rawDistanceAtCurNodeEnd += distInTrackToConvert;
					// For example, the runner is at raw 1000 and difficulty 800, halfway along a
					// 40-long node with scaled length 80, so the start is at 980 and 760. A target
					// of 1010 falls 30 in, giving 760 + 30 * 2 = 820.
					pDificultyDistance += distInTrackToConvert * curNode.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale();
					return true;
				}
				
				rawDistanceAtCurNodeEnd += curNode.GetApproxLength();
				pDificultyDistance += curNode.GetApproxLengthDifficultyScaled();
				
				curNode = curNode.GetAnyChildNode();
			}
		}
		else
		{	// We're in the past !
			// Moves both values forward to the end of the current node before walking back through
			// the parents.
			rawDistanceAtCurNodeEnd += curNode.GetApproxLength() * (1.0f - travelInTrack);
			pDificultyDistance += curNode.GetApproxLengthDifficultyScaled() * (1.0f - travelInTrack);
			
			while(curNode != null)
			{
				if (rawDistanceAtCurNodeEnd-curNode.GetApproxLength() < pRawDistance )
				{
					float distInTrackToConvert = rawDistanceAtCurNodeEnd - pRawDistance;
					rawDistanceAtCurNodeEnd -= distInTrackToConvert;
					// Same node as above: the end is at 1020 and 840. A target of 990 lies 30
					// before the end, giving 840 - 30 * 2 = 780.
					pDificultyDistance -= distInTrackToConvert * curNode.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale();
					return true;
				}
				
				rawDistanceAtCurNodeEnd -= curNode.GetApproxLength();
				pDificultyDistance -= curNode.GetApproxLengthDifficultyScaled();
				
				curNode = curNode.parentNode;
			}
		}

		return false;
	}
	
	
	private void UpdateHugoDistance()
	{
		// The delta stays zero unless the tutorial is complete and the runner is in the Running
		// state. A zero delta leaves the difficulty distance unchanged for that frame.
		_hugoDistanceDifficultyDelta = 0;
		if(GameController.Instance.tutorialComplete && FFEndlessRunnerBase<HugoController>.Instance.HugoState == HugoController.eState.Running)
		{
			_hugoDistanceSanity += FFEndlessRunnerBase<HugoController>.Instance.CurrentVelocityDelta;

			if (builder != null && builder.current != null)
			{
				// For example, a velocity delta of 0.5 on a node whose theme scale is 1.2 adds
				// 0.6.
				_hugoDistanceDifficultyDelta = FFEndlessRunnerBase<HugoController>.Instance.CurrentVelocityDelta * builder.current.GetEndlessUserData().themeDescriptor.GetDifficultyDistanceScale();
			}
		}
		_hugoDistanceDifficulty += _hugoDistanceDifficultyDelta;

		if (DebugUtil.enabled)
		{
			float hugoDistanceDifference = Mathf.Abs (_hugoDistanceSanity - FFEndlessRunnerBase<HugoController>.Instance.DistanceUnscaled);
			
			// Only gaps larger than 10 that exceed the previous maximum are recorded.
			if (hugoDistanceDifference > 10 && hugoDistanceDifference>_sanityHugoDistanceDifferenceMax )
			{
				_sanityHugoDistanceDifferenceMax = hugoDistanceDifference;
			}
		}
	}

	public void ResetHugoDistance()
	{
		// Resets the difficulty and sanity sums only; the last delta and the recorded maximum gap
		// are left as they are.
		_hugoDistanceDifficulty = _hugoDistanceSanity = 0;
	}

	
	
	public void OnDrawGizmosSelected()
	{
		DrawGizmos(true);
	}
	
	
	public void OnDrawGizmos()
	{
		DrawGizmos(false);
	}
	
	
	void DrawGizmos(bool pSelected)
	{
		if (FFEndlessRunnerBase<HugoController>.Instance != null && builder != null && builder.current != null)
		{
			// Finds the point on the current track's alignment closest to the runner, converts its
			// tf to a distance and walks back assetRangeBehind along the splines. It then converts
			// back to tf and draws a translucent red box at that spot.
			ClosestSplineResult result = builder.current.trackInstance.FindClosestPointOnAlignment(FFEndlessRunnerBase<HugoController>.Instance.GetHugoCollisionFront());
			TrackRefSpline checkSpline = result.spline;
			float checkTF = checkSpline.TFToDistance(result.tf);
			TrackSplineWalker.WalkSpline(checkSpline, checkTF, -data.assetRangeBehind, out checkSpline, out checkTF);
			float checkTFNormalised = checkSpline.DistanceToTF(checkTF);
			
			Gizmos.matrix = Matrix4x4.TRS(checkSpline.InterpolateFast(checkTFNormalised), checkSpline.GetOrientationFast(checkTFNormalised), Vector3.one);
			Gizmos.color = new Color(1,0,0,0.25f);
			Gizmos.DrawCube(Vector3.zero, new Vector3(10, 5, 0.1f));
		}
	}

	


	// - - - - - Track Queueing - - - - -

	public float EnqueueTestTracks(ref int pTracksAdded, EndlessTrackNodeData pTrackNodeData, TrackSectionListData pSectionListData)
	{
		// The outer loops run repeatListCount + 1 and repeatLaneItems + 1 times, with one enqueue
		// per lane item. For example, repeat count 1, two sections, repeatLaneItems 0 and three
		// lane items give 2 * 2 * 1 * 3 = 12 enqueues. Ignored sections are skipped.
		float returnDistAdded = 0;

		for (int repeatIter = 0; repeatIter <= pSectionListData.repeatListCount; repeatIter++)
		{
			for (int sectionIdx = 0; sectionIdx < pSectionListData.sections.Length; sectionIdx++)
			{
				TrackSectionData sectionData = pSectionListData.sections[sectionIdx];

				if (sectionData.ignore) { continue; }

				Context trackContext = pTrackNodeData.themeDescriptor.GetThemeContext(themePackage);

				for (int repeatAlong = 0; repeatAlong <= sectionData.repeatLaneItems; repeatAlong++)
				{
					
					for (int laneIdx = 0; laneIdx < sectionData.laneItems.Length; laneIdx++)
					{
						// When the queue is full it logs an error and returns the distance added
						// so far.
						if (trackQueue.count == trackQueue.capacity)
						{
							Debug.LogError ("[TrackBuilder] Queue Full - not all Test Sections could be added. Try reducing any repeating sections.");
							return returnDistAdded;
						}

						// Each call names the section's lane item as the lane item path filter and
						// takes the required and excluded track categories from the section's
						// criteria.
						returnDistAdded += EnqueueTrack(ref pTracksAdded, pTrackNodeData, 1.0f, -1, 0, 1.0f, sectionData.laneItemCriteria.trackCatsRequire, sectionData.laneItemCriteria.trackCatsExclude,
						                                QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes,
						                                0, 0, 0, 0, 0, 0, null, sectionData.laneItems[laneIdx], QueueConstructor.ErrorReport.Any);
					}
				}
			}
		}

		return returnDistAdded;
	}


	public void ClearQueue()
	{
		trackQueue.Clear();
	}


	/// <summary>
	/// Enqueues one track for each intro entry, then the zone tracks if enabled, using the given
	/// target length or count, and then one track for each outro entry. It returns the summed
	/// distance.
	/// </summary>
	public float EnqueueTransition(ref int pTracksAdded, EndlessTransitionCriteria pData, float pZoneTargetLength=-1, int pZoneTargetCount = -1)
	{
		float distAdded = 0;

		for (int queueIt = 0; queueIt < pData.intro.Length; queueIt++)
		{
			distAdded += EnqueueTrack(ref pTracksAdded, pData.intro[queueIt].trackNodeData, pData.intro[queueIt].trackCriteria, -1, 1);
		}

		if (pData.useZoneTracks)
			distAdded += EnqueueTrack(ref pTracksAdded, pData.zone.trackNodeData, pData.zone.trackCriteria, pZoneTargetLength, pZoneTargetCount);

		for (int queueIt = 0; queueIt < pData.outro.Length; queueIt++)
		{
			distAdded += EnqueueTrack(ref pTracksAdded, pData.zone.trackNodeData, pData.outro[queueIt].trackCriteria, -1, 1);
		}

		return distAdded;
	}


	public float EnqueueTrack(ref int pTracksAdded, EndlessTrackNodeData pTrackNodeUserData, EndlessTrackCriteriaData pCriteriaData, float pQueueTargetLength = -1, int pQueueTargetCount=-1)
	{
		// Both overloads resolve the theme context through the node data's theme descriptor and
		// the current theme package, and pass the shared random source and builder.
		return queueConstructor.EnqueueTracks(ref trackQueue, ref pTracksAdded, rand, builder,
		                                      pTrackNodeUserData.themeDescriptor.GetThemeContext(themePackage),  
		                                      pCriteriaData, pQueueTargetLength, pQueueTargetCount, pTrackNodeUserData);

	}


	public float EnqueueTrack(ref int pTracksAdded, EndlessTrackNodeData pTrackNodeUserData, float pQueueTargetLength = -1, int pQueueTargetCount=-1, float pMinDifficulty=0, float pMaxDifficulty=1, 
	                          TrackCategory pTrackCatsRequire=TrackCategory.None, TrackCategory pTrackCatsExclude=TrackCategory.None, QueueConstructor.LayerType pLayersRequired = QueueConstructor.LayerType.LaneItems | QueueConstructor.LayerType.BaseMeshes,
	                          LayerCategory pLaneItemsRequire = LayerCategory.None, LayerCategory pLaneItemsExclude = LayerCategory.None,
	                          LayerCategory pBaseMeshesRequire = LayerCategory.None, LayerCategory pBaseMeshesExclude = LayerCategory.None,
	                          LayerCategory pDecorationsRequire = LayerCategory.None, LayerCategory pDecorationsExclude = LayerCategory.None, string pTrackPathContains = null, string pLaneItemPathContains = null, QueueConstructor.ErrorReport pErrorReporting = QueueConstructor.ErrorReport.Any)
	{
		return queueConstructor.EnqueueTracks( ref trackQueue, ref pTracksAdded, rand, builder, 
												pTrackNodeUserData.themeDescriptor.GetThemeContext(themePackage), 
												pQueueTargetLength, pQueueTargetCount, 
												pTrackCatsRequire, pTrackCatsExclude, pLayersRequired,
												pLaneItemsRequire, pLaneItemsExclude, 
												pBaseMeshesRequire, pBaseMeshesExclude, 
												pDecorationsRequire, pDecorationsExclude, 0, 0, 
												pTrackPathContains, pLaneItemPathContains, 
												null, 
												pTrackNodeUserData, pErrorReporting);
	}


	public TrackQueueItem DequeueTrackQueueItem(float pDifficultyDistance)
	{
		// Returns null on an empty queue instead of popping.
		if (trackQueue.count == 0) { return null; }

		TrackQueueItem item = trackQueue.PeekFront();
		// A speed of -1 is filled from the speed curve at the given difficulty distance before the
		// item is popped.
		if(item.speed == -1) 
		{
			item.speed = distanceSpeedCurve.Evaluate(pDifficultyDistance);
		}
		return trackQueue.PopFront();
	}


	public TrackQueueItem PeekBackTrackInQueue()
	{
		// Returns null on an empty queue; otherwise the item stays in the queue.
		if (trackQueue.count == 0) { return null; }
		return trackQueue.PeekBack();
	}

	
	public TrackNode FindActiveNodeWithTrack(TrackBase pTrackInstance)
	{
		return builder.FindActiveNodeWithTrack(pTrackInstance);
	}

	public enum Distance
	{
		RawDistance,
		ScaledDistance,
		DifficultyDistance,
	}

		public enum TestTrackRepeatMode
		{
			RepeatEach,
			RepeatListOrder
		}
}
