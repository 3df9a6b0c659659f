using UnityEngine;

/// <summary>
/// Base of the camera behaviours that CameraController finds among its children (named x_Key) and
/// runs one at a time. Each update works out position and rotation; InterpolateUpdateResults puts
/// them on this object's transform, which the controller copies (or blends) onto the main camera.
/// Setting CamersShake shakes the camera for m_ShakeTime.
/// </summary>
public class CameraBehaviour : MonoBehaviour
{
	[Header("~ Camera ~")]
	public float fieldOfView = 60f;
	public float transitionTime = 0.5f;
	public float m_ShakeTime = 0.5f;
	public float m_ShakeStrength = 0.2f;

	[System.NonSerialized] public CameraController controller;
	[System.NonSerialized] public Vector3 position = Vector3.zero;
	[System.NonSerialized] public Quaternion rotation = Quaternion.identity;

	[System.NonSerialized] public Transform m_Transform;

	private bool m_Shake = false;
	private float m_ShakeTimer = 0f;

	public bool CamersShake
	{
		set
		{
			m_Shake = value;
			m_ShakeTimer = value ? m_ShakeTime : 0f;
		}
	}

	/// <summary>
	/// Called by CameraController when it takes the behaviour on.
	/// </summary>
	public virtual void Reset()
	{
		m_Transform = transform;
		CamersShake = false;
	}

	public virtual void BeginUse()
	{
	}

	public virtual void EndUse()
	{
		CamersShake = false;
	}

	public virtual void InternalUpdate()
	{
	}

	public void InterpolateUpdateResults()
	{
		m_Transform.localPosition = position;
		m_Transform.localRotation = rotation;
	}

	/// <summary>
	/// The bend this behaviour wants; none means the track's own bend.
	/// </summary>
	public virtual CameraController.CurvedWorldState? GetCurvedWorldState()
	{
		return null;
	}

	/// <summary>
	/// Adds the shake to the position while it lasts. The shake runs on unscaled time when asked,
	/// as blends that ignore the time scale do.
	/// </summary>
	public void DoShake(bool lUnscaledTime)
	{
		if (!m_Shake)
			return;

		m_ShakeTimer -= lUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
		if (m_ShakeTimer <= 0f)
		{
			CamersShake = false;
			return;
		}
		position += new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f) * (m_ShakeStrength * m_ShakeTimer / m_ShakeTime);
	}
}
