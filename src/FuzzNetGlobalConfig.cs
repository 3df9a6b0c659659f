using System;
using System.Collections.Generic;
using UnityEngine;
using EvneDor;
using EvneDor.StaticDataAPI.Core;

/// <summary>
/// The server's global configuration: the key/values of the "GlobalConfig" static data document.
/// The last downloaded copy, or else the one shipped in Resources/PreCache, serves until
/// UpdateGlobalConfig brings a newer one from the server; an update runs on Start.
/// </summary>
public class FuzzNetGlobalConfig<T> : MonoBehaviour where T : FuzzNetGlobalConfig<T>
{
	public const string DOCUMENT_NAME = "GlobalConfig";

	public event Action OnValuesUpdated;

	private Dictionary<string, object> m_ConfigKeyValues;
	private EvneDor.StaticDataAPI.FuzzNetStaticDataCache.FuzzNetStaticDataCache m_Cache;

	private EvneDor.StaticDataAPI.FuzzNetStaticDataCache.FuzzNetStaticDataCache Cache
	{
		get
		{
			if (m_Cache == null)
			{
				m_Cache = new EvneDor.StaticDataAPI.FuzzNetStaticDataCache.FuzzNetStaticDataCache(FuzzNetterManager.Instance.GetFuzzNetter(), DOCUMENT_NAME);
			}
			return m_Cache;
		}
	}

	protected virtual Dictionary<string, object> ConfigKeyValues
	{
		get
		{
			if (m_ConfigKeyValues == null)
			{
				ConfigKeyValues = Cache.GetCachedStaticData().Data;
			}
			return m_ConfigKeyValues;
		}
		set
		{
			m_ConfigKeyValues = value;
		}
	}

	protected virtual void Start()
	{
		UpdateGlobalConfig();
	}

	public void UpdateGlobalConfig()
	{
		Cache.GetLatestStaticData((FuzzNetError lError, GetStaticDataResponse lData) =>
		{
			if (lError != null)
			{
				Debug.LogWarning("[GlobalConfig] Could not update the global config: " + lError.message);
				return;
			}

			ConfigKeyValues = lData.Data;
			OnConfigKeyValuesUpdated();
		});
	}

	protected virtual void OnConfigKeyValuesUpdated()
	{
		if (OnValuesUpdated != null)
		{
			OnValuesUpdated();
		}
	}
}
