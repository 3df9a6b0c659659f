using UnityEngine;

/// <summary>
/// Loads the data files shipped with the game (Resources/Cache/&lt;name&gt;) that the local caches
/// start from, e.g. the store catalogue; a missing file gives null.
/// </summary>
public class CacheManager
{
	private static CacheManager m_Instance;

	public static CacheManager Instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = new CacheManager();
			}
			return m_Instance;
		}
	}

	public TextAsset LoadCachedFile(string lName)
	{
		return Resources.Load("Cache/" + lName, typeof(TextAsset)) as TextAsset;
	}
}
