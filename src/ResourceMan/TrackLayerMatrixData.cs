using UnityEngine;

namespace ResourceMan
{
	/// <summary>
	/// Which layers of one kind (lane items, base meshes...) may be laid on which track pieces, and
	/// with which configuration of the layer.
	/// </summary>
	public class TrackLayerMatrixData : ScriptableObject
	{
		[System.Serializable]
		public class TrackEntry
		{
			[ResManAsset("Prefabs/Track Prefabs", ".prefab")]
			public string trackPrefabPath;
			public int configuration;
		}

		[System.Serializable]
		public class LayerEntry
		{
			public string layerPath;
			public TrackEntry[] tracks = new TrackEntry[0];
		}

		public LayerEntry[] layers = new LayerEntry[0];

		public void RunValidation()
		{
			for (int i = 0; i < layers.Length; i++)
			{
				if (string.IsNullOrEmpty(layers[i].layerPath) || layers[i].tracks.Length == 0)
				{
					throw new ValidationException("Expected a layer path and at least one track in layer " + i + " of " + name);
				}
			}
		}
	}
}
