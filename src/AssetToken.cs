using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handle to one instance handed out by an asset pool. Returning it gives the instance back to its
/// pool, or destroys it when it came from no pool.
/// </summary>
public class AssetToken
{
	public GameObject assetGameObject { get; private set; }
	public Transform assetTransform { get; private set; }

	private AssetPool m_Pool;
	private Dictionary<Type, Component> m_Components = new Dictionary<Type, Component>();

	public AssetToken(GameObject pInstance, AssetPool pPool)
	{
		assetGameObject = pInstance;
		assetTransform = pInstance.transform;
		m_Pool = pPool;
	}

	public T GetCachedComponent<T>() where T : Component
	{
		Component component;
		if (!m_Components.TryGetValue(typeof(T), out component))
		{
			component = assetGameObject.GetComponent<T>();
			m_Components.Add(typeof(T), component);
		}
		return (T)component;
	}

	public void Return()
	{
		if (m_Pool != null)
		{
			m_Pool.Return(this);
		}
		else
		{
			UnityEngine.Object.Destroy(assetGameObject);
		}
	}
}
