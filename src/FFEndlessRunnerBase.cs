using UnityEngine;

/// <summary>
/// Base of the endless runner's controller: the control settings of its movement modes and the lane
/// the follow camera is centred on.
/// </summary>
public class FFEndlessRunnerBase<T> : SingletonMonoBehaviour<T> where T : MonoBehaviour
{
	public ControlSettings[] m_ControlSettings;

	/// <summary>
	/// The x of the lane the camera is centred on.
	/// </summary>
	protected float m_LaneOffset;

	protected float CenterCameraLane(float pLaneX)
	{
		m_LaneOffset = pLaneX;
		return m_LaneOffset;
	}
}
