using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The build's settings: an environment variable of the same name wins over the value in the
/// BuildConfig resource. Keys: AppVersion, BuildNumber, ClientBuildType, FuzzNetUseDevServer,
/// FuzzNetUseEncryption, GAME_SERVER_PORT (the port of the server in the FuzzNetterDefinitions
/// seeds).
/// </summary>
public static class BuildConfig
{
	private static Dictionary<string, object> m_Data;

	/// <summary>
	/// Null for a key that is set nowhere.
	/// </summary>
	public static string GetData(string lKey)
	{
		string tValue = Environment.GetEnvironmentVariable(lKey);
		if (!string.IsNullOrEmpty(tValue))
		{
			return tValue;
		}

		if (m_Data == null)
		{
			TextAsset tAsset = Resources.Load("BuildConfig", typeof(TextAsset)) as TextAsset;
			m_Data = (tAsset != null ? MiniJSON.Json.Deserialize(tAsset.text) as Dictionary<string, object> : null) ?? new Dictionary<string, object>();
		}

		object tSetting;
		return m_Data.TryGetValue(lKey, out tSetting) && tSetting != null ? tSetting.ToString() : null;
	}
}
