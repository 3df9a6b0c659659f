using System;
using Object = UnityEngine.Object;


//Singleton for UIScreens
public class UISingletonScreen<T> : UIScreen where T : class
{
	/// <summary>
	/// Cached on first access or by the first Awake. Each closed generic type T has its own copy.
	/// </summary>
	private static T m_Instance = null;
	public static T Instance{
		get
		{ 
			if ((m_Instance == null))
			{
				// Searches inactive objects too. An empty result throws when indexing, so a T must
				// exist under the UI root's parent.
				T[] results = UI.Instance.transform.parent.GetComponentsInChildren<T>(true);
				m_Instance = results[0];
			}
			return m_Instance;
		}
	}
	
	protected UnityEngine.GameObject m_GameObject;	//Store so we don;t need to continually request.
	protected UnityEngine.Transform m_Transform;	//Store so we don;t need to continually request.
	
	public override void Awake ()
	{
		base.Awake();
		
		// A second copy logs a warning and stays uncached. It is not destroyed.
		if(m_Instance != null && ((this as T) != m_Instance))
		{
			//Check if this object is the actual instance. 
			UnityEngine.Debug.LogWarning(string.Format("[Singleton]{0}.Awake DEFINED", this.GetType().Name));
			return;
		}
		
		m_Instance = this as T;
		m_Transform = transform;
		m_GameObject = gameObject;
		// The kept instance survives scene loads, so the cached reference stays valid.
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
	}
}
