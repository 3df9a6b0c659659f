/*
 * Runs a boss encounter as a state machine over eAttackState, and also drives a chase mini-game
 * and a track-side appearance during the endless run. SetAttackState runs EndAttackState for the
 * old state and then BeginAttackState for the new one. Cutscene callbacks, Unity Invoke timers and
 * polling in LateUpdate move the battle through lane-walker and chase rounds taken from
 * m_Sequence, then rewards, outro and completion. A separate m_TrackState tells the
 * BossTrackController, through the NextTrackPieceNeeded callback, which track pieces to supply.
 * Walkers and coins come from pools that Load builds, and each walker's token is kept until that
 * walker is returned.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Scylla : SingletonMonoBehaviour<Scylla>
{
    /// <summary>
    /// Settings for one spell, picked by m_SpellIndex. The chase attack uses index 0 and the
    /// lane-walker cast uses index 1, so m_Spells needs at least two entries.
    /// </summary>
    [System.Serializable]
    public class ScyllaSpell
    {
        /// <summary>
        /// CastSpell_Invoke moves this bolt to the chosen m_Positions entry, aims it at the casting
        /// hand and activates it.
        /// </summary>
        public GameObject m_LightningBolt;
        /// <summary>
        /// Particle attached to the casting hand. It is shown after m_SpellParticleDelay and hidden
        /// when the spell lands.
        /// </summary>
        public GameObject m_HandSpell;
        /// <summary>
        /// Reusable explosions. PlayExplosion takes the first inactive entry, and nothing plays if
        /// every entry is active.
        /// </summary>
        public GameObject[] m_Explosions;

        /// <summary>
        /// Seconds after a cast starts before the hand particle is switched on.
        /// </summary>
        public float m_SpellParticleDelay;
        /// <summary>
        /// When set, landing the spell shocks the player and calls Laugh_Invoke, which schedules
        /// the next attack. When clear, Attack_Invoke schedules the next attack itself.
        /// </summary>
        public bool m_Hit;
        public bool m_Pulse;
        /// <summary>
        /// When set, landing the spell turns on the chase camera shake, and StopShake_Invoke turns
        /// it off 0.5 s later.
        /// </summary>
        public bool m_Shake;
        /// <summary>
        /// Added to the z of the chosen landing position before the bolt is placed.
        /// </summary>
        public float m_Offset;
    }

    /// <summary>
    /// One difficulty tier. LoadBossDifficulty picks the tier from the stored boss count, and the
    /// chosen entry is held in m_CurrentBossDifficulty for the whole battle.
    /// </summary>
    [System.Serializable]
    public class BossDifficulty
    {
        /// <summary>
        /// Number of successful boulder returns needed to defeat the boss. It is also the divisor
        /// for the life bar value.
        /// </summary>
        public int m_ScyllaLife;

        [Tooltip("Time for each itteration")]
        public float m_LaneWalker_LoopTime;
        [Tooltip("Number of itterations before moving to the next mode")]
        public int m_LaneWalker_Count;
        [Tooltip("Speed factor of Hugo's speed. Must be greater than 1")]
        public float m_LaneWalker_Speed;
        [Tooltip("Time before following line of lanewalkers will be spawned")]
        public float m_LaneWalker_Offset;
        [Tooltip("Number of lines of lanewalkers to use from the shuffle bag")]
        public int m_LaneWalker_Lines;

        [Tooltip("Number of times to play this difficulty")]
		public int m_TimesToPlay;

        /// <summary>
        /// Lane bitmasks read by UpdateLaneWalkerSpawns and drawn through a ShuffleBag. Bits 0 to 2
        /// select lanes 0 to 2, and bit 3 marks a solid line.
        /// </summary>
        public int[] m_LaneWalker_LaneSuffleBag;
    }

    /// <summary>
    /// Describes one track piece as resource paths tagged with ResManAsset. The paths are copied
    /// into a TrackQueueItem for the boss track controller.
    /// </summary>
    [System.Serializable]
    public class TrackDef
    {
        [ResourceMan.ResManAsset("Prefabs/Track Prefabs/", ".prefab")]
        public string trackPrefabPath;
        [ResourceMan.ResManAsset("Prefabs/Track Layers/LaneItems/Boss", ".prefab")]
        public string laneitem = null;
        [ResourceMan.ResManAsset("Prefabs/Track Layers/Base Meshes", ".prefab", null, new[] { "Boss", "Core" })]
        public string baseMesh = null;
        [ResourceMan.ResManAsset("Prefabs/Track Layers/Decorations", ".prefab", null, new[] { "Boss", "Core" })]
        public string decoration = null;

        /// <summary>
        /// Overwrites every listed field of the target. The speed is forced to 0 and the theme
        /// context is always kBossThemeContext, the same context Load uses for the walker and coin
        /// pools.
        /// </summary>
        public void Set(TrackQueueItem target)
        {
            target.speed = 0;
            target.themeContext = BossTrackController.kBossThemeContext;
            target.baseMesh = this.baseMesh;
            target.decoration = this.decoration;
            target.laneitem = this.laneitem;
            target.trackPrefabPath = this.trackPrefabPath;
        }

        /// <summary>
        /// Returns a new item on each call, because NextTrackPieceNeeded hands a fresh piece to the
        /// controller on every request.
        /// </summary>
        public TrackQueueItem CreateTrackQueueItem()
        {
            TrackQueueItem v = new TrackQueueItem();
            Set(v);
            return v;
        }
    }

    /// <summary>
    /// Used for both m_AttackState and m_TrackState. Only some values have entry or exit work in
    /// BeginAttackState and EndAttackState. TrackSide and ChaseGame are assigned directly, so they
    /// skip those hooks.
    /// </summary>
    public enum eAttackState
    {
        Loading,

        Intro,          /* The core boss sequence */

        LaneWalkersIntro,
        LaneWalkers,

        ChaseIntro,
        Chase,

        Rewards,        /* The reward sequence */

        Outro,

        Idle,           /* Used for async blending between states */
        Complete,       /* Used when the boss battle has ended */
        
        /// <summary>
        /// Held while a transition cutscene plays. EndSwitch_Callback then enters m_NextState.
        /// </summary>
        Switch,
        /// <summary>
        /// Hides the boss UI, sets the reward track state and plays the result cutscene by way of
        /// Switch.
        /// </summary>
        RewardsIntro,

        ChaseGame,      /* Used for the chase mini-game */

        TrackSide,      /* Used for track side scylla */
    }

    /// <summary>
    /// Bits recorded in m_TutorialsComplete. All (0xFF) is written when the stored TutorialBoss
    /// setting is already true, which marks every task as done.
    /// </summary>
    [System.Flags]
    enum eTutorialTasks
    {
        All = 0xFF,
        BoulderTap1 = 1,
        BoulderTap2 = 2,
        Chase = 4,
    };
    /// <summary>
    /// TrackSideUpdate acts only on Wait, which it leaves for Appear once the player comes close
    /// enough.
    /// </summary>
    private enum eTrackSideState
    {
        Wait,
        Appear,
        Laugh
    }

    /// <summary>
    /// Seconds from the start of a chase cast until CastSpell_Invoke lands it.
    /// </summary>
    public float m_SpellDelay = 0.5f;
    /// <summary>
    /// Trail lifetime that TrailRest_Invoke restores after ResetTrail.
    /// </summary>
    public float m_TrailTime = 0.75f;

    [Header("- Debug -")]
    [SerializeField]
    bool debugSkipBoss;

	[Header("- Setup- ")]
    public Transform m_Scylla;
    public Transform m_ScyllaSub;
    public Transform m_ScyllaBroom;
    /// <summary>
    /// Sampled at the chase progress m_Distance (0 to 1) to give the follow distance passed to
    /// FollowManager.
    /// </summary>
    public AnimationCurve m_ScyllaDistanceCurve;
    /// <summary>
    /// Sampled at scaled forms of m_ScyllaTimer to make the sway and distance wobble once the chase
    /// approach is done.
    /// </summary>
    public AnimationCurve m_ScyllaBob;
    public AnimationManager m_ScyllaAnimationManager;
    /// <summary>
    /// Candidate landing points for chase spells. Attack_Invoke picks one at random for each cast.
    /// </summary>
    public GameObject[] m_Positions;
    public ScyllaSpell[] m_Spells;
    /// <summary>
    /// Enabled only when the chase approach starts. ScyllaEnd disables it.
    /// </summary>
    public Collider m_Collider;
    public Transform m_LeftHand;
    public Transform m_RightHand;
    public CameraBehaviourFollow m_ChaseCameraBehaviour;
    public Transform m_SkyCameraRoot;
    /// <summary>
    /// Parent of every spawned walker. StartBossBattle activates it.
    /// </summary>
    public GameObject m_LaneWalkerRoot;
    /// <summary>
    /// Shown when the boss is defeated in the lane-walker round.
    /// </summary>
    public Transform m_VortexTransform;

    [Header("- Tracks -")]
    public TrailRenderer m_Trail;

    [Header("- Tracks -")]
    public BossTrackController m_BossTrackControllerPrefab;
    /// <summary>
    /// World position given to the instantiated boss track controller.
    /// </summary>
    public Vector3 m_BossTrackStartPosition;

    /// <summary>
    /// Served whenever NextTrackPieceNeeded has no piece for the current track state, for example
    /// during lane walkers.
    /// </summary>
    public TrackDef m_RepeatingTrack;

    /// <summary>
    /// All of these are pushed into the controller queue when the track state becomes Intro.
    /// </summary>
    public TrackDef[] m_IntroTracks;
    /// <summary>
    /// m_ChaseIndexBag picks one of these each time a chase piece is requested.
    /// </summary>
    public TrackDef[] m_ChaseLaneItems;
    /// <summary>
    /// Served instead of a bag pick while the Chase tutorial bit is clear.
    /// </summary>
    public TrackDef m_ChaseTutorialLaneItem;
    /// <summary>
    /// Only the first entry is queued, at the start of Rewards.
    /// </summary>
    public TrackDef[] m_RewardTracks;
    /// <summary>
    /// All of these are queued after the reward track.
    /// </summary>
    public TrackDef[] m_ExitTracks;

    [Header("- Walker settings -")]
    public float m_SpawnDistance = 20;

    /// <summary>
    /// When false, lane-walker rounds still animate and count iterations but spawn no walkers.
    /// </summary>
    public bool m_SpawnLaneWalkers = true;
    /// <summary>
    /// Coins per reward stream. Load sizes the coin pool to three times this value.
    /// </summary>
    public int m_CoinStreamRewardCount = 5;
    public float m_CoinStreamSpawnRadius = 1;
    public float m_CoinStreamSpawnVelocity = 5;
    public float m_CoinStreamInterval = 0.1f;

	[Header("- Audio -")]
    public AudioPoolRandomClip m_AudioLaugh;
    public AudioPoolRandomClip m_AudioCast;
    public AudioPoolRandomClip m_AudioDefeat;
    public AudioPoolRandomClip m_AudioScream;
    public AudioPoolRandomClip m_AudioRockHit;
    public AudioPoolRandomClip m_AudioScyllaHit;
    public AudioPoolRandomClip m_AudioSkySpell;
    public AudioPoolRandomClip m_AudioFloorExplosion;
    public AudioPoolRandomClip m_AudioVortex;
    public AudioPoolRandomClip m_AudioBoulderTap;
    /// <summary>
    /// These three times are delays passed to PlayClipTimed for the intro laugh, the cast laugh and
    /// the cast sound.
    /// </summary>
    public float m_AudioTime_LaughIntro;
    public float m_AudioTime_LaughCast;
    public float m_AudioTime_Cast;

    public float m_WalkerMaxDistance;
    [ResourceMan.ResManAsset(null, ".prefab", null, new[] { "Boss" })]
    public string m_WalkerDestructable;
	[ResourceMan.ResManAsset(null, ".prefab", null, new[] { "Boss" })]
	public string m_WalkerIndestructable;
	/// <summary>
	/// Base delay for the first line of walkers in UpdateLaneWalkerSpawns.
	/// </summary>
	public float m_StartLaneOffset;

    [Header("- Obstacle settings -")]
    public Transform m_HitPosition;
    public AnimationCurve m_ReturnServeCurve;

    [Header("- Coin Stream -")]
    public CoinStreamController m_CoinStreamController;

    [Header("- Attack Sequences -")]
    public eAttackState[] m_Sequence = new[] { eAttackState.LaneWalkersIntro, eAttackState.ChaseIntro };

    [Header("- Boss settings -")]
    public float m_HugoVelocity = 16;
    /// <summary>
    /// Starting velocity passed to BeginBoss when the intro ends.
    /// </summary>
    public float m_StartVelocity = 7;
    /// <summary>
    /// Added to the z of the track end position to place the outro cutscene, the player and Scylla.
    /// </summary>
    public float m_OutroOffset = 50;

    /// <summary>
    /// Current phase. Change it through SetAttackState so that exit and entry work runs. The
    /// mini-game and track-side modes assign it directly.
    /// </summary>
    eAttackState m_AttackState = eAttackState.LaneWalkers;
    /// <summary>
    /// Phase entered after a Switch cutscene ends or after a delayed NextState_Invoke.
    /// </summary>
    eAttackState m_NextState = eAttackState.LaneWalkers;
	bool m_ScyllaActive = false;
    /// <summary>
    /// True while the chase attack loop is scheduled. Once it is cleared, Attack_Invoke and
    /// CastSpell_Invoke do nothing and the loop stops.
    /// </summary>
    bool m_SpellActive = false;
    /// <summary>
    /// Flips after each chase cast so that casts alternate between the hands.
    /// </summary>
    bool m_RightHandCast = true;
    float m_ScyllaTimer = 0;
    /// <summary>
    /// Chase approach progress from 0 to 1. It rises over m_ChaseDistanceTime seconds while chasing
    /// and falls at 1 per second while pulling back.
    /// </summary>
    float m_Distance = 0.0f;
    float m_ScyllaDistance = 2;
    float m_ChaseDistanceTime = 1;
    int m_SpellIndex = 0;
    /// <summary>
    /// m_Positions index chosen by Attack_Invoke and used by CastSpell_Invoke.
    /// </summary>
    int m_SpellPositionIndex = 0;
    /// <summary>
    /// Hand that the current spell comes from. CastSpell_Invoke aims the bolt at it.
    /// </summary>
    Transform m_HandPos = null;

    bool m_BossFollowPlayer = false;

    /// <summary>
    /// While set during Switch, LateUpdate keeps the sub-object at the player's interpolated lane
    /// position.
    /// </summary>
    bool m_BossFollowCutscene = false;

    /// <summary>
    /// Index into m_Sequence of the current round.
    /// </summary>
    int m_CurrentAttackIndex = 0;
    /// <summary>
    /// Set when the Rewards queue first runs dry, so that OnOutroTrackPlaced fires only once per
    /// reward phase.
    /// </summary>
    bool m_PlacedOutroTrack = false;

    /// <summary>
    /// Created in Load. It holds the walker and coin pools under the boss theme context.
    /// </summary>
    PooledAssetProvider m_themedAssetPools = null;

    eTutorialTasks m_TutorialsComplete = 0;

    /// <summary>
    /// Set at the end of Load so that entering Loading again does not rebuild the track and pools.
    /// </summary>
    bool m_IsTrackControllerLoaded = false;
    /// <summary>
    /// LateUpdate advances this enumerator one step per frame while the state is Loading.
    /// </summary>
    System.Collections.IEnumerator m_BossLoadJob = null;

    [ResourceMan.ResManAsset(null, ".prefab")]
    public string m_CoinAssetPath;

    /// <summary>
    /// Tells NextTrackPieceNeeded which pieces to return. It can differ from m_AttackState: the
    /// Chase track state is set during ChaseIntro, and it drops to Idle once the chase piece has
    /// been served.
    /// </summary>
    eAttackState m_TrackState = eAttackState.LaneWalkers;
    /// <summary>
    /// One slot per lane for the current tappable walker. The target sprites "ManagedSprite
    /// Target1" to "Target3" and m_TutorialUI share the same index.
    /// </summary>
    ReturnFireObject[] m_DestructableWalkers = new ReturnFireObject[3];

	/// <summary>
	/// Rebuilt at each battle start from the current difficulty's lane bitmasks.
	/// </summary>
	ShuffleBag<int> m_LaneSpawnBag = null;
    int m_NumSpawned = 0;
    /// <summary>
    /// Number of boulders sent back toward the boss that have not yet landed. After a hit, the
    /// spawn loop restarts only when this count is back at 0.
    /// </summary>
    int m_NumReturned = 0;

    /// <summary>
    /// Spawn iterations done in the current lane-walker round. BeginAttackState resets it when
    /// LaneWalkersIntro is entered.
    /// </summary>
    int m_LaneWalkerLoopCount = 0;

    bool m_SpawnedObstacles = false;

	/// <summary>
	/// Pool token for each live walker, so that ReturnWalker can give the walker back to its pool.
	/// </summary>
	Dictionary<BossWalkerController, AssetToken> m_ActiveWalkerTokens = new Dictionary<BossWalkerController, AssetToken>();

    [SerializeField]
    BossDifficulty m_CurrentBossDifficulty = null;
    [SerializeField]
    int m_BossDifficultyIndex = 0;

    public BossDifficulty[] m_BossDifficulty;

    /// <summary>
    /// Hits remaining. StartBossBattle resets it from the chosen difficulty.
    /// </summary>
    public int m_ScyllaLife;
    public UISlider m_ScyllaLifeUI;
    /// <summary>
    /// Tutorial markers, one per lane, shown while a boulder-tap tutorial step is not yet done.
    /// </summary>
    public Transform[] m_TutorialUI;

    /// <summary>
    /// While true, ScyllaChaseMovement approaches and attacks. Clearing it makes Scylla pull back,
    /// and once she is fully back the round or mini-game ends.
    /// </summary>
    bool m_DoChase = false;
    /// <summary>
    /// Built in Awake from the indices of m_ChaseLaneItems.
    /// </summary>
    ShuffleBag<int> m_ChaseIndexBag = null;

    /// <summary>
    /// When on, the lane-walker update takes one hit every second without any input.
    /// </summary>
    bool m_DebugAutoPlay = false;
    float m_DebugTimeToAttack = 0;

    BossTrackController m_BossTrackController;

    [Header("- Character -")]
    public CharacterHandler m_ScyllaHandler;

    public TwitchInfo m_TwitchInfo;

    /// <summary>
    /// Ensures ScyllaChase_FirstSpell is called once per mini-game start.
    /// </summary>
    private bool m_FirstSpell;

    // Track side
    public Transform m_TrackSideVortexTransform;
    [Header("- Track Side -")]
    public float m_Distance_Appear = 40;
    public float m_Distance_Laugh = 20;

    eTrackSideState m_TrackSideState = eTrackSideState.Wait;

    Vector3 m_tScratchVector3 = Vector3.zero;

    public delegate void OutroTrackPlaced(Vector3 lExitPosition);
	/// <summary>
	/// Raised once per Rewards phase, with the track end position, when the reward and exit queue
	/// is used up.
	/// </summary>
	public event OutroTrackPlaced OnOutroTrackPlaced;

	/// <summary>
	/// Queries the shared input controller for a tap each time this is read.
	/// </summary>
	bool WasTapped     { get { return SingletonMonoBehaviour<SwipeInterpreter>.Instance.InputController.WasActivated(InputController.State.Tapped); } }
    Vector3 GetTapPosition { get { return SingletonMonoBehaviour<SwipeInterpreter>.Instance.InputController.m_TapPosition; } }

    /// <summary>
    /// Exposes the controller created in Start. It is null before Start runs.
    /// </summary>
    public ITrackController TrackController
    {
        get { return m_BossTrackController; }
    }

    /// <summary>
    /// Disables the collider, resets the transforms and the trail, and registers the autoplay
    /// toggle. It then builds a bag of chase indices 0 to n-1; for example, three chase items give
    /// a bag of {0, 1, 2}.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        m_Collider.enabled = false;
        m_ScyllaSub.gameObject.SetActive(true);
        ResetScylla(false);

        Debug_Menu();

		List<int> indexes = new List<int>();
        for (int i = 0; i < m_ChaseLaneItems.Length; ++i)
            indexes.Add(i);

        m_ChaseIndexBag = new ShuffleBag<int>(indexes.ToArray());
	}

    /// <summary>
    /// Clears the skip flag, then registers its toggle, so the toggle starts off. It puts both
    /// states in Complete and creates the track controller.
    /// </summary>
    void Start()
    {
        if (debugSkipBoss)
        {
            debugSkipBoss = false;
            MoonBug.LogWarning("[Scylla] debugSkipBoss was enabled on startup. It has been set to false, but needs changing in the project");
        }

        m_ScyllaAnimationManager.PreLoadAnimation(null);
        // Assigned directly rather than through SetAttackState, so no Complete entry work runs at
        // startup.
        m_AttackState = m_TrackState = eAttackState.Complete;
        MoonBug.AddToggle(-1, "Skip Boss", debugSkipBoss, (bool lState) => { debugSkipBoss = lState; });

		m_BossDifficultyIndex = 0;

		// Instantiates a separate controller. Its NextTrackPieceNeeded delegate routes every piece
		// request back to this class, and it stays inactive until Intro enables it.
		m_BossTrackController = (Instantiate(m_BossTrackControllerPrefab.gameObject) as GameObject).GetComponent<BossTrackController>();
		m_BossTrackController.transform.position = m_BossTrackStartPosition;

		m_BossTrackController.NextTrackPieceNeeded = new BossTrackController.NextTrackPieceHandler(NextTrackPieceNeeded);
        m_BossTrackController.gameObject.SetActive(false);
    }

    /// <summary>
    /// Does the per-frame work for the current game state and attack state. It skips everything
    /// while the time scale is zero or below.
    /// </summary>
    void LateUpdate()
    {
        if (Time.timeScale <= 0)
            return;

        switch (SingletonMonoBehaviour<GameController>.Instance.state)
        {
            case GameController.State.Endless:
                switch (m_AttackState)
                {
                    case eAttackState.TrackSide:
                        TrackSideUpdate();
                        break;
                    case eAttackState.ChaseGame:
                        {
                            ScyllaChaseMovement();
                        }
                        break;
                }
                break;
            case GameController.State.Boss:
                switch (m_AttackState)
                {
                    case eAttackState.LaneWalkers:
                        {
                            // Taps and the autoplay timer are only handled while the player
                            // controller is in its Boss state.
                            if (FFEndlessRunnerBase<HugoController>.Instance.HugoState == HugoController.eState.Boss)
                            {
		                        UpdateLaneWalkers();

                                // Counts one return and resolves it as a hit straight away, so
                                // m_NumReturned ends up unchanged and one life is taken per
                                // second.
                                if (m_DebugAutoPlay)
                                {
                                    m_DebugTimeToAttack -= Time.deltaTime;
                                    if (m_DebugTimeToAttack <0)
                                    {
                                        m_DebugTimeToAttack = 1;

                                        m_NumReturned ++;
                                        ReturnFireHit(null);
                                    }
                                }
                            }
                        }
                        break;
                    case eAttackState.Chase:
						ScyllaChaseMovement();
						break;
                    case eAttackState.Switch:
                        {
                            // Keeps Scylla's sub-object on the player's lane for the length of the
                            // transition cutscene.
                            if (m_BossFollowCutscene)
                            {
                                m_ScyllaSub.localPosition = FFEndlessRunnerBase<HugoController>.Instance.InterpolatedLanePosition;
                            }
                            break;
                        }
                    case eAttackState.Loading:
						// Steps the load job once per frame. When the job finishes, or when none
						// was needed because loading was already done, it moves to Intro.
						if (m_BossLoadJob == null || !m_BossLoadJob.MoveNext())
						{
							m_BossLoadJob = null;
							SetAttackState(eAttackState.Intro);
						}
						break;
					case eAttackState.Intro:                //Default case
					case eAttackState.Rewards:              //Default case
					case eAttackState.Outro:                //Default case
                    case eAttackState.RewardsIntro:
                        default:
						break;
                }
                break;
        }
        // The trail is visible only while the broom's x scale is above 0.1.
        if (m_ScyllaBroom.localScale.x > 0.1f)
        {
            m_Trail.gameObject.SetActive(true);
        }
        else
        {            
            m_Trail.gameObject.SetActive(false);
        }

		// Must be LastUpdate to be updated after Scylla is moved
    }

    /// <summary>
    /// Picks the tier by subtracting each tier's m_TimesToPlay from the stored boss count until the
    /// count goes negative. For example, with TimesToPlay {2, 3, 5} and a count of 4: 4−2 is 2 and
    /// 2−3 is −1, so tier 1 is chosen. A count of 10 never goes negative and keeps the last tier.
    /// </summary>
    void LoadBossDifficulty()
    {
		int bossCount = 0;
        SingletonMonoBehaviour<User>.Instance.GetSetting("Boss_Count", out bossCount);

		m_BossDifficultyIndex = m_BossDifficulty.Length - 1;

		for (int i = 0; i < m_BossDifficulty.Length; ++i)
		{
			bossCount -= m_BossDifficulty[i].m_TimesToPlay;

			if (bossCount < 0)
			{
				m_BossDifficultyIndex = i;
				break;
			}
		}

		// With a non-empty array the loop already gives a valid index; the clamp keeps it at 0 or
		// above.
		m_BossDifficultyIndex = Mathf.Clamp(m_BossDifficultyIndex, 0, m_BossDifficulty.Length - 1);
    }

    /// <summary>
    /// Called only when leaving Outro, so only battles that reach the outro raise the count used by
    /// LoadBossDifficulty.
    /// </summary>
    void IncreaseBossDifficulty()
    {
        SingletonMonoBehaviour<User>.Instance.IncrementSetting("Boss_Count", 1);
    }

	// Reset
    public void ResetScylla(bool lSkyCamera)
    {
        // With lSkyCamera set, the sky camera root's world position and rotation are used as
        // Scylla's local values. Otherwise her local transform is reset.
        if (lSkyCamera)
        {
            m_Scylla.localPosition = m_SkyCameraRoot.position;
            m_Scylla.localRotation = m_SkyCameraRoot.rotation;
        }
        else
        {
            m_Scylla.ObjectLocalReset();
        }

        m_ScyllaSub.ObjectLocalReset();

        ResetTrail();
    }

    public void ResetTrail()
    {
        // Drops the trail lifetime to -1 so that no trail points are kept across the position
        // reset. InvokeFrameFF then calls TrailRest_Invoke with an argument of 2 to restore
        // m_TrailTime.
        m_Trail.time = -1;
        this.InvokeFrameFF("TrailRest_Invoke", 2);
    }

    public void TrailRest_Invoke()
    {
        m_Trail.time = m_TrailTime;
    }

	// End
    public void ScyllaEnd()
    {
        // Stops the chase presence without cancelling scheduled invokes; CancelChaseSpell or
        // CancelInvoke does that part.
        m_SpellActive = false;
        m_ScyllaActive = false;
        m_Collider.enabled = false;
        m_Distance = 0;

        m_Spells[m_SpellIndex].m_HandSpell.SetActive(false);
        m_ChaseCameraBehaviour.CamersShake = false;
    }

    /// <summary>
    /// Sets up a new battle. It logs a daily metric, picks the difficulty, rebuilds the lane bag,
    /// clears the walker slots and counters, and sets up the tutorial, then enters Intro.
    /// </summary>
    public void StartBossBattle()
    {
        int day;
        int lastBossDay = -1;

        if(!SingletonMonoBehaviour<User>.Instance.GetSetting("LastBossDay", out lastBossDay))
        {
            lastBossDay = -1;
        }

        System.DateTime currentDate = System.DateTime.Now;
        day = currentDate.DayOfYear;

        // Logs "Daily Boss" for the first battle of each day of the year. Only the day number is
        // stored, so a missing setting (-1) or a different day triggers the log.
        if (lastBossDay == -1 || day != lastBossDay)
        {
            string eventName = "Boss";

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("Daily Boss", "1");

            MetricsManager.LogEventWithParameters(eventName, parameters);

            SingletonMonoBehaviour<User>.Instance.SetSetting("LastBossDay", day);
        }

		InitScylla();

        // The lane-walker spell (index 1) is the starting spell, and its hand particle is attached
        // to the left hand when cast.
        m_HandPos = m_RightHand;
        m_SpellIndex = 1;

        LoadBossDifficulty();

        // Must follow LoadBossDifficulty, which sets m_BossDifficultyIndex.
        m_CurrentBossDifficulty = m_BossDifficulty[m_BossDifficultyIndex];
        m_ScyllaLife = m_CurrentBossDifficulty.m_ScyllaLife;

        HUDEndlessPage.Instance.BossUISegments(m_ScyllaLife);
        m_LaneSpawnBag = new ShuffleBag<int>(m_CurrentBossDifficulty.m_LaneWalker_LaneSuffleBag);

		// Assigned directly, so no exit work runs for whatever state came before. The Intro
		// transition below then sees Idle as the old state, which has no exit work.
		m_AttackState = m_TrackState = eAttackState.Idle;

        m_CurrentAttackIndex = 0;

        for (int i = 0; i < m_DestructableWalkers.Length; ++i)
            m_DestructableWalkers[i] = null;

        m_NumSpawned = 0;
        m_NumReturned = 0;
        m_SpawnedObstacles = false;


        m_ScyllaLifeUI.value = 1;
        m_LaneWalkerRoot.SetActive(true);
        FFEndlessRunnerBase<HugoController>.Instance.BossPickups(true);
        SetAttackState(eAttackState.Intro);

        bool boss;
        SingletonMonoBehaviour<User>.Instance.GetSetting("TutorialBoss", out boss);

        // A stored completed tutorial marks every task done. Otherwise the tap-target tutorial is
        // shown and the tasks start empty.
        if (boss)
        {
            m_TutorialsComplete = eTutorialTasks.All;
        }
        else
        {
            m_TutorialsComplete = 0;
            SingletonMonoBehaviour<UI>.Instance.TutorialDisplay("Tutorial_TapTarget");
        }

        m_VortexTransform.gameObject.SetActive(false);
        HUDEndlessPage.Instance.PickupUI(false);
        HUDEndlessPage.Instance.HideMenu();

        SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallengeTriple("A_ExplorerExtraordinaire", "Rank{0}_ExplorerExtraordinaire");
		SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_visit, 1);
	}

	public void InitScylla()
    {
		m_ScyllaAnimationManager.Stop();
        ResetScylla(false);
        m_ScyllaSub.gameObject.SetActive(true);
	}

	/// <summary>
	/// Builds the boss track, then the pools, and reports progress from 0 to 1 over the two stages.
	/// Progress p in stage lJobNum maps to (lJobNum + p) / 2; halfway through filling the pools
	/// gives (1 + 0.5) / 2 = 0.75. Each inner job runs to completion and yields only when the timer
	/// asks.
	/// </summary>
	public IEnumerator Load(DecorationLevel lDecorationLevel, YieldTimer lTimer, System.Action<float> lOnProgress)
    {
		int lJobNum = 0;

        // The lambda captures lJobNum, so the increments below shift the range of later progress
        // reports.
        var job = m_BossTrackController.Build(m_CoinStreamController, lDecorationLevel, lTimer, (float lProgress) => { if (lOnProgress != null) { lOnProgress((lJobNum + lProgress) / 2f); } });

		while (job.MoveNext())
		{
			if (lTimer.ShouldYield() == true)
			{
				yield return job.Current;
				lTimer.ResumedFromYield();
			}
		}

		lJobNum++;

		m_themedAssetPools = new GameObject("Asset Pool Group").AddComponent<PooledAssetProvider>();
		// The pool group is parented to this object's parent, so it sits beside this object in the
		// hierarchy.
		m_themedAssetPools.transform.parent = this.transform.parent;

		m_themedAssetPools.CreatePoolGroupsForContext(BossTrackController.kBossThemeContext);

		AssetPool lPool = m_themedAssetPools.AddAssetPoolImmediately(BossTrackController.kBossThemeContext, m_WalkerDestructable);
		lPool.targetInstanceCount = 10;

		lPool = m_themedAssetPools.AddAssetPoolImmediately(BossTrackController.kBossThemeContext, m_WalkerIndestructable);
		lPool.targetInstanceCount = 10;

		lPool = m_themedAssetPools.AddAssetPoolImmediately(BossTrackController.kBossThemeContext, m_CoinAssetPath);
		// Enough coins for three full reward streams.
		lPool.targetInstanceCount = m_CoinStreamRewardCount * 3;

        job = m_themedAssetPools.UpdatePoolInstanceCounts(TrackAssetPoolGroup.UpdateType.Add, lTimer, (float lProgress) => { if (lOnProgress != null) { lOnProgress((lJobNum + lProgress) / 2f); } });

        while (job.MoveNext())
		{
			if (lTimer.ShouldYield() == true)
			{
				yield return job.Current;
				lTimer.ResumedFromYield();
			}
		}

		lJobNum++;

		// The controller stays inactive until the Intro state enables it.
		m_BossTrackController.gameObject.SetActive(false);

		m_IsTrackControllerLoaded = true;
	}

    /// <summary>
    /// Invoked after the defeat animation. It returns all walkers and starts the reward transition.
    /// </summary>
    public void FinishBossBattle_Invoke()
    {
        ReturnAllLaneWalkers();
        SetAttackState(eAttackState.RewardsIntro);
    }

    /// <summary>
    /// Runs from the outro end callback. It enters Complete, sets the player running again and
    /// switches back to the follow camera.
    /// </summary>
    public void EndBossBattle()
    {
        SetAttackState(eAttackState.Complete);

        FFEndlessRunnerBase<HugoController>.Instance.StartRunning(true);
        SingletonMonoBehaviour<CameraController>.Instance.BeginUse("Follow", true);
    }

    /// <summary>
    /// Leaves the battle without running the outro. It resets and hides the track controller.
    /// </summary>
    public void ExitBossBattle()
    {
        SetAttackState(eAttackState.Complete);
        m_BossTrackController.Reset();

        m_BossTrackController.gameObject.SetActive(false);
    }

    /// <summary>
    /// Cancels every Invoke timer on this component, including the chase attack loop and the
    /// lane-walker spawn loop. In the lane-walker round it also cancels walker spawns queued
    /// through InvokeFF and returns all walkers. SaveMeBossResumeGame restarts the schedule for the
    /// current state.
    /// </summary>
    public void PlayerDamaged()
    {
        this.CancelInvoke();

        switch (m_AttackState)
        {
            case eAttackState.LaneWalkers:
                this.CancelInvokeFF("SpawnWalkerInLane_Invoke");
                HideAllTargetUI();
                ReturnAllLaneWalkers();

				string eventName = "Boss";
				Dictionary<string, string> parameters = new Dictionary<string, string>();
				parameters.Add("Death", "1");
				parameters.Add("Death Difficulty Walker", m_BossDifficultyIndex.ToString());
				MetricsManager.LogEventWithParameters(eventName, parameters);
				break;
            case eAttackState.Chase:
				eventName = "Boss";
				parameters = new Dictionary<string, string>();
				parameters.Add("Death", "1");
				parameters.Add("Death Difficulty Chase", m_BossDifficultyIndex.ToString());
				MetricsManager.LogEventWithParameters(eventName, parameters);
				break;

        }
    }

    /// <summary>
    /// Restores the velocity, camera, animation and timers for the state the player was in.
    /// m_LaneWalkerLoopCount is not reset, so a resumed lane-walker round continues its iteration
    /// count.
    /// </summary>
    public void SaveMeBossResumeGame()
    {
        FFEndlessRunnerBase<HugoController>.Instance.TargetVelocity = m_HugoVelocity;

        switch (m_AttackState)
        {
            case eAttackState.LaneWalkers:
                {
                    HUDEndlessPage.Instance.BossUI(true);
                    SingletonMonoBehaviour<CameraController>.Instance.BeginUse("FollowBossLaneWalkers");
                    m_ScyllaAnimationManager.PlayAnimationInstant("Sky_Cycle");
                    this.InvokeRepeating("DoLaneWalkerSpawn_Invoke", 2, m_CurrentBossDifficulty.m_LaneWalker_LoopTime);

                    FFEndlessRunnerBase<HugoController>.Instance.ControlState = eControlState.Boss;
                }
                break;
            case eAttackState.Switch:
                {
                    SingletonMonoBehaviour<CutsceneManager>.Instance.StopCutscene();
                    FFEndlessRunnerBase<HugoController>.Instance.PlayAnimation("Cycle");
                    break;
                }
            case eAttackState.Chase:
                {
                    HUDEndlessPage.Instance.BossUI(true);
                    SingletonMonoBehaviour<CameraController>.Instance.BeginUse("FollowBossChase");
                    m_ScyllaAnimationManager.PlayAnimationInstant("Broom_Cycle");
                    this.Invoke("Attack_Invoke", 1);
                    m_SpellActive = true;

                    FFEndlessRunnerBase<HugoController>.Instance.ControlState = eControlState.Running;
                }
                break;
            case eAttackState.Rewards:
                {
                    SingletonMonoBehaviour<CameraController>.Instance.BeginUse("FollowBossChase");
                    FFEndlessRunnerBase<HugoController>.Instance.ResetToSpawnPoint();
                    FFEndlessRunnerBase<HugoController>.Instance.ControlState = eControlState.Running;
                    break;
                }
            default:
                {
                }
                break;
        }
    }

    /// <summary>
    /// Does nothing if the state is unchanged. Exit work runs while m_AttackState still holds the
    /// old value, and entry work runs after the new value is set. Entry work can call
    /// SetAttackState again, so transitions nest, for example ChaseIntro then Switch.
    /// </summary>
    void SetAttackState(eAttackState lNewState)
    {
        if (lNewState != m_AttackState)
        {
            eAttackState lOldState = m_AttackState;

            EndAttackState(lNewState, lOldState);
            m_AttackState = lNewState;
            BeginAttackState(lNewState, lOldState);
        }
    }

    /// <summary>
    /// Exit work for the state being left, chosen by lOldAttackState.
    /// </summary>
    void EndAttackState(eAttackState lNewAttackState, eAttackState lOldAttackState)
    {
        switch (lOldAttackState)
        {
            case eAttackState.Loading:
                {                   
                    break;
                }
            case eAttackState.Intro:
                {
					// Leaving the intro hands the player both the start and target velocities and
					// starts the character twitch.
					FFEndlessRunnerBase<HugoController>.Instance.BeginBoss(m_StartVelocity, m_HugoVelocity);

					m_ScyllaHandler.Begin_Twitch(m_TwitchInfo);

                    HUDEndlessPage.Instance.FriendChaseUI(false);
                    HUDEndlessPage.Instance.ShowMenu();

                    string eventName = "Boss";
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("Started", "1");
                    parameters.Add("Started Difficulty", m_BossDifficultyIndex.ToString());                    
                    MetricsManager.LogEventWithParameters(eventName, parameters);
                }
                break;
            case eAttackState.LaneWalkersIntro:
                break;
            case eAttackState.LaneWalkers:
                {
                    // CancelInvoke stops the repeating spawn timer and any other Invoke timers.
                    // CancelInvokeFF stops walker spawns still queued by UpdateLaneWalkerSpawns.
                    this.CancelInvoke();
                    this.CancelInvokeFF("SpawnWalkerInLane_Invoke");
                    ReturnAllLaneWalkers();
                    HUDEndlessPage.Instance.BossUI(false);
                    HideAllTargetUI();
                }
                break;
            case eAttackState.ChaseIntro:
                break;
            case eAttackState.Chase:
				{
					this.CancelInvoke();

					m_DoChase = false;
                }
                break;
            case eAttackState.Outro:
                {
                    // Moves this object back to the origin after Outro entry moved it to the exit
                    // point.
                    transform.position = Vector3.zero;
                    IncreaseBossDifficulty();
					FFEndlessRunnerBase<HugoController>.Instance.BossPickups(false);
                    break;
                }
            case eAttackState.Rewards:
            case eAttackState.Idle:
            case eAttackState.Complete:
            case eAttackState.RewardsIntro:
                    break;
        }
    }

    /// <summary>
    /// Entry work for lNewState. Several cases chain into a further SetAttackState.
    /// </summary>
    void BeginAttackState(eAttackState lNewState, eAttackState lOldState)
    {
        switch (lNewState)
        {
            case eAttackState.Loading:
                {
                    if (m_IsTrackControllerLoaded == false)
                    {
                        // Loading is only needed once. Later entries leave the job null, so
                        // LateUpdate moves to Intro on the next frame.
                        m_BossLoadJob = this.Load(DecorationLevel.Beautiful, new YieldTimer(1.0f), null);
                    }
                    else
                    {
                        m_BossLoadJob = null;
                    }
                    break;
                }

            case eAttackState.Intro:
                {                    
                    SingletonMonoBehaviour<CameraController>.Instance.BeginUse("FollowCutscene");
                    FFEndlessRunnerBase<HugoController>.Instance.ControlState = eControlState.Stopped;

                    SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("BossIntro", false, true);
                    m_BossTrackController.gameObject.SetActive(true);

                    // m_AttackState already holds Intro here, so the intro track pieces are
                    // queued. The manual Update below then fills the track from them.
                    SetTrackState(m_AttackState);

                    // Pump the track controller manually, as we want to fill the track before we start the intro sequence
                    m_BossTrackController.Update();
                }
                break;
            case eAttackState.LaneWalkersIntro:
                {
                    // We can go straight into this, as Scylla already exists on the stage in apt places for this mode too.
                    SetTrackState(eAttackState.LaneWalkers);

                    // Resets the round counters and the spell so that DoLaneWalkerSpawn_Invoke
                    // starts counting from zero.
                    m_SpellIndex = 1;
                    m_NumSpawned = 0;
                    m_LaneWalkerLoopCount = 0;
                    m_NextState = eAttackState.LaneWalkers;

                    // Coming from the intro, Scylla is already in place, so LaneWalkers starts
                    // after 0.5 s. Otherwise the switch cutscene plays and EndSwitch_Callback
                    // enters LaneWalkers.
                    if (lOldState == eAttackState.Intro)
                    {
                        Invoke("NextState_Invoke", 0.5f);
                    }
                    else
                    {
                        SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("BossSwitchLaneWalker", false, false);
                        SetAttackState(eAttackState.Switch);
                    }
                }
                break;
            case eAttackState.LaneWalkers:
                {
                    HUDEndlessPage.Instance.BossUI(true);

                    // Places Scylla at the sky camera root before the hide, intro and cycle
                    // animations play.
                    ResetScylla(true);
                    m_ScyllaAnimationManager.Stop();
                    m_ScyllaAnimationManager.PlayAnimationInstant("Sky_Hide");

                    SingletonMonoBehaviour<CameraController>.Instance.BeginUse("FollowBossLaneWalkers");
                    FFEndlessRunnerBase<HugoController>.Instance.ControlState = eControlState.Boss;

                    // The first spawn iteration runs after 2 s and then repeats every
                    // m_LaneWalker_LoopTime seconds until the round ends.
                    this.InvokeRepeating("DoLaneWalkerSpawn_Invoke", 2, m_CurrentBossDifficulty.m_LaneWalker_LoopTime);
                    m_ScyllaAnimationManager.PlayAnimation("Sky_Intro", false);
                    m_ScyllaAnimationManager.PlayAnimationQueued("Sky_Cycle");
                    m_AudioLaugh.PlayClipTimed(m_AudioTime_LaughIntro);
                }
                break;
            case eAttackState.Switch:
                {
                    // Control is stopped and Scylla follows the player's lane until the cutscene
                    // callback ends the switch.
                    ResetScylla(false);
                    FFEndlessRunnerBase<HugoController>.Instance.ControlState = eControlState.Stopped;
                    m_BossFollowCutscene = true;
                }
                break;
            case eAttackState.ChaseIntro:            
                {                                        
                    // We need to switch tracks to the chase directly
                    SetTrackState(eAttackState.Chase);

                    m_NextState = eAttackState.Chase;

                    // From the intro, Chase starts at once. Otherwise it starts through Switch and
                    // the chase cutscene.
                    if (lOldState == eAttackState.Intro)
                    {
                        SetAttackState(m_NextState);
                    }
                    else
                    {
                        SetAttackState(eAttackState.Switch);
                        SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("BossSwitchChase", false, false);
                    }
                }
                break;
            case eAttackState.Chase:
                {
                    // m_ScyllaActive is false, so the next ScyllaChaseMovement call starts the
                    // approach and the attack loop.
                    ResetScylla(false);
                    SingletonMonoBehaviour<CameraController>.Instance.BeginUse("FollowBossChase");
                    FFEndlessRunnerBase<HugoController>.Instance.ControlState = eControlState.Running;

					m_DoChase = true;
                    m_ScyllaActive = false;
                    m_SpawnedObstacles = false;
                }
                break;

            case eAttackState.Idle:
				{
					break;
                }
            case eAttackState.RewardsIntro:
                {
                    HUDEndlessPage.Instance.BossUI(false);
                    m_NextState = eAttackState.Rewards;

                    // Queues the reward and exit tracks before the result cutscene, so they are in
                    // place when Rewards begins.
                    SetTrackState(m_NextState);
                    SetAttackState(eAttackState.Switch);

                    SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("BossSwitchResult", false, false);                    
                    m_SpawnedObstacles = false;
                    break;
                }
            case eAttackState.Rewards:
                {
                    // Any recorded tutorial bit marks the boss tutorial as done for later battles.
                    if ((m_TutorialsComplete & eTutorialTasks.All) != 0)
                    {
                        SingletonMonoBehaviour<User>.Instance.SetSetting("TutorialBoss", true);
                    }

                    SingletonMonoBehaviour<CameraController>.Instance.BeginUse("FollowBossChase");
                    FFEndlessRunnerBase<HugoController>.Instance.ControlState = eControlState.Running;
                    SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("BossPreOutro", false, false);

                    Vector3 lPosition = m_BossTrackController.GetEndTrackPosition();
                    // The outro point is the end of the queued track plus m_OutroOffset along z.
                    lPosition.z += m_OutroOffset;

                    SingletonMonoBehaviour<CutsceneManager>.Instance.SetObjectsPosition(lPosition);

                    SingletonMonoBehaviour<CharacterManager>.Instance.OppositCharacterHandler.transform.position = lPosition;
                }
                break;
            case eAttackState.Outro:
                {
                    HUDEndlessPage.Instance.HideMenu();
                    // m_AttackState is Outro here, so the window narrows and NextTrackPieceNeeded
                    // supplies no more pieces.
                    SetTrackState(m_AttackState);

                    Vector3 lPosition = m_BossTrackController.GetEndTrackPosition();
                    lPosition.z += m_OutroOffset;

                    FFEndlessRunnerBase<HugoController>.Instance.EndBoss(lPosition);

                    SingletonMonoBehaviour<CameraController>.Instance.BeginUse("FollowCutscene");
                    SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("BossOutro", false, false);
                    SingletonMonoBehaviour<CutsceneManager>.Instance.SetObjectsPosition(lPosition);

                    // Moves this object, the cutscene camera pivot and Scylla to the exit point
                    // used by the outro cutscene.
                    transform.position = lPosition;
                    SingletonMonoBehaviour<CutsceneManager>.Instance.CameraPivot.localPosition = lPosition;
                    ResetScylla(false);
                    m_Scylla.localPosition = lPosition;

                    string eventName = "Boss";
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters.Add("Complete", "1");
                    parameters.Add("Complete Difficulty", m_BossDifficultyIndex.ToString());
                    MetricsManager.LogEventWithParameters(eventName, parameters);

                    SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallengeTriple("A_WitchWrangler", "Rank{0}_WitchWrangler");
					SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_defeatScylla, 1);

					// Adds a character-specific mission score for the two listed avatars only.
					switch(SingletonMonoBehaviour<CharacterManager>.Instance.CharacterIndex)
					{
						case (int)eAvatar.Hugo:
							SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_bossHugo, 1);
							break;
						case (int)eAvatar.Hugolina:
							SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore(Mission.EObjectiveType.k_bossHugolina, 1);
							break;
					}
				}
                break;
            case eAttackState.Complete:
                {
                    // Full cleanup when the battle is over: the twitch, timers, coins, chase
                    // state, transforms and HUD.
                    m_ScyllaHandler.End_Twitch();

					this.CancelInvoke();
                    m_CoinStreamController.ReturnAllCoinStreams();
					ScyllaEnd();
                    ResetScylla(false);
                    HUDEndlessPage.Instance.BossUI(false);
                    HUDEndlessPage.Instance.FriendChaseUI(true);
                    HUDEndlessPage.Instance.PickupUI(true);

                    SingletonMonoBehaviour<UI>.Instance.TutorialHide("Tutorial_TapTarget");

                    // The menu is shown again only if the game is still in the boss or endless
                    // state.
                    if (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Boss
                            || SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless)
                    {
                        HUDEndlessPage.Instance.ShowMenu();
                    }
                }
                break;
        }
    }

    public void NextState_Invoke()
    {
        SetAttackState(m_NextState);
    }

    public void LaneWalkersIntro_Invoke()
    {
        SetAttackState(eAttackState.LaneWalkers);
    }

    public void ChaseIntro_Invoke()
    {
        SetAttackState(eAttackState.Chase);
    }

    /// <summary>
    /// Applies the track window and queue contents for a state. Calls with the current state do
    /// nothing. Passing false skips AddNodesAhead, so the new pieces are added on a later request.
    /// </summary>
    void SetTrackState(eAttackState lNewState, bool lUpdateActiveTracksImmediately = true)
    {
        if (lNewState != m_TrackState)
        {
            m_TrackState = lNewState;

            switch (lNewState)
            {
                case eAttackState.Intro:
                    m_BossTrackController.m_TrackNodesBehind = 4;
                    m_BossTrackController.m_TrackNodesAhead = 2;

                    for (int i = 0; i < m_IntroTracks.Length; ++i)
                    {
                        TrackQueueItem v = new TrackQueueItem();
                        m_IntroTracks[i].Set(v);

                        m_BossTrackController.queue.PushBack(v);
                    }
                    break;
                case eAttackState.LaneWalkers:
                    m_BossTrackController.m_TrackNodesBehind = 4;
                    m_BossTrackController.m_TrackNodesAhead = 2;
                    break;
                case eAttackState.Chase:
                    m_BossTrackController.m_TrackNodesBehind = 4;
                    m_BossTrackController.m_TrackNodesAhead = 3;
                    break;
                case eAttackState.Rewards:
                    m_BossTrackController.m_TrackNodesBehind = 2;
                    m_BossTrackController.m_TrackNodesAhead = 3;

                    // Clear the chase track, insert the rewards (plus initial repeating track, probably)
                    m_BossTrackController.queue.Clear();
                    // Cleared here so that the outro event can fire again in this reward phase.
                    m_PlacedOutroTrack = false;

                    // Insert the reward track - this includes the end of boss sequence animation
                    {
                        TrackQueueItem v = new TrackQueueItem();
                        m_RewardTracks[0].Set(v);

                        m_BossTrackController.queue.PushBack(v);
                    }

                    // Insert the exit track
                    for (int i = 0; i < m_ExitTracks.Length; ++i)
                    {
                        TrackQueueItem v = new TrackQueueItem();
                        m_ExitTracks[i].Set(v);

                        m_BossTrackController.queue.PushBack(v);
                    }
                    break;
                case eAttackState.Outro:
                    m_BossTrackController.m_TrackNodesBehind = 2;
                    m_BossTrackController.m_TrackNodesAhead = 3;
                    break;
            }

            if (lUpdateActiveTracksImmediately == true)
            {
                m_BossTrackController.AddNodesAhead();
            }
        }
    }

    /// <summary>
    /// Moves to the next round with wraparound. With the default two entries, index 0 goes to 1
    /// (ChaseIntro) and 1 goes back to 0 (LaneWalkersIntro), so the rounds alternate.
    /// </summary>
    public void SetNextAttackState_Invoke()
    {
        m_CurrentAttackIndex = (m_CurrentAttackIndex + 1) % m_Sequence.Length;
        SetAttackState(m_Sequence[m_CurrentAttackIndex]);
    }

    /// <summary>
    /// Called with a blend time by the intro cutscene to move toward the lane-walker camera.
    /// </summary>
    public void IntroCameraBlend_Callback(float lTime)
    {
        SingletonMonoBehaviour<CameraController>.Instance.BeginUse("FollowBossLaneWalkers", lTime);
    }

    public void OutroCameraBlend_Callback(float lTime)
    {
        SingletonMonoBehaviour<CameraController>.Instance.BeginUse("Follow", lTime);
    }

    /// <summary>
    /// Called when the intro cutscene ends. It starts the first lane-walker round, or skips to
    /// rewards when debugSkipBoss is on.
    /// </summary>
    public void EndIntro_Callback()
    {
        if (!debugSkipBoss)
        {
            SetAttackState(eAttackState.LaneWalkersIntro);
        }
        else
        {
            SetAttackState(eAttackState.RewardsIntro);
        }
    }

    public void EndOutro_Callback()
    {
        EndBossBattle();
    }

    /// <summary>
    /// Ends the lane follow, then enters the phase recorded before the cutscene.
    /// </summary>
    public void EndSwitch_Callback()
    {
        m_BossFollowCutscene = false;

        SetAttackState(m_NextState);
    }

    /// <summary>
    /// Piece request from the track controller, answered by m_TrackState.
    /// </summary>
    TrackQueueItem NextTrackPieceNeeded(BossTrackController controller)
    {
        switch (m_TrackState)
        {
            case eAttackState.Chase:
                // Dropping to Idle without AddNodesAhead means exactly one chase piece is served
                // per chase track state. Later requests fall through to the repeating track.
                SetTrackState(eAttackState.Idle, false);

                if ((m_TutorialsComplete & eTutorialTasks.Chase) == 0)
                {
                    return m_ChaseTutorialLaneItem.CreateTrackQueueItem();
                }

                int i = m_ChaseIndexBag.Next();
                
                return m_ChaseLaneItems[i].CreateTrackQueueItem();
            case eAttackState.Rewards:
                TrackQueueItem v = controller.GetNextFromQueue();

                // The first empty pull means the reward and exit tracks are all placed, so
                // listeners get the end position once. Null is still returned to the controller.
                if (v == null && m_PlacedOutroTrack == false)
                {
                    if (OnOutroTrackPlaced != null)
                    {
                        OnOutroTrackPlaced(m_BossTrackController.GetEndTrackPosition());
                    }
                    m_PlacedOutroTrack = true;
                }
                return v;
            case eAttackState.Intro:
                return controller.GetNextFromQueue();
            case eAttackState.Outro:
                return null;
            case eAttackState.LaneWalkers:
            default:
                return m_RepeatingTrack.CreateTrackQueueItem();
        }
    }

	/// <summary>
	/// In Chase, clearing m_DoChase makes Scylla pull back and then start the next round. In
	/// Rewards, it starts the outro.
	/// </summary>
	public void ChaseEnd()
	{
		switch(m_AttackState)
		{
			case eAttackState.Chase:
				m_DoChase = false;
				break;
			case eAttackState.Rewards:
				SetAttackState(eAttackState.Outro);
				break;
		}
    }

    /// <summary>
    /// Starts or stops the endless-run chase mini-game. Starting ends any track-side appearance,
    /// resets Scylla and sets ChaseGame directly, without entry hooks.
    /// </summary>
    public void ScyllaGameChase(bool lActive)
    {
        if (lActive)
        {
            TrackSideScyllaEnd();
            InitScylla();
			m_AttackState = eAttackState.ChaseGame;
            m_FirstSpell = false;
            m_DoChase = true;
            m_ScyllaActive = false;
        }
        else
        {
            m_DoChase = false;
        }
    }

    /// <summary>
    /// Runs once Scylla has fully pulled back in the mini-game. It cancels the spell loop and parks
    /// the state at Complete.
    /// </summary>
    public void ScyllaGameChaseReset()
    {
		m_DoChase = false;
		ResetScylla(false);
		ScyllaEnd();
		CancelChaseSpell();
		m_AttackState = eAttackState.Complete;
	}

	/// <summary>
	/// Moves Scylla in and out of the chase and starts the attack loop on arrival.
	/// </summary>
	void ScyllaChaseMovement()
	{
        if (m_DoChase)
		{
			if (!m_ScyllaActive)
			{
				m_ScyllaActive = true;
                // With a value of 2, progress rises 0.5 per second and reaches 1 after 2 s.
                m_ChaseDistanceTime = 2;
				m_SpellIndex = 0;
				m_Distance = 0;
				m_Scylla.LookAt(FFEndlessRunnerBase<HugoController>.Instance.m_HugoTransform.position);
				m_Collider.enabled = true;
				m_ScyllaAnimationManager.PlayAnimation("Broom_Cycle", false);

				if (!m_SpellActive)
				{
					this.Invoke("Attack_Invoke", 1);
					m_SpellActive = true;
				}
            }

            if (m_Distance < 1.0f)
            {
                m_Distance += (1.0f / m_ChaseDistanceTime) * Time.deltaTime;

                if (m_Distance >= 1.0f)
                {
                    m_Distance = 1.0f;
                }

                m_ScyllaDistance = m_ScyllaDistanceCurve.Evaluate(m_Distance);                
            }
            else
            {
                // Once the approach is complete, Scylla bobs around the full distance instead of
                // holding still.
                Vector3 lTransformPosition = Vector3.zero;

                m_ScyllaTimer += Time.deltaTime;

                // Height is the bob scaled by 0.1 around 0.5. x samples the same curve at a fifth
                // of the speed, and the distance adds the curve sampled backwards at a tenth of
                // the speed.
                lTransformPosition.y = ((m_ScyllaBob.Evaluate(m_ScyllaTimer) * 0.1f) + 0.5f);
                lTransformPosition.x = m_ScyllaBob.Evaluate(m_ScyllaTimer * 0.2f);

                m_ScyllaDistance = m_ScyllaDistanceCurve.Evaluate(m_Distance) +
                    (m_ScyllaBob.Evaluate(-(m_ScyllaTimer * 0.1f)));

                m_ScyllaSub.localPosition = lTransformPosition;
            }

            // FollowManager receives the distance every chasing frame.
            SingletonMonoBehaviour<FollowManager>.Instance.UpdateDistance(m_ScyllaDistance, m_Scylla);
        }
        else
        {
            // Pulling back cancels the spell loop and lowers progress at 1 per second, so a full
            // retreat from 1 takes one second.
            if (m_Distance > 0.0f)
            {
                CancelChaseSpell();

                m_Distance -= Time.deltaTime;
                SingletonMonoBehaviour<FollowManager>.Instance.UpdateDistance(m_ScyllaDistanceCurve.Evaluate(m_Distance), m_Scylla);

                if (m_Distance <= 0.0f)
                {
                    // A finished chase round moves to the next round in m_Sequence. A finished
                    // mini-game resets instead.
                    switch (m_AttackState)
                    {
                        case eAttackState.Chase:
                            ScyllaEnd();
                            SetNextAttackState_Invoke();
                            break;
                        case eAttackState.ChaseGame:                        
                            ScyllaGameChaseReset();
                            break;
                    }
                }
            }
        }
	}

    /// <summary>
    /// Only acts while the loop is flagged active. It cancels each scheduled step of the chase
    /// attack and stops its sounds.
    /// </summary>
    void CancelChaseSpell()
    {
		if (m_SpellActive)
		{
			m_SpellActive = false;
			this.CancelInvoke("Laugh_Invoke");
			this.CancelInvoke("Attack_Invoke");
			this.CancelInvoke("CastSpell_Invoke");
			this.CancelInvoke("CastSpellParticle_Invoke");

			m_AudioCast.Stop();
			m_AudioLaugh.Stop();
			m_AudioFloorExplosion.Stop();
		}
    }

	/// <summary>
	/// Instant Laugh_Invoke then animation
	/// </summary>
	void Laugh_Invoke()
	{
		m_AudioLaugh.PlayClip();
		m_ScyllaAnimationManager.PlayAnimation("Broom_Laugh", false);
		m_ScyllaAnimationManager.PlayAnimation(AnimationManager.ePLayType.Queue, "Broom_Cycle");
		// Keeps the attack loop going after a hit spell by scheduling the next attack 2 to 3 s
		// later.
		this.Invoke("Attack_Invoke", Random.Range(2f, 3f));
	}

	/// <summary>
	/// One chase cast, which does nothing unless Scylla is shown and the loop is active. It plays
	/// the cast on alternating hands, schedules the particle and the landing, and schedules the
	/// next cast for non-hit spells.
	/// </summary>
	void Attack_Invoke()
	{
		if (m_ScyllaSub.gameObject.activeSelf && m_SpellActive)
		{
			// Clears any shock from the previous hit before the new cast.
			FFEndlessRunnerBase<HugoController>.Instance.ShockState(false);

			m_SpellPositionIndex = Random.Range(0, m_Positions.Length);

			if (m_RightHandCast)
			{
				m_ScyllaAnimationManager.PlayAnimation("Broom_Right_Cast", false);
				m_Spells[m_SpellIndex].m_HandSpell.transform.ObjectAttach(m_RightHand);
				m_HandPos = m_RightHand;
			}
			else
			{
				m_ScyllaAnimationManager.PlayAnimation("Broom_Left_Cast", false);
				m_Spells[m_SpellIndex].m_HandSpell.transform.ObjectAttach(m_LeftHand);
				m_HandPos = m_LeftHand;
			}

			m_RightHandCast = !m_RightHandCast;

			m_ScyllaAnimationManager.PlayAnimation(AnimationManager.ePLayType.CrossFadeQueue, "Broom_Cycle");

			this.Invoke("CastSpell_Invoke", m_SpellDelay);
			this.Invoke("CastSpellParticle_Invoke", m_Spells[m_SpellIndex].m_SpellParticleDelay);

			if (!m_Spells[m_SpellIndex].m_Hit)
			{
				// The chase spell (index 0) repeats after 1 to 1.5 s. Other spells repeat after
				// 1.8 to 3 s.
				if (m_SpellIndex == 0)
				{
					this.Invoke("Attack_Invoke", Random.Range(1.0f, 1.5f));
				}
				else
				{
					this.Invoke("Attack_Invoke", Random.Range(1.8f, 3f));
				}

			}
		}        
    }

    void CastSpellParticle_Invoke()
    {
        m_Spells[m_SpellIndex].m_HandSpell.SetActive(true);
    }
	/// <summary>
	/// Lands the spell at the chosen position, with the bolt facing the casting hand. It checks the
	/// same conditions as Attack_Invoke, so a cancelled loop drops a landing that is still pending.
	/// </summary>
	void CastSpell_Invoke()
	{
		if (m_ScyllaSub.gameObject.activeSelf && m_SpellActive)
		{
			m_Spells[m_SpellIndex].m_HandSpell.SetActive(false);
			m_AudioCast.PlayClip();

			Vector3 lPosition = m_Positions[m_SpellPositionIndex].transform.localPosition;
			lPosition.z += m_Spells[m_SpellIndex].m_Offset;

			m_Spells[m_SpellIndex].m_LightningBolt.transform.localPosition = lPosition;
			m_Spells[m_SpellIndex].m_LightningBolt.transform.LookAt(m_HandPos.position);
			m_Spells[m_SpellIndex].m_LightningBolt.SetActive(true);

            PlayExplosion();

            // In the mini-game, the first landed spell is reported to the player controller once.
            if (m_AttackState == eAttackState.ChaseGame)
            {
                if (!m_FirstSpell)
                {
                    m_FirstSpell = true;
                    FFEndlessRunnerBase<HugoController>.Instance.ScyllaChase_FirstSpell();
                }
            }

			if (m_Spells[m_SpellIndex].m_Shake)
			{
				m_ChaseCameraBehaviour.CamersShake = true;
				this.Invoke("StopShake_Invoke", 0.5f);
			}

			if (m_Spells[m_SpellIndex].m_Hit)
			{
				FFEndlessRunnerBase<HugoController>.Instance.ShockState(true);
				Laugh_Invoke();
			}
		}
		
	}

	public void StopShake_Invoke()
	{
		m_ChaseCameraBehaviour.CamersShake = false;

	}
    
    /// <summary>
    /// Places the first free explosion at the bolt and plays the explosion sound. When all
    /// explosions are busy, neither plays.
    /// </summary>
    void PlayExplosion()
    {
        GameObject lExplosion = null;

        for (int i = 0; i < m_Spells[m_SpellIndex].m_Explosions.Length; ++i)
        {
            if (!m_Spells[m_SpellIndex].m_Explosions[i].activeSelf)
            {
                lExplosion = m_Spells[m_SpellIndex].m_Explosions[i];
                break;
            }
        }

        if (lExplosion != null)
        {
            lExplosion.transform.position = m_Spells[m_SpellIndex].m_LightningBolt.transform.position;
            lExplosion.SetActive(true);

            m_AudioFloorExplosion.PlayClip();
        }
	}

    #region Lane Walker Mode

    /// <summary>
    /// One repeating lane-walker iteration. For example, with m_LaneWalker_Count 3, calls 1 to 3
    /// spawn and cast, and the fourth call ends the round.
    /// </summary>
    void DoLaneWalkerSpawn_Invoke()
    {
        ++m_LaneWalkerLoopCount;

		if (m_LaneWalkerLoopCount <= m_CurrentBossDifficulty.m_LaneWalker_Count)
        {
            if (m_SpawnLaneWalkers)
            {
                UpdateLaneWalkerSpawns();
            }

			m_ScyllaAnimationManager.PlayAnimation("Sky_Cast", false);
            m_ScyllaAnimationManager.PlayAnimation(AnimationManager.ePLayType.Queue, "Sky_Cycle");
			m_AudioCast.PlayClipTimed(m_AudioTime_Cast);
			m_AudioLaugh.PlayClipTimed(m_AudioTime_LaughCast);

			this.Invoke("LaneWalkerEndSpell_Invoke", 2.2f);
            // The hand particle appears after the spell's particle delay and is hidden again 2.2 s
            // after the cast.
            this.Invoke("LaneWalkerEndSpellPsrticle_Invoke", m_Spells[m_SpellIndex].m_SpellParticleDelay);
        }
        else
        {
            m_ScyllaAnimationManager.PlayAnimation("Sky_Outro", false);
            m_AudioScream.PlayClip();

			// Entering Idle cancels every Invoke timer as it leaves LaneWalkers, so the
			// end-animation invoke must be scheduled after this line.
			SetAttackState(eAttackState.Idle);
			// ChaseIntro has no case in SetTrackState, so only the repeating track is served until
			// the next round sets its own track state.
			SetTrackState(eAttackState.ChaseIntro);
            this.Invoke("LaneWalkerEndAnimation_Invoke", 2.0f);
        }
    }

    void LaneWalkerEndSpellPsrticle_Invoke()
    {
		m_HandPos = m_LeftHand;
		m_Spells[m_SpellIndex].m_HandSpell.transform.ObjectAttach(m_HandPos);
		m_Spells[m_SpellIndex].m_HandSpell.SetActive(true);
        m_AudioSkySpell.PlayClip();
    }

	void LaneWalkerEndSpell_Invoke()
	{
		m_Spells[m_SpellIndex].m_HandSpell.SetActive(false);
	}

	void LaneWalkerEndAnimation_Invoke()
	{
		SetNextAttackState_Invoke();
	}

    /// <summary>
    /// Handles taps on boulders and keeps each lane's target markers over its walker. A tap on a
    /// tracked walker stops the spawn loop and sends the boulder back at the boss.
    /// </summary>
    void UpdateLaneWalkers()
	{
        ReturnFireObject lHit = null;

        if (WasTapped)
        {
            Vector3 lInput = GetTapPosition;
            Ray ray = SingletonMonoBehaviour<CameraController>.Instance.mainCamera.ScreenPointToRay(lInput);
            RaycastHit hit;

            // Ray length is 100. The mask 512 is 1 << 9, so only colliders on layer 9 count.
            if (Physics.Raycast(ray, out hit, 100, 512))
            {
                lHit = hit.collider.gameObject.GetComponentInParent<ReturnFireObject>();
                // The first two tapped hits complete the two boulder-tap tutorial steps and set
                // the time scale back to 1.
                if ((m_TutorialsComplete & eTutorialTasks.BoulderTap1) == 0)
                {
                    m_TutorialsComplete |= eTutorialTasks.BoulderTap1;
                    Time.timeScale = 1;
                }
                else if ((m_TutorialsComplete & eTutorialTasks.BoulderTap2) == 0)
                {
                    m_TutorialsComplete |= eTutorialTasks.BoulderTap2;
                    Time.timeScale = 1;
                }
            }
        }

        for (int i = 0; i < m_DestructableWalkers.Length; ++i)
        {
            if (m_DestructableWalkers[i] != null)
            {                
                UISprite tutorialUISprite = SingletonMonoBehaviour<UI>.Instance.GetSprite("ManagedSprite Target" + (i + 1));

                Renderer lRenderer = m_DestructableWalkers[i].m_Mesh;

                // Both markers follow the walker through its CurvedWorld bend point: one over the
                // mesh centre and one over the walker root.
                NGUIMath.OverlayPosition(tutorialUISprite.transform, VacuumShaders.CurvedWorld.CurvedWorld_GlobalController.@get.GetBendPoint(lRenderer.bounds.center), Camera.main);
                NGUIMath.OverlayPosition(m_TutorialUI[i], VacuumShaders.CurvedWorld.CurvedWorld_GlobalController.@get.GetBendPoint(m_DestructableWalkers[i].m_Root.position), Camera.main);

                if(lHit != null)
                {
                    if(lHit == m_DestructableWalkers[i])
                    {
                        // ReturnFireHit restarts this loop once no returned boulders are left in
                        // flight.
                        this.CancelInvoke("DoLaneWalkerSpawn_Invoke");

						tutorialUISprite.gameObject.SetActive(false);
						m_TutorialUI[i].gameObject.SetActive(false);

						// The started check keeps a walker from being sent back twice.
						if (lHit.started == false)
                        {
                            lHit.StartReturnFire(m_ReturnServeCurve, 0.5f, m_HitPosition, ReturnFireHit, ReturnFireHitFinished);
							m_AudioBoulderTap.PlayClip();

							m_NumReturned++;
                        }

                        // The slot is cleared, but the pool token stays until
                        // ReturnFireHitFinished returns the walker.
                        m_DestructableWalkers[i] = null;                        
                    }
                }
            }
        }
	}

    /// <summary>
    /// Boulder landed on the boss. It removes one in-flight return, takes a life, plays the hit or
    /// defeat, and starts a coin stream on every hit, including the last.
    /// </summary>
    void ReturnFireHit(ReturnFireObject lSource)
    {
        m_NumReturned--;

        if (m_ScyllaLife > 0)
        {
            m_ScyllaAnimationManager.Stop();
            m_ScyllaLife--;

            if(m_ScyllaLife >= 0)
            {
                // The life bar is the fraction of life left; for example, with 5 lives, one hit
                // leaves 4 and sets 1/5 × 4 = 0.8.
                m_ScyllaLifeUI.value = (1.0f / m_CurrentBossDifficulty.m_ScyllaLife) * m_ScyllaLife;
            }

            if (m_ScyllaLife == 0)
            {               
                m_ScyllaAnimationManager.PlayAnimationInstant("Sky_Defeat");
                m_ScyllaAnimationManager.PlayAnimation(AnimationManager.ePLayType.Queue, "Sky_Hide");
                m_VortexTransform.gameObject.SetActive(true);

                m_AudioRockHit.PlayClip();
                m_AudioDefeat.PlayClip();                
                
                // Rewards begin once the defeat animation has played out.
                this.Invoke("FinishBossBattle_Invoke", m_ScyllaAnimationManager.GetAnimationLength("Sky_Defeat"));
            }
            else if (m_ScyllaLife > 0)
            {
                m_ScyllaAnimationManager.PlayAnimationInstant("Sky_Hit");
                m_ScyllaAnimationManager.PlayAnimation(AnimationManager.ePLayType.Queue, "Sky_Cycle");

                m_AudioRockHit.PlayClip();
                m_AudioScyllaHit.PlayClip();

                // No more targets, so invoke the attack again (depends how many we're up against)...
                if (m_NumReturned == 0)
                {
                    // Restarts spawning one second after the hit animation, then every loop time.
                    this.InvokeRepeating("DoLaneWalkerSpawn_Invoke", m_ScyllaAnimationManager.GetAnimationLength("Sky_Hit") + 1, m_CurrentBossDifficulty.m_LaneWalker_LoopTime);
                }
            }

            float lInterval = m_CoinStreamInterval;
            m_CoinStreamController.StartCoinStream(m_themedAssetPools, BossTrackController.kBossThemeContext, Vector3.zero, m_HitPosition, m_CoinStreamSpawnRadius, m_CoinStreamSpawnVelocity, m_CoinAssetPath, m_CoinStreamRewardCount, lInterval);
        }
    }

    /// <summary>
    /// Gives the returned walker back to its pool once its return-fire path finishes.
    /// </summary>
    void ReturnFireHitFinished(ReturnFireObject lSource)
    {
		ReturnWalker(lSource.GetComponent<BossWalkerController>());
    }

    /// <summary>
    /// Queues the walkers for one iteration, one line at a time. The last line is flagged, and
    /// SpawnWalkerInLane_Invoke receives that flag as lDestructable, so only the last line's
    /// walkers are tappable.
    /// </summary>
    void UpdateLaneWalkerSpawns()
    {
        bool lOuterOfLine = false;
        float lOffset = m_StartLaneOffset;

        int lSpawnedThisLine = 0;
        int lSlotIdx = 0;
		float lTimeOffset = 0;

		for (int lLine = 0; lLine < m_CurrentBossDifficulty.m_LaneWalker_Lines; ++lLine)
        {
            if (lLine == m_CurrentBossDifficulty.m_LaneWalker_Lines - 1)
            {
                lOuterOfLine = true;
            }

            lSpawnedThisLine = m_LaneSpawnBag.Next();

            // If we have a solid line, force all of the other walkers to roll out of the way instead 
            if ((lSpawnedThisLine & 0x8) != 0)
            {
                eWalker lWalkerMode = eWalker.Walk;
                lSlotIdx = 0;

				for (; lSlotIdx < 3; ++lSlotIdx)
                {
                    // A solid line spawns in all three lanes. Set lanes walk and the rest roll,
                    // except in the last line where all of them roll. For example, 13 (binary
                    // 1101) has bit 3 set, so lanes 0 and 2 walk and lane 1 rolls.
                    if (lOuterOfLine == false && ((lSpawnedThisLine & (1 << lSlotIdx)) != 0))
                    {
                        lWalkerMode = eWalker.Walk;
                    }
                    else
                    {
                        lWalkerMode = eWalker.Roll;
                    }

					// The delay passed on is slot × 0.1 + 2 × lOffset. With a start offset of 0.5,
					// slot 2 of the first line spawns at 0.2 + 0.5 + 0.5 = 1.2 s, and each later
					// line adds twice m_LaneWalker_Offset.
					lTimeOffset = lSlotIdx * 0.1f + lOffset;
					this.InvokeFF("SpawnWalkerInLane_Invoke", lTimeOffset + lOffset, lSlotIdx, lOuterOfLine, lWalkerMode);
					m_NumSpawned++;
                }
            }
            else
            {
                // Without the solid bit, only the set lanes spawn, each in Random mode.
                lSlotIdx = 0;

				for (; lSlotIdx < 3; ++lSlotIdx)
                {
                    if ((lSpawnedThisLine & (1 << lSlotIdx)) != 0)
                    {
                        lTimeOffset = lSlotIdx * 0.1f + lOffset;
                        this.InvokeFF("SpawnWalkerInLane_Invoke", lTimeOffset + lOffset, lSlotIdx, lOuterOfLine, eWalker.Random);
                        m_NumSpawned++;
                    }
                }
            }

            lOffset += m_CurrentBossDifficulty.m_LaneWalker_Offset;
        }
    }

    /// <summary>
    /// Spawns one walker at walker speed in lane lLane. A destructable walker takes the lane's
    /// target slot and shows its marker; any other walker gets the given movement mode.
    /// </summary>
    public void SpawnWalkerInLane_Invoke(int lLane, bool lDestructable, eWalker lWalkerMode)
    {
        // Walkers move at a multiple of the player's target velocity; for example, 16 × 1.2 gives
        // 19.2.
        float lWalkerSpeed = FFEndlessRunnerBase<HugoController>.Instance.TargetVelocity * m_CurrentBossDifficulty.m_LaneWalker_Speed;

        BossWalkerController v = Spawn(lLane, lWalkerSpeed, lDestructable ? m_WalkerDestructable : m_WalkerIndestructable);

        if (lDestructable == true)
        {
            // A destructable walker still in this lane is finished and returned before the new one
            // takes its slot.
            if (m_DestructableWalkers[lLane] != null)
            {
                OnSplineWalkerFinished(m_DestructableWalkers[lLane].SplineWalkerController);
            }
            m_DestructableWalkers[lLane] = v.GetComponent<ReturnFireObject>();

            UISprite tutorialUISprite = SingletonMonoBehaviour<UI>.Instance.GetSprite("ManagedSprite Target" + (lLane + 1));
            tutorialUISprite.gameObject.SetActive(true);

			// The tutorial marker stays visible until both boulder-tap steps are done.
			if ((m_TutorialsComplete & eTutorialTasks.BoulderTap1) == 0 ||
				(m_TutorialsComplete & eTutorialTasks.BoulderTap2) == 0)
			{
                m_TutorialUI[lLane].gameObject.SetActive(true);
			}
        }
        else
        {
            ElCrocoSplineWalker w = v.gameObject.GetComponent<ElCrocoSplineWalker>();
            w.Mode = lWalkerMode;
        }
    }

    /// <summary>
    /// Maps lane 0, 1 or 2 to x of −LaneWidth, 0 or +LaneWidth, with z set m_SpawnDistance behind
    /// the player's collision front. Returns null when there is no player controller.
    /// </summary>
    public BossWalkerController Spawn(int laneIdx, float walkerSpeed, string prefabPath)
    {
        if (FFEndlessRunnerBase<HugoController>.Instance != null)
        {
            Vector3 spawnPos = new Vector3((laneIdx - 1) * FFEndlessRunnerBase<HugoController>.Instance.LaneWidth, 0, FFEndlessRunnerBase<HugoController>.Instance.GetHugoCollisionFront().z - m_SpawnDistance);

            return SpawnWalker(spawnPos, walkerSpeed, prefabPath);
        }

        return null;
    }

	public BossWalkerController SpawnWalker(Vector3 pos, float walkerSpeed, string resManPath)
	{
		AssetToken token;

		bool result = m_themedAssetPools.TakeAsset(resManPath, BossTrackController.kBossThemeContext, out token);
		BossWalkerController lWalker = token.GetCachedComponent<BossWalkerController>();

		// Dictionary.Add throws on a duplicate key, so each taken instance must have been returned
		// through ReturnWalker before it is taken again.
		m_ActiveWalkerTokens.Add(lWalker, token);

		lWalker.gameObject.SetActive(true);
		lWalker.speed = walkerSpeed;
		lWalker.transform.parent = m_LaneWalkerRoot.transform;
        lWalker.transform.position = pos;
        lWalker.Initialise(m_WalkerMaxDistance, OnSplineWalkerFinished);

        // A negative spawn distance puts walkers ahead of the player, so their speed is made
        // negative. Otherwise it is made positive.
        if (m_SpawnDistance < 0)
        {
			lWalker.speed = Mathf.Abs(lWalker.speed) * -1;
        }
		else
		{
			lWalker.speed = Mathf.Abs(lWalker.speed);
		}

		return lWalker;
    }

	/// <summary>
	/// Only walkers with a stored token are returned, so a second call for the same walker does
	/// nothing.
	/// </summary>
	public void ReturnWalker(BossWalkerController lWalker)
	{
		if (m_ActiveWalkerTokens.ContainsKey(lWalker))
		{
			m_ActiveWalkerTokens[lWalker].Return();
			m_ActiveWalkerTokens.Remove(lWalker);
		}
	}

    /// <summary>
    /// Called when a walker ends its path and when a lane slot is cleared. It hides that lane's
    /// markers, drops an in-flight return if the boulder had started, clears the slot and returns
    /// the walker to its pool.
    /// </summary>
    private void OnSplineWalkerFinished(BossWalkerController lWalker)
    {
        for (int i = 0; i < m_DestructableWalkers.Length; ++i)
        {
            if (m_DestructableWalkers[i] != null)
            {
                if (m_DestructableWalkers[i].SplineWalkerController == lWalker)
                {
                    UISprite tutorialUISprite = SingletonMonoBehaviour<UI>.Instance.GetSprite("ManagedSprite Target" + (i + 1));
                    tutorialUISprite.gameObject.SetActive(false);
					m_TutorialUI[i].gameObject.SetActive(false);

                    if (m_DestructableWalkers[i].started)
                    {
                        m_NumReturned--;
                    }

                    m_DestructableWalkers[i] = null;

                    break;
                }
            }
        }

		ReturnWalker(lWalker);
    }

    /// <summary>
    /// Finishes any walker still in a slot and hides the markers for all three lanes.
    /// </summary>
    void HideAllTargetUI()
    {
        for (int j = 0; j < 3; ++j)
        {
            if (m_DestructableWalkers[j] != null)
            {
                OnSplineWalkerFinished(m_DestructableWalkers[j].SplineWalkerController);
            }
            UISprite tutorialUISprite = SingletonMonoBehaviour<UI>.Instance.GetSprite("ManagedSprite Target" + (j + 1));
            tutorialUISprite.gameObject.SetActive(false);

			m_TutorialUI[j].gameObject.SetActive(false);
        }
    }

	void ReturnAllLaneWalkers()
	{
		// The keys are copied first because ReturnWalker removes entries, and changing a
		// Dictionary while enumerating it throws.
		var lWalkerList = new List<BossWalkerController>(m_ActiveWalkerTokens.Keys);

		for (int i = 0; i < lWalkerList.Count; ++i)
		{
			this.ReturnWalker(lWalkerList[i]);
		}
	}
    #endregion
    /// <summary>
    /// Clears the stored flag so that the next battle shows the tutorial again.
    /// </summary>
    public void ResetTutorial()
    {
        SingletonMonoBehaviour<User>.Instance.SetSetting("TutorialBoss", false);
    }

    /// <summary>
    /// The boss is unlocked when the letter pickup manager reports today's set complete.
    /// </summary>
    public bool IsUnlocked()
    {
        return SingletonMonoBehaviour<LetterPickupManager>.Instance.TodayComplete;
    }

    /// <summary>
    /// Sets up the track-side appearance in endless mode only. Scylla and the vortex are placed at
    /// lPosition, and the model stays hidden until the player approaches.
    /// </summary>
    public void TrackSideScyllaStart(Vector3 lPosition)
    {
        if (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless)
        {
            m_AttackState = eAttackState.TrackSide;

            m_TrackSideVortexTransform.position = m_Scylla.position = lPosition;
            m_ScyllaSub.gameObject.SetActive(false);

            // The new scylla model is too small
            m_ScyllaSub.localScale = Vector3.one * 1.5f;

            m_TrackSideState = eTrackSideState.Wait;
        }
    }

    /// <summary>
    /// Restores the normal scale and transform and hides the vortex, but only if the track-side
    /// mode is active.
    /// </summary>
    public void TrackSideScyllaEnd()
    {
        if (m_AttackState == eAttackState.TrackSide)
        {
            m_AttackState = eAttackState.Idle;
            m_ScyllaSub.localScale = Vector3.one;
            ResetScylla(false);
            m_ScyllaAnimationManager.Stop();
            m_TrackSideVortexTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Turns Scylla to face the player every frame. In Wait, it reveals her once the player is
    /// close; for example, with Scylla at z 100 and m_Distance_Appear at 40, she appears once the
    /// player's front passes z 60.
    /// </summary>
    void TrackSideUpdate()
    {
        Vector3 lHugoPos = FFEndlessRunnerBase<HugoController>.Instance.GetHugoCollisionFront();
        m_Scylla.localRotation = Quaternion.LookRotation(lHugoPos - m_Scylla.position);

        switch (m_TrackSideState)
        {
            case eTrackSideState.Wait:
                if (lHugoPos.z > m_Scylla.position.z - m_Distance_Appear)
                {
                    m_ScyllaSub.gameObject.SetActive(true);
                    
                    m_ScyllaAnimationManager.PlayAnimation("Broom_VortexEntrance", false);
                    m_TrackSideVortexTransform.gameObject.SetActive(true);

                    m_AudioVortex.PlayClip();

                    m_AudioLaugh.PlayClipTimed(1);
                    m_TrackSideState = eTrackSideState.Appear;
                }
                break;
            default:
                break;
        }
    }

	public void AddDeathMetrics(Dictionary<string, string> metrics)
	{
		Debug.LogWarning("TODO - Death metrics when dying in boss battle");
	}

	void Debug_Menu()
	{
		// Adds the autoplay toggle to the debug menu, which sets m_DebugAutoPlay through
		// BossToggleCallback.
		MoonBug.AddToggle(-1, "AutoPlay Boss", m_DebugAutoPlay, BossToggleCallback);
	}

	void BossToggleCallback(bool lState)
	{
		m_DebugAutoPlay = lState;
	}
}
