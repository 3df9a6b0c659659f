using System;
using System.Collections.Generic;
using UnityEngine;

namespace ResourceMan
{
	/// <summary>
	/// Loads the game's themed assets. Each theme is a folder under Resources with an "index" text
	/// file listing the asset paths it holds (e.g. "Prefabs/Track Prefabs/Straight.prefab"). An asset
	/// asked for through a Context comes from the last theme of the context that has it.
	/// </summary>
	public class ResMan
	{
		public static ResMan Instance { get; set; }

		private const string kIndexName = "index";

		private bool m_LogLoads;
		private Dictionary<string, HashSet<string>> m_ThemeIndexes = new Dictionary<string, HashSet<string>>();

		public ResMan(bool pLogLoads)
		{
			m_LogLoads = pLogLoads;
		}

		public void LoadThemeIndex(string pTheme, Action<string> pOnLoaded)
		{
			HashSet<string> files = new HashSet<string>();
			TextAsset index = Resources.Load<TextAsset>(pTheme + "/" + kIndexName);
			if (index == null)
			{
				Debug.LogError("[ResMan] No index for theme " + pTheme);
			}
			else
			{
				string[] lines = index.text.Split('\n');
				for (int i = 0; i < lines.Length; i++)
				{
					string line = lines[i].Trim();
					if (line.Length > 0)
					{
						files.Add(line);
					}
				}
			}
			m_ThemeIndexes[pTheme] = files;

			if (pOnLoaded != null)
			{
				pOnLoaded(pTheme);
			}
		}

		public bool HasFile(string pTheme, string pPath)
		{
			HashSet<string> files;
			return pPath != null && m_ThemeIndexes.TryGetValue(pTheme, out files) && files.Contains(pPath);
		}

		/// <summary>
		/// The last theme of the context that holds the path, or null.
		/// </summary>
		public string FindTheme(Context pContext, string pPath)
		{
			for (int i = pContext.count - 1; i >= 0; i--)
			{
				if (HasFile(pContext[i], pPath))
				{
					return pContext[i];
				}
			}
			return null;
		}

		public T LoadObjectWithContext<T>(Context pContext, string pPath) where T : UnityEngine.Object
		{
			string theme = FindTheme(pContext, pPath);
			if (theme == null)
			{
				if (!string.IsNullOrEmpty(pPath))
				{
					Debug.LogError(string.Format("[ResMan] {0} not found in context {1}", pPath, pContext));
				}
				return null;
			}
			return LoadObjectWithTheme<T>(theme, pPath);
		}

		/// <summary>
		/// Components are loaded as the prefab they sit on.
		/// </summary>
		public T LoadObjectWithTheme<T>(string pTheme, string pPath) where T : UnityEngine.Object
		{
			string resourcePath = pTheme + "/" + StripExtension(pPath);
			if (m_LogLoads)
			{
				MoonBug.Log("[ResMan] Load " + resourcePath);
			}

			if (typeof(Component).IsAssignableFrom(typeof(T)))
			{
				GameObject prefab = Resources.Load<GameObject>(resourcePath);
				return prefab != null ? prefab.GetComponent(typeof(T)) as T : null;
			}
			return Resources.Load(resourcePath, typeof(T)) as T;
		}

		/// <summary>
		/// The file name without folders and extensions, e.g. "Coins01" for
		/// "Prefabs/Track Layers/LaneItems/Coins01.prefab".
		/// </summary>
		public static string PrettyAssetName(string pPath)
		{
			if (string.IsNullOrEmpty(pPath))
			{
				return string.Empty;
			}
			string name = pPath.Substring(pPath.LastIndexOf('/') + 1);
			int dot = name.IndexOf('.');
			return dot > 0 ? name.Substring(0, dot) : name;
		}

		private static string StripExtension(string pPath)
		{
			int dot = pPath.LastIndexOf('.');
			return dot > pPath.LastIndexOf('/') ? pPath.Substring(0, dot) : pPath;
		}
	}
}
