using UnityEngine;

/// <summary>
/// A shown respawn trigger; the runner is put back at its position.
/// </summary>
public class RespawnTriggerTrackView : MonoBehaviour
{
	public Vector3 GetRespawnPoint()
	{
		return transform.position;
	}
}
