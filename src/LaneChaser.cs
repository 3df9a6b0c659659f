/*
 * Pooled chaser that trails the player and can be knocked out by hits before it returns to
 * LaneChaserManager. Its z is the player's interpolated lane z plus m_InCurve evaluated at
 * m_Timer, while its x stays on its spawn lane. Once it is finished, the same timer counts down
 * m_DieTime before End is called.
 */
using UnityEngine;

public class LaneChaser : MonoBehaviour {
  public int m_HitsToDestroy = 2;
  public int m_Points = 100;

  public float m_DieTime = 2.0f;
  public float m_BehindOffset = 0.65f;

  public GameObject m_HitParticle;
  public AnimationManager m_AnimationManager;

  private float m_DisableTimer;
  private float m_Timer = 2.0f;
  /// <summary>
  /// Counts remaining hits down from m_HitsToDestroy.
  /// </summary>
  private int m_HitsTaken;

  private LaneChaserManager m_Manager;
  private bool m_LookAnimation;
  private bool m_Finished;
  private Collider m_Collider;

  private Vector3 m_SphereCastOffset = new Vector3(0.0f, 0.75f, 0.0f);

  public LaneChaserManager Manager {
    get { return m_Manager; }
    set { m_Manager = value; }
  }

  void Awake() {
    m_AnimationManager.PreLoadAnimation();
  }

  /// <summary>
  /// Resets only in the Endless state; UpdatePosition here needs Manager already set.
  /// </summary>
  void OnEnable() {
    if (GameController.Instance.state == GameController.State.Endless) {
      m_Timer = 1.0f;
      m_Finished = false;
      m_HitsTaken = m_HitsToDestroy;
      m_Collider = GetComponent<BoxCollider>();
      UpdatePosition();
      m_HitParticle.SetActive(false);
      m_LookAnimation = false;
      m_AnimationManager.PlayAnimationInstant("Trolley_Cycle");
    }
  }

  void LateUpdate() {
    if (m_Finished) {
      m_Timer -= Time.deltaTime;
      if (m_Timer <= 0.0f) {
        End();
      }
      return;
    }

    // Above m_BehindOffset the timer always falls; at or below it, it falls only while the player
    // is in another lane, and is otherwise held at m_BehindOffset.
    if (m_Timer > 0.0f) {
      if (m_Timer > m_BehindOffset) {
        m_Timer -= Time.deltaTime;
      }
      else if (HugoController.Instance.CurrentLane != transform.position.x) {
        m_Timer -= Time.deltaTime;
      }
      else {
        m_Timer = m_BehindOffset;
      }

      // Once per activation, on first dropping below m_BehindOffset, plays the look toward the
      // player's side.
      if (!m_LookAnimation && m_Timer < m_BehindOffset) {
        m_LookAnimation = true;
        if (transform.position.x > HugoController.Instance.CurrentLane) {
          m_AnimationManager.PlayAnimation("Trolley_RightCycle");
        }
        else {
          m_AnimationManager.PlayAnimation("Trolley_LeftCycle");
        }
      }

      if (m_Timer <= 0.0f) {
        m_Timer = 0.0f;
      }
    }
    
    UpdatePosition();

    // A sphere of radius 1 swept one unit forward from just above the chaser, on layer 15 only.
    RaycastHit[] hits = Physics.SphereCastAll(transform.position + m_SphereCastOffset, 1.0f, Vector3.forward, 1.0f, 1<<15);
    if (hits.Length != 0) {
      for (int i = 0; i < hits.Length; i++) {
        if (hits[i].collider.gameObject != gameObject) {
          // A collider whose name starts with "End" finishes the chaser; any other is sent
          // OnTriggerEnter with itself as the argument.
          if (hits[i].collider.name.StartsWith("End")) {
            Finished();
          }
          else {
            hits[i].collider.SendMessage("OnTriggerEnter", hits[i].collider, SendMessageOptions.DontRequireReceiver);
          }
        }
      }
    }
  }

  public void OnTriggerEnter(Collider lCollider) {
    // Acts only on its own collider, which is what the sphere-cast forwarding sends.
    if (lCollider.gameObject == gameObject) {
      Vector3 position = m_HitParticle.transform.position;
      // Places the effect midway between chaser and player: chaser x 2 and lane 0 give 2 + (0 - 2)
      // / 2 = 1.
      position.x = transform.position.x + (HugoController.Instance.CurrentLane - transform.position.x) / 2.0f;
      m_HitParticle.transform.position = position;
      m_HitParticle.SetActive(false);
      m_HitParticle.SetActive(true);

      if (transform.position.x > HugoController.Instance.CurrentLane) {
        m_AnimationManager.PlayAnimationInstant("Trolley_RightCycle_Hit");
        m_AnimationManager.PlayAnimationQueued("Trolley_RightCycle");
      }
      else {
        m_AnimationManager.PlayAnimationInstant("Trolley_LeftCycle_Hit");
        m_AnimationManager.PlayAnimationQueued("Trolley_LeftCycle");
      }

      m_HitsTaken--;
      if (m_HitsTaken <= 0) {
        UISingletonScreen<HUDEndlessPage>.Instance.AddScore(m_Points);
        Finished();
      }
    }
  }

  private void Finished() {
    // Guarded so later hits or End colliders don't restart the die countdown.
    if (!m_Finished) {
      m_Timer = m_DieTime;
      m_Finished = true;
    }
  }

  public void End() {
    // Ignores inactive chasers, so repeated End calls push only once.
    if (gameObject.activeSelf)
      m_Manager.Push(this, gameObject);
  }

  private void UpdatePosition() {
    Vector3 position = HugoController.Instance.InterpolatedLanePosition;
    position.z += m_Manager.m_InCurve.Evaluate(m_Timer);
    position.x = transform.position.x;
    transform.position = position;
  }
}
