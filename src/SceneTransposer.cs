/*
 * Keeps the scene near the origin by watching the focus object's local position and, once it is
 * relocationDistance or more from zero, shifting every direct child of the scene root by the
 * opposite of that position. Each shifted child's Rigidbody is moved too, and world-space
 * particles anywhere in its hierarchy are offset by the same amount.
 */
using UnityEngine;

public class SceneTransposer : MonoBehaviour 
{
	public Transform focusObject;
	public Transform gameSceneRoot;

	[Range(50f, 10000f)]
	public float relocationDistance = 50f;
	
	// Initialized to maximum buffer size right now
	private ParticleSystem.Particle[] worldSpaceParticles;
	
	void Start()
	{
		worldSpaceParticles = new ParticleSystem.Particle[16384];
	}
	
	void Update () 
	{
		if(focusObject != null && gameSceneRoot != null)
		{
			// Example: with relocationDistance 50 and focus at (30,0,40), magnitude is 50, so
			// delta is (-30,0,-40).
			if(focusObject.localPosition.magnitude >= relocationDistance)
            {
                ExecuteMove(-focusObject.localPosition);
            }
		}
	}

    private void ExecuteMove(Vector3 delta)
    {
        for (int i = 0; i < gameSceneRoot.childCount; i++)
        {
            Transform obstacle = gameSceneRoot.GetChild(i);
            if (obstacle.GetComponent<Rigidbody>() != null)
            {
                obstacle.GetComponent<Rigidbody>().MovePosition(obstacle.GetComponent<Rigidbody>().position + delta);
            }

            obstacle.localPosition += delta;
            // Called with the child itself, so its own particle system and all descendants' are
            // shifted.
            MoveWorldSpaceParticles(obstacle, delta);
        }
    }
	
	void MoveWorldSpaceParticles(Transform node, Vector3 delta)
	{
		ParticleSystem ps = node.GetComponent<ParticleSystem>();
		if(ps != null && ps.simulationSpace == ParticleSystemSimulationSpace.World)
		{
			int particleCount = ps.GetParticles(worldSpaceParticles);
            Debug.Log("Particle relocation count: " + particleCount);
			// Shift the particles so there is no popping effect
			for(int i = 0; i < particleCount; ++i)
			{
				worldSpaceParticles[i].position += delta;
			}
			// Writes back exactly the count read, reusing the shared buffer.
			ps.SetParticles(worldSpaceParticles, particleCount);
		}
		// Recurse through all children
		for(int i = 0; i < node.childCount; ++i)
		{
			MoveWorldSpaceParticles(node.GetChild(i), delta);
		}
	}
}
