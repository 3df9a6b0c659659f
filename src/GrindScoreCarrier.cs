/*
 * A score label thrown by 2D physics. ResetPhysics snaps it to m_clone's local position, applies a
 * random force between m_minVelocity and m_maxVelocity, and Update freezes it once m_physicsTime
 * seconds pass. SpotScore waits one second, then tweens position, scale and rotation; the tween
 * end callback hands the object to the HUD's DestroyCarrier and resets the tweens.
 */
using UnityEngine;

public class GrindScoreCarrier : MonoBehaviour {

    public Vector2 m_minVelocity;
    public Vector2 m_maxVelocity;
    public float m_physicsTime;
    public Transform m_clone; 
    public Transform m_target;
    public int m_score;
    
    private Vector2 _scratchVector;
    private Rigidbody2D _rigidBody;
    private TweenPosition _tweenPos;
    private TweenScale _tweenScale;
    private TweenRotation _tweenRotation;
    private float _timer;
    private UILabel _text;
    private bool _isReady;
    private bool _SpotScore;

    public void Awake() {
        _rigidBody = transform.GetComponent<Rigidbody2D>();
        _text = transform.GetComponent<UILabel>();

        _tweenPos = transform.GetComponent<TweenPosition>();
        _tweenPos.ResetToBeginning();
        _tweenPos.enabled = false;

        _tweenScale = transform.GetComponent<TweenScale>();
        _tweenScale.ResetToBeginning();
        _tweenScale.enabled = false;

        _tweenRotation = transform.GetComponent<TweenRotation>();
    }

    public void Start() {
        ResetPhysics();
    }

    public void ResetPhysics() {
        _rigidBody.isKinematic = false;
        _rigidBody.velocity = Vector2.zero;
        _rigidBody.angularVelocity = 0f;

        _timer = m_physicsTime;

        ResetAnimations();

        transform.localPosition = new Vector3(m_clone.transform.localPosition.x, m_clone.transform.localPosition.y, m_clone.transform.localPosition.z);

        ApplyForce();

        _isReady = true;
    }

    private void ApplyForce() {
        _scratchVector.Set(Random.Range(m_minVelocity.x, m_maxVelocity.x),
                           Random.Range(m_minVelocity.y, m_maxVelocity.y));

        // Negating flips the spin direction each time x is positive, so two positive resets
        // restore the original sign.
        if (_scratchVector.x > 0) {
            _tweenRotation.to.z *= -1f;
        }

        _rigidBody.AddForce(_scratchVector);
    }

    public void Update() {
        if (_rigidBody != null && _isReady) {
            
            _timer -= Time.deltaTime;

            // Keeps stopping the body each frame until ResetPhysics runs again.
            if (_timer < 0) {
              
                _rigidBody.isKinematic = true;
                _rigidBody.velocity = Vector2.zero;
                _rigidBody.angularVelocity = 0f;
            }
        }
    }
    

    public void SpotScore() {
        
        _SpotScore = true;
        Invoke("FinishAnimation", 1f);
    }

    public void ResetAnimations() {
        foreach (UITweener component in gameObject.GetComponents<UITweener>()) {
            component.ResetToBeginning();
            component.enabled = false;
        }
        // Rotation stays enabled so the label spins while flying.
        TweenRotation tweenRotation = gameObject.GetComponent<TweenRotation>();
        tweenRotation.enabled = true;
    }

    public void FinishAnimation() {
        // The move starts from wherever physics left the label.
        _tweenPos.SetStartToCurrentValue();
        _tweenPos.PlayForward();
        _tweenScale.PlayForward();
        _tweenRotation.PlayReverse();        
    }

    //Called at the end of the tween; hands the object back to the HUD
    public void AnimCompleteCallback() {
        HUDEndlessPage hud = UI.Instance.GetHUDEndlessPage;
        hud.DestroyCarrier(gameObject);
        ResetAnimations();
    }
}
