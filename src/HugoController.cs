/*
 * Drives the player character of an endless runner. Each frame Update reads buffered input,
 * UpdateDriving accelerates the character and advances it along its lane while scoring distance,
 * and UpdateMotion integrates jump height, casts a capsule down to find the floor and writes every
 * transform through UpdatePositions. A state machine moves between stopped, running, boss, respawn
 * flight, scripted animation and damaged. SetState runs EndState for the old state, clears
 * buffered input, then runs BeginState for the new one, and most public entry points act by
 * changing state. Collisions are routed by layer and tag to obstacle damage, respawn triggers or
 * track effects. Pickup callbacks switch boost, coin jump and invincibility modes that replace the
 * normal jump physics, and a lane change is a timed blend between a current and a next lane
 * position that can be cancelled, reversed by knockers or stopped by side walls.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public partial class HugoController : FFEndlessRunnerBase<HugoController> 
{
	/// <summary>
	/// Signature for listeners that DoAction notifies. Start subscribes AudioActionCallback, so
	/// each action also plays its sound from the current control settings.
	/// </summary>
	public delegate void ActionCallback(eAction lAction);

	/// <summary>
	/// HasRespawnPoint rejects a stored respawn point whose unscaled distance is more than this far
	/// ahead of the character's current unscaled distance.
	/// </summary>
	public const float kMaxRespawnDistanceUnscaled = 200f;
	/// <summary>
	/// Multiplied by m_Mass in Start to give m_GravityScale. With the default mass that is 9.8 *
	/// 3.36 = 32.928, which is both the per-second fall in UpdateMotion and the resting value of
	/// m_JumpVelocity.
	/// </summary>
	public const float m_Gravity = 9.8f;
    
    /// <summary>
    /// PushAll is called on it when respawn flight begins and again in EndGame.
    /// </summary>
    public LaneChaserManager m_LaneChaserManager;

    #region Inspector Parameters

    // transform in world spaces
    [Header("~ Transforms ~")]
	public Transform m_HugoTransformRoot;
	/// <summary>
	/// Child of the root whose local position and rotation UpdatePositions sets each frame from
	/// m_HugoPos and m_HugoRot, which carry jump height, slope pitch and the scripted animation
	/// offset.
	/// </summary>
	public Transform m_HugoTransform;
	/// <summary>
	/// UpdatePositions sets its local position from m_HugoTransform's world position. FixedUpdate
	/// records it so that UpdateMotion can lengthen the floor cast by the vertical distance moved
	/// since that record.
	/// </summary>
	public Transform m_HugoCollisionTransform;
	/// <summary>
	/// Placed at the lane position plus the floor offset while grounded, and at the bare lane
	/// position while airborne.
	/// </summary>
	public Transform m_FloorTransform;
	/// <summary>
	/// UpdatePositions changes only the z of its local position, keeping it level with the lane; x
	/// and y come from m_TeleportPosition, which resets to zero.
	/// </summary>
	public Transform m_HugoTransformTeleport;
    // transforms in the local space of m_HugoTransformRoot
    [Header("~ Character ~")]
	public Transform m_HugoAnimationTransform;
	public Transform m_HugoRigTransformRoot;
	public AnimationManager m_HugoAnimationManager;
	public Transform m_CharacterAnchor;
	public DizzyStars m_DizzyStars;

	// transform in world space
    [Header("~ Trolley ~")]
	public Trolley m_Trolley;

    public Vector3 m_TrailOffset = Vector3.zero;

	// Leaning / tilting
    [Header("~ Tilt ~")]
    public Transform m_TiltPivot;
	/// <summary>
	/// LeanControl copies the pivot's position here before mirroring the pivot to the other side,
	/// so the lean swings about the side the character leans toward.
	/// </summary>
	public Transform m_TiltOffset;
    public AnimationCurve m_TiltCurve;
    /// <summary>
    /// Tilt starts a lean from rest only when the absolute input exceeds this value. It keeps an
    /// existing lean while the input exceeds m_TiltThreshold, so with the defaults a lean starts at
    /// 0.2 but holds down to 0.15.
    /// </summary>
    public float m_TiltHysteresis = 0.2f;
    public float m_TiltThreshold = 0.15f;
    /// <summary>
    /// Gain applied in Tilt after the input above the threshold is rescaled to 0..1. The result is
    /// clamped to ±m_TiltMax.
    /// </summary>
    public float m_TiltFactor = 2.5f;
    public float m_TiltMax = 1.25f;
    /// <summary>
    /// Fraction per second of the gap to the desired tilt that Tilt closes. At 5 and 60 fps, each
    /// frame closes 1/12 of the remaining gap.
    /// </summary>
    public float m_TiltSpeed = 5f;
    public float m_TiltDuration = 1f;

    [Header("~ Particle Systems ~")]
    public ParticleSystem m_SlamEffect;
    public ParticleSystem m_DoubleJumpParticleEmitter;
    public ParticleSystem m_SkyCoinsEmitter;
    public ParticleSystem m_SpeedEmitter;
    /// <summary>
    /// TeleportActive plays the first entry of each array that is non-null and not already playing,
    /// so several entries let effects overlap.
    /// </summary>
    public ParticleSystem[] m_TeleportEmitterStart;
    public ParticleSystem[] m_TeleportEmitterEnd;

    [Header("~ Objects ~")]
    //Misc Objects
    public GameObject m_Reverb;
    public Animation m_RootAnimation;
    public GameObject m_BobShadow;
    public GameObject m_CutsceneMysteryBox;
    

    // saucepan thing
    public GameObject m_Saucepan;
    public Animation m_SaucepanAnimation;
    public Material m_SaucepanMaterial;

    // jumping
    [Header("~ Curves ~")]
    public AnimationCurve m_SlowCurve;
    public AnimationCurve m_SkyCoins_Curve;
    public AnimationCurve m_SkyCoins_CameraCurve;
    public AnimationCurve m_SkyCoinsJumpArc;
    public AnimationCurve m_CoinJumpArc;
    public AnimationCurve m_CoinJumpCameraArc;
    public AnimationCurve m_RwspawnHeightCurve;
    public AnimationCurve m_RwspawnDistanceCurve;
    public AnimationCurve m_RwspawnTakeOffCurve;

    // lane switch
    [Header("~ Lane Change ~")]
    public AnimationCurve m_LaneChangePositionCurve;
    /// <summary>
    /// The four lane-switch values are durations in seconds, because m_LaneSwitchingProgress counts
    /// down by deltaTime. SwitchLaneSpeed blends Min toward Max by the velocity curve, so with
    /// these defaults a ground switch shortens from 0.3 s toward 0.2 s as speed rises.
    /// </summary>
    public float m_SwitchLaneSpeedGroundMin = 0.3f;
	public float m_SwitchLaneSpeedGroundMax = 0.2f;
	public float m_SwitchLaneSpeedAirMin = 0.2f;
	public float m_SwitchLaneSpeedAirMax = 0.125f;
	/// <summary>
	/// Sampled at NormalisedSpeed (0 to 1) to give the blend weight between the Min and Max switch
	/// durations.
	/// </summary>
	public AnimationCurve m_SwitchLaneVelocityCurve;

    [Header("~ Near Miss ~")]
	public float m_NearMissDistance = 1.6f;
	public float m_NearMissRadius = 0.3f;
	public int m_NearMissPoints = 100;

    [Header("~ Bonus ~")]
    public int m_maxScoreMultiplier = 30;

    // jumping
    [Header("~ Jumping ~")]
    public float m_JumpForce = 46;
    /// <summary>
    /// Peak offset of the coin-jump arc. UpdateMotion multiplies the m_CoinJumpArc value by this
    /// and adds it to m_CoinJumpStartY.
    /// </summary>
    public float m_CoinJumpHeight = 22f;
    /// <summary>
    /// Replaces m_JumpForce as the launch velocity while the DoubleJump pickup is active.
    /// </summary>
    public float m_DoubleJumpForce = 50f;
    public float m_SkyCoinsJumpDuration = 2f;
    public float m_SkyCoinsJumpHeight = 2f;
    /// <summary>
    /// Only ever used as a factor of m_Gravity.
    /// </summary>
    public float m_Mass = 3.36f;
    /// <summary>
    /// Scales how fast the upward jump velocity bleeds away: m_JumpVelocity loses gravity * drag
    /// each second while gravity pulls the height down separately.
    /// </summary>
    public float m_Drag = 0.9f;
    /// <summary>
    /// Inverted by m_JumpCurveSampleTimestep, so 30 gives 1/30 s between jump samples.
    /// </summary>
    [Range(1, 60)]
    public float m_JumpCurveSampleFPS = 30f;

    /// <summary>
    /// While airborne and rising, the camera height is pulled up so it never trails the character
    /// by more than this.
    /// </summary>
    public float m_CameraPushHeight = 3.2f;
    /// <summary>
    /// Seconds after walking off a ledge during which SetJumping still accepts a jump; UpdateMotion
    /// sets the timer and Update counts it down to zero.
    /// </summary>
    public float m_JumpGraceTime = 0.15f;
	/// <summary>
	/// While the DoubleJump pickup is active, UpdateMotion holds m_JumpVelocity at gravity for up
	/// to this long near the top of the arc, giving a hover.
	/// </summary>
	public float m_DoubleJumpHangTime = 0.15f;

	/// <summary>
	/// With tunnel view on, UpdateMotion clamps jump height to this above the floor offset.
	/// </summary>
	public float m_TunnleHeight = 4;

    // collisoin recovery
    [Header("~ Collision ~")]
    public float m_CollisionInvincibleTime = 2f;
	/// <summary>
	/// StartHugoRecovery sets m_RecoveryTime to m_CollisionInvincibleTime and m_VulnerableTime to
	/// this. Update runs the recovery countdown first and the vulnerable countdown only after it
	/// ends, so with the defaults vulnerability lasts a further 6 s after the 2 s flash.
	/// </summary>
	public float m_CollisionVulnerableTime = 6f;
	/// <summary>
	/// A side-wall bounce in Advance sets only the vulnerable time to this. A second wall bounce
	/// while still vulnerable leads to the Damaged state.
	/// </summary>
	public float m_SideSwipeVulnerableTime = 4f;
	/// <summary>
	/// Seconds between white and black toggles of the character's additive colour during recovery.
	/// </summary>
	public float m_InvincibleFlashInterval = 0.1f;

// CapsuleCast Collision ====================================================
    [Header("~ CapsuleCast Collision ~")]
    public Transform m_CC_RootTransform;
    public Transform m_CC_StandTransform;
    public Transform m_CC_DuckTransform;

    public float m_CC_Radius = 0.28f;
//===========================================================================

	// player velocities
    [Header("~ Speed ~")]
    public float m_StartVelocity = 7f;
	/// <summary>
	/// StartRunning sets the current velocity to this when returning from a boss section.
	/// </summary>
	public float m_BossReturnVelocity = 7f;
	/// <summary>
	/// Lower end of the speed range used by NormalisedSpeed, the value ResetVelocity sets as the
	/// target, and the speed assumed when timing respawn flight.
	/// </summary>
	public float m_MinVelocity = 16.0f;
	public float m_MaxVelocity =  30.0f;
    public float m_Acceleration = 3.0f;
    public float m_Deceleration = 16.0f;
    public float m_AccelerationBoost = 10.0f;
    public float m_DecelerationBoost = 16.0f;
    /// <summary>
    /// Any value of zero or more replaces the normal target speed in UpdateDriving; a negative
    /// value turns the override off.
    /// </summary>
    public float m_DebugVelocityOverride = -1f;
    public float m_RocketBoostSpeed = 30f;
    /// <summary>
    /// Speed that Accelerate approaches during normal running. The TargetVelocity setter forces it
    /// to m_MaxVelocity while m_DebugTopSpeed is set.
    /// </summary>
    [SerializeField] private float m_TargetVelocity = 0f;
    /// <summary>
    /// Factor on each whole unit of distance passed to the HUD score by UpdateDistanceScore.
    /// </summary>
    public int m_DistanceScoreMultiplier = 1;

    [Header( "~ Boost Start ~" )]
	public float m_BoostStartPeakVelocity	= 60f;
	/// <summary>
	/// The start boost ramps toward the peak at this rate. After reaching the peak, UpdateDriving
	/// lowers the target to m_BoostStartBaseVelocity and slows at m_BoostStartDeceleration.
	/// </summary>
	public float m_BoostStartAcceleration	= 60f;
	public float m_BoostStartDeceleration 	= 8f;
	public float m_BoostStartBaseVelocity	= 30f;
	public float m_BoostStartDistanceMultiplier = 4f; // the number of units that DistanceUnscaled is to be scaled inside of the boost start.
	/// <summary>
	/// Seconds of the rise to m_SkyCoins_Height when a boost starts. CalculateSkyCoinDistances also
	/// pads the lead-in before coins to at least this long.
	/// </summary>
	public float m_BoostIntroTime           = 1.0f;
    public float m_SkyCoins_Height = 16.0f;
    public bool m_DebugTriggerBoostStart = false;

	// timers
    [Header( "~ Timers ~" )]
	public float m_DuckingTime = 0.42f;
	/// <summary>
	/// DuckingLeway adds m_DuckingTimeLewayAddition when this much or less of the duck remains. For
	/// example, a timer at 0.15 becomes 0.25, so passing a duck trigger late extends the duck.
	/// </summary>
	public float m_DuckingTimeLeway = 0.2f;
	public float m_DuckingTimeLewayAddition = 0.1f;
	public float m_HideParticleFillScreenTime = 0.15f;
	/// <summary>
	/// Length of the climb at the start of respawn flight. It is also added to the flight time
	/// computed in BeginState.
	/// </summary>
	public float m_RespawnTakeOffTime = 0.15f;

	// Hugo Save Me recovery
	[Header( "~ Save Me Recovery ~" )]
	[Tooltip( "When recovery is triggered, set Hugo's Driving velocity to a factor of the target, Current velocity/" )]
	public float m_RecoverySpeedFactor = 0.25f;
    /// <summary>
    /// GetNextRespawnPoint searches from the collision front plus this many units, so the chosen
    /// point is at least this far ahead.
    /// </summary>
    public float m_RespawnMinimumDistance = 10f;

    // Sounds
    [Header("~ Sounds All ~")]
    public AudioPoolClip m_AudioLaneBounce;

    [Header("~ Sounds Misc ~")]
    public AudioPoolClip m_AudioScoreIncrement;
	public AudioPoolClip m_AudioMultiplierIncrement;
    public AudioPoolClip m_AudioTeleport;

	public AudioPoolRandomClip m_AudioSaucepanHit;
    public AudioPoolClip m_AudioRevive;

    [Header("~ Sounds GameOver ~")]
    public AudioPoolClip m_AudioGamOver_Caught;
	public AudioPoolClip m_AudioGamOver_Obstacle;
	public AudioPoolClip m_AudioGamOver_Vehicle;

	public CharacterHandler m_CharacterHandler;

    #endregion

    /// <summary>
    /// Cached in Start. Update and GameRunning read its state, so both depend on Start having run.
    /// </summary>
    private GameController m_GameController = null;

	/// <summary>
	/// None uses the normal jump physics. StartBoost follows its own peak-then-base velocity
	/// profile and scales scored distance by m_BoostStartDistanceMultiplier. RocketBoost
	/// accelerates toward m_RocketBoostSpeed. Both boost states hold the character at sky height.
	/// </summary>
	public enum eBoostState {
		None,
		StartBoost,
		RocketBoost
	}

	#region Control Buffers
	// buffered input
	private int  m_BufferedLaneSwitch = 0;
	/// <summary>
	/// Buffered input flags. ClearControlStates resets all of them together with the swipe
	/// interpreter on every state change.
	/// </summary>
	private bool m_BufferedJumping	= false;
	private bool m_BufferedDucking = false;
	private bool m_BufferedDoubleTap = false;
	#endregion

	#region Lane Changing - poss
	/// <summary>
	/// Sign of the switch in progress (-1 left, 1 right, 0 none). Advance multiplies the
	/// lane-change rotation by it, and knocker triggers compare against it to choose between
	/// starting, forcing or ignoring a switch.
	/// </summary>
	private int m_CurrentLaneChangeDirection = 0;

	/// <summary>
	/// Start-boost profile. The target begins at the peak velocity, and UpdateDriving lowers it to
	/// the base velocity once the peak is reached, which flips driving from acceleration to
	/// deceleration.
	/// </summary>
	private float m_StartBoost_TargetVelocity = 0f;
	private float m_StartBoost_CurrentAcceleration = 0f;
	private float m_StartBoost_CurrentDecceleration = 0f;
	#endregion

	#region Positioning & Orientation
	// the lanes
	private float m_Distance         = 0;
	/// <summary>
	/// Raw distance along the track. Respawn bookkeeping and boost planning use this, while
	/// m_Distance is multiplied by DistanceScale and feeds the score.
	/// </summary>
	private float m_DistanceUnscaled = 0;
	/// <summary>
	/// Not read anywhere in this class.
	/// </summary>
	private float m_DistanceDifficulty = 0; //the distance measure for difficulty

	/// <summary>
	/// The whole-number distance already turned into score. UpdateDistanceScore compares m_Distance
	/// against it.
	/// </summary>
	private float m_OldDistance		= 0;

	// local lane switching
	private float        m_LaneSwitchingProgress = 0;
	/// <summary>
	/// When set, Advance blends from this point instead of the current lane. ForceEarlyLaneSwitch
	/// sets it to the character's position at the moment of a forced switch so the blend starts
	/// where the character is, without snapping.
	/// </summary>
	private Vector3?	 m_LanePositionOverride;
	/// <summary>
	/// Target lane of a switch. Advance keeps its z equal to the current lane's z, so only x
	/// differs during a switch.
	/// </summary>
	private Vector3      m_NextLanePosition;
    /// <summary>
    /// The settled lane. Advance moves its z forward by the frame's distance, and
    /// CompleteLaneSwitch replaces it with the next lane unless the switch was cancelled.
    /// </summary>
    private Vector3      m_CurrentLanePosition;

	// orientation
	// transform
	private Vector3      m_InterpolatedLanePosition;
	private Quaternion   m_InterpolatedLaneOrientation;

	/// <summary>
	/// Yaw and roll applied to the animation transform during a switch. When no switch is running,
	/// Advance eases it back toward identity by 20% a frame outside boosts.
	/// </summary>
	private Quaternion   m_HugoLaneSwitchOrientation;
	private bool 		 m_LaneChanging;

    private Vector3 m_LeanAngle = Vector3.zero;


	#endregion

	#region State
	/// <summary>
	/// Update drives and moves the character in Running, Boss, Respawn and Animation. Damaged moves
	/// without scoring distance because Advance receives zero. Stopped and Death get no per-frame
	/// update.
	/// </summary>
	public enum eState
	{
		Stopped,
		Running,
		Boss,
		Respawn,
		Damaged,
		Animation,
		Death
	};

	/// <summary>
	/// Assigned only inside SetState, so the EndState and BeginState hooks run on every change.
	/// </summary>
	private eState m_State = eState.Stopped;

	/// <summary>
	/// Set by ObstacleHit when a hit should end the run. The end of ObstacleHit checks it to record
	/// death metrics and enter Damaged.
	/// </summary>
	private bool		m_DamagedState = false;
	/// <summary>
	/// Read by DeathCutscene and by the death sound to choose by cutscene type. Null falls back to
	/// the None type.
	/// </summary>
	private ColliderMeta m_DamageCollisionMeta = null;
	private Collider	m_DamageCollider = null;
	private bool m_DuckingState = false;
	private bool m_SlammingState = false;
	private eBoostState m_BoostState = eBoostState.None;
	private bool m_CoinJumpState = false;
	private bool m_SkyCoinJumpState = false;

	/// <summary>
	/// Per-mode tuning such as lane width, cast sizes and action sounds, chosen by the
	/// AnimationPrefix setter. Start sets the prefix, which fills this before any driving.
	/// </summary>
	private ControlSettings m_CurrentControlSettings;

	public enum eAnimationPrefix
	{
		Trolley,
		OnFoot,
		Trollcopter,
		FrontEnd,
		Cutscene
	}

	public eAnimationPrefix AnimationPrefix
	{ 
	get
	{
			return m_AnimationPrefix;
	}
		set
		{
			// Stops the movement loop before choosing new settings, so a mode change never leaves
			// the old loop playing.
			m_AnimationPrefix = value;

			MovementAudioStop();

			// Defaults to the first entry when no entry's name matches the prefix text, so
			// m_ControlSettings needs at least one entry.
			m_CurrentControlSettings = m_ControlSettings[ 0 ];
			for( int i = 0; i < m_ControlSettings.Length; i++ )
			{
				if( m_ControlSettings[ i ].m_ControlName == m_AnimationPrefix.ToString() )
				{
					m_CurrentControlSettings = m_ControlSettings[ i ];

					// Restarts the movement loop only while actually driving. In other states it
					// stays stopped after the call above.
					if( m_State == eState.Boss || m_State == eState.Running || m_State == eState.Respawn )
					{
						if( m_CurrentControlSettings != null &&  m_CurrentControlSettings.m_AudioMove != null )
						{
							MovementAudioChange( m_CurrentControlSettings.m_AudioMove );
						}
					}

					break;
				}
			}
        
			// The blob shadow is hidden in the trolley and trollcopter modes and shown in the
			// on-foot, front-end and cutscene modes.
			switch( AnimationPrefix )
			{
				case eAnimationPrefix.Trolley:
                case eAnimationPrefix.Trollcopter:
                    m_BobShadow.SetActive( false );
					break;
				case eAnimationPrefix.OnFoot:
                case eAnimationPrefix.FrontEnd:
				case eAnimationPrefix.Cutscene:
                    m_BobShadow.SetActive( true );
					break;
			}
        }
	}
	private eAnimationPrefix m_AnimationPrefix = eAnimationPrefix.OnFoot;

	private float m_DuckingTimer;
	private bool m_DuckingEnd;
	private float m_JumpVelocity;
	private float m_CoinJumpStartY;
	private float m_SkyCoinJumpTimer;
	private float m_DoubleJumpTimer;

	private float m_RespawnDistanceUnscaled;
	private float m_RespawnDistanceScaled;
	private Vector3 m_RespawnPoint;

	#endregion


	/// <summary>
	/// Fraction of the switch done, from 0 to 1. The remaining time counts down from the full
	/// duration, so with a duration of 0.25 and 0.1 left, the result is 1 - 0.1 / 0.25 = 0.6.
	/// </summary>
	public float LaneSwitchingProgress
	{
        get
        {
			return 1.0f - ( ( 1.0f / SwitchLaneSpeed ) * m_LaneSwitchingProgress );
        }
	}

	/// <summary>
	/// Reshapes the linear progress through m_LaneChangePositionCurve. Advance uses the result as
	/// the blend weight between lanes and to sample the rotation curves.
	/// </summary>
	public float LaneSwitchingProgressCurve
	{
		get
		{
			return m_LaneChangePositionCurve.Evaluate( LaneSwitchingProgress );
		}
	}

	/// <summary>
	/// The target lane of any switch in progress, which equals the current lane when none is
	/// running.
	/// </summary>
	public Vector3 PrimaryLanePosition
	{
		get
		{
			return m_NextLanePosition;
		}
    }

	public Vector3 InterpolatedLanePosition
	{
		get
		{
			return m_InterpolatedLanePosition;
		}
    }

    public Quaternion InterpolatedLaneOrientation
    {
        get
        {
            return m_InterpolatedLaneOrientation;
        }
    }

	private Vector3 m_FloorPosition = Vector3.zero;
    public Vector3 FloorPosition
    {
        get
        {
            return m_FloorPosition;
        }
	}

	/// <summary>
	/// Lane position raised by m_CameraHeight, which UpdateMotion smooths separately from the
	/// character's own height.
	/// </summary>
	public Vector3 CameraHeight
	{
		get
		{
			Vector3 temp = InterpolatedLanePosition;
			temp.y += m_CameraHeight;
			return temp;
		}
	}

	public float Distance
	{
		get
		{
			return m_Distance; 
		}
	}

	public float DistanceUnscaled
	{
		get
		{
			return m_DistanceUnscaled;
		}
	}

	/// <summary>
	/// During a start boost, each raw unit counts as m_BoostStartDistanceMultiplier scored units.
	/// With the default 4, moving 0.5 adds 2 to m_Distance.
	/// </summary>
	public float DistanceScale
	{
		get
		{
			return BoostState == eBoostState.StartBoost ? m_BoostStartDistanceMultiplier : 1f;
		}
	}

	/// <summary>
	/// Converts seconds of sky-coin hop into time on m_SkyCoinsJumpArc. If the last key is at time
	/// 1 and the duration is 2, the scale is 0.5, so the timer's 2 s maps to the end of the curve.
	/// </summary>
	public float SkyCoinJumpTimeScale
	{
		get
		{
            return m_SkyCoinsJumpArc[m_SkyCoinsJumpArc.length - 1].time / m_SkyCoinsJumpDuration;
        }
	}

	/// <summary>
	/// True only in Running or Boss.
	/// </summary>
	public bool MaySwitchLane
	{
		get
		{
			if( m_State == eState.Running || m_State == eState.Boss )
			{
				return true;
			}

			return false;
		}
	}

	public eBoostState BoostState
	{
		get
		{
			return m_BoostState;
		}
	}

	/// <summary>
	/// Wraps the duck flag so that setting it does not run the animation and timer logic that
	/// DuckingState performs.
	/// </summary>
	private bool GetDuckingState
	{
		get
		{
			return m_DuckingState;
		}
		set
		{
			m_DuckingState = value;
		}
    }

	public void AddMysteryBoxCollected( MysteryBox.PrizeInstance lPrize )
	{
		m_MysteryBoxesCollected.Add( lPrize );
    }

	/// <summary>
	/// Prizes are handed out first in, first out. Returns null when none are queued.
	/// </summary>
	public MysteryBox.PrizeInstance PopFrontMysteryBoxPrize()
	{
		if( m_MysteryBoxesCollected.Count == 0 )
		{
			return null;
		}

		MysteryBox.PrizeInstance	result = m_MysteryBoxesCollected[ 0 ];
		m_MysteryBoxesCollected.RemoveAt( 0 );
		return result;
	}

	public int MysteryBoxesCollectedCount
	{
		get
		{
			return m_MysteryBoxesCollected.Count;
		}
	}

	public int SuperMysteryBoxesCollected
	{
		get;set;
	}

	public int GiftBoxesCollected
	{
		get;set;
	}

	public Collider DamageCollider
	{
		get
		{
			return m_DamageCollider;
		}
	}

	/// <summary>
	/// Any emitter assigned here is stopped at once, so it starts idle.
	/// </summary>
	public ParticleSystem TrailEmitter
	{
		get
		{
			return m_TrailEmitter;
		}
		set
		{
			m_TrailEmitter = value;
			if( m_TrailEmitter != null )
			{
				m_TrailEmitter.Stop();
            }
			else
			{
				m_TrailEmitter = null;
			}
		}
	}

	private float m_CurrentVelocity = 0;

    /// <summary>
    /// While m_DebugTopSpeed is set, every assignment stores m_MaxVelocity instead of the value
    /// given.
    /// </summary>
    public float TargetVelocity
	{
		get { return m_TargetVelocity; }
		set
		{
			if( m_DebugTopSpeed )
			{
				m_TargetVelocity = m_MaxVelocity;
			}
			else
			{
				m_TargetVelocity = value;
			}
		}
    }

	/// <summary>
	/// The start-boost target velocity, which is the peak until reached and the base velocity
	/// afterward.
	/// </summary>
	public float OverrideVelocty
	{
		get
		{
			return m_StartBoost_TargetVelocity;
		}
	}

	public float CurrentVelocity
	{
		get { return m_CurrentVelocity; }
	}

    /// <summary>
    /// Distance to move this frame. For example, 20 units/s at 1/60 s is 0.333. It is zero while
    /// m_DebugAdvance is set, which freezes Advance and air-time counting.
    /// </summary>
    public float CurrentVelocityDelta
	{
		get
		{
			if( m_DebugAdvance == false )
			{
				return m_CurrentVelocity * Time.deltaTime;
			}

			return 0;
		}
	}

	public float NormalisedSpeed
    {
        get
        {
			// Position of the target speed within the min-to-max range, clamped to 0..1. With min
			// 16 and max 30, a target of 23 gives 1 - 7 / 14 = 0.5.
			return Mathf.Clamp01( 1.0f - ( ( m_MaxVelocity - m_TargetVelocity ) / ( m_MaxVelocity - m_MinVelocity ) ) );
        }
    }

	public float SwitchLaneSpeed
	{
		get
		{
			// m_groundSwipe is captured when a switch begins, so a switch keeps its ground or air
			// duration even if the character lands or leaves the ground partway through.
			if( m_groundSwipe )
			{
				return Mathf.Lerp( m_SwitchLaneSpeedGroundMin,
								   m_SwitchLaneSpeedGroundMax,
								   m_SwitchLaneVelocityCurve.Evaluate( NormalisedSpeed ) );
			}
			
			return Mathf.Lerp( m_SwitchLaneSpeedAirMin,
							   m_SwitchLaneSpeedAirMax,
							   m_SwitchLaneVelocityCurve.Evaluate( NormalisedSpeed ) );
		}
	}

	public int NearMisses { get { return m_NearMisses; } }
	/// <summary>
	/// Whole units travelled while airborne, truncated from the float total that UpdateMotion
	/// accumulates.
	/// </summary>
	public int AirTime { get { return (int)m_AirTime; } }

	public float SlowDownTime
	{
		get
		{
			return m_SlowDownTime;
		}
		set
		{
			m_SlowDownTime = value;
            // Stores the reciprocal so Update can normalise the remaining slow-down time. For
            // example, 2 s gives 0.5, so with 0.5 s left m_SlowCurve is sampled at 0.25.
            m_SlowDownDelta = 1.0f / m_SlowDownTime;
        }
	}

	public float m_JumpCurveSampleTimestep
	{
		get
		{
			return 1.0f / m_JumpCurveSampleFPS;
		}
	}

	#region Collision & Riaycasting
	// collisions
    private float m_FloorOffset = 0.0f;

	/// <summary>
	/// Collision transform position recorded in FixedUpdate. Its vertical gap to the current
	/// position lengthens the floor cast.
	/// </summary>
	private Vector3 m_OldCollisionTransform = Vector3.zero;
	/// <summary>
	/// Written in LateUpdate but not read in this class.
	/// </summary>
	private Vector3 m_OldHugoTransform = Vector3.zero;

	/// <summary>
	/// m_Gravity * m_Mass, set in Start. It serves as the per-second fall, the resting jump
	/// velocity and the threshold for detecting a landing.
	/// </summary>
	private float m_GravityScale;
	#endregion

	private eControlState m_ControlState = eControlState.Running;
	public eControlState ControlState
	{
		get
		{
			return m_ControlState;
		}
		set
		{
			m_ControlState = value;
		}
	}

	public eState HugoState
	{
		get
		{
			return m_State;
		}
	}

	/// <summary>
	/// True only while the game controller is in Endless or Boss and the character is in Boss,
	/// Running, Animation or Respawn. LateUpdate and FixedUpdate do nothing otherwise.
	/// </summary>
	public bool GameRunning
	{
		get
		{
            bool	running = false;

            if( m_GameController.state == GameController.State.Endless ||
				m_GameController.state == GameController.State.Boss )
			{
				if( m_State == eState.Boss ||
					m_State == eState.Running ||
					m_State == eState.Animation ||
					m_State == eState.Respawn )
				{
					running = true;
				}
			}

			return running;
        }
	}

	public bool OnGround
	{
		get
		{
			return m_OnGround;
		}
	}

	void Start()
	{
		// Both singletons are cached here, so anything reading m_GameController depends on Start
		// having run first.
		m_InputController = SingletonMonoBehaviour<SwipeInterpreter>.Instance.InputController;
		m_GameController = SingletonMonoBehaviour<GameController>.Instance;

        StartSkyCoinsParticles( false );
        SpeedParticles( false );
		m_Reverb.SetActive( false );
		// Setting the prefix also picks the initial control settings that later frames depend on.
		AnimationPrefix = eAnimationPrefix.Cutscene;

		SingletonMonoBehaviour<LetterPickupManager>.Instance.GetWordFromServer();
		SingletonMonoBehaviour<MissionManager>.Instance.GetFromServer();

		// Computed once, so changes to m_Mass after Start do not affect running physics.
		// CalculateApproxLocalJumpPositions computes the product afresh instead.
		m_GravityScale = m_Gravity * m_Mass;

		m_Saucepan.SetActive( false );

		// Uses += so that other listeners assigned through CharacterActionCallback before Start
		// are kept.
		m_ActionCallback += new ActionCallback( AudioActionCallback );
	}

	public void ResetCamera()
	{
		m_TunnelView = false;
		m_DuckView = false;
		SetCameraState( m_CameraFollow, false );
	}

	/// <summary>
	/// Also clears the running total toward the next outfit distance power, so a new count starts
	/// from zero.
	/// </summary>
	public void ResetDistance()
	{
		m_Distance = 0f;
		m_DistanceUnscaled = 0f;
		m_OldDistance = 0f;
		m_Power_Distance = 0f;
	}

    /// <summary>
    /// Starts slower than the target so the character accelerates from m_StartVelocity up to
    /// m_MinVelocity at m_Acceleration.
    /// </summary>
    public void ResetVelocity()
    {
		m_TargetVelocity = m_MinVelocity;
		m_CurrentVelocity = m_StartVelocity;
		if( m_DebugTopSpeed )
        {
            m_TargetVelocity = m_MaxVelocity;
            m_CurrentVelocity = m_MaxVelocity;
		}
	}

	/// <summary>
	/// Resets per-run counters, speed, distance and metrics. It does not move the character;
	/// SetPositionAndOrientation does that.
	/// </summary>
	public void NewGame()
	{
		m_scoreMultiplierPickupActive = false;
		m_NearMisses = 0;
		m_AirTime = 0;
		m_MysteryBoxesCollected.Clear();
		GiftBoxesCollected = 0;
		m_DesiredTilt = 0f;

		ResetVelocity();
		ResetDistance();
		StartMetrics();

		m_ControlState = eControlState.Running;
    }

	public void SetPositionAndOrientation( Vector3 lPosition )
	{
		// Stopping first means Update does no driving during the move.
		SetState( eState.Stopped );

		// All three lane positions are set equal so that no lane blend is in progress after the
		// move.
		m_InterpolatedLanePosition = m_NextLanePosition = m_CurrentLanePosition = lPosition;

		// Runs UpdateMotion once in the Stopped state, which applies the camera settling and
		// UpdatePositions without integrating any movement.
		SetInitialPositionAndRotation( m_CurrentLanePosition, Quaternion.identity );
		CenterCameraLane(0f);
		UpdateMotion();
		SingletonMonoBehaviour<FollowManager>.Instance.ResetMovement();
	}

	public void SetInitialPositionAndRotation( Vector3 lPosition, Quaternion lRotation ) 
	{
		// Zeroing the local offset and pitch here, before the transforms are written, keeps the
		// first UpdatePositions from reapplying a stale jump height or slope.
		m_HugoPos = Vector3.zero;
		m_HugoRot = Quaternion.identity;
		m_FloorTransform.position = m_HugoCollisionTransform.position = m_HugoTransformRoot.position = lPosition;
		m_FloorTransform.rotation = m_HugoCollisionTransform.rotation = m_HugoTransformRoot.rotation = lRotation;
		m_FloorTransform.gameObject.SetActive( true );
        
        m_HugoTransform.localPosition = m_HugoAnimationTransform.localPosition = m_CharacterAnchor.localPosition = Vector3.zero;
		m_HugoTransform.localRotation = m_HugoAnimationTransform.localRotation = m_CharacterAnchor.localRotation = Quaternion.identity;

		m_CameraHeight = 0.0f;
        m_FloorOffset = 0.0f;

        m_FloorPosition = lPosition;
		m_OldCollisionTransform = lPosition;
		m_OldHugoTransform = lPosition;

        // Cancels any slope pitch ease, so the character starts level.
        m_HugoRotDestinationTime = m_HugoRotDestinationNew = m_HugoRotDestinationOld = 0;

		ClearLaneChange();

		// A jump velocity equal to gravity is the grounded resting value: the upward term cancels
		// the fall in UpdateMotion until the floor check resets it.
		m_JumpVelocity = m_GravityScale;
		m_OnGround = true;
        m_BobShadow.SetActive( m_OnGround );
		m_TeleportPosition = Vector3.zero;

		m_SlammingState = false;
		m_Tilt = 0f;
		m_TiltTime = 0f;
		m_LeanProgress = 0f;
		m_LeanAngle = Vector3.zero;

		// Emptying both lists makes every collider touched after the move raise a fresh enter
		// event.
		m_NewCollider.Clear();
        m_LastCollider.Clear();
	}

	public void SaveMeResumeGame()
	{
		// Resumes at a fraction of the target. With a target of 28 and the default factor 0.25,
		// the character restarts at 7 and accelerates back up.
		m_CurrentVelocity = m_TargetVelocity * m_RecoverySpeedFactor;
		ResetCamera();
        SingletonMonoBehaviour<CameraController>.Instance.mainCamera.gameObject.SetActive(true);

        // Stops everything before switching to the trolley prefix so that the instant Cycle below
        // starts from a clean animation state.
        m_HugoAnimationManager.Stop();
		AnimationPrefix = eAnimationPrefix.Trolley;

		//-- Need to play the push trolley animation to ensure that the 
		//-- state is safe for starting the go-carts again after save me 
		//-- recovery. 
		PlayAnimationInstant( "Cycle", true );

		m_CharacterHandler.ResetFace();
		ResetHugoRecovery();
		UpdatePositions();
		UpdateDriving();
		UISingletonScreen<HUDEndlessPage>.Instance.ShowMenu();

		SingletonMonoBehaviour<PickupManager>.Instance.PausePickups( false );

		// m_SaveMeRespawn, set by ObstacleHit, decides between resuming in place with a Resume
		// panel and flying to the next respawn point.
		if( m_SaveMeRespawn == false )
		{
			SetState( eState.Running );
			SingletonMonoBehaviour<UI>.Instance.DisplayPanel( "Resume", true );
		}
		else
		{
			SetState( eState.Respawn );
		}
		// Fires the revive action, which plays the revive sound through AudioActionCallback.
		DoAction( eAction.Revive );
	}

	/// <summary>
	/// Hands control back to the boss sequence without touching velocity or the respawn logic.
	/// </summary>
	public void SaveMeBossResumeGame()
	{
		SingletonMonoBehaviour<CameraController>.Instance.mainCamera.gameObject.SetActive( true );
		m_CharacterHandler.ResetFace();
		UpdatePositions();
		UISingletonScreen<HUDEndlessPage>.Instance.ShowMenu();
		SingletonMonoBehaviour<UI>.Instance.DisplayPanel( "Resume", true );
		SetState( eState.Boss );
		SingletonMonoBehaviour<Scylla>.Instance.SaveMeBossResumeGame();
	}

	#region Updates
	void Update()
	{
		if( m_GameController.state == GameController.State.Endless ||
			m_GameController.state == GameController.State.Boss )
		{
			switch( m_State )
			{
				case eState.Running:
				case eState.Boss:
				case eState.Respawn:
				case eState.Animation:
					// With time frozen, only motion runs. Transforms and camera still refresh, but
					// input, driving and timers do not advance.
					if( Time.timeScale <= 0 )
					{
						UpdateMotion();
					}
                    else
					{
						// Order matters: input starts or cancels lane switches, driving then
						// advances the lane positions, and motion finally resolves height and
						// writes transforms.
						UpdateControllerInput();
						UpdateDriving();
						UpdateMotion();

						// timers
						if( m_JumpGraceTimer > 0f )
						{
							m_JumpGraceTimer -= Time.deltaTime;
							if( m_JumpGraceTimer < 0f )
							{
								m_JumpGraceTimer = 0f;
							}
						}

						// Recovery counts down first with white and black flashing. The vulnerable
						// countdown only starts once recovery has reached zero.
						if( m_RecoveryTime > 0f )
						{
							m_RecoveryTime -= Time.deltaTime;
							if( m_RecoveryTime < 0f )
							{
								m_RecoveryTime = 0f;
								m_Flash = false;
								m_CharacterHandler.CharacterAdditiveColour( Color.black );
							}
							else if( ( m_InvincibleFlashTimer -= Time.deltaTime ) <= 0 )
							{
								// Toggles every m_InvincibleFlashInterval seconds. At the default
								// 0.1, the character flashes five times per second.
								m_InvincibleFlashTimer = m_InvincibleFlashInterval;
								m_Flash = !m_Flash;

								if( m_Flash )
								{
									m_CharacterHandler.CharacterAdditiveColour( Color.white );
								}
								else
								{
									m_CharacterHandler.CharacterAdditiveColour( Color.black );
								}
							}
						}
						else if( m_VulnerableTime > 0f )
						{
							// At the end of vulnerability the dizzy stars stop, and a thumbs-up
							// plays only if the character is pedalling.
							if( ( m_VulnerableTime -= Time.deltaTime ) < 0f )
							{
								m_VulnerableTime = 0f;
								m_DizzyStars.StopDizzy();

								if( IsAnimationOfTypePlaying( "Cycle" ) )
								{
									PlayAnimation( "ThumbsUp" );
									PlayAnimationQueued( "Cycle" );
								}
							}
						}

						// Uses unscaled time because this timer drives Time.timeScale itself. At
						// zero, normal speed is restored.
						if( m_SlowDownTime > 0 )
						{
							m_SlowDownTime -= Time.unscaledDeltaTime;
							if( m_SlowDownTime < 0 )
							{
								m_SlowDownTime = 0.0f;
								Time.timeScale = 1.0f;
							}
							else
							{
								Time.timeScale = m_SlowCurve.Evaluate( m_SlowDownTime * m_SlowDownDelta );
							}
						}
					}

                    // The movement loop follows time scale in trolley and trollcopter modes and
                    // falls silent in the air on a trolley. Other modes leave its volume alone.
                    if(m_MovementAudio != null)
                    {
                        switch( AnimationPrefix )
                        {
                            case eAnimationPrefix.Trolley:
                                if(m_OnGround)
                                {
                                    m_MovementAudio.volume = m_MovementAudioPoolClip.m_Volume * Time.timeScale;
                                }
                                else
                                {
                                    m_MovementAudio.volume = 0f;
                                }
                                break;
                            case eAnimationPrefix.OnFoot:
                                break;
                            case eAnimationPrefix.Trollcopter:
                                m_MovementAudio.volume = m_MovementAudioPoolClip.m_Volume * Time.timeScale;
                                break;
                        }
                    }
					break;
				// Damaged keeps input, driving and motion running without the timers, so the
				// character still moves and settles while Death is pending.
				case eState.Damaged:
					UpdateControllerInput();
					UpdateDriving();
					UpdateMotion();
					break;
			}
		}
	}

	void LateUpdate()
    {
		// Obstacle checks are skipped during respawn flight. The recorded position is the one the
		// next frame's check starts from.
		if( Time.timeScale > 0f && GameRunning )
		{
			if( m_State != eState.Respawn )
			{
				UpdateCollisionObsticle();
			}

			m_OldHugoTransform = m_HugoTransform.position;
		}
	}

	void FixedUpdate()
	{
		if( Time.timeScale > 0f && GameRunning )
		{
			// Recorded each physics step. UpdateMotion compares against it to lengthen the floor
			// cast by vertical motion since the last step.
			m_OldCollisionTransform = m_HugoCollisionTransform.position;
		}
	}

    #endregion

    #region Lane Switching
    /// <summary>
    /// Starts a switch from a buffered swipe, or advances or cancels the one in progress. A new
    /// switch needs no switch already running. A swipe during a switch can only cancel it, and once
    /// the switch completes, a buffered request can start the next one.
    /// </summary>
    void UpdateController_LaneChange()
	{
        if( m_LaneChanging == false )
		{
			if( m_BufferedLaneSwitch != 0 )
			{
				m_LaneChanging = true;
				m_CancelLaneChange = false;

				m_tLaneSwipeBounce = false;

                // Vector3 is a struct, so this assignment copies the current lane before its x is
                // shifted by one lane width.
                m_NextLanePosition = m_CurrentLanePosition; // create a copy of the local variable
                if( m_BufferedLaneSwitch < 0 )
				{
					m_NextLanePosition.x -= m_CurrentControlSettings.m_LaneWidth;
					m_IsChangingLanesLeft = true;
					m_LaneSwipeDirection = Vector3.left;
                }
				else
				{
					m_NextLanePosition.x += m_CurrentControlSettings.m_LaneWidth;
					m_IsChangingLanesLeft = false;
					m_LaneSwipeDirection = Vector3.right;
				}

				// If the full-lane cast hits a lane-closed obstacle, the request is dropped before
				// anything else changes. Other hits let the switch begin and are handled by the
				// per-frame cast in Advance.
				if( LaneChangeCollision( true ) )
				{
					if( m_RaycastHit.collider.CompareTag( "ObstacleLaneClosed" ) )
					{
						m_LaneChanging = false;
						m_BufferedLaneSwitch = 0;
						m_LaneSwitchingProgress = 0;
						return;
					}
				}

                // Switch animations replace only pedalling, glancing, switching or ducking, or no
                // animation at all, so jumps, hits and other animations are not interrupted.
                if( GetDuckingState == false )
                {
                    if( m_OnGround || AnimationPrefix == eAnimationPrefix.Trollcopter )
                    {
                        if( m_HugoAnimationManager.IsPlayingAnyAnim() == false ||
                            IsAnimationOfTypePlaying( "Cycle" ) ||
                            IsAnimationOfTypePlaying( "GlanceL" ) ||
                            IsAnimationOfTypePlaying( "GlanceR" ) ||
                            IsAnimationOfTypePlaying( "SwitchL" ) ||
                            IsAnimationOfTypePlaying( "SwitchR" ) ||
                            IsAnimationOfTypePlaying( "Duck" ) ||
			                IsAnimationPlaying( "JumpDescending_Out" ) )
                        {
                            m_HugoAnimationManager.Stop();

                            if( m_BufferedLaneSwitch < 0 )
                            {
								AnimationManager.AnimationGrouping animGroup = m_HugoAnimationManager.FindAnimation( AnimationName( "SwitchL" ) );
								if( animGroup != null )
								{
									// Plays faster at higher speed: 1 + NormalisedSpeed, so 1.5 at
									// half speed and 2 at top speed.
									animGroup.SetAnimGroupSpeed( 1f + NormalisedSpeed );
									PlayAnimationInstant( "SwitchL", true );
								}
							}
                            else
                            {
								AnimationManager.AnimationGrouping animGroup = m_HugoAnimationManager.FindAnimation( AnimationName( "SwitchR" ) );
								if( animGroup != null )
								{
									animGroup.SetAnimGroupSpeed( 1f + NormalisedSpeed );
									PlayAnimationInstant( "SwitchR", true );
								}
							}

                            PlayAnimationQueued( "Cycle" );
                        }
                    }
                }

				DoAction( eAction.LaneChange );
				
				// A ground switch adds a small hop through SetSwipeJumping, except while ducking.
				if( m_OnGround && !GetDuckingState)
				{
					SetSwipeJumping();
                }

				m_groundSwipe = m_OnGround;
				// Starting one frame short of the full duration counts this frame as already
				// elapsed.
				m_LaneSwitchingProgress = SwitchLaneSpeed - Time.deltaTime;
				SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore( Mission.EObjectiveType.k_laneChange, 1 );
				TeleportActive( true );
			}
			else
			{
				m_LaneChanging = false;
				m_BufferedLaneSwitch = 0;
				m_LaneSwitchingProgress = 0;
			}

			// Records the direction of the switch just started. After a dropped request this is
			// zero, because the buffer was cleared above.
			m_CurrentLaneChangeDirection = m_BufferedLaneSwitch;
			m_BufferedLaneSwitch = 0;
		}
		else
		{
			if( m_CurrentLaneChangeDirection != m_BufferedLaneSwitch )
			{
				// Only a swipe against the switch's original side toggles cancelling. It also
				// records that direction, so repeating the same swipe has no further effect.
				if( ( m_BufferedLaneSwitch > 0 && m_IsChangingLanesLeft ) ||
					( m_BufferedLaneSwitch < 0 && m_IsChangingLanesLeft == false ) )
				{
					m_CancelLaneChange = !m_CancelLaneChange;
					m_CurrentLaneChangeDirection = m_BufferedLaneSwitch;
					m_BufferedLaneSwitch = 0;
				}
			}

            // Forward, the remaining time counts down and the character settles in the next lane
            // at zero. Cancelled, it counts back up and settles in the current lane at the full
            // duration, with the teleport effect ending 0.05 s early.
            if( m_CancelLaneChange == false )
            {
				m_LaneSwitchingProgress  -= Time.deltaTime;
				if( m_LaneSwitchingProgress <= 0 )
				{
					// Completing a switch restarts the timed stay-in-lane mission.
					SingletonMonoBehaviour<MissionManager>.Instance.ResetTimedMission( Mission.EObjectiveType.k_runInSameLane );
					CompleteLaneSwitch();
				}
			}
            else
            {
				m_LaneSwitchingProgress  += Time.deltaTime;
				if( m_LaneSwitchingProgress >= SwitchLaneSpeed - 0.05f )
				{
					TeleportActive( false );
                }

				if( m_LaneSwitchingProgress >= SwitchLaneSpeed )
				{
					CompleteLaneSwitch();
				}
            }
        }
    }

	bool LaneChangeCollision( bool lFullLane )
	{
		if( lFullLane )
		{
			// Pre-start check. It casts from the settled lane across the configured lane-change
			// length. Both casts use the same fixed layer mask and write m_RaycastHit, which
			// callers then read.
			return Physics.SphereCast( m_CurrentLanePosition + m_HugoTransform.localPosition + m_CurrentControlSettings.m_LaneChangePosition, m_CurrentControlSettings.m_LaneChangeRadius, m_LaneSwipeDirection, out m_RaycastHit, m_CurrentControlSettings.m_LaneChangeLength, 2048 );
        }
		// Per-frame check during a switch. It casts from the blended position over twice the side
		// size, so Advance can compare the hit distance with that size.
		return Physics.SphereCast( m_InterpolatedLanePosition + m_HugoTransform.localPosition + m_CurrentControlSettings.m_LaneChangePosition, m_CurrentControlSettings.m_LaneChangeRadius, m_LaneSwipeDirection, out m_RaycastHit, m_CurrentControlSettings.m_LaneChangeSize * 2, 2048 );
	}

	void CompleteLaneSwitch()
	{
		if( m_LaneChanging )
		{
			// A cancelled switch leaves the current lane unchanged, so the character settles back
			// where it started.
			if( m_CancelLaneChange == false )
			{
                m_CurrentLanePosition = m_NextLanePosition;
            }
			TeleportActive( false );
			ClearLaneChange();
		}
	}

	void ClearLaneChange()
	{
		// Also clears the knocker flag, so each completed or cleared switch ends knocker control.
		m_KnockerActive = false;
		m_CurrentLaneChangeDirection = 0;
		m_LanePositionOverride = null;
		m_LaneSwitchingProgress = 0f;
		m_LaneChanging = false;
		m_HugoLaneSwitchOrientation = Quaternion.identity;
	}
	#endregion

	#region Calc Static Varibles
	/// <summary>
	/// Plans the start boost's length from three phases: accelerate to the peak, slow to the base
	/// speed, then hold the base speed for the rest of the time. For example, from 7 to 60 at 60/s
	/// takes about 0.88 s, and 60 to 30 at 8/s takes 3.75 s, so a 6 s boost holds 30 for about 1.37
	/// s, or 41 units.
	/// </summary>
	public void CalculateStartBoostDistances( float pTotalStartBoostTime,
											  out float pLength )
	{
		float	remainingLength;
		float	remainingTime;
		CalculateDistanceToTargetVelocity( m_CurrentVelocity,
			                               m_BoostStartPeakVelocity,
			                               m_BoostStartAcceleration,
			                               s_cFixedTimestep,
			                               out remainingLength,
			                               out remainingTime );

		float	decRemainingLength;
		float	decRemainingTime;

		CalculateDistanceToTargetVelocity( m_BoostStartPeakVelocity,
			                               m_BoostStartBaseVelocity,
			                               m_BoostStartDeceleration,
			                               s_cFixedTimestep,
			                               out decRemainingLength, 
			                               out decRemainingTime );

		// If the two ramps take longer than the total, this goes negative and shortens the planned
		// length.
		float	baseRemainingTime = pTotalStartBoostTime - remainingTime - decRemainingTime;
		float	baseRemainingLength = baseRemainingTime * m_BoostStartBaseVelocity;

		pLength = remainingLength + decRemainingLength + baseRemainingLength;

		// These positions are used only in the log line below.
		float	distanceAtPeak = DistanceUnscaled + remainingLength;
		float	distanceAtBase = distanceAtPeak + decRemainingLength;
		float	distanceAtEnd = distanceAtBase + baseRemainingLength;

        MoonBug.Log("[StartBoost] StartBoost Total Distance atPeak " + distanceAtPeak.ToString("f2") +
						   " atBase: " + distanceAtBase.ToString("f2") +
						   " atEnd: " + distanceAtEnd.ToString("f2"), false );
	}

	/// <summary>
	/// Plans where sky coins start and how long a run of them is. Coins begin after the speed ramp
	/// to the rocket speed plus a buffer, and the rest of the time at rocket speed gives the
	/// length.
	/// </summary>
	public void CalculateSkyCoinDistances( float pSkyCoinTotalTime,
										   float pBufferStartTime,
										   out float pDistanceStart,
			                               out float pLength )
	{
		float	rocketBoostSpeed = m_RocketBoostSpeed;

		float	remainingLength;
		float	remainingTime;
		// Picks the boost acceleration or deceleration by direction. The helper needs a positive
		// rate either way.
		float	acceleration = m_CurrentVelocity < rocketBoostSpeed ? m_AccelerationBoost : m_DecelerationBoost;
		CalculateDistanceToTargetVelocity( m_CurrentVelocity,
											   rocketBoostSpeed,
											   acceleration,
											   s_cFixedTimestep,
											   out remainingLength,
											   out remainingTime );
		// Pads the ramp up to the boost intro time. If the speed is reached in 0.4 s with a 1 s
		// intro, the extra 0.6 s at speed 30 adds 18 units.
		if( m_BoostIntroTime > remainingTime )
		{
			float	pretimeTimeLength = m_BoostIntroTime - remainingTime;
			remainingTime = m_BoostIntroTime;
			remainingLength += pretimeTimeLength * rocketBoostSpeed;

		}

		pDistanceStart = DistanceUnscaled + remainingLength + pBufferStartTime * rocketBoostSpeed;

		// Time left for coins after the ramp and buffer. For example, 10 s total minus 1 s minus
		// 0.5 s leaves 8.5 s, or 255 units at 30.
		float	remainingPickupTime = pSkyCoinTotalTime - ( remainingTime + pBufferStartTime );
		pLength = remainingPickupTime * rocketBoostSpeed;
	}

	/// <summary>
	/// Fixed step shared by both planners, so their estimates follow the same 1/30 s stepping.
	/// </summary>
	const float s_cFixedTimestep = 1.0f / 30f;

	/// <summary>
	/// Steps the velocity toward the target at a fixed timestep and sums distance using each step's
	/// new velocity. The last step is cut to the fraction needed to land exactly on the target.
	/// Returns zero distance and time when start and target are equal.
	/// </summary>
	public static void CalculateDistanceToTargetVelocity( float pStartVelocity, float pTargetVelocity, float pAcceleration, float pTimestep, out float pDistanceTaken, out float pTimeTaken )
	{
		// The sign of the rate comes from comparing the two velocities, so a negative rate is
		// rejected.
		if( pAcceleration < 0 )
		{
			throw new System.Exception( "Expected acceleration to always be positive, even if TargetVelocity is less than start velocity." );
		}

		float	currentVelocity = pStartVelocity;
		float	distance = 0.0f;
		pTimeTaken = 0.0f;

		if( pTargetVelocity > pStartVelocity )
		{
			while( currentVelocity < pTargetVelocity )
			{
				float	thisAcceleration = pTimestep * pAcceleration;
				if( currentVelocity + thisAcceleration < pTargetVelocity )
				{
					currentVelocity += thisAcceleration;
					distance += pTimestep * currentVelocity;
					pTimeTaken += pTimestep;
				}
				else
				{
					// Fraction of one step needed to reach the target. From 10 toward 11 at 60/s,
					// one step adds 2, so the fraction is 0.5, adding 0.5 * (1/30) * 11 ≈ 0.18
					// distance and 1/60 s.
					float	remainingTime = ( pTargetVelocity - currentVelocity ) / thisAcceleration;
					currentVelocity = pTargetVelocity;
					distance += remainingTime * pTimestep * currentVelocity;
					pTimeTaken += remainingTime * pTimestep;
				}
			}
		}
		else
		{
			while( currentVelocity > pTargetVelocity )
			{
				float	thisAcceleration = pTimestep * pAcceleration;
				if( currentVelocity - thisAcceleration > pTargetVelocity )
				{
					currentVelocity -= thisAcceleration;
					distance += pTimestep * currentVelocity;
					pTimeTaken += pTimestep;
				}
				else
				{
					float	remainingTime = ( currentVelocity - pTargetVelocity ) / thisAcceleration;
					currentVelocity = pTargetVelocity;
					distance += remainingTime * pTimestep * currentVelocity;
					pTimeTaken += remainingTime * pTimestep;
				}
			}
		}

		pDistanceTaken = distance;
	}

    /// <summary>
    /// Predicts a jump's path as local (0, height, forward) points for the given jump type. lMaxY
    /// returns the highest point. The variable Duration holds height, not time.
    /// </summary>
    public List<Vector3> CalculateApproxLocalJumpPositions( float lTimeStep, float lForwardsVelocity, JumpPathData.eJumpType lJumpType, bool lCalcExactFloorIntersect, out float lMaxY )
	{
		// Computed here from the fields rather than read from m_GravityScale, so it works before
		// Start, for example from editor gizmos.
		float Gravity = m_Gravity * m_Mass;
		List<Vector3> resultList = new List<Vector3>( 60 );

		float Duration = 0;
		float CurVelocity = m_JumpForce;

		lMaxY = 0;

        float lForwards = 0.0f;

		// Mirrors UpdateMotion's integration at a fixed step: height rises by the jump velocity
		// and falls by gravity, while drag bleeds the jump velocity. The loop stops after the
		// first point below the floor.
		if( lJumpType == JumpPathData.eJumpType.Standard )
		{
			while( Duration >= 0 )
			{
				resultList.Add( new Vector3( 0, Duration, lForwards ) );
                Duration += CurVelocity * lTimeStep;
				CurVelocity -= Gravity * m_Drag * lTimeStep;
				Duration -= Gravity * lTimeStep;

				lForwards += lTimeStep * lForwardsVelocity;
              
				if( lMaxY < Duration )
				{
					lMaxY = Duration;
				}
			}
		}
		else if( lJumpType == JumpPathData.eJumpType.BoostJump )
		{
			// The coin-jump arc spans the pickup's upgraded duration, sampled as steps + 1 evenly
			// spaced points from 0 to 1 inclusive.
			PickupManager		pickupMgr = SingletonMonoBehaviour<PickupManager>.Instance;
			Pickup				pickup = pickupMgr.FindPickupFromTag( "Pickup_CoinJump" );
			float				fullDuration = pickupMgr.GetUpgradedDuration( pickup );
			int					steps = Mathf.CeilToInt( fullDuration / lTimeStep );
			float step = 1f / steps;
			AnimationCurve curve = m_CoinJumpArc;
			for( float s = 0; s <= steps; ++s )
			{
				float	ratio = s * step;
				Duration =  curve.Evaluate( ratio ) * m_CoinJumpHeight;

				lForwards = ratio * fullDuration * lForwardsVelocity;
				resultList.Add( new Vector3( 0, Duration, lForwards ) );

				if( lMaxY < Duration )
				{
					lMaxY = Duration;
				}
			}
		}
		else
		{
			// The sky-coin arc is sampled across its own key times, from zero to the last key,
			// over m_SkyCoinsJumpDuration of forward travel.
			float	totalTime = m_SkyCoinsJumpArc[ m_SkyCoinsJumpArc.length - 1 ].time;
			int	steps = Mathf.CeilToInt( m_SkyCoinsJumpDuration / lTimeStep );
			float step = 1f / steps;
			AnimationCurve jumpCurve = m_SkyCoinsJumpArc;
			for( float s = 0; s <= steps; ++s )
			{
				float	ratio = s * step;
				Duration = jumpCurve.Evaluate( totalTime * ratio ) * m_SkyCoinsJumpHeight;

				lForwards = ratio * m_SkyCoinsJumpDuration * lForwardsVelocity;
				resultList.Add( new Vector3( 0, Duration, lForwards ) );

				if( lMaxY < Duration )
				{
					lMaxY = Duration;
				}
			}
		}

		if( lCalcExactFloorIntersect && lJumpType == JumpPathData.eJumpType.Standard )
		{
			float oldY = resultList[ resultList.Count - 1 ].y;
			float newY = Duration;
			// Linear interpolation to the floor crossing. If the last point is at height 0.5 and
			// the next is at -1.5, the fraction is 0.25, so the final point lies a quarter of the
			// way along that forward step, at height 0.
			float f = (-oldY)/(newY-oldY);

			float oldZ = resultList[ resultList.Count - 1 ].z;
			float newZ = lForwards;
			lForwards = oldZ + (f) * (newZ-oldZ);

			resultList.Add( new Vector3( 0, 0, lForwards ) );
		}

		return resultList;
	}
	#endregion


	#region Update Position & Rotation {LANES}
	void UpdateMotion()
	{
		// Resolves height, floor contact, camera height and slope pitch for the current state,
		// then writes every transform. Running, Boss and Damaged share the physics path; Respawn
		// and Animation follow scripted curves.
		switch( m_State )
		{
			case eState.Stopped:
                break;
			case eState.Running:
			case eState.Boss:
			case eState.Damaged:
				if( GetDuckingState )
				{
					UpdateDucking();
				}

				// Starts from last frame's local offset, so height integrates across frames.
				m_HugoPos = m_HugoTransform.localPosition;
				m_HugoRot = Quaternion.identity;

				// Boost height replaces jump physics: a timed rise to sky height, then an optional
				// sky-coin hop above it.
				if( m_BoostState != eBoostState.None )
				{
                    // super jump version  -----------------------
					if( m_Boost_JumpTimer < m_BoostIntroTime )
					{
						m_Boost_JumpTimer += Time.deltaTime;
						if( m_Boost_JumpTimer >= m_BoostIntroTime )
						{
							m_Boost_JumpTimer = m_BoostIntroTime;
						}
                        // Blends from the height at boost start to m_SkyCoins_Height along the
                        // curve. Halfway through a 1 s intro, the curve is sampled at 0.5.
                        m_HugoPos.y = m_Boost_StartHeight + m_SkyCoins_Curve.Evaluate( m_Boost_JumpTimer / m_BoostIntroTime ) * ( m_SkyCoins_Height - m_Boost_StartHeight );
					}
					else if( m_SkyCoinJumpState )
					{
						m_HugoPos.y = m_SkyCoins_Height + m_SkyCoinsJumpArc.Evaluate( m_SkyCoinJumpTimer * SkyCoinJumpTimeScale ) * m_SkyCoinsJumpHeight;
						m_SkyCoinJumpTimer += Time.deltaTime;
						if( m_SkyCoinJumpTimer >= m_SkyCoinsJumpDuration )
						{
							m_SkyCoinJumpState = false;
                        }
                    }
				}
				else if( m_CoinJumpState )
				{
					PickupManager.PickupHandler lCoinJumpHandle = SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(ePickups.CoinJump);
					// Arc height at the pickup's elapsed fraction, measured from the coin jump's
					// start height.
					float lCoinY = m_CoinJumpStartY + m_CoinJumpArc.Evaluate( ( lCoinJumpHandle.Duration -lCoinJumpHandle.TimeLeft ) / lCoinJumpHandle.Duration ) * m_CoinJumpHeight;
					// The blend weight ramps to 1 over the first 10% of the pickup. With a 5 s
					// pickup, 0.25 s in gives a weight of 0.5, easing the character from its
					// height onto the arc.
					m_HugoPos.y = Mathf.Lerp( m_HugoPos.y, lCoinY, Mathf.Min( 1f, ( lCoinJumpHandle.Duration -lCoinJumpHandle.TimeLeft ) / (lCoinJumpHandle.Duration*0.1f)) );
				}
				else
				{
					// Jump velocity lifts and gravity pulls down separately. At rest the two
					// cancel, because the floor check keeps jump velocity at gravity.
					m_HugoPos.y += m_JumpVelocity * Time.deltaTime;

					if( m_SlammingState )
					{
						// Slamming falls at twice gravity and cancels any double-jump hover.
						m_HugoPos.y -= m_GravityScale * 2 * Time.deltaTime;
						m_DoubleJumpTimer = 0f;
					}
					else
					{
						if( SingletonMonoBehaviour<PickupManager>.Instance.DoubleJump )
						{
							// Double-jump hover: once the rise has slowed to gravity level, jump
							// velocity is held there for the remaining hang time, so the height
							// stays level.
							if( m_JumpVelocity <= m_GravityScale && m_DoubleJumpTimer > 0f )
							{
								m_DoubleJumpTimer -= Time.deltaTime;
								m_JumpVelocity = m_GravityScale;
							}
							else
							{
								m_JumpVelocity -= ( m_GravityScale * m_Drag ) * Time.deltaTime;
							}
						}
						else
						{
							m_JumpVelocity -= ( m_GravityScale * m_Drag ) * Time.deltaTime;
						}

						m_HugoPos.y -= m_GravityScale * Time.deltaTime;
					}

					// Jump velocity never goes negative, so the only downward term is gravity (or
					// the slam's doubled gravity).
					if( m_JumpVelocity < 0 )
					{
						m_JumpVelocity = 0;
					}
				}

				// If the root has drifted more than 1 unit from the lane position, the vertical
				// gap is added to the local height so the character keeps its world height while
				// the lane catches up.
				if( Vector3.Distance( m_HugoTransformRoot.position, m_InterpolatedLanePosition ) > 1f )
				{
					if( m_HugoTransformRoot.position.y > m_InterpolatedLanePosition.y )
					{
						m_HugoPos.y += m_HugoTransformRoot.position.y - m_InterpolatedLanePosition.y;
					}
					else
					{
						m_HugoPos.y -= m_InterpolatedLanePosition.y - m_HugoTransformRoot.position.y;
					}
				}

				// Snaps tiny heights to exactly zero, which also lets the floor branch below run
				// with no cast hits.
				if( m_HugoPos.y <= 0.001f )
				{
					m_HugoPos.y = 0;
				}


				// Vertical distance moved since the last physics step. Scaling by Vector3.up
				// discards x and z.
				m_tDistance = Vector3.Distance( Vector3.Scale( m_OldCollisionTransform, Vector3.up ), Vector3.Scale( m_HugoCollisionTransform.position, Vector3.up ) );

				// The cast reaches at least 1.1, grows with this frame's forward distance, and
				// adds the sphere diameter and recent vertical motion, so a fast drop still finds
				// the floor.
				m_tRayLength = CurrentVelocityDelta;
				if( m_tRayLength < 1.1f )
				{
					m_tRayLength = 1.1f;
				}

				m_tRayLength += m_CurrentControlSettings.m_WalkableSphereRadius * 2 + m_tDistance;
				
				// The capsule is laid along z across the walkable length and starts above the
				// character by the ray length, so the downward cast sweeps through the character's
				// height.
				m_RaycastOffset1 = m_InterpolatedLanePosition;
				m_RaycastOffset1.z -= ( m_CurrentControlSettings.m_WalkableLenght / 2 );
				m_RaycastOffset1.y += m_HugoPos.y + m_tRayLength;
			
				m_RaycastOffset2 = m_RaycastOffset1;
				m_RaycastOffset2.z += m_CurrentControlSettings.m_WalkableLenght;

				m_RaycastHitList = Physics.CapsuleCastAll( m_RaycastOffset1, m_RaycastOffset2, m_CurrentControlSettings.m_WalkableSphereRadius, Vector3.down, m_tRayLength, 3072 );
	
				// Cleared every frame before the hits are scanned.
				m_tFloorHit = false;
				if( m_RaycastHitList.Length > 0 || m_HugoPos.y <= 0.001f )
				{
					Collider lHitCollider = null;
					// Starts at 100 so any real hit nearer than that replaces it. The nearest hit
					// that is neither a lane-closed nor a fall obstacle becomes the floor.
					m_FloorOffset = 100;
					for( int i = 0; i < m_RaycastHitList.Length; ++i )
					{
						if( m_RaycastHitList[ i ].distance > 0 && m_RaycastHitList[ i ].distance < m_FloorOffset )
						{
							if( m_RaycastHitList[ i ].collider.CompareTag( "ObstacleLaneClosed" ) == false &&
								m_RaycastHitList[ i ].collider.CompareTag( "ObstacleFall" ) == false )
							{
								m_RaycastHit = m_RaycastHitList[ i ];
								m_FloorOffset = m_RaycastHit.distance;
								m_tFloorHit = true;
							}
						}
					}
				
					if( m_tFloorHit )
					{
						// The floor height relative to the lane, so a hit 0.5 above the lane gives
						// a floor offset of 0.5.
						m_FloorOffset = m_RaycastHit.point.y - m_InterpolatedLanePosition.y;
						lHitCollider = m_RaycastHit.collider;

						if( AnimationPrefix == eAnimationPrefix.Trolley && lHitCollider != null )
						{
							// On the trolley, the character pitches to the floor object's x
							// rotation. A new value starts a 0.25 s ease from the old angle, with
							// both angles wrapped to ±180.
							float	newRotation = lHitCollider.transform.localRotation.eulerAngles.x;
							if( Mathf.Approximately( newRotation, 0 ) )
							{
								newRotation = 0;
							}

							if( !Mathf.Approximately( newRotation, m_HugoRotDestinationNew ) )
							{
								m_HugoRotDestinationOld = WrapAngle( m_HugoRotDestinationNew );
								m_HugoRotDestinationNew = WrapAngle( newRotation );
								m_HugoRotDestinationTime = 1f;
							}
						}

						// Floor colliders outside layer 10 are kept in m_LastCollider, so
						// CheckCollisions treats them as already touching and raises no enter
						// event for them.
						if( lHitCollider.gameObject.layer != 10 && m_LastCollider.Contains( lHitCollider ) == false )
						{
							m_LastCollider.Add( lHitCollider );
						}
					}
					else
					{
						m_FloorOffset = 0f;

						// With no floor hit, the pitch eases back to level.
						if( !Mathf.Approximately( 0f, m_HugoRotDestinationNew ) )
						{
							m_HugoRotDestinationOld = WrapAngle( m_HugoRotDestinationNew );
							m_HugoRotDestinationNew = 0f;
							m_HugoRotDestinationTime = 1f;
						}
                    }

					// check for jumping
					if( m_FloorOffset > m_HugoPos.y )
					{
						// Landing on or being under the floor. A jump that is still rising keeps
						// its velocity, and gets a small extra push when leaving a grounded hit;
						// anything slower resets to the resting value. The height is then raised
						// to the floor.
						if( m_JumpVelocity > m_GravityScale )
						{
							if( m_tFloorHit && m_OnGround && lHitCollider != null )
							{
								// Exaggerate just a little for nicer effect.
								m_JumpVelocity += m_GravityScale * m_Drag * Time.deltaTime;
							}
						}
						else
						{
							m_JumpVelocity = m_GravityScale;
						}

						m_HugoPos.y = m_FloorOffset;
					}

					// check if we've just landed
					if( ( m_JumpVelocity <= m_GravityScale &&
						  m_OnGround == false ) )
					{
						// The first grounded frame after air. A slam turns into a duck with its
						// effect and mission count; otherwise a jump animation gives way to
						// pedalling and the land sound plays.
						if( m_SlammingState )
						{
							DuckingState( true );
							m_SlamEffect.Play();
							m_SlammingState = false;
							DoAction( eAction.Slam );
							SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore( Mission.EObjectiveType.k_slam, 1 );
						}
						else
						{
							if( IsAnimationOfTypePlaying( "JumpDescending" ) || IsAnimationOfTypePlaying( "JumpDescending_Out" ) || IsAnimationOfTypePlaying( "JumpAscending" ) )
							{
								PlayAnimation( "Cycle" );
							}
							DoAction( eAction.Land );
						}
						if( m_JumpVelocity <= m_GravityScale )
						{
							m_JumpVelocity = m_GravityScale;
						}
						m_OnGround = true;
					}
				}
				else
				{
					// Airborne branch: no floor hit and above zero.
					if( !Mathf.Approximately( 0f, m_HugoRotDestinationNew ) )
					{
						m_HugoRotDestinationOld = WrapAngle( m_HugoRotDestinationNew );
						m_HugoRotDestinationNew = 0f;
						m_HugoRotDestinationTime = 1f;
					}

					// Falling is detected by comparing with last frame's height in m_YPos. Hit
					// animations are left to finish.
					if( m_HugoAnimationManager.CurrentAnimation.EndsWith( "Hit" ) == false )
					{
						if( m_SlammingState == false && m_YPos > m_HugoPos.y )
						{
							if( m_OnGround )
							{
								m_JumpVelocity = m_GravityScale;
							}

							// JumpDescending starts once per fall and is not used during boosts.
							if( m_Decending == false &&
								m_HugoAnimationManager.IsPlayingTypeOf( AnimationName( "JumpDescending" ) ) == false &&
								m_BoostState == eBoostState.None )
							{
								PlayAnimation( "JumpDescending" );
							}
							
							m_Decending = true;
						}
					}

					// Walking off a ledge: the first frame that is falling while still flagged as
					// grounded opens the jump grace window.
					if( m_OnGround &&
						m_Decending == true )
					{
						m_JumpGraceTimer = m_JumpGraceTime;
					}
					// Air time accumulates forward distance, not seconds.
					m_AirTime += CurrentVelocityDelta;
					m_OnGround = false;                    
                }

				// Tunnel ceiling: height is capped at the tunnel height above the floor offset.
				if( m_TunnelView && ( m_HugoPos.y > m_TunnleHeight + m_FloorOffset ) )
				{
					m_HugoPos.y = m_TunnleHeight + m_FloorOffset;
				}

				if( m_HugoRotDestinationTime > 0f )
				{
					// The ease timer runs from 1 to 0 at four per second, so a pitch change takes
					// 0.25 s.
					m_HugoRotDestinationTime -= Time.deltaTime * 4;
					m_HugoRot = Quaternion.Euler( Mathf.Lerp( m_HugoRotDestinationOld, m_HugoRotDestinationNew, 1f - m_HugoRotDestinationTime ), 0f, 0f );
				}
				break;
			case eState.Respawn:
				// Respawn flight: TakeOff climbs over m_RespawnTakeOffTime, then Flying and
				// Landing move forward to the respawn point. At the end the state returns to
				// Running, whose EndState places the character on the end position.
				switch( m_RespawnFlyingState )
				{
					case eFlyingState.TakeOff:
						m_NextRespawnTime -= Time.deltaTime;
						// The curve is sampled from 1 down to 0 as the timer counts down. Its
						// value blends from sky height at 0 toward the starting height at 1.
						m_HugoPos.y = Mathf.Lerp( m_SkyCoins_Height, m_NextRespawnStartPosition.y, m_RwspawnTakeOffCurve.Evaluate( 1.0f / m_RespawnTakeOffTime * m_NextRespawnTime ) );

						if( m_NextRespawnTime < 0 )
						{
							m_RespawnFlyingState = eFlyingState.Flying;
							m_NextRespawnTime = m_RespawnTransistionTime;
							// Zeroing the start height makes the flight blend run between lane
							// heights, while the character's height comes separately from the
							// height curve.
							m_NextRespawnStartPosition.y = 0;
						}

						// The camera closes half the gap to the character each frame. From 0
						// toward 8 it goes 4, 6, 7, and so on.
						if( m_CameraHeight < m_HugoPos.y )
						{
							m_CameraHeight += ( m_HugoPos.y - m_CameraHeight )/2;

							if( m_CameraHeight >= m_HugoPos.y )
							{
								m_CameraHeight = m_HugoPos.y;
							}
						}
						else if( m_CameraHeight > m_HugoPos.y )
						{
							m_CameraHeight -= ( m_CameraHeight - m_HugoPos.y )/2;

							if( m_CameraHeight <= m_HugoPos.y )
							{
								m_CameraHeight = m_HugoPos.y;
							}
						}
						
						break;
					case eFlyingState.Flying:
					case eFlyingState.Landing:
						m_NextRespawnTime -= Time.deltaTime;

						if( m_NextRespawnTime < 0 )
						{
							m_NextRespawnTime = 0.0f;
							m_RespawnFlyingState = eFlyingState.None;
							SetState( eState.Running );
						}

						// Progress runs from 1 at the start of the flight down to 0 at its end.
						float   timeProgress = 1.0f / m_RespawnTransistionTime * m_NextRespawnTime;
                        // Curve value 1 gives the start position and 0 the end position.
                        Vector3 position = Vector3.Lerp( m_NextRespawnEndPosition, m_NextRespawnStartPosition, m_RwspawnDistanceCurve.Evaluate( timeProgress ) );
						// Forward travel this frame counts toward distance and metrics. A move
						// from z 100 to z 100.8 adds 0.8.
						m_Distance += position.z - m_InterpolatedLanePosition.z;
						m_MetricDistance.Increment( position.z - m_InterpolatedLanePosition.z );
                        UpdateDistanceScore();

                        m_InterpolatedLanePosition = position;
						m_HugoPos.y = m_RwspawnHeightCurve.Evaluate( timeProgress ) * m_SkyCoins_Height;
						
						// The trolley's rotor is turned off and the landing phase begins in the
						// last 0.5 s of flight.
						if( m_RespawnFlyingState == eFlyingState.Flying && m_NextRespawnTime <= 0.5f )
						{
							TrollCopterState( false, false );
							m_RespawnFlyingState = eFlyingState.Landing;
						}
						break;
				}

				// Passing zero eases any lean back toward upright.
				LeanControl( 0f );

				UpdatePositions();
				break;
			case eState.Animation:
				// Scripted animation: the callback fires once when the clip time is reached. Until
				// then, forward offset and height follow the stored curve.
				m_AnimationTime += Time.deltaTime;
				if( m_AnimationTime >= m_CurrentAnimationTime )
				{
					m_AnimationTime = m_CurrentAnimationTime;
					if( m_CurrentAnimatinoCallback != null )
					{
						m_CurrentAnimatinoCallback();
						m_CurrentAnimatinoCallback = null;
					}
				}
				else
				{
					m_HugoRot = Quaternion.identity;
					m_HugoPos = Vector3.zero;
					// Forward speed fades from the target velocity to zero over the decel time, so
					// the offset still advances after driving has stopped.
					m_AnimationPosOffset += Time.deltaTime * Mathf.Lerp( m_TargetVelocity, 0, Mathf.Clamp01( ( 1.0f / m_CurrentAnimationDecelTime ) * m_AnimationTime ) );

					m_HugoPos.z = m_AnimationPosOffset;                    
					m_HugoPos.y = m_CurrentAnimationCurve.Evaluate( ( 1.0f / m_CurrentAnimationTime ) * m_AnimationTime );
                }
                break;
        }

		// bob shadow
		if( AnimationPrefix == eAnimationPrefix.OnFoot && m_Teleporting == false )
			m_BobShadow.SetActive( m_OnGround );

		// Camera height settling. During a boost it follows the intro rise and then holds at sky
		// height. On the ground it eases toward the character at 10 times deltaTime. In the air it
		// drops with the character and is pulled up only past the push height.
		if( m_CameraDrag == false )
		{
			if( m_BoostState != eBoostState.None )
			{
				if( m_Boost_JumpTimer < m_BoostIntroTime )
				{
					// Samples the camera curve with the raw intro timer, not a 0..1 fraction, so
					// the curve's time range matches seconds of intro.
					m_CameraHeight = Mathf.Lerp( m_Boost_StartCameraHeight, m_HugoPos.y, m_SkyCoins_CameraCurve.Evaluate( m_Boost_JumpTimer ) );
				}
				else
				{
					m_CameraHeight = m_SkyCoins_Height;
				}
			}
			else if( m_OnGround )
			{
				m_CameraHeight = Mathf.Lerp( m_CameraHeight, m_HugoPos.y, Time.deltaTime * 10f );
            }
            else if( m_HugoPos.y < m_CameraHeight )
			{
				// While falling below the camera, the camera matches the character at once.
				m_CameraHeight = m_HugoPos.y;
			}
			else if( m_HugoPos.y > m_CameraHeight + m_CameraPushHeight )
			{
				// Keeps the camera exactly m_CameraPushHeight below a rising character. During a
				// coin jump, this switches to camera drag.
				m_CameraHeight = m_HugoPos.y - m_CameraPushHeight;
				if( m_CoinJumpState )
				{
					m_CameraDrag = true;
                }
			}
		}
		else
		{
			// Camera drag holds the camera at the coin jump's start height until the pickup's time
			// runs out.
			PickupManager.PickupHandler lCoinJumpHandle = SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(ePickups.CoinJump);
			m_CameraHeight = m_CoinJumpStartY;
			if( lCoinJumpHandle.TimeLeft <= 0 )
			{
				m_CameraHeight = m_HugoPos.y;
				m_CameraDrag = false;
			}
		}

		// Writes all transforms from the values resolved above, for every state including Stopped.
		UpdatePositions();
	}

    /// <summary>
    /// Converts a raw input into a desired lean and moves the current lean toward it. With
    /// threshold 0.15, factor 2.5 and input 0.5, the first pass gives 0.35 / 0.85 * 2.5 = 1.03
    /// times the curve value, clamped to ±1.25. A current lean of 0 and a desired lean of 1 at 60
    /// fps with speed 5 returns 0.083.
    /// </summary>
    public float Tilt( float lCurrentTilt, float tiltFactor )
	{
		// The threshold differs when starting versus holding a lean.
		if( ( m_DesiredTilt == 0.0f &&
			  Mathf.Abs( tiltFactor ) > m_TiltHysteresis ) ||
			( m_DesiredTilt != 0.0f &&
			  Mathf.Abs( tiltFactor ) > m_TiltThreshold ) )
		{
			m_DesiredTilt = Mathf.Clamp( m_TiltCurve.Evaluate( tiltFactor ) *
										( Mathf.Abs( tiltFactor ) - m_TiltThreshold ) *
										( 1.0f / ( 1.0f - m_TiltThreshold ) ) * m_TiltFactor,
										 -m_TiltMax,
										  m_TiltMax );
			if( m_DesiredTilt != 0 )
			{
				// A second pass through the curve, using at least the threshold as magnitude,
				// gives small leans a minimum strength.
				m_DesiredTilt = m_TiltCurve.Evaluate( m_DesiredTilt ) * Mathf.Max( m_TiltThreshold, Mathf.Abs( m_DesiredTilt ) );
			}

			// Anything still below the threshold is zeroed, so the lean never rests at a tiny
			// value.
			if( Mathf.Abs( m_DesiredTilt ) < m_TiltThreshold )
			{
				m_DesiredTilt = 0;
			}
		}
		else
		{
			m_DesiredTilt = 0;
		}

		return lCurrentTilt + ( m_DesiredTilt - lCurrentTilt ) * Time.deltaTime * m_TiltSpeed;
    }
    
	private void UpdatePositions()
	{
        // The floor marker follows the lane position and adds the floor offset only while
        // grounded.
        m_FloorPosition = m_InterpolatedLanePosition;
		if( m_OnGround )
		{
			m_FloorPosition.y += m_FloorOffset;
		}

		m_HugoTransform.localPosition = m_HugoPos;
		m_HugoTransform.localRotation = m_HugoRot;

		m_HugoAnimationTransform.localRotation = m_HugoLaneSwitchOrientation;

		// Collision transform takes the character's world position each frame. The root is written
		// after this, so it uses the position from before this frame's root move.
		m_HugoCollisionTransform.localPosition = m_HugoTransform.position;
		m_HugoCollisionTransform.localRotation = m_InterpolatedLaneOrientation;

		m_TeleportPosition.z = m_InterpolatedLanePosition.z;
		m_HugoTransformTeleport.localPosition = m_TeleportPosition;

		m_HugoTransformRoot.position = m_InterpolatedLanePosition;
		m_HugoTransformRoot.rotation = m_InterpolatedLaneOrientation;
        
		// Saved for next frame's falling check in UpdateMotion.
		m_YPos = m_HugoPos.y;

        m_TiltPivot.localRotation = Quaternion.Euler( m_LeanAngle );

		m_FloorTransform.position = m_FloorPosition;
		m_FloorTransform.rotation = m_InterpolatedLaneOrientation;
    }


	private void LeanControl( float lTilt )
	{
		m_PivotOffset = m_TiltPivot.localPosition;

		m_LeanProgress = Tilt( m_LeanProgress, lTilt );

		// When the lean direction changes sides, the pivot's x is mirrored so the lean rotates
		// about the side the character leans toward.
		if( ( m_LeanProgress > 0 && m_PivotOffset.x < 0 ) ||
			( m_LeanProgress < 0 && m_PivotOffset.x > 0 ) )
		{
			m_TiltOffset.localPosition = m_PivotOffset;
			m_PivotOffset.x *= -1;
			m_TiltPivot.localPosition = m_PivotOffset;
		}

		// The lean angle in degrees is the control settings' maximum times the lean progress,
		// negated for roll.
		m_LeanAngle.z = -m_CurrentControlSettings.m_LeanAngleMax * m_LeanProgress;
    }



	#region Util
	/// <summary>
	/// Brings an angle into -180..180 by whole turns, so 350 becomes -10 and -190 becomes 170.
	/// </summary>
	private float WrapAngle( float angleIn )
	{
		for( ; angleIn < -180; angleIn += 360 )
		{
		}

		for( ; angleIn > 180; angleIn -= 360 )
		{
		}

		return angleIn;
	}

    private float TimeLerp( float lMin, float lMax, float lStartTime, float lScale )
    {
        // Blends from lMin to lMax over 1 / lScale seconds of real time since lStartTime, then
        // returns lMax. With scale 2, 0.25 s in gives the midpoint. When lMin > lMax, the same
        // blend is computed from the other end.
        if( ( Time.realtimeSinceStartup - lStartTime ) * lScale < 1.0f )
        {
            if( lMin > lMax )
            {
                return Mathf.Lerp( lMax, lMin, 1.0f - ( ( Time.realtimeSinceStartup - lStartTime ) * lScale ) );
            }
            return Mathf.Lerp( lMin, lMax, ( Time.realtimeSinceStartup - lStartTime ) * lScale );
        }

        return lMax;
    }
    #endregion

    #region Collision
    /// <summary>
    /// Raises enter events for cast hits that are in neither the previous nor the current contact
    /// list, and adds every hit to the current list. A layer 10 hit also sets m_TrackCollision,
    /// which blocks layer 11 obstacle handling in OnTriggerEnterInternal.
    /// </summary>
    void CheckCollisions( RaycastHit[] lColliderList )
	{
		if( lColliderList != null )
		{
			int tIndex = 0;
		
			for( tIndex = 0; tIndex < lColliderList.Length; ++tIndex )
			{
				if( lColliderList[ tIndex ].collider.gameObject.layer == 10 )
				{
					m_TrackCollision = true;
					break;
				}
			}
		
			Collider lCol = null;
			for( tIndex = 0; tIndex < lColliderList.Length; ++tIndex )
			{
				lCol = lColliderList[ tIndex ].collider;
				// Colliders already in the previous contacts are carried into the new list without
				// an enter, so contact that persists across frames reports enter once.
				if( m_LastCollider.Contains ( lCol ) == false )
				{
					if( m_NewCollider.Contains( lCol ) == false )
					{
						OnTriggerEnterInternal( lColliderList[ tIndex ].collider );
						m_NewCollider.Add( lCol );
					}
				}
				else
				{
					if( m_NewCollider.Contains( lCol ) == false )
						m_NewCollider.Add( lCol );
				}
			}
		}
	}

	void CheckForColliderExit()
	{
		for( int tIndex = 0; tIndex < m_LastCollider.Count; ++tIndex )
		{
			// Any previous contact missing from the current list gets an exit event.
			if( m_NewCollider.Contains ( m_LastCollider[ tIndex ] ) == false )
			{
				OnTriggerExitInternal( m_LastCollider[ tIndex ] );
			}
		}
	}

	#endregion

	#region Control of aspecs while running
	// Functionality that should only be done each update while driving/running.

	void UpdateDriving()
	{
		// Only Running and Boss gain speed and distance. Respawn leaves movement to the flight
		// curves, Stopped and Animation zero the speed, and Damaged calls Advance with zero so
		// lane blending and wall checks still run.
		switch( m_State )
		{
			case eState.Running:
			case eState.Boss:
				// Chooses which velocity rule applies: debug override, start-boost profile, rocket
				// boost toward its speed, or normal acceleration toward the target.
				if( m_DebugVelocityOverride >= 0 )
				{
					Accelerate( m_DebugVelocityOverride, m_Acceleration, m_Deceleration );
				}
				else if( m_BoostState == eBoostState.StartBoost )
				{
					// Start boost: accelerate up to the profile target. On reaching the peak, the
					// target drops to the base speed, so later frames take the deceleration branch
					// until the base is reached.
					if( m_CurrentVelocity <= m_StartBoost_TargetVelocity )
					{
						m_CurrentVelocity += m_StartBoost_CurrentAcceleration * Time.deltaTime;
						if( m_CurrentVelocity > m_StartBoost_TargetVelocity )
						{
							m_CurrentVelocity = m_StartBoost_TargetVelocity;

							if( m_StartBoost_TargetVelocity > m_BoostStartBaseVelocity )
							{
								// This is when the peak boost start velocity is reached. No need for further calculations on this front.
								MoonBug.Log( string.Format("[StartBoost] PeakVelocity reached at: {0} (Unscaled)", DistanceUnscaled ), false );
								m_StartBoost_TargetVelocity = m_BoostStartBaseVelocity;
							}
						}
					}
					else if( m_CurrentVelocity > m_StartBoost_TargetVelocity )
					{
						// Deceleration clamps at the target, after which neither branch changes
						// speed.
						m_CurrentVelocity -= m_StartBoost_CurrentDecceleration * Time.deltaTime;
						if( m_CurrentVelocity < m_StartBoost_TargetVelocity )
						{
							MoonBug.Log( string.Format("[StartBoost]  BaseVelocity reached at: {0} (Unscaled)", DistanceUnscaled ), false );

							m_CurrentVelocity = m_StartBoost_TargetVelocity;
						}
					}
				}
				else if( m_BoostState == eBoostState.RocketBoost )
				{
					Accelerate( m_RocketBoostSpeed, m_AccelerationBoost, m_DecelerationBoost );
				}
				else
				{
					Accelerate( m_TargetVelocity, m_Acceleration, m_Deceleration );
				}
				// Moves the character by this frame's distance at the speed just settled.
				Advance( CurrentVelocityDelta );

				break;
			case eState.Respawn:
				break;
            case eState.Stopped:
            case eState.Animation:
                m_CurrentVelocity = 0.0f;
                break;
			case eState.Damaged:
				Advance( 0 );
				break;
		}
	}

    private void Accelerate( float lNewSpeed, float lAcceleration, float lDeceleration )
	{
		// Acceleration clamps at the new speed. Deceleration subtracts its rate each frame without
		// that clamp.
		if( m_CurrentVelocity < lNewSpeed )
		{
			m_CurrentVelocity += lAcceleration * Time.deltaTime;

			if( m_CurrentVelocity >= lNewSpeed )
			{
				m_CurrentVelocity = lNewSpeed;
			}
		}
		else if( m_CurrentVelocity > lNewSpeed )
		{
			m_CurrentVelocity -= lDeceleration * Time.deltaTime;
        }
	}

	/// <summary>
	/// The duck ends in two steps. Pedalling restarts once 0.05 s or less remain, then the duck
	/// flag clears when the timer reaches zero.
	/// </summary>
	private void UpdateDucking()
	{
		m_DuckingTimer -= Time.deltaTime;

		if( m_DuckingTimer <= 0.05f &&
		   m_DuckingEnd == false )
		{
			m_DuckingEnd = true;
			PlayAnimation( "Cycle" );
		}
		else if( m_DuckingTimer <= 0f )
		{
			DuckingState( false );
		}
	}

	/// <summary>
	/// Moves the lanes forward, scores distance, blends x during a switch and checks for side
	/// walls. In Damaged it is called with zero, which still runs the blend and wall checks.
	/// </summary>
	void Advance( float lDistanceDelta )
    {
		// Before the tutorial is complete, no distance, power or score accrues, although the lanes
		// still move.
		if( SingletonMonoBehaviour<GameController>.Instance.tutorialComplete)
		{
			if( m_State == eState.Running )
			{
				m_DistanceUnscaled += lDistanceDelta;
				m_Distance += lDistanceDelta * DistanceScale;

				// Every 100 raw units triggers an outfit distance power. The overflow carries, so
				// 230 units trigger twice and leave 30.
				m_Power_Distance += lDistanceDelta;
				if( m_Power_Distance > 100.0f )
				{
					SingletonMonoBehaviour<OutfitPowerManager>.Instance.DistancePower();
					m_Power_Distance -= 100f;
				}

				// The metric records scored (scaled) distance.
				m_MetricDistance.Increment( lDistanceDelta * DistanceScale );
			}
		}

		if( SingletonMonoBehaviour<GameController>.Instance.tutorialComplete )
		{
			// cpntrbute distance to score, in correct to the scale it multiplier
			UpdateDistanceScore();
        }

		// The current lane's z advances and the next lane copies it, so both lanes stay level.
		m_CurrentLanePosition.z += lDistanceDelta;
        m_NextLanePosition.z = m_CurrentLanePosition.z;

		if( m_LaneChanging )
		{
			float	progress = LaneSwitchingProgressCurve;

			// Blends from the override point when a forced switch set one, otherwise from the
			// settled lane.
			if( m_LanePositionOverride.HasValue )
			{
				m_InterpolatedLanePosition = Vector3.Lerp( m_LanePositionOverride.Value, m_NextLanePosition, progress );
			}
			else
			{
				m_InterpolatedLanePosition = Vector3.Lerp( m_CurrentLanePosition, m_NextLanePosition, progress );
			}

			// Ground rotation limits apply only to ground switches with no upward jump velocity
			// left. Air limits apply otherwise. Both are signed by the switch direction.
			if( m_groundSwipe && m_JumpVelocity <= 0 )
			{
                    m_HugoLaneSwitchOrientation = Quaternion.Euler( 0f,
                                                                      m_CurrentControlSettings.m_LaneChangeYRotationCurve.Evaluate( progress ) * m_CurrentControlSettings.m_LaneChangeYRotationGroundMax * m_CurrentLaneChangeDirection,
                                                                      m_CurrentControlSettings.m_LaneChangeZRotationCurve.Evaluate( progress ) * m_CurrentControlSettings.m_LaneChangeZRotationGroundMax * m_CurrentLaneChangeDirection );
			}
			else
			{
                    m_HugoLaneSwitchOrientation = Quaternion.Euler( 0,
                                                                      m_CurrentControlSettings.m_LaneChangeYRotationCurve.Evaluate( progress ) * m_CurrentControlSettings.m_LaneChangeYRotationAirMax * m_CurrentLaneChangeDirection,
                                                                      m_CurrentControlSettings.m_LaneChangeZRotationCurve.Evaluate( progress ) * m_CurrentControlSettings.m_LaneChangeZRotationAirMax * m_CurrentLaneChangeDirection );
			}

			// Per-frame side-wall check during a switch. A hit closer than the character's side
			// size clamps x against the wall and chooses a glance or bounce animation.
			if( LaneChangeCollision( false ) )
			{
				string anim = string.Empty;
				m_tLaneSwipeBounce = false;
				if( m_CancelLaneChange == false )
				{
					if( m_IsChangingLanesLeft )
					{
						if( m_RaycastHit.distance < m_CurrentControlSettings.m_LaneChangeSize )
						{
							// Glance when more than 0.2 of the side size lies between the
							// character and the hit point, bounce otherwise.
							if( m_InterpolatedLanePosition.x - m_CurrentControlSettings.m_LaneChangeSize - m_RaycastHit.point.x > 0.2f )
							{
								anim = "GlanceL";
							}
							else
							{
								anim = "BounceL";
							}

							// Pushes the blended x back so the character's side size stops at the
							// wall.
							m_InterpolatedLanePosition.x = m_RaycastHit.point.x + m_CurrentControlSettings.m_LaneChangeSize;
							m_tLaneSwipeBounce = true;
						}
					}
					else
					{
						if( m_RaycastHit.distance < m_CurrentControlSettings.m_LaneChangeSize )
						{
							if( m_RaycastHit.point.x - ( m_InterpolatedLanePosition.x + m_CurrentControlSettings.m_LaneChangeSize ) > 0.2f )
							{
								anim = "GlanceR";
							}
							else
							{
								anim = "BounceR";
							}

							m_InterpolatedLanePosition.x = m_RaycastHit.point.x - m_CurrentControlSettings.m_LaneChangeSize;
							m_tLaneSwipeBounce = true;
						}
					}

					// Lane-chaser walls clamp position but cause no penalty.
					if( m_tLaneSwipeBounce && ( m_RaycastHit.collider.CompareTag( "ObstacleLaneChaser" ) == false ) )
					{
						// A second wall hit while vulnerable consumes invincibility if held.
						// Otherwise it cancels the switch, settles back in the original lane and
						// enters Damaged without a respawn.
						if( m_VulnerableTime > 0f )
						{
							if( SingletonMonoBehaviour<PickupManager>.Instance.Invincibility )
							{
								ResetHugoRecovery();
								SingletonMonoBehaviour<PickupManager>.Instance.EndPickup( ePickups.Invincibility );
							}
							else
							{
								m_CancelLaneChange = true;
								CompleteLaneSwitch();
								m_SaveMeRespawn = false;
								SetState( eState.Damaged );
							}
						}
						else
						{
							// The animation is played when one was chosen, or once the tutorial is
							// complete with no stored respawn point. The hit also starts the
							// side-swipe vulnerable time and dizzy stars.
							if( string.IsNullOrEmpty( anim ) == false || ( SingletonMonoBehaviour<GameController>.Instance.tutorialComplete && HasRespawnPoint() == false ) )
							{
								PlayAnimationInstant( anim, true );
								PlayAnimationQueued( "Cycle" );
								DoAction( eAction.Glance );
							}

							m_VulnerableTime = m_SideSwipeVulnerableTime;
							m_DizzyStars.StartDizzy();
						}

						SingletonMonoBehaviour<CameraController>.Instance.CurrentBehaviour.CamersShake = true;
						// The wall object receives its own enter message.
						m_RaycastHit.collider.SendMessage( "OnTriggerEnter", m_RaycastHit.collider, SendMessageOptions.DontRequireReceiver );

						m_HugoLaneSwitchOrientation = Quaternion.identity;

						// Flips cancelling, so the switch reverses and the character bounces back
						// toward the lane it left. The wall is added to previous contacts so
						// CheckCollisions does not report it again.
						m_CancelLaneChange = !m_CancelLaneChange;
						m_LastCollider.Add( m_RaycastHit.collider );
					}
				}
				else
				{
					// During a cancelled switch, walls are only recorded as contacts.
					m_LastCollider.Add( m_RaycastHit.collider );
				}
			}
		}
		else
		{
			if( m_BoostState == eBoostState.None )
			{
				// Outside a switch and outside boosts, the switch rotation eases back to identity
				// by 20% each frame.
				m_HugoLaneSwitchOrientation = Quaternion.Lerp( m_HugoLaneSwitchOrientation, Quaternion.identity, 0.2f );
            }
			m_InterpolatedLanePosition = m_CurrentLanePosition;
		}
	}

	/// <summary>
	/// Turns whole units of new distance into score. From 4 to 5.7, the gain of 1.7 scores 1 and
	/// m_OldDistance becomes 5, so the leftover fraction counts toward the next unit.
	/// </summary>
	void UpdateDistanceScore()
	{
		if( m_Distance - m_OldDistance > 1f )
		{
			// Only gains greater than 1 score, so exactly 1 unit waits until the next frame's
			// progress.
			int	scoreIncrement = (int)( m_Distance - m_OldDistance );
			UISingletonScreen<HUDEndlessPage>.Instance.AddScoreMultiplier(scoreIncrement * m_DistanceScoreMultiplier );
			SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore( Mission.EObjectiveType.k_noCoinsDistance, scoreIncrement );
			// Stores the truncated current distance rather than old + increment, which keeps
			// leftover fractions from accumulating.
			m_OldDistance = (int)m_Distance;
		}
	}


	public void StartRunning( bool lFromBoss )
	{
        SetState( eState.Running );

		// A fresh start shows the HUD after 2 s unless a boost is active, restores the multiplier
		// label, starts the stay-in-lane mission and resets recovery. A return from a boss plays
		// the outro and resumes at the boss return speed.
		if( lFromBoss == false )
		{
			if( m_BoostState == eBoostState.None )
			{
				Invoke( "ShowHudDelay_Invoke", 2 );
			}
			SingletonMonoBehaviour<UI>.Instance.GetLabel( "ManagedLabel ScoreMultiplier" ).text = "x" + CurrentScoreMultiplier;
			SingletonMonoBehaviour<MissionManager>.Instance.StartTimedMission( Mission.EObjectiveType.k_runInSameLane );

			ResetHugoRecovery();

			if( m_CharacterHandler != null )
			{
				m_CharacterHandler.ResetFace();
			}

			AnimationPrefix = eAnimationPrefix.Trolley;
			PlayAnimationInstant( "Cycle", true );
		}
		else
		{
			AnimationPrefix = eAnimationPrefix.Trolley;
			PlayAnimationInstant( "Boss_Outro", true );
			PlayAnimationQueued( "Cycle" );
			m_CurrentVelocity = m_BossReturnVelocity;
		}
    }

    public void ShowHudDelay_Invoke()
    {
        UISingletonScreen<HUDEndlessPage>.Instance.ShowMenu();
    }

	bool SetState( eState lNewState, bool lForce = false )
	{
		// Re-entering the same state does nothing unless lForce is set.
		if( m_State != lNewState || lForce )
		{
			eState oldState = m_State;

			// End hooks see the old state still current. Begin hooks run after m_State changes and
			// after buffered input is cleared, so no stale swipe is carried into the new state.
			EndState( oldState, lNewState );
			m_State = lNewState;

			ClearControlStates();

			BeginState( oldState, lNewState );

			return true;
		}

		return false;
	}

	void EndState( eState lOldState, eState lNewState )
	{
		switch( lOldState )
		{
			case eState.Stopped:
				break;
			case eState.Running:
				break;
			// Leaving a boss section restores running controls and recentres the camera lane.
			case eState.Boss:
				ShockState( false );
				ClearControlStates();
				ControlState = eControlState.Running;
				m_LaneSwitchingProgress = 0;
				CenterCameraLane( 0f );
				break;
			case eState.Damaged:
				break;
			case eState.Animation:
				break;
			// Leaving respawn flight places the character on the respawn end position, clears any
			// switch, resets to grounded physics and fires the land action.
			case eState.Respawn:
				AnimationPrefix = eAnimationPrefix.Trolley;
				PlayAnimation( "ThumbsUp" );
				PlayAnimationQueued( "Cycle" );

				ClearControlStates();
				m_InterpolatedLanePosition = m_CurrentLanePosition = m_NextRespawnEndPosition;
				ClearLaneChange();
				m_JumpVelocity = m_GravityScale;
				m_OnGround = true;
				m_TeleportPosition = Vector3.zero;
				m_SlammingState = false;

				DoAction( eAction.Land );
				break;
		}
	}

	void BeginState( eState lOldState, eState lNewState )
	{
		switch( lNewState )
		{
			case eState.Stopped:
				ControlState = eControlState.Stopped;
                m_CurrentVelocity = 0.0f;
				m_SlammingState = false;
				GetDuckingState = false;

				MovementAudioStop();

                SingletonMonoBehaviour<EffectsManager>.Instance.StopCurretZoneParticles();
                SingletonMonoBehaviour<SwipeInterpreter>.Instance.SwipeActive = false;
				break;
			case eState.Running:
				ControlState = eControlState.Running;
                SingletonMonoBehaviour<SwipeInterpreter>.Instance.SwipeActive = true;
                break;
			// Entering Damaged ends the teleport effect, hides HUD panels, stops movement sound,
			// tells the boss if it came from Boss, then schedules Death through InvokeFrameFF.
			case eState.Damaged:
				// blow away all same particles
				TeleportActive( false );
                SingletonMonoBehaviour<UI>.Instance.DisableAllPanels();

				MovementAudioStop();
				if( lOldState == eState.Boss )
				{
					SingletonMonoBehaviour<Scylla>.Instance.PlayerDamaged();
				}

				this.InvokeFrameFF( "Death", 2 );

				break;
			case eState.Animation:
				// initialise animation
				m_AnimationTime = 0f;
				m_AnimationPosOffset = 0f;
				break;
			case eState.Boss:
				SingletonMonoBehaviour<SwipeInterpreter>.Instance.SwipeActive = true;
				AnimationPrefix = eAnimationPrefix.OnFoot;
				PlayAnimationInstant( "Cycle", true );
                ResetHugoRecovery(); 
                CenterCameraLane( 0f );
                break;
			// Respawn flight runs from the current lane position and height to the next respawn
			// point.
			case eState.Respawn:

				m_NextRespawnStartPosition = m_InterpolatedLanePosition;
				m_NextRespawnStartPosition.y = m_HugoPos.y;
				m_NextRespawnEndPosition = GetNextRespawnPoint();

				m_RespawnFlyingState = eFlyingState.TakeOff;

				m_NextRespawnTime = m_RespawnTakeOffTime;
				// Flight time is the forward gap divided by the minimum speed, plus the takeoff
				// time. A 160-unit gap at 16 gives 10 + 0.15 = 10.15 s.
				m_RespawnTransistionTime = (m_NextRespawnEndPosition.z - m_NextRespawnStartPosition.z) / m_MinVelocity + m_RespawnTakeOffTime;

				AnimationPrefix = eAnimationPrefix.Trollcopter;
                PlayAnimation("Cycle");

				TrollCopterState( true, false );
				SetCameraState( m_CameraFollow );
				// Pushes the lane chasers away as the flight begins.
				m_LaneChaserManager.PushAll();
                SingletonMonoBehaviour<MissionManager>.Instance.ResetTimedMission( Mission.EObjectiveType.k_runInSameLane );
                break;
		}
	}

	/// <summary>
	/// Returns the context's second entry, or null when there are fewer than two.
	/// </summary>
	private string GetCutsceneTheme( ResourceMan.Context pThemeContext )
	{
		if( pThemeContext.count >= 2 )
		{
			return pThemeContext[ 1 ];
		}
		return null;
	}

	/// <summary>
	/// Jumps only in Running or Boss, and not while slamming or in a coin or sky-coin jump. The
	/// trollcopter starts a sky-coin hop. Otherwise a jump needs the ground or the grace window,
	/// launches with the double-jump force when that pickup is active, and ends any duck. Returns
	/// whether a jump started.
	/// </summary>
	public bool SetJumping()
	{
		if( m_State == eState.Running || m_State == eState.Boss )
		{
            if(m_SlammingState == false && m_CoinJumpState == false && m_SkyCoinJumpState == false)
			{
				if( AnimationPrefix == eAnimationPrefix.Trollcopter )
				{
					m_SkyCoinJumpState = true;
					m_SkyCoinJumpTimer = 0f;
					DoAction( eAction.Jumnp );
					return true;
				}
                else if( m_OnGround || m_JumpGraceTimer > 0f )
				{  
					// Resetting the descending flag lets UpdateMotion play JumpDescending again on
					// this jump's fall.
					PlayAnimationInstant( "JumpAscending", true );

					m_Decending = false;
					GetDuckingState = false;

					if( SingletonMonoBehaviour<PickupManager>.Instance.DoubleJump )
					{
						m_JumpVelocity = m_DoubleJumpForce;
						// Starts the hover time used when the rise slows near the top.
						m_DoubleJumpTimer = m_DoubleJumpHangTime;

						if( m_DoubleJumpParticleEmitter != null )
						{
							m_DoubleJumpParticleEmitter.Play();
						}
                        DoAction( eAction.DoubleJump );

                        SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore( Mission.EObjectiveType.k_highJump, 1 );
						return true;
					}
					else
					{
						m_JumpVelocity = m_JumpForce;

						DoAction( eAction.Jumnp );

						SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore( Mission.EObjectiveType.k_jump, 1 );
						return true;
					}
				}
			}
		}

		return false;
	}

	public bool SetSwipeJumping()
	{
		if( m_State == eState.Running || m_State == eState.Boss )
		{
			if( m_SlammingState == false )
			{
				// A small hop that only needs the ground, with no grace window. It ends a duck and
				// returns to pedalling.
				if( m_OnGround )
				{
					m_JumpVelocity = m_CurrentControlSettings.m_SwipeJumpForce;

					if( GetDuckingState )
					{
						PlayAnimationInstant( "Cycle", true );
						GetDuckingState = false;
					}
					return true;
				}
            }
		}
		return false;
	}

	public bool SetDucking()
	{
		if( m_State == eState.Running || m_State == eState.Boss )
		{
			if( AnimationPrefix != eAnimationPrefix.Trollcopter)
			{
				// In the air a duck becomes a slam, on the ground a duck. Returns true for both,
				// and false in the trollcopter or outside Running and Boss.
				if( m_OnGround == false )
				{
                    SetSlamming();
                }
                else
                {
                    DuckingState( true );
                }
				return true;
			}
        }
		return false;
	}

	/// <summary>
	/// Ends sky-coin and coin jumps, releases camera drag and resets jump velocity so that only the
	/// doubled gravity pulls down until landing.
	/// </summary>
	public void SetSlamming()
	{
		m_SkyCoinJumpState = false;
		m_SlammingState = true;
		if( m_CoinJumpState )
		{
			PickupCallback_CoinJump( false );
		}
		m_CameraDrag = false;
		// Setting jump velocity to gravity cancels any remaining rise, so the slam starts falling
		// at once.
		m_JumpVelocity = m_GravityScale;

		PlayAnimation( "Slam" );
	}

	void DuckingState( bool lState )
	{
		if( GetDuckingState != lState )
		{
			GetDuckingState = lState;
			
			// Leaving a duck plays pedalling only if UpdateDucking has not already done so.
			if( lState == false )
			{
				if( m_DuckingEnd == false )
				{
					PlayAnimation( "Cycle" );
				}
			}
			else
			{
				m_DuckingEnd = false;

				SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore( Mission.EObjectiveType.k_roll, 1 );

				// After a slam the duck blends in instead of starting instantly.
				if( m_SlammingState )
				{
					PlayAnimationInstant( "Duck", false );
				}
				else
				{
					PlayAnimationInstant( "Duck", true );
				}

				DoAction( eAction.Duck );

				// Each new duck restarts the full duck time.
				m_DuckingTimer = m_DuckingTime;
			}
		}
	}

	/// <summary>
	/// Extends a duck that is near its end, so an obstacle passed late in the duck is still
	/// cleared.
	/// </summary>
	void DuckingLeway()
	{
		if( m_DuckingTimer <= m_DuckingTimeLeway )
		{
			m_DuckingTimer += m_DuckingTimeLewayAddition;
		}
	}

	/// <summary>
	/// Switches boost mode. It sets the camera and rotor, clears input, resets jump and slam,
	/// records the start heights for the intro rise, pauses or resumes double jump and
	/// invincibility, and switches prefix and animation. The intro timer restarts at zero.
	/// </summary>
	void SetBoostState( eBoostState lState )
	{
        m_BoostState = lState;

		// Ending a boost returns to the follow camera only while driving, and always closes the
		// rotor.
		if( m_BoostState == eBoostState.None )
		{
			if( m_State == eState.Running || m_State == eState.Boss )
			{
				SetCameraState( m_CameraFollow );
            }
			TrollCopterState( false, true );
        }
		else
		{
			if(lState == eBoostState.StartBoost)
			{
				// PickupCallback_BoostStart overwrites these three values right after this call
				// with the peak profile.
				m_StartBoost_TargetVelocity = m_BoostStartVelocity;
				m_StartBoost_CurrentAcceleration = m_AccelerationBoost;
				m_StartBoost_CurrentDecceleration = m_DecelerationBoost;
			}
                 
            SetCameraState( "FollowBoost" );
			m_CoinJumpState = false;
			m_CameraDrag= false;
			TrollCopterState( true, true );
        }

		ClearControlStates();
		m_JumpVelocity = m_GravityScale;
		m_SlammingState = false;
		// The intro rise blends from this height and camera height up to sky height.
		m_Boost_StartHeight = m_HugoTransform.localPosition.y;
        m_Boost_StartCameraHeight = m_CameraHeight;

		SingletonMonoBehaviour<PickupManager>.Instance.PausePickup( ePickups.DoubleJump, m_BoostState != eBoostState.None );
		SingletonMonoBehaviour<PickupManager>.Instance.PausePickup( ePickups.Invincibility, m_BoostState != eBoostState.None );

		if( m_BoostState != eBoostState.None )
		{
			AnimationPrefix = eAnimationPrefix.Trollcopter;
			PlayAnimation( "Cycle" );
		}
		else
		{
			AnimationPrefix = eAnimationPrefix.Trolley;
			PlayAnimation( "JumpDescending" );
			m_SkyCoinJumpState = false;
		}
		m_Boost_JumpTimer = 0f;
    }

	private Transform m_RoofTransform;
	/// <summary>
	/// While a tunnel or duck view owns the camera, the requested camera is only remembered.
	/// ExitView switches to it when the view ends.
	/// </summary>
	void SetCameraState( string lName, bool doTransition = true )
	{
		if( ( m_State == eState.Running || m_State == eState.Boss ) &&
			( m_TunnelView || m_DuckView ) )
		{
			m_CameraName = lName;
		}
		else
		{
			SingletonMonoBehaviour<CameraController>.Instance.BeginUse( lName, doTransition );
		}
	}

	void SetCameraState( string lName, float lTime )
	{
		if( ( m_State == eState.Running || m_State == eState.Boss ) &&
			( m_TunnelView || m_DuckView ) )
		{
			m_CameraName = lName;
		}
		else
		{
			SingletonMonoBehaviour<CameraController>.Instance.BeginUse( lName, lTime );
		}
	}
	

	/// <summary>
	/// Clears camera behaviour, plays the death sound, tears down the run and shows the save-me
	/// screen.
	/// </summary>
	public void Death()
	{
		SingletonMonoBehaviour<CameraController>.Instance.ClearCameraBehaviour();
		DoAction( eAction.Death );
        EndGame();
        UISingletonScreen<SaveMeScreen>.Instance.ShowMenu();
    }

	public void DeathCutscene()
	{
        // Null metadata falls back to the None type.
        eCollisionCutsceneType		cutsceneType = m_DamageCollisionMeta != null ? m_DamageCollisionMeta.cutsceneInfo.type : eCollisionCutsceneType.None;
		switch( cutsceneType )
		{
			case eCollisionCutsceneType.None:
                case eCollisionCutsceneType.Car:
                case eCollisionCutsceneType.Hurdle:
			{
				SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("Death01", true, false);
				break;
			}
			case eCollisionCutsceneType.Wall:
			{
				SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("Death01", true, false);
				break;
			}
			case eCollisionCutsceneType.Train:
			{
				SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("Death01", true, false);
				break;
			}
		}
        // The cutscene camera draws over the scene with a depth-only clear at depth 15 while the
        // main camera is turned off.
        SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.clearFlags = CameraClearFlags.Depth;
        SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.depth = 15;
        SingletonMonoBehaviour<CameraController>.Instance.mainCamera.gameObject.SetActive(false);
        SingletonMonoBehaviour<MissionManager>.Instance.StopTimedMission( Mission.EObjectiveType.k_runInSameLane );
	}

	public void EndGame()
	{
		m_SlowDownTime = 0f;
		m_CurrentVelocity = 0f;

		// Restores normal time in case a slow-down was running.
		Time.timeScale = 1f;
        
		// Shows any roof hidden by a tunnel view again.
		if( m_RoofTransform != null )
		{
			m_RoofTransform.gameObject.SetActive( true );
			m_RoofTransform = null;
		}

		// Cancels pending recovery and particle invokes so none of them fires after the run ends.
		CancelInvoke( "EndHugoRecovery" );
		this.CancelInvokeFF("StartSkyCoinsParticles");

		StartSkyCoinsParticles( false );
		SpeedParticles( false );

		SingletonMonoBehaviour<UI>.Instance.GetPanel( "Dirt" ).gameObject.SetActive( false );
		SingletonMonoBehaviour<UI>.Instance.GetPanel( "Leaves" ).gameObject.SetActive( false );

		// Pickups pause here. SaveMeResumeGame unpauses them when a run resumes.
		SingletonMonoBehaviour<PickupManager>.Instance.PausePickups( true );

        UISingletonScreen<HUDEndlessPage>.Instance.EndGame();
		AnimationPrefix = eAnimationPrefix.FrontEnd;
		m_LeanAngle.z = 0f;

		m_TiltPivot.localRotation = m_TiltOffset.localRotation = Quaternion.identity;
		m_CharacterHandler.CharacterAdditiveColour( Color.black );
		m_DizzyStars.ResetDizzy();
		m_LaneChaserManager.PushAll();
		m_Trolley.Reset();

		MovementAudioStop();
		ScyllaChase( false );
    }

	public void RunEnd()
	{
		SetState( eState.Stopped );
	}

	/// <summary>
	/// Clears both the swipe interpreter and this class's buffered flags, so no queued action
	/// survives.
	/// </summary>
	public void ClearControlStates()
	{
		SingletonMonoBehaviour<SwipeInterpreter>.Instance.Reset();
		m_BufferedJumping = false;
		m_BufferedDucking = false;
		m_BufferedDoubleTap = false;
		m_BufferedLaneSwitch = 0;
	}

	public void EndBasher()
	{
		SetCameraState( m_CameraFollow );
	}

	/// <summary>
	/// Stand collision point in lane space, pushed forward by the capsule radius and the control
	/// settings' collision distance. Death metrics and respawn search use it.
	/// </summary>
	public Vector3 GetHugoCollisionFront()
	{
		return m_CC_StandTransform.localPosition + InterpolatedLanePosition + new Vector3( 0, 0, m_CC_Radius + m_CurrentControlSettings.m_CC_Distance );
	}
	#endregion

	#region Collision Events
	public void OnTriggerExitInternal( Collider lCollider )
	{
		if( lCollider != null )
		{
			lCollider.SendMessage( "OnTriggerExit", lCollider, SendMessageOptions.DontRequireReceiver );
        }
	}

	public void OnTriggerEnterInternal( Collider lCollider )
    {
        // Contacts are ignored in Damaged and Stopped. Otherwise the layer chooses between
        // obstacle handling, direct obstacle hits, respawn triggers and effect triggers.
        if( lCollider != null && m_State != eState.Damaged && m_State != eState.Stopped )
		{
			GameObject	colliderGO = lCollider.gameObject;
			switch( colliderGO.layer )
			{
				case 15:
					break;
				case 16:
					break;
				case 11:
					if( m_TrackCollision == false )
					{
						// Layer 11 during a forward switch. An obstacle on the side being moved
						// into is a hit; one behind the move is a glance that changes speed.
						if( m_LaneSwitchingProgress > 0 && m_CancelLaneChange == false )
						{
							bool found = false;
							if( m_IsChangingLanesLeft )
							{
								if( lCollider.transform.position.x < m_InterpolatedLanePosition.x )
								{
									found = true;
								}
							}
							else
							{
								if( lCollider.transform.position.x > m_InterpolatedLanePosition.x )
								{
									found = true;
								}
							}

							if( found )
							{
								TriggeObstacle( lCollider );
							}
							else
							{
								if( m_IsChangingLanesLeft )
								{
									PlayAnimationInstant( "GlanceL", true );
								}
								else
								{
									PlayAnimationInstant( "GlanceR", true );
								}

								PlayAnimationQueued( "Cycle" );
								DoAction( eAction.Glance );
                                SingletonMonoBehaviour<CameraController>.Instance.CurrentBehaviour.CamersShake = true;
								// Speed factor is 1.4 minus the remaining fraction of the switch.
								// With 0.2 of 0.25 s left the factor is 0.6; with 0.05 left it is
								// 1.2.
								m_CurrentVelocity *= 1.4f - ( 1.0f / SwitchLaneSpeed * m_LaneSwitchingProgress );
							}
						}
						else if( SingletonMonoBehaviour<GameController>.Instance.tutorialComplete )
						{
							// Outside a switch, layer 11 is a hit once the tutorial is done.
							// During the tutorial the character is reset to its spawn point with a
							// flash.
							TriggeObstacle( lCollider );
						}
						else
						{
							ResetToSpawnPoint();
							SingletonMonoBehaviour<ScreenFade>.Instance.Flash();
						}
					}
					break;
                case 8:
					ObstacleHit( colliderGO.tag, lCollider );
					break;
				case 17:
					TriggerRespawn( lCollider );
					break;
				case 14:
					TriggeEffect( lCollider );
					break;
			}
		}
    }
	#endregion

	#region Collision Interaction
	/// <summary>
	/// Ignored while Damaged or during a coin jump.
	/// </summary>
	void TriggeObstacle( Collider lCollider )
	{
		if( m_State != eState.Damaged && m_CoinJumpState == false )
		{
			ObstacleHit( lCollider.tag, lCollider );
		}
	}

	public void HideLaneItems()
	{
    }


    public void ObstacleHit( string lTag, Collider lCollider )
	{
		bool	destroyed = false;
        bool    damaged = false;

		// Hit handling is tiered: boosts only react to no-kill obstacles; invincibility spends the
		// pickup and breaks or respawns; debug invincibility breaks everything; otherwise the tag
		// decides between breaking, damage and ending the run.
		m_DamagedState = false;
		if( m_BoostState != eBoostState.None )
		{
			switch( lTag )
			{
				case "ObstacleNoKill":
					destroyed = ObstacleNoKill_Trigger( lCollider );
					break;
			}
		}
		else if( SingletonMonoBehaviour<PickupManager>.Instance.Invincibility )
		{
			switch( lTag )
			{
				case "ObstacleIndestructable":
				case "ObstacleFall":
				case "ObstacleLaneClosed":
					SingletonMonoBehaviour<PickupManager>.Instance.EndPickup( ePickups.Invincibility );
					m_InvincibilityHit = true;
                    SingletonMonoBehaviour<CameraController>.Instance.CurrentBehaviour.CamersShake = true;

					// Dice Tunnel alow to miss when inbunerable.
                    if( lCollider.name.StartsWith( "Tunnel " ) == false )
					{
						// An indestructible hit while invincible flies to the next respawn point,
						// except in tunnels, where it only stops the character.
						SetState( eState.Respawn );
					}
					else
					{
						m_CurrentVelocity = 0;
                    }

                    if (lTag == "ObstacleIndestructable")
                    {
                        m_AudioGamOver_Obstacle.PlayClip(null);
                    }
                    break;
				case "ObstacleSemiBreakable":
					SingletonMonoBehaviour<PickupManager>.Instance.EndPickup( ePickups.Invincibility );
					m_InvincibilityHit = true;
                    destroyed = true;
					lCollider.SendMessage( "OnTriggerSmash", lCollider, SendMessageOptions.DontRequireReceiver );
					break;
				case "ObstacleLaneWalker":
				case "ObstacleExplode":
				case "ObstacleBreakable":
					SingletonMonoBehaviour<PickupManager>.Instance.EndPickup( ePickups.Invincibility );
					m_InvincibilityHit = true;
                    destroyed = true;
                    
                    break;
                case "ObstacleLaneChaser":
                case "ObstaclePlatform":
                    break;
				case "ObstacleNoKill":
					destroyed = ObstacleNoKill_Trigger( lCollider );
					break;
			}
        }
		else if( m_DebugInvincible && lTag != "ObstacleNoKill" )
		{
			destroyed = true;
			damaged = true;

			m_DizzyStars.StartDizzy();
		}
        else 
        {
        
			// Normal tier. m_SaveMeRespawn decides how a later save-me resumes: in place for
			// tunnels and breakables, by respawn flight for other solid obstacles.
			switch( lTag )
			{
				case "ObstacleNoKill":
					destroyed = ObstacleNoKill_Trigger( lCollider );
					break;
                case "ObstacleLaneClosed":
                case "ObstacleFall":
				case "ObstacleIndestructable":
					m_DamagedState = true;

					if( lCollider.name.StartsWith( "Tunnel " ) )
					{
						m_SaveMeRespawn = false;
					}
					else
					{
						m_SaveMeRespawn = true;
					}
                    break;
              
                case "ObstacleBreakable":
                case "ObstacleSemiBreakable":
                case "ObstacleLaneWalker":
                    m_DamagedState = true;
                    m_SaveMeRespawn = false;
                    destroyed = true;
                    break;
                case "ObstacleExplode":
                    destroyed = true;
                    // An explosive obstacle during recovery is ignored. While vulnerable it ends
                    // the run. Otherwise it starts recovery.
                    if (m_RecoveryTime <= 0f)
                    {
                        if( m_VulnerableTime > 0f )
                        {
							m_DamagedState = true;
							if( lTag == "ObstacleExplode" )
							{
								m_SaveMeRespawn = true;
							}
							else
							{
								m_SaveMeRespawn = false;
                            }
                        }
                        else
                        {
                            damaged = true;
                            StartHugoRecovery();
                        }
                    }
                    break;
                case "ObstacleLaneChaser":
                case "ObstaclePlatform":
                    break;
            }
        }

		if( damaged )
        {
			SingletonMonoBehaviour<UI>.Instance.DisplayPanel( "Crack", true );
        }

		// Broken obstacles are told to break, and the character plays the hit animation before
		// pedalling again.
		if( destroyed && lCollider != null )
		{
            lCollider.SendMessage("OnTriggerBreak", lCollider, SendMessageOptions.DontRequireReceiver);

			PlayAnimationInstant( "Hit", true );
            PlayAnimationQueued("Cycle");
		}

		// Debug invincibility clears the end-of-run flag even when a tag set it.
		if( m_DebugInvincible )
		{
			m_DamagedState = false;
		}

		if( m_DamagedState == true )
		{
			m_DamageCollider = lCollider;
			// Fills the damage metadata used later by the death cutscene and sound.
			TrackSystemHelper.FindFirstColliderMetaData( lCollider, out m_DamageCollisionMeta );

			TrackObjectCollision	trackObjectCollision = lCollider.GetComponentInParent<TrackObjectCollision>();
			// Death metrics name the track object when one is found and the tag otherwise,
			// together with distances and speeds.
			Dictionary<string, string>	deathMetricsDir = new Dictionary<string, string>();
			if( trackObjectCollision != null )
			{
				if( string.IsNullOrEmpty( m_DamageCollisionMeta.metricDeathName ) == true )
				{
					string	error = string.Format( "Expected metricDeathName this to have been setup already for: {0}", trackObjectCollision.name );
					MoonBug.LogError( error, false );
				}

				deathMetricsDir.Add( "CollisionObject", m_DamageCollisionMeta.metricDeathName );
			}
			else
			{
				deathMetricsDir.Add( "Collider", lTag );
			}

			deathMetricsDir.Add( "Distance", Distance.ToString( "f0" ) );
			deathMetricsDir.Add( "DistanceUnscaled", DistanceUnscaled.ToString( "f0" ) );
			deathMetricsDir.Add( "TargetVelocity", SingletonMonoBehaviour<GameController>.Instance.endlessTrackController.GetHugoTargetVelocity().ToString("f0") );
			deathMetricsDir.Add( "DrivingVelocity", CurrentVelocity.ToString("f1") );
			TrackMetrics.AddTrackData( deathMetricsDir, GetHugoCollisionFront(),
				CurrentVelocity, SingletonMonoBehaviour<GameController>.Instance.ActiveTrackController.builder );
			MetricsManager.LogEventWithParameters( "Death", deathMetricsDir, false );

			SetState( eState.Damaged );
        }
    }

	/// <summary>
	/// Counts a hidden-route find. Reports destroyed for every no-kill obstacle except those named
	/// as chicanes.
	/// </summary>
	bool ObstacleNoKill_Trigger( Collider lCollider )
	{
		SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore( Mission.EObjectiveType.k_findHiddenRoutes, 1 );

		if( lCollider.name.StartsWith( "Chicane " ) == false )
		{
			return true;
		}
		return false;
	}

    /// <summary>
    /// Clears recovery, vulnerability, flashing, dizzy stars and the white tint at once.
    /// </summary>
    public void ResetHugoRecovery()
    {
        m_RecoveryTime = 0f;
		m_VulnerableTime = 0f;
		m_InvincibleFlashTimer = 0f;
        m_DizzyStars.StopDizzy();
		m_CharacterHandler.CharacterAdditiveColour( Color.black );
    }

    public void StartHugoRecovery()
    {
        m_DizzyStars.StartDizzy();
        SingletonMonoBehaviour<CameraController>.Instance.CurrentBehaviour.CamersShake = true;
		// Halves speed, so 28 drops to 14.
		m_CurrentVelocity *= 0.5f;
		m_RecoveryTime = m_CollisionInvincibleTime;
        m_VulnerableTime = m_CollisionVulnerableTime;
		m_InvincibleFlashTimer = m_InvincibleFlashInterval;

        // Hides the smokescreen panel after 2 s. EndGame and CancelHugoRecorvery cancel this
        // invoke.
        Invoke("EndHugoRecovery", 2);
    }

    public void CancelHugoRecorvery()
    {
        CancelInvoke("EndHugoRecovery");
    }

	void EndHugoRecovery()
	{
		SingletonMonoBehaviour<UI>.Instance.DisplayPanel( "Smokescreen", false );
	}

	void TriggeEffect( Collider lCollider )
	{
		switch( lCollider.tag )
		{
			case "Trigger_RunningMode":
				SetState( eState.Running );
                break;
			case "Trigger_Knocker":
				LaneKnockerTrigger( lCollider );
				break;
			// Counts a duck-under only while actually ducking, and extends the duck.
			case "Trigger_DuckDetection":
				if( GetDuckingState )
				{
					DuckingLeway();
                    SingletonMonoBehaviour<OutfitPowerManager>.Instance.DuckJunmpPower();

                    SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore( Mission.EObjectiveType.k_duckSmallObstacles, 1 );
                }
				break;
			// Counts a jump-over only while airborne. The object's name prefix chooses which
			// mission is counted.
			case "Trigger_JumpDetection":
				if( m_OnGround == false )
				{
					if( lCollider.name.StartsWith( "Croco" ) )
					{
						SingletonMonoBehaviour<FFAchievementManager>.Instance.CompleteChallengeTriple( "A_CrocoBully", "Rank{0}_CrocoBully" );

						SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore( Mission.EObjectiveType.k_jumpCroco, 1 );
					}
					else if( lCollider.name.StartsWith( "Boulder" ) )
					{
						SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore( Mission.EObjectiveType.k_jumpBoulder, 1 );
					}
					else
					{
						SingletonMonoBehaviour<MissionManager>.Instance.IncrementMissionScore( Mission.EObjectiveType.k_jumpSmallObstacles, 1 );
					}

					SingletonMonoBehaviour<OutfitPowerManager>.Instance.DuckJunmpPower();
				}
				break;
			case "Trigger_Basher":
                break;
			case "Boss_ChaseEnd":
				SingletonMonoBehaviour<Scylla>.Instance.ChaseEnd();
				break;
			// The tutorial panel is named after the trigger without its clone suffix. The end
			// trigger completes the tutorial, restarts distance and metrics, and starts the
			// stay-in-lane mission.
			case "Trigger_Tutorial":
				SingletonMonoBehaviour<UI>.Instance.TutorialDisplay( lCollider.name.Replace( "(Clone)", string.Empty ) );

				if( lCollider.name.StartsWith( "Tutorial_End" ) )
				{
					SingletonMonoBehaviour<GameController>.Instance.tutorialComplete = true;
                    UISingletonScreen<HUDEndlessPage>.Instance.TutorialComplete();
					SingletonMonoBehaviour<MissionManager>.Instance.ToastCurrentProgress();
					SingletonMonoBehaviour<MissionManager>.Instance.StartTimedMission( Mission.EObjectiveType.k_runInSameLane );
					ResetDistance();
					StartMetrics();
				}
				break;
			// Enter and exit are decided by the trigger name's ending.
			case "Trigger_TallTunnel":
				if( lCollider.name.EndsWith( "Enter" ) )
				{
					SetTunnelView( true, true );
				}
				else if( lCollider.name.EndsWith( "Exit" ) )
				{
					SetTunnelView( false, true );
				}
				break;
			case "Trigger_Tunnel":
				if( lCollider.name.EndsWith( "Enter" ) )
				{
					// Finds the roof beside the trigger, so SetTunnelView can hide it and ExitView
					// or EndGame can show it again.
					m_RoofTransform = Transform_FindInChildren.FindInChildren( lCollider.transform.parent, "RoofCollider" );
					SetTunnelView( true, false );
				}
				else if( lCollider.name.EndsWith( "Exit" ) )
				{
					SetTunnelView( false, false );
				}
				break;
			case "Trigger_Duck":
				if( lCollider.name.EndsWith( "Enter" ) )
				{
					DuckingLeway();
					SetDuckView( true );
				}
				else if( lCollider.name.EndsWith( "Exit" ) )
				{
					SetDuckView( false );
				}
				break;
			// Buffers a jump as if the player had tapped.
			case "Trigger_Action_Jump":
				m_BufferedJumping = true;
				break;
			// Chase triggers are ignored during boosts.
			case "Trigger_ScyllaChase":
				if( m_BoostState == eBoostState.None )
				{
					if( lCollider.name.EndsWith( "Enter" ) )
					{
						ScyllaChase( true );
					}
					else if( lCollider.name.EndsWith( "Exit" ) )
					{
						ScyllaChase( false );
                    }
                }
				break;
            default:
                lCollider.SendMessage("OnTriggerEnter", lCollider);
                break;
		}
	}
	#endregion

	#region Lane Manipulation
	void LaneKnockerTrigger( Collider lCollider )
	{
		// Clears player input so the knocker's push is not overridden by a queued swipe.
		ClearControlStates();
        m_KnockerActive = true;

        // The trigger name's ending gives the push direction. With no switch running, the push is
        // buffered. A switch already going the pushed way is left alone, and one going the other
        // way is forced to reverse.
        if ( lCollider.name.EndsWith( "Left" ) )
		{
			switch( m_CurrentLaneChangeDirection )
			{
				case -1 :
					break;
				case  0 :
					m_BufferedLaneSwitch = -1;
					break;
				case  1 :
					ForceEarlyLaneSwitch( -1, lCollider );
					break;
			}
		}
		else if( lCollider.name.EndsWith( "Right" ) )
		{
			switch( m_CurrentLaneChangeDirection )
			{
				case -1 :
					ForceEarlyLaneSwitch( 1, lCollider );
					break;
				case  0 :
					m_BufferedLaneSwitch = 1;
					break;
				case  1 :
					break;
			}
		}
		else if( lCollider.name.EndsWith( "Random" ) )
		{
			switch( m_CurrentLaneChangeDirection )
			{
				case -1 :
					ForceEarlyLaneSwitch( 1, lCollider );
					break;
				case  0 :
					// Buffers left or right depending on whether the random value is odd or even.
					m_BufferedLaneSwitch = ( UnityEngine.Random.Range( 0, 33517 ) & 1 ) == 0 ? 1 : -1;
					break;
				case  1 :
					ForceEarlyLaneSwitch( -1, lCollider );
					break;
			}
		}
	}

	void ForceEarlyLaneSwitch( int direction, Collider lCollider )
	{
		// Does nothing if the trigger sits at the settled lane's x.
		if( Mathf.Approximately( lCollider. transform.position.x , m_CurrentLanePosition.x ) == false )
		{
			MoonBug.Log( "ForceEarlyLaneSwitch " + direction, false );
			// Reversing swaps the two lanes and inverts the remaining time. With a 0.25 s switch
			// and 0.1 s left, 0.15 s remain in the new direction.
			if( m_CurrentLaneChangeDirection != direction )
			{
				Vector3 temp = m_CurrentLanePosition;
				m_CurrentLanePosition = m_NextLanePosition;
				m_NextLanePosition = temp;

				m_LaneSwitchingProgress = SwitchLaneSpeed - m_LaneSwitchingProgress;
			}
			else
			{
				// Same direction: the switch counts as arrived and another switch the same way is
				// buffered.
				m_CurrentLanePosition = m_NextLanePosition;
				m_BufferedLaneSwitch = direction;
			}

			//... ajusting this to look smooth, as m_CurrentLanePosition is smoothy updated
			m_LanePositionOverride = m_InterpolatedLanePosition;
			// Direction is set after the branch above has compared it, so the rotation follows the
			// forced direction.
			m_CurrentLaneChangeDirection = direction;

			// On the ground the switch animation restarts with a hop. The lane change action fires
			// in both cases.
			if( m_OnGround )
			{
                m_HugoAnimationManager.Stop();

                if( m_CurrentLaneChangeDirection < 0 )
				{
					PlayAnimationInstant( "SwitchL", true );
                }
				else
				{
					PlayAnimationInstant( "SwitchR", true );
                }

				SetSwipeJumping();

				PlayAnimationQueued( "Cycle" );
            }

			DoAction( eAction.LaneChange );
        }
	}
	#endregion

	#region fade
	/// <summary>
	/// Fades to black over 0.5 s with no delay.
	/// </summary>
	void FadeDelayBlack()
	{
		SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen( true, Color.black, null, 0f, 0.5f );
	}

	void FadeDelayWhite()
	{
	}

	#endregion

	#region View
	void SetTunnelView( bool lState, bool lTransition )
	{
		if( lState != m_TunnelView )
		{
			if( lState )
			{
				// Clears any remembered camera, so only a camera requested during the view is
				// restored on exit.
				m_CameraName = string.Empty;
				if( lTransition )
				{
					SetCameraState( "FollowTunnelChange" );
				}
				else
				{
					SetCameraState( "FollowTunnel" );
				}

				m_TunnelView = true;

				// Hides the roof found by the tunnel trigger while inside.
				if( m_RoofTransform != null )
				{
					m_RoofTransform.gameObject.SetActive( false );
				}
			}
			else
			{
				ExitView();
			}
        }
	}

	void SetDuckView( bool lState )
	{
		if( lState != m_DuckView )
		{
			if( lState )
			{
				m_CameraName = string.Empty;
				SetCameraState( "FollowDuck" );
				m_DuckView = true;
			}
			else
			{
				ExitView();
			}
		}
	}

	/// <summary>
	/// Ends both views together. Restores the camera requested during the view, otherwise eases
	/// back to follow over 1 s, and shows any hidden roof.
	/// </summary>
	void ExitView()
	{
		m_TunnelView = false;
		m_DuckView = false;

		if( string.IsNullOrEmpty( m_CameraName ) == false )
		{
			SetCameraState( m_CameraName );
		}
		else
		{
			SetCameraState( m_CameraFollow, 1f );
		}

		if( m_RoofTransform != null )
		{
			m_RoofTransform.gameObject.SetActive( true );
			m_RoofTransform = null;
		}
	}
	#endregion

	// Animation Interface ---------------------- ------------------- ------------------ --------------- ------------ ------------
	public void StopAnimation()
	{
		m_HugoAnimationManager.Stop();
	}

	public void PlayAnimation( string lName )
	{
		m_HugoAnimationManager.PlayAnimation( AnimationName( lName ), false );
    }

	/// <summary>
	/// lUseIn true starts the clip instantly; false crossfades into it.
	/// </summary>
	public void PlayAnimationInstant( string lName, bool lUseIn = true )
	{
		if( lUseIn )
		{
			m_HugoAnimationManager.PlayAnimationInstant( AnimationName( lName ) );
		}
		else
		{
			m_HugoAnimationManager.PlayAnimation( AnimationManager.ePLayType.CrossFade, AnimationName( lName ) );
		}
	}

	public void PlayAnimationQueued( string lName )
	{
		m_HugoAnimationManager.PlayAnimationQueued( AnimationName( lName ) );
	}

	public AnimationState GetAnimationState( string lName )
	{
		return m_HugoAnimationManager.GetAnimationState( AnimationName( lName ) );
	}
	
	public bool IsAnimationPlaying( string lName )
	{
        return m_HugoAnimationManager.IsPlaying( AnimationName( lName ) );
    }

	public bool IsAnimationOfTypePlaying( string lName )
	{
		return m_HugoAnimationManager.IsPlayingTypeOf( AnimationName( lName ) );
	}

	public float AnimationTime( string lName )
	{
		return m_HugoAnimationManager.AnimationTime( AnimationName( lName ) );
	}

	/// <summary>
	/// Prefixes clip names with the current mode, so "Cycle" on the trolley becomes
	/// "Trolley_Cycle". Changing AnimationPrefix therefore switches every clip looked up afterward.
	/// </summary>
	string AnimationName( string lName )
	{
		return string.Format( "{0}_{1}", AnimationPrefix.ToString(), lName );
	}
	// -- --- --- -- -------- ------- ------ ----- --- - - --- --- - - - - -- --------------- --   === PICKUPS ===

	void PickupCollect_Token()
	{
		++( SingletonMonoBehaviour<UI>.Instance.m_Tokens );
    }

	void PickupCollect_Gem()
	{
		UISingletonScreen<HUDEndlessPage>.Instance.AddGems( 1 );
	}

	/// <summary>
	/// Queues a random tier-one prize, which PopFrontMysteryBoxPrize hands out later.
	/// </summary>
	void PickupCollect_MysteryBox()
	{
		HugoController.Instance.m_MysteryBoxesCollected.Add( SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.RandomPrize( MysteryBox.EMysteryBoxType.Tier1, MysteryBox.EMysteryBoxStyle.Boss ) );
	}

	void PickupCollect_GiftDice()
	{
		++GiftBoxesCollected;
	}

	void PickupCollect_LetterPickup()
	{
		SingletonMonoBehaviour<LetterPickupManager>.Instance.LetterCollected();
	}

	void PickupCallback_Trollcopter( bool lState )
	{
        TeleportActive( false );
        SpeedParticles(false);
        // Sky-coin particles switch on or off after 1 s. After the boost ends, speed particles
        // return after 1 s if the speed-boost skateboard power is active.
        this.InvokeFF( "StartSkyCoinsParticles", 1f, lState );
        if (!lState && SingletonMonoBehaviour<OutfitPowerManager>.Instance.SkateboardPowerActive(eSkateboardPower.SpeedBoost))
        {
            this.InvokeFF( "SpeedParticles", 1f, true );
        }
        // Rocket boost while the pickup is active, normal running after.
        SetBoostState( lState ? eBoostState.RocketBoost : eBoostState.None );
		m_SkyCoinJumpState = false;
	}

	public void StartSkyCoinsParticles( bool lState )
	{
		if( lState )
		{
			m_SkyCoinsEmitter.Play();
		}
		else
		{
			m_SkyCoinsEmitter.Stop();
		}
	}

	public void SpeedParticles( bool lState )
	{
		if( lState )
		{
			m_SpeedEmitter.Play();
		}
		else
		{
			m_SpeedEmitter.Stop();
		}
	}

	void PickupCallback_BoostStart( bool lState )
	{
		// An ending start boost does not cancel a rocket boost that has replaced it.
		if( lState == false &&
			m_BoostState == eBoostState.RocketBoost )
		{
			return;
		}

		SetBoostState( lState ? eBoostState.StartBoost : eBoostState.None );

		// Overwrites the start profile set in SetBoostState with the peak profile, so the boost
		// ramps to the peak before settling to the base speed.
		m_StartBoost_TargetVelocity = m_BoostStartPeakVelocity;
		m_StartBoost_CurrentAcceleration = m_BoostStartAcceleration;
		m_StartBoost_CurrentDecceleration = m_BoostStartDeceleration;

		this.InvokeFF( "StartSkyCoinsParticles", 1f, lState );

		if( m_BoostState == eBoostState.None )
		{
			MoonBug.Log( string.Format("[StartBoost]  Ended at: {0} (Unscaled)", DistanceUnscaled ), false );
        }
	}

	void PickupCallback_ScoreMultiplier( bool lState )
	{
		m_scoreMultiplierPickupActive = lState;		// set the flag so score multiplier is doubled in for score calculations


		UILabel scoreMult = SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel ScoreMultiplier");
		scoreMult.text = "x" + CurrentScoreMultiplier;	// update the hud to show new multiplier
	}

	void PickupCallback_CoinMultiplier( bool lState )
	{
		UISingletonScreen<HUDEndlessPage>.Instance.ActivateCoinMultiplier( lState );
	}

	void PickupCallback_CoinJump( bool lState )
	{
		// Starts or ends the coin jump. Start takes its base height from the pickup's parent
		// object, one unit below it, or otherwise from the current height, and switches to the
		// coin-jump camera with drag. End restores the follow camera only in normal running.
		ClearControlStates();
		m_JumpVelocity = m_GravityScale;
		m_CoinJumpState = lState;
		m_CameraDrag = false;

		if( lState )
		{
			m_BufferedDucking = false;
			m_SlammingState = false;

			m_CameraDrag = true;
			PickupManager.PickupHandler lCoinJumpHandle = SingletonMonoBehaviour<PickupManager>.Instance.GetActivePickupHandler(ePickups.CoinJump);
			if( lCoinJumpHandle.ParentObject != null )
			{
				m_CoinJumpStartY = lCoinJumpHandle.ParentObject.m_Transform.position.y - 1;
			}
			else
			{
				m_CoinJumpStartY = m_HugoPos.y;
			}

			PlayAnimation( "JumpAscending" );
			SetCameraState( "CoinJump" );
		}
		else
		{
			// Blends into the follow camera unless slamming, when it cuts.
			if( m_BoostState == eBoostState.None &&
				m_State == eState.Running )
			{
				SetCameraState( m_CameraFollow, !m_SlammingState );
			}
		}
	}
	

	void PickupCallback_Invincibility( bool lState )
	{
		if( lState )
		{
			m_SaucepanMaterial.SetColor( "_FFAddativeColor", Color.black );
			// The saucepan is attached to the head bone while active. SaucepanOut_Invoke moves it
			// back under this object.
			Generic.ObjectAttach( m_Saucepan.transform, m_CharacterHandler.HeadBoneTransform );

			m_Saucepan.SetActive( true );
			m_SaucepanAnimation.Play( "Saucepan_In" );
			m_InvincibilityHit = false;

            ResetHugoRecovery();
        }
		else
		{
			string	animToPlay = string.Empty;

			// The exit clip shows whether the pickup ended on a hit.
			if( m_InvincibilityHit )
			{
				animToPlay = "Saucepan_Hit";

				m_AudioSaucepanHit.PlayClip( null );
			}
			else
			{
				animToPlay = "Saucepan_Out";
			}

			if( m_SaucepanAnimation != null )
			{
				m_SaucepanAnimation.Play( animToPlay );
			}

			// Detach waits for the chosen clip's length.
			Invoke( "SaucepanOut_Invoke", m_SaucepanAnimation[ animToPlay ].length );
		}
	}

	public void SaucepanOut_Invoke()
	{
		Generic.ObjectAttach( m_Saucepan.transform, m_Transform );
		m_Saucepan.SetActive( false );
	}

	/// <summary>
	/// Flashes the saucepan white and black while the pickup warns of its end.
	/// </summary>
	void PickupFlash_Invincibility( bool lState )
	{
		if(lState)
		{
			m_SaucepanMaterial.SetColor( "_FFAddativeColor", Color.white );
		}
		else
		{
			m_SaucepanMaterial.SetColor( "_FFAddativeColor", Color.black );
		}
	}

	// audio
	void MovementAudioStop()
	{
		// Clears both references, so later volume updates in Update skip the silent state.
		if( m_MovementAudio != null )
		{
			m_MovementAudio.Stop();
			m_MovementAudio = null;
			m_MovementAudioPoolClip = null;
		}
	}

	/// <summary>
	/// Keeps the pooled clip so Update can scale its configured volume.
	/// </summary>
	void MovementAudioChange( AudioPoolClip lClip )
	{
		MovementAudioStop();
		m_MovementAudioPoolClip = lClip;
		m_MovementAudio = lClip.PlayClip( null );
    }

	/// <summary>
	/// Maps each action to a sound from the current control settings, or to a class-level clip for
	/// glance, death and revive.
	/// </summary>
	void AudioActionCallback( eAction lAction )
	{
		switch( lAction )
		{
			case eAction.Jumnp :
				m_CurrentControlSettings.m_AudioJump.PlayClip( null );
				break;
			case eAction.DoubleJump :
				m_CurrentControlSettings.m_AudioDoubleJump.PlayClip( null );
				break;
			case eAction.Land :
				m_CurrentControlSettings.m_AudioLand.PlayClip( null );
				break;
			case eAction.Duck :
				m_CurrentControlSettings.m_AudioDuck.PlayClip( null );
				break;
			case eAction.Slam :
				m_CurrentControlSettings.m_AudioSlam.PlayClip( null );
				break;
			case eAction.LaneChange :
				m_CurrentControlSettings.m_AudioLaneSwap.PlayClip( null );
				break;
			case eAction.Glance :
				m_AudioLaneBounce.PlayClip( null );
				break;
			case eAction.Scream :

				break;
			case eAction.Death :
				// Death sound by cutscene type. Unknown types use the caught sound.
				eCollisionCutsceneType		cutsceneType = m_DamageCollisionMeta != null ? m_DamageCollisionMeta.cutsceneInfo.type : eCollisionCutsceneType.None;
				switch( cutsceneType )
				{
					case eCollisionCutsceneType.None:
                        case eCollisionCutsceneType.Hurdle:
						default:
							m_AudioGamOver_Caught.PlayClip( null );
							break;
					case eCollisionCutsceneType.Wall:
						m_AudioGamOver_Obstacle.PlayClip( null );
						break;
					case eCollisionCutsceneType.Train:
						m_AudioGamOver_Vehicle.PlayClip( null );
						break;
				}
				break;
			case eAction.Revive :
				m_AudioRevive.PlayClip( null );
				break;
		}
	}

	// teleport effect
	void TeleportActive( bool lActive )
	{
		// Acts only with the teleport skateboard power and only on a change of state. Starting
		// applies only on the trolley: it hides the shadow, emits from the first idle start
		// emitter, tints white and hides the body after 0.05 s.
		if( SingletonMonoBehaviour<OutfitPowerManager>.Instance.SkateboardPowerActive(eSkateboardPower.Teleport) == true && m_Teleporting != lActive )
		{
			// Effects sit at the character's local height with the lane's x.
			Vector3 newPos = m_HugoPos;
			newPos.x = m_InterpolatedLanePosition.x;

			if( AnimationPrefix == eAnimationPrefix.Trolley && lActive == true )
			{
				m_BobShadow.SetActive( false );

				for( int i = 0; i < m_TeleportEmitterStart.Length; i++ )
				{
					if( m_TeleportEmitterStart[ i ] != null && m_TeleportEmitterStart[ i ].isPlaying == false )
					{
						m_TeleportEmitterStart[ i ].Stop();
						m_TeleportEmitterStart[ i ].transform.localPosition = newPos;
						m_TeleportEmitterStart[ i ].Play();
						if( m_AudioTeleport != null )
						{
							m_AudioTeleport.PlayClip( null );
						}
						break;
					}
                }
                m_CharacterHandler.CharacterAdditiveColour(Color.white);
                Invoke( "TeleportStartInvoke", 0.05f );
                m_Teleporting = lActive;
			}
			else if( lActive == false )
			{
				// Ending cancels a pending hide. A hidden body is shown again with an end effect,
				// and the tint is restored after 0.05 s; otherwise the tint is restored at once.
				CancelInvoke( "TeleportStartInvoke" );

				if( m_HugoTransform.gameObject.activeSelf == false )
				{
					for( int i = 0; i < m_TeleportEmitterEnd.Length; i++ )
					{
						if( m_TeleportEmitterEnd[ i ] != null && m_TeleportEmitterEnd[ i ].isPlaying == false )
						{
							m_TeleportEmitterEnd[ i ].Stop();
							m_TeleportEmitterEnd[ i ].transform.localPosition = newPos;
							m_TeleportEmitterEnd[ i ].Play();
							break;
						}
					}

					m_HugoTransform.gameObject.SetActive( true );

					if( m_OnGround )
					{
						PlayAnimation( "Cycle" );
					}
					Invoke( "TeleportEndtInvoke", 0.05f );
				}
				else
				{
					TeleportEndtInvoke();
				}

				m_Teleporting = lActive;
			}
		}
	}

	void TeleportStartInvoke()
	{
		m_HugoTransform.gameObject.SetActive( false );
	}

	void TeleportEndtInvoke()
	{
		m_CharacterHandler.CharacterAdditiveColour(Color.black);
	}

	// Editor Helper
	public void DrawJumpCurveGizmo( float lForwardVelocity, JumpPathData.eJumpType lJumpType, float lTimeStep)
	{
		// Draws the predicted jump path with the floor crossing included, in this object's local
		// space.
		float	dummyMaxY;
		List<Vector3> jumpList = CalculateApproxLocalJumpPositions( lTimeStep, lForwardVelocity, lJumpType, true, out dummyMaxY );

		Gizmos.matrix = transform.localToWorldMatrix;

		for( int i = 1; i < jumpList.Count; ++i )
		{
			Gizmos.DrawLine( jumpList[ i - 1 ], jumpList[ i ] );
		}
	}


	public void CreateDebugCubeAtDistance( float pDistance, bool pUnscaledDistances )
	{
		// Places a marker the given distance ahead of or behind the current distance. A target of
		// 500 at a current distance of 420 puts it 80 units ahead of the character.
		float	zPosition = m_HugoTransform.position.z + ( pDistance - ( pUnscaledDistances ? DistanceUnscaled : Distance ) );

		Transform	cube = GameObject.CreatePrimitive( PrimitiveType.Cube ).transform;
		cube.position = new Vector3( 0, 0, zPosition );
		cube.localScale = new Vector3( 0.5f, 20f, 0.5f	);
	}

	public void StartBoss()
	{
		SetPositionAndOrientation( Vector3.zero );
	}

	/// <summary>
	/// Recovery is reset before entering Boss. The velocities are then overwritten after
	/// BeginState, so the caller's values win.
	/// </summary>
	public void BeginBoss( float lStartVelocity, float lTargetVelocity )
	{
		ResetHugoRecovery();

		SetState( eState.Boss );

		m_CurrentVelocity = lStartVelocity;
		m_TargetVelocity = lTargetVelocity;
	}

	public void EndBoss( Vector3 lPos )
	{
		SetState( eState.Stopped );
		// Stopping first, then moving, keeps the move from being driven.
		FFEndlessRunnerBase<HugoController>.Instance.SetPositionAndOrientation( lPos );
	}

	public void ShockState( bool p )
	{
	}

	/// <summary>
	/// Pausing ends invincibility and both multipliers outright, and pauses magnet and double jump.
	/// Resuming only unpauses the latter two.
	/// </summary>
	public void BossPickups( bool lPause )
	{
		if( lPause )
		{
			SingletonMonoBehaviour<PickupManager>.Instance.EndPickup( ePickups.Invincibility );
			SingletonMonoBehaviour<PickupManager>.Instance.EndPickup( ePickups.CoinMultiplier );
			SingletonMonoBehaviour<PickupManager>.Instance.EndPickup( ePickups.ScoreMultiplier );
		}

		SingletonMonoBehaviour<PickupManager>.Instance.PausePickup( ePickups.Magnet, lPause );
		SingletonMonoBehaviour<PickupManager>.Instance.PausePickup( ePickups.DoubleJump, lPause );
	}

	private void ScyllaChase( bool lActive )
	{
		// Only a real change toggles the chase. Ending it outside Running resets the chase instead
		// of stopping it. The track-side end call runs on every call.
		if( m_ScyllaChaseActive != lActive )
		{
			m_ScyllaChaseActive = lActive;
			if( lActive )
			{
				if( m_BoostState == eBoostState.None )
				{
					SetCameraState( "FollowChase" );
				}
				SingletonMonoBehaviour<Scylla>.Instance.ScyllaGameChase( true );
			}
			else
			{
				if( m_State == eState.Running )
				{
					if( m_BoostState == eBoostState.None )
					{
						SetCameraState( m_CameraFollow );
					}
					SingletonMonoBehaviour<Scylla>.Instance.ScyllaGameChase( false );
				}
				else
				{
					SingletonMonoBehaviour<Scylla>.Instance.ScyllaGameChaseReset();
				}
             }
		}

		SingletonMonoBehaviour<Scylla>.Instance.TrackSideScyllaEnd();
	}

	public void ScyllaChase_FirstSpell()
	{
		PlayAnimation( "LookBack" );
        PlayAnimationQueued("Cycle");
	}


	public void ResetToSpawnPoint()
	{
		// With no usable stored point, TriggerRespawn(null) records the current distances and a
		// zero position before the move.
		if( HasRespawnPoint() == false )
		{
			TriggerRespawn( null );
		}
		SetToRespawnPoint();
	}

	public void Respawn()
	{
		GameObject		lRespawn = GameObject.CreatePrimitive( PrimitiveType.Sphere );
		lRespawn.name = "Respawn Point";
		lRespawn.transform.position  = GetNextRespawnPoint();
	}

	public Vector3 GetNextRespawnPoint()
	{
		TrackBuilder track = SingletonMonoBehaviour<GameController>.Instance.ActiveTrackController.builder;
		RespawnTriggerTrackView	respawn;
		// Falls back to the current track piece's first output connection when no respawn trigger
		// is found ahead.
		if( TrackBuilderTools.FindNextRespawn( track, GetHugoCollisionFront() + new Vector3( 0, 0, m_RespawnMinimumDistance ), out respawn ) )
		{
			return respawn.GetRespawnPoint();
		}
		else
		{
			return track.current.trackInstance.outputConnections[ 0 ].transform.position;
        }
	}

	void TriggerRespawn( Collider lCollider )
	{
		m_RespawnDistanceUnscaled = DistanceUnscaled;
		m_RespawnDistanceScaled = Distance;

		// A trigger collider supplies the point. Without one, the origin is stored.
		if( lCollider != null )
		{
			RespawnTriggerTrackView		respawn = lCollider.GetComponent<RespawnTriggerTrackView>();
			m_RespawnPoint = respawn.GetRespawnPoint();
		}
		else
		{
			m_RespawnPoint = Vector3.zero;
		}
	}

	/// <summary>
	/// Negative distances mark that no respawn point is stored, which HasRespawnPoint checks first.
	/// </summary>
	public void ClearRespawnPoint()
	{
		m_RespawnDistanceScaled = m_RespawnDistanceUnscaled = -1f;
		m_RespawnPoint = new Vector3( -1, -1, -1 );
	}

	/// <summary>
	/// Usable only when recorded, not more than kMaxRespawnDistanceUnscaled ahead, and not behind
	/// the start of the active track pieces.
	/// </summary>
	bool HasRespawnPoint()
	{
		if( m_RespawnDistanceUnscaled < 0 )
		{
			return false;
		}

		if( m_RespawnDistanceUnscaled - HugoController.Instance.DistanceUnscaled > kMaxRespawnDistanceUnscaled )
		{
			return false;
		}

		// The unscaled distance where the earliest active track begins. Any point before it has
		// already been removed.
		float	rawLeftMostInstance = HugoController.Instance.DistanceUnscaled - SingletonMonoBehaviour<GameController>.Instance.endlessTrackController.FindLengthFromHugoToStartOfActiveTracks( eDistanceType.RawDistance );
		if( m_RespawnDistanceUnscaled < rawLeftMostInstance )
		{
			return false;
		}
		
		return true;
	}

	void SetToRespawnPoint()
	{
		// Resets lane items and particles and clears switches and input before moving, so nothing
		// from before the reset carries over.
		SingletonMonoBehaviour<GameController>.Instance.ResetLaneItemsNextFixedUpdate();
		SingletonMonoBehaviour<TrackParticleMgr>.Instance.StopAllParticles();

		ClearLaneChange();
		ClearControlStates();

		m_InterpolatedLanePosition = m_NextLanePosition = m_CurrentLanePosition = m_RespawnPoint;

		// Distance is restored to the value at the respawn point, so score does not count the
		// distance lost.
		m_Distance = m_RespawnDistanceScaled;
		m_DistanceUnscaled = m_RespawnDistanceUnscaled;

		SetInitialPositionAndRotation( m_RespawnPoint, Quaternion.identity );
		SingletonMonoBehaviour<FollowManager>.Instance.ResetMovement();
		m_HugoAnimationManager.Stop();
		PlayAnimationInstant( "Cycle", true );
	}
	#endregion

	public void ResultMetrics()
	{
		Dictionary<string, string>	result = new Dictionary<string, string>();
		result.Add( "Game", "1" );
		result.Add( "Time", ((int)SingletonMonoBehaviour<StatsController>.Instance.runTime).ToString() );

		// Adds the distance metric to the results before the HUD adds its own.
		m_MetricDistance.Metric( result );

        UISingletonScreen<HUDEndlessPage>.Instance.SendMetrics(result);

		MetricsManager.LogEventWithParameters( "Results", result, false );
	}

	/// <summary>
	/// A fresh metric object is created, so distance counted before this call is dropped.
	/// </summary>
	public void StartMetrics()
	{
		m_MetricDistance = new MetricStatFloat( "Distance" );
	}

	private void TrollCopterState( bool lState, bool lLarge )
	{
		m_Trolley.TrollCopterState( lState, lLarge );
	}

	public void AddTokens( int lCount, bool lCheckForUnlocks )
	{
		SingletonMonoBehaviour<User>.Instance.IncrementSetting( string.Format( "Tokens_{0}", SingletonMonoBehaviour<CharacterManager>.Instance.CharacterName ), lCount );

		if( lCheckForUnlocks )
		{
			SingletonMonoBehaviour<CharacterManager>.Instance.CheckForTokenUnlocks();
		}
	}

	public float CenterCameraLane()
	{
		return CenterCameraLane( m_CurrentLanePosition.x );
	}

	/// <summary>
	/// -1 means the stored multiplier has not been loaded yet. Both multiplier properties load it
	/// on first read.
	/// </summary>
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_currentScoreMultiplier = -1;
	CodeStage.AntiCheat.ObscuredTypes.ObscuredInt m_sessionScoreBoost = 0;
	private bool m_scoreMultiplierPickupActive = false;

	public bool SessionScoreBoostActive
	{
		get { return m_sessionScoreBoost > 0; }
	}
	
	/// <summary>
	/// User setting (1 if none) plus the session boost, doubled by the pickup. Base 3 with a boost
	/// of 2 and the pickup active gives (3 + 2) * 2 = 10.
	/// </summary>
	public int CurrentScoreMultiplier
	{
		get
		{
			if( m_currentScoreMultiplier == -1 )
			{
				int	jsonScoreMultiplier;
				if( SingletonMonoBehaviour<User>.Instance.GetSetting( "ScoreMultiplier", out jsonScoreMultiplier ) == false )
				{
					m_currentScoreMultiplier = 1;
				}
				else
				{
					m_currentScoreMultiplier = jsonScoreMultiplier;
				}
			}
			
			int	tempMultiplier = m_scoreMultiplierPickupActive ? 2 : 1;//pickup multiplier
			return ( m_currentScoreMultiplier + m_sessionScoreBoost ) * tempMultiplier;
		}
	}

	public int CurrentScoreMultiplierRaw
	{
		set
		{
			// An unchanged value is ignored. Others are capped at m_maxScoreMultiplier, so 45 is
			// stored as 30, saved to the user setting and shown on the HUD.
			if( value == m_currentScoreMultiplier )
			{
				return;
			}

			value = Mathf.Min( value, m_maxScoreMultiplier );

			SingletonMonoBehaviour<User>.Instance.SetSetting( "ScoreMultiplier", value );					// set the score multiplier in the server
			
			m_currentScoreMultiplier = value;																// update the local variable

			UILabel scoreMult = SingletonMonoBehaviour<UI>.Instance.GetLabel("ManagedLabel ScoreMultiplier");
			int	tempMultiplier = m_scoreMultiplierPickupActive ? 2 : 1;//pickup multiplier
			scoreMult.text = "x" + ( m_currentScoreMultiplier + m_sessionScoreBoost ) * tempMultiplier;	// update the hud to show current multiplier
        }

		get
		{ 
			if( m_currentScoreMultiplier == -1 )
			{
				int	jsonScoreMultiplier;
				if( SingletonMonoBehaviour<User>.Instance.GetSetting( "ScoreMultiplier", out jsonScoreMultiplier ) == false )
				{
					m_currentScoreMultiplier = 1;
				}
				else
				{
					m_currentScoreMultiplier = jsonScoreMultiplier;
				}
			}
			return m_currentScoreMultiplier;
		}
	}

	public UnityEngine.Transform TrolleyTransform
	{
		get
		{
			return m_TrolleyTransform;
        }
	}

	public Trolley Trolley
	{
		get
		{
			return m_Trolley;
		}
		// Caches the new trolley's transform for TrolleyTransform.
		set
		{
			m_Trolley = value;
			m_TrolleyTransform = m_Trolley.GetComponent<Transform>();
		}
	}

	public Collider DefaultTutorialCollier
	{
		get
		{
            return m_DefaultTutorialRespawn;
		}
		set
		{
			// Null is refused with an error, keeping the previous collider.
			if( value == null )
			{
				Debug.LogError("Unable to set default tutorial collider as null.");
				return;
			}

			m_DefaultTutorialRespawn = value;
		}
	}

	public Transform StandCollisionPoint
	{
		get
		{
			return m_CC_StandTransform;
		}
	}

	public float LaneOffset
	{
		get
		{
			return m_LaneOffset;
		} 
	}

	public float LaneWidth
	{
		get
		{
			return m_CurrentControlSettings.m_LaneWidth;
		}
	}

	public float CurrentLane
	{
		get
		{
			return m_CurrentLanePosition.x;
		}
	}

	public void IncrementSessionScoreMultiplier( int inc )
	{
		m_sessionScoreBoost +=inc;
	}

	public void ResetSessionScoreMultipler()
	{
		m_sessionScoreBoost = 0;
	}

	public delegate void BasicCallback();
	/// <summary>
	/// Values are explicit, so new actions need new numbers rather than reordering.
	/// </summary>
	public enum eAction
	{
		None        = 0,
		Jumnp       = 1,
		Land        = 2,
		DoubleJump  = 3,
		Duck        = 4,
		Slam        = 5,
		LaneChange  = 6,
		Glance      = 7,
		Death       = 8,
		Revive      = 9,
		Scream      = 10
    }

	/// <summary>
	/// Respawn flight runs TakeOff, Flying, Landing and returns to None on arrival.
	/// </summary>
	public enum eFlyingState
	{
		None,
		TakeOff,
		Flying,
		Landing
	}

	private ActionCallback		m_ActionCallback = null;

	public ActionCallback CharacterActionCallback
	{
		get
		{
			return m_ActionCallback;
		}
		set
		{
			m_ActionCallback = value;
        }
	}

	/// <summary>
	/// Safe to call with no listeners.
	/// </summary>
	public void DoAction( eAction lAction )
	{
		if( m_ActionCallback != null )
		{
			m_ActionCallback( lAction );
		}
	}

    // bad jump check
    private bool m_OnGround = true;
    /// <summary>
    /// Captured when a switch starts. It chooses ground or air duration and rotation limits.
    /// </summary>
    private bool m_groundSwipe = true;
    /// <summary>
    /// Height at the last UpdatePositions, used to detect falling.
    /// </summary>
    private float m_YPos = 0;

    /// <summary>
    /// Shared scratch hit written by the lane casts and floor scan. Callers read it right after the
    /// cast that filled it.
    /// </summary>
    private RaycastHit m_RaycastHit;
    private RaycastHit[] m_RaycastHitList = null;

    private Vector3 m_RaycastOffset1;
    private Vector3 m_RaycastOffset2;

	/// <summary>
	/// Contacts from the previous frame. Floor hits and side walls are added so that no enter event
	/// is raised for them.
	/// </summary>
	private List<Collider> m_LastCollider = new List<Collider>();
	private List<Collider> m_NewCollider = new List<Collider>();

	private Vector3 m_LaneSwipeDirection;
    private Vector3 m_PivotOffset = Vector3.zero;

	private float m_InvincibleFlashTimer = 0f;

	/// <summary>
	/// Local offset of the character from the lane. y is jump height; z is used only by scripted
	/// animation.
	/// </summary>
	private Vector3 m_HugoPos = Vector3.zero;
    private Quaternion m_HugoRot = Quaternion.identity;
    /// <summary>
    /// Old and new slope pitch in degrees, with a timer running from 1 to 0 for the ease between
    /// them.
    /// </summary>
    private float m_HugoRotDestinationOld = 0;
    private float m_HugoRotDestinationNew = 0;
    private float m_HugoRotDestinationTime = 0;

	private Vector3 m_TeleportPosition = Vector3.zero;

	/// <summary>
	/// Camera lift above the lane, smoothed apart from the character's height.
	/// </summary>
	private float m_CameraHeight = 0;

    

    //-=== Tilt['N'Slam] ===
    private float m_Tilt = 0f;
    private float m_TiltTime = 0;

	//-=== Audio ===
	private AudioSource m_MovementAudio;
	private AudioPoolClip m_MovementAudioPoolClip;

	//-=== View ===
	private bool m_KnockerActive = false;
	private bool m_TunnelView = false;
	private bool m_DuckView = false;
	private string m_CameraName = string.Empty;


	//-=== Boost Variables ===
	private float m_BoostStartVelocity = 10;
	private float m_SlowDownTime = 0;
	private float m_SlowDownDelta = 0;

	//-=== Animation State ===
	private AnimationCurve m_CurrentAnimationCurve;
	/// <summary>
	/// Scripted animation state: height curve, length, completion callback, elapsed time, slow-down
	/// time and forward offset.
	/// </summary>
	private float m_CurrentAnimationTime;
	private BasicCallback m_CurrentAnimatinoCallback;
	private float m_AnimationTime;
	private float m_CurrentAnimationDecelTime;
	private float m_AnimationPosOffset;

	/// <summary>
	/// True while the camera is held at the coin jump's start height.
	/// </summary>
	private bool m_CameraDrag;
	private bool m_CancelLaneChange;
	private float m_Boost_JumpTimer;
	private float m_Boost_StartHeight;
	private float m_Boost_StartCameraHeight;
	private InputController m_InputController;
	private float m_LeanProgress;
	private bool m_TrackCollision;
	private bool m_IsChangingLanesLeft;
	/// <summary>
	/// Set once a fall is detected, so JumpDescending starts only once per fall.
	/// </summary>
	private bool m_Decending;
	private float m_Power_Distance;
	private ParticleSystem m_TrailEmitter;
	private float m_AirTime;
	private int m_NearMisses;
	/// <summary>
	/// Camera behaviour used for normal running.
	/// </summary>
	private string m_CameraFollow = "Follow";
	private float m_RecoveryTime;
	/// <summary>
	/// While positive, a further wall bounce or explosive hit ends the run.
	/// </summary>
	private float m_VulnerableTime;
	private float m_JumpGraceTimer;
	private Vector3 m_IgnoreUpVector = new Vector3( 1f, 0f, 1f );
	private Transform m_TrolleyTransform;
	private bool m_Teleporting;
	private float m_DesiredTilt;

	//-=== Respawn ===
	private Vector3 m_NextRespawnStartPosition;
	private Vector3 m_NextRespawnEndPosition;
	private float m_NextRespawnTime;
	/// <summary>
	/// Overwritten by BeginState on each respawn.
	/// </summary>
	private float m_RespawnTransistionTime = 2f;
	private eFlyingState m_RespawnFlyingState;
	/// <summary>
	/// Chooses between resuming in place and flying to a respawn point after save-me.
	/// </summary>
	private bool m_SaveMeRespawn;
	private Collider m_DefaultTutorialRespawn;

	private bool m_InvincibilityHit;
	private bool m_ScyllaChaseActive;
	private MetricStatFloat m_MetricDistance;
	private List<MysteryBox.PrizeInstance> m_MysteryBoxesCollected = new List<MysteryBox.PrizeInstance>();

	/// <summary>
	/// Per-frame scratch values for the floor cast and wall checks.
	/// </summary>
	private float m_tDistance;
	private float m_tTf;
	private float m_tInputTilt;
	private bool m_tFloorHit;
	private float m_tRayLength;
	private int m_tFlags;
	private bool m_tLaneSwipeBounce;

	//-=== Debug ===
	private bool m_DebugInvincible;
	private bool m_DebugTopSpeed;
	private bool m_DebugAdvance;
	private bool m_Flash;
}
