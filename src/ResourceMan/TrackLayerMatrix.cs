using System.Collections.Generic;
using UnityEngine;

namespace ResourceMan
{
	/// <summary>
	/// A loaded layer matrix: each layer with the track pieces it can be laid on. Layers above the
	/// decoration level are left out.
	/// </summary>
	public class TrackLayerMatrix : MonoBehaviour
	{
		public class LayerMeta
		{
			public string layerPath;
			public TrackLayer layerPrefab;
			public List<LayerTrackCache> tracks = new List<LayerTrackCache>();
		}

		/// <summary>
		/// A layer laid on one track piece, with the layer configuration used for it.
		/// </summary>
		public class LayerTrackCache
		{
			public LayerMeta meta;
			public TrackNodePool trackPool;
			public int configuration;

			public TrackLayer sourceLayer { get { return meta.layerPrefab; } }
			public string sourceLayerPath { get { return meta.layerPath; } }
		}

		public List<LayerMeta> layers { get; private set; }

		private TrackLayerMatrixData m_Data;

		public void SetData(Context pThemeContext, IList<Context> pAllThemes, TrackLayerMatrixData pData, Dictionary<string, TrackNodePool> pTrackPools, DecorationLevel pDecorationLevel)
		{
			m_Data = pData;
			layers = new List<LayerMeta>();

			for (int i = 0; i < pData.layers.Length; i++)
			{
				TrackLayerMatrixData.LayerEntry entry = pData.layers[i];
				TrackLayer layerPrefab = ResMan.Instance.LoadObjectWithContext<TrackLayer>(pThemeContext, entry.layerPath);
				if (layerPrefab == null || layerPrefab.decorationLevel > pDecorationLevel)
				{
					continue;
				}

				LayerMeta meta = new LayerMeta() { layerPath = entry.layerPath, layerPrefab = layerPrefab };
				for (int j = 0; j < entry.tracks.Length; j++)
				{
					TrackNodePool pool = TrackNodePool.FindOrCreate(pTrackPools, pThemeContext, entry.tracks[j].trackPrefabPath, transform);
					if (pool != null)
					{
						meta.tracks.Add(new LayerTrackCache() { meta = meta, trackPool = pool, configuration = entry.tracks[j].configuration });
					}
				}
				layers.Add(meta);
			}
		}

		public LayerTrackCache FindLayerTrackCache(string pLayerPath, string pTrackPrefabPath)
		{
			for (int i = 0; i < layers.Count; i++)
			{
				if (layers[i].layerPath == pLayerPath)
				{
					for (int j = 0; j < layers[i].tracks.Count; j++)
					{
						if (layers[i].tracks[j].trackPool.trackPrefabInfo.trackPrefabPath == pTrackPrefabPath)
						{
							return layers[i].tracks[j];
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Every layer and track piece of the matrix data must be found in the theme context.
		/// </summary>
		public void ValidateForTheme(Context pThemeContext)
		{
			for (int i = 0; i < m_Data.layers.Length; i++)
			{
				TrackLayerMatrixData.LayerEntry entry = m_Data.layers[i];
				if (ResMan.Instance.FindTheme(pThemeContext, entry.layerPath) == null)
				{
					throw new ValidationException("Layer " + entry.layerPath + " not found in " + pThemeContext, gameObject);
				}
				for (int j = 0; j < entry.tracks.Length; j++)
				{
					if (ResMan.Instance.FindTheme(pThemeContext, entry.tracks[j].trackPrefabPath) == null)
					{
						throw new ValidationException("Track " + entry.tracks[j].trackPrefabPath + " not found in " + pThemeContext, gameObject);
					}
				}
			}
		}
	}
}
