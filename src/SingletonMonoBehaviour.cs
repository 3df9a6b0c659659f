using UnityEngine;

/// <summary>
/// Base for the game's single-instance components. The instance registers itself in Awake; a
/// lookup before that finds it in the scene. Nothing is created on demand, so Instance can be null.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T m_Instance = null;

	public static T Instance
	{
		get
		{
			if (m_Instance == null)
			{
				m_Instance = FindObjectOfType<T>();
			}
			return m_Instance;
		}
	}

	protected Transform m_Transform;	//Store so we don't need to continually request.

	public virtual void Awake()
	{
		m_Instance = this as T;
		m_Transform = transform;
	}
}
