using UnityEngine;

/// <summary>
/// Controls the particle effects on the built track.
/// </summary>
public class TrackParticleMgr : SingletonMonoBehaviour<TrackParticleMgr>
{
	/// <summary>
	/// Stops the particles of every shown track node, e.g. when the runner is put back to a respawn
	/// point.
	/// </summary>
	public void StopAllParticles()
	{
		TrackNode[] nodes = FindObjectsOfType<TrackNode>();
		for (int i = 0; i < nodes.Length; i++)
		{
			ParticleSystem[] particles = nodes[i].GetComponentsInChildren<ParticleSystem>();
			for (int j = 0; j < particles.Length; j++)
			{
				particles[j].Stop();
			}
		}
	}
}
