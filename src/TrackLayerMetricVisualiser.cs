/*
 * Groups positions into cubes of a fixed size and draws each cube as a gizmo, shaded from the cold
 * colour to the hot colour by how many positions fell into it compared with the busiest cube.
 * SetPositions replaces all stored data, and drawing runs in both gizmo callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

using Vector3 = UnityEngine.Vector3;

public class TrackLayerMetricVisualiser : MonoBehaviour
{
	[System.Serializable]
	private struct Entry
	{
		public Vector3	position;
	}

	[System.Serializable]
	private struct Voxel
	{
		public Vector3			position;
		public List<Entry>		entries;
	}

	[SerializeField]
	private int					maxEntry;
	[SerializeField]
	private float				voxelDimensions;
	public Color				voxelColorHot			= Color.red;
	public Color				voxelColorCold			= Color.yellow;
	public float				alpha					= 0.5f;
	[SerializeField]
	private List<Entry>			allEntries				= new List<Entry>();
	[SerializeField]
	private List<Voxel>			voxels					= new List<Voxel>();

	public void					SetPositions(List<Vector3> pPositions, float pDimension)
	{
		voxels.Clear();
		allEntries.Clear();
		maxEntry				= 0;
		voxelDimensions			= pDimension;

		for (int count = 0; count < pPositions.Count; count++)
		{
			// Positions are scaled to voxel units and rounded. For example, dimension 2 turns
			// (3.2, 0, -0.9) into (2, 0, 0).
			Vector3		voxel			= pPositions[count] / pDimension;
			voxel						= new Vector3(Mathf.Round(voxel.x), Mathf.Round(voxel.y), Mathf.Round(voxel.z));
			// Voxel is a struct, but the copy returned shares its entries list with the stored
			// voxel, so adding to it updates the stored data.
			Voxel		dataPoint		= GetOrCreateDataPoint(voxel);
			Entry		entry;
			entry			= new Entry();
			entry.position	= pPositions[count];
			dataPoint.entries.Add(entry);
			maxEntry					= Mathf.Max(maxEntry, dataPoint.entries.Count);

			allEntries.Add(entry);
		}
	}

	private Voxel				GetOrCreateDataPoint(Vector3 pVoxelPosition)
	{
		// Linear search, so building is quadratic in the number of voxels.
		for (int count = 0; count < voxels.Count; count++)
		{
			if (voxels[count].position == pVoxelPosition)
			{
				return voxels[count];
			}
		}

		Voxel				data		= new Voxel();
		data.position	= pVoxelPosition;
		data.entries	= new List<Entry>();
		voxels.Add(data);
		return data;
	}

	private void				Draw()
	{
		Gizmos.matrix					= transform.localToWorldMatrix;
		for (int count = 0; count < voxels.Count; count++)
		{
			Voxel				voxel		= voxels[count];
			if (voxel.entries.Count == 0)
			{
				continue;
			}

			// For example, maxEntry 5 and a voxel with 3 entries give 0.5. When maxEntry is 1, the
			// Max keeps the divisor at 1 and every voxel is cold.
			Color				c			= Color.Lerp(voxelColorCold, voxelColorHot, (voxel.entries.Count - 1f) / Mathf.Max(1f, maxEntry - 1f));
			c								= new Color(c.r, c.g, c.b, alpha);

 			Gizmos.color					= c;
			// Scales the voxel index back to local units for the transform's matrix.
			Gizmos.DrawCube(voxel.position * voxelDimensions, Vector3.one * voxelDimensions);
		}
	}

	public void OnDrawGizmos()
	{
		Draw();
	}

	public void OnDrawGizmosSelected()
	{
		Draw();
	}
}
