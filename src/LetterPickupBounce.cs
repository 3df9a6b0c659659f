/*
 * Turns a collectible to face the main camera each frame, while its first child wobbles around Z
 * and bobs on Y. Both motions follow animation curves evaluated at the time since the object was
 * last enabled and scaled by their factors. Two labels named Foreground and Background show the
 * same character.
 */
using UnityEngine;

/**Animated Bounce for physical collectibles object.*/
public class LetterPickupBounce : MonoBehaviour
{
    public AnimationCurve m_YBounce;
    public AnimationCurve m_ZRotate;

    public float m_YBounceScale = 0.2f;
    public float m_ZRotateScale = 5f;

    private Transform m_Transform;
    private Transform m_TransformChild;

    private float m_Time;

    //Lookat code
    private static Transform m_Camera = null;

    private UILabel m_foreground;
    private UILabel m_background;

    void Start()
    {
        if (m_Camera == null)
        {
            m_Camera = SingletonMonoBehaviour<CameraController>.Instance.mainCameraTransform;
        }
    }

    void Awake()
    {
        m_Transform = this.transform;
        m_TransformChild = this.transform.GetChild(0);

        Transform letter = Transform_FindInChildren.FindInChildren(m_Transform, "Foreground");
        m_foreground = letter.gameObject.GetComponent<UILabel>();
        letter = Transform_FindInChildren.FindInChildren(m_Transform, "Background");
        m_background = letter.gameObject.GetComponent<UILabel>();
    }

    void OnEnable()
    {
        // Restarts both curves each time the object is enabled.
        m_Time = 0;
    }

    void Update()
    {
        // The object does not move until a camera transform is known.
        if (m_Camera != null)
        {
            // The forward axis points from the camera toward the object.
            m_Transform.rotation = Quaternion.LookRotation(m_Transform.position - m_Camera.position);

            float zrot = m_ZRotate.Evaluate(m_Time) * m_ZRotateScale;

            m_TransformChild.localRotation = Quaternion.Euler(0.0f, 0.0f, zrot);
            float y = m_YBounce.Evaluate(m_Time) * m_YBounceScale;
            // Only Y changes; the child keeps its current X and Z.
            m_TransformChild.localPosition = new Vector3(m_TransformChild.localPosition.x, y,
                                                         m_TransformChild.localPosition.z);
            m_Time += Time.deltaTime;
        }
    }

    internal void SetLetter(char v)
    {
        m_foreground.text = v.ToString();
        m_background.text = v.ToString();
    }
}
