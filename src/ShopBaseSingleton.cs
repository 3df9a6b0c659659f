using UnityEngine;


// A template for singleton based game components.

public class ShopBaseSingleton<T> : ShopBase where T : class
{
  private static T m_Instance = null;
  protected GameObject m_GameObject;
  protected Transform m_Transform;

  static ShopBaseSingleton()
  {
  }

  public static T Instance
  {
    get
    {
      // If we don't have an instance of this object ask the scene for it
      if (m_Instance == null)
      {
        T[] objects = SingletonMonoBehaviour<UI>.Instance.transform.parent.GetComponentsInChildren<T>(true);
        m_Instance = objects[0];
      }

      return m_Instance;
    }
  }

  public override void Awake()
  {
    // call base Awake, otherwise we suppress all states that are set in Awake of its parents. This is important as we
    // are feeding off the states set in parents (via flags)
    base.Awake();

    // A later copy leaves the first instance registered and skips DontDestroyOnLoad for itself.
    if (m_Instance != null && this as T != m_Instance)
    {
      Debug.LogWarning(string.Format("[Singleton]{0}.Awake DEFINED", this.GetType().Name));
      return;
    }

    m_Instance = this as T;
    m_Transform = transform;
    m_GameObject = gameObject;

    DontDestroyOnLoad(gameObject);
  }
}
