using UnityEngine;

/// <summary>
/// How the runner handles in one mode of movement (trolley, on foot, trollcopter...), chosen by
/// m_ControlName: lane width and lane change checks, the floor and obstacle casts, leaning, the
/// lane-switch hop and the movement sounds.
/// </summary>
[System.Serializable]
public class ControlSettings
{
	public string m_ControlName;

	[Header("~ Lanes ~")]
	public float m_LaneWidth = 2.5f;
	public Vector3 m_LaneChangePosition = new Vector3(0f, 0.5f, 0f);
	public float m_LaneChangeRadius = 0.3f;
	public float m_LaneChangeLength = 2.5f;
	public float m_LaneChangeSize = 0.5f;
	public AnimationCurve m_LaneChangeYRotationCurve = new AnimationCurve();
	public float m_LaneChangeYRotationGroundMax;
	public float m_LaneChangeYRotationAirMax;
	public AnimationCurve m_LaneChangeZRotationCurve = new AnimationCurve();
	public float m_LaneChangeZRotationGroundMax;
	public float m_LaneChangeZRotationAirMax;
	public float m_SwipeJumpForce = 36f;
	public float m_LeanAngleMax = 10f;

	[Header("~ Collision ~")]
	public float m_WalkableSphereRadius = 0.3f;
	public float m_WalkableLenght = 1f;
	public float m_CC_Distance = 0.5f;

	[Header("~ Sounds ~")]
	public AudioPoolClip m_AudioMove;
	public AudioPoolClip m_AudioJump;
	public AudioPoolClip m_AudioDoubleJump;
	public AudioPoolClip m_AudioLand;
	public AudioPoolClip m_AudioDuck;
	public AudioPoolClip m_AudioSlam;
	public AudioPoolClip m_AudioLaneSwap;
}
