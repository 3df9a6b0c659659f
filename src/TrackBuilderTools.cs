using UnityEngine;

/// <summary>
/// Queries over the track a builder has built.
/// </summary>
public static class TrackBuilderTools
{
	/// <summary>
	/// The nearest shown respawn trigger at or ahead of pPosition along z.
	/// </summary>
	public static bool FindNextRespawn(TrackBuilder pBuilder, Vector3 pPosition, out RespawnTriggerTrackView pRespawn)
	{
		pRespawn = null;
		for (int i = 0; i < pBuilder.activeTracks.Count; i++)
		{
			RespawnTriggerTrackView[] respawns = pBuilder.activeTracks[i].GetComponentsInChildren<RespawnTriggerTrackView>();
			for (int j = 0; j < respawns.Length; j++)
			{
				float z = respawns[j].transform.position.z;
				if (z >= pPosition.z && (pRespawn == null || z < pRespawn.transform.position.z))
				{
					pRespawn = respawns[j];
				}
			}
		}
		return pRespawn != null;
	}
}
