/*
 * Object pool for LaneChaser instances: Start fills it, NewBasher takes one out and places it by a
 * trigger collider, and chasers come back through Push.
 */
using UnityEngine;
using System.Collections.Generic;

public class LaneChaserManager : MonoBehaviour {

  public GameObject m_BasherPrefab;
  public int m_PoolSize = 2;
  public AnimationCurve m_InCurve;

  private Stack<LaneChaser> m_BasherStack;

  void Start() {
    m_BasherStack = new Stack<LaneChaser>();
    
    LaneChaser basher;
    GameObject go;

    for (int i = 0; i < m_PoolSize; i++) {
      go = (GameObject)Instantiate(m_BasherPrefab);
      Generic.ObjectAttach(go.transform, transform);
      basher = go.GetComponent<LaneChaser>();
      basher.Manager = this;
      Push(basher, go);
    }
  }

  public void Push(LaneChaser lBasher, GameObject lGo) {
    if (!m_BasherStack.Contains(lBasher)) {
      lGo.SetActive(false);
      m_BasherStack.Push(lBasher);
      // Fires when every pooled chaser is back, which includes the last Push during Start.
      if (m_BasherStack.Count == m_PoolSize) {
        HugoController.Instance.EndBasher();
      }
    }
  }

  public bool NewBasher(Collider lCollider) {
    if (m_BasherStack.Count > 0) {
      LaneChaser basher = m_BasherStack.Pop();

      Vector3 position = lCollider.transform.position;
      position.y = 0.0f;

      // A collider name ending in L or R shifts the spawn one lane width left or right; any other
      // name spawns on the collider's own x.
      if (lCollider.name.EndsWith("L")) {
        position.x -= HugoController.Instance.LaneWidth;
      }
      else if (lCollider.name.EndsWith("R")) {
        position.x += HugoController.Instance.LaneWidth;
      }

      basher.transform.position = position;
      basher.gameObject.SetActive(true);

      return true;
    }
    return false;
  }

  public void PushAll() {
    // Only broadcasts while some chaser is out, and End skips the inactive ones.
    if (m_BasherStack.Count < m_PoolSize)
      BroadcastMessage("End");
  }

}
