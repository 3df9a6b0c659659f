/*
 * Swings door transforms by sampling one shared animation curve with a per-door time offset and
 * turning each door about its local y axis from the rotation it started with. Animate(true) runs
 * the motion in Update, and Animate(false) stops it and puts the doors back. A random clip plays
 * when a sampled curve value rises, at most once every 0.5 seconds of real time.
 * SetDoorMaterialProgress separately scrolls a row of materials so they fill one after another.
 * Awake captures the start rotations of doors 0 and 1 only, and Reset restores those captured
 * values.
 */
using UnityEngine;

public class IntroController : MonoBehaviour
{
    [System.Serializable]
    private class Door
    {
        public Transform Transform;

        /// <summary>
        /// Lerp endpoints in degrees; the result is multiplied by Direction, so a Direction of -1
        /// mirrors the swing.
        /// </summary>
        public float MinRotation;
        public float MaxRotation;
        public float Direction;

        /// <summary>
        /// Added to the shared clock when sampling, so doors can move out of phase.
        /// </summary>
        public float TimeOffset;
        
        /// <summary>
        /// Captured at runtime by Initialise rather than saved with the component.
        /// </summary>
        [System.NonSerialized]
        public Vector3 InitialRotation;

        public void Initialise() 
        {
            InitialRotation = Transform.localRotation.eulerAngles;
        }

        public void Reset()
        {
			Transform.localRotation = Quaternion.Euler(InitialRotation);
        }
    }

    // Public data
    [SerializeField] private Door[] m_Doors = new Door[2];
    [SerializeField] private AnimationCurve m_RotationAnimation;
    [SerializeField] private float MaxDeltaTime = 0.3f;
    [SerializeField] private Material[] m_DoorMaterials;
    [SerializeField] private AnimationCurve m_DoorMaterialProgressCurve;
    [SerializeField] private AudioPoolRandomClip m_SfxClips;

    // Private data
    private float m_Time;
    private float m_SfxLastPlayTime;
    private bool m_Animate;

    // Interface
    public void Awake()
    {
        m_Doors[0].Initialise();
        m_Doors[1].Initialise();
    }

    /// <summary>
    /// Starting clears the last sample and puts the last sound time far in the past, so the first
    /// rise can play at once; m_Time is not reset and keeps running from where it was.
    /// </summary>
    public void Animate(bool lEnabled)
    {
        m_Animate = lEnabled;
        if(m_Animate)
        {
            lastDoorAnim = 0;
            m_SfxLastPlayTime = -1000;
        }
        else
        {
            for (int i = 0; i < m_Doors.Length; i++)
            {
                m_Doors[i].Reset();
            }
        }

    }

    /// <summary>
    /// The curve-mapped progress is split into equal steps per material; with 3 materials and
    /// progress 0.5 the offsets are 0, 0.5 and 1, so material 0 is full, 1 is half and 2 is empty.
    /// An input of exactly 0 forces all to empty, whatever the curve returns at 0.
    /// </summary>
    public void SetDoorMaterialProgress(float lProgress)
    {
        float progress = m_DoorMaterialProgressCurve.Evaluate(lProgress);
        if (lProgress == 0)
        {
            progress = 0;
        }

        for (int i = 0; i < m_DoorMaterials.Length; i++)
        {
            float step = 1f / m_DoorMaterials.Length;
            float m = (progress - (i * step)) / step;
            m_DoorMaterials[i].mainTextureOffset = new Vector2(1 - Mathf.Clamp01(m), 0);
        }
    }

    private float lastDoorAnim;
    
    private void Update()
    {
        if (m_Animate)
        {
            // Each frame's step is capped at MaxDeltaTime, so a long frame cannot jump the
            // animation far ahead.
            m_Time += Mathf.Min(MaxDeltaTime, Time.deltaTime);
            for (int i = 0; i < m_Doors.Length; i++)
            {
                Door door = m_Doors[i];
                float dT = m_RotationAnimation.Evaluate(m_Time + door.TimeOffset);

                // lastDoorAnim is one field shared by all doors, so each door's sample is compared
                // with whichever door was sampled just before it, including the last door of the
                // previous frame.
                if (dT > lastDoorAnim && Time.realtimeSinceStartup - m_SfxLastPlayTime > 0.5f)
                {
                    m_SfxClips.PlayClip();
                    m_SfxLastPlayTime = Time.realtimeSinceStartup;
                }

                lastDoorAnim = dT;

                // With an initial y of 90, min 0, max 80, dT 0.5 and Direction -1, the yaw is 90 +
                // 40 × -1 = 50.
                float m = door.InitialRotation.y + Mathf.Lerp(door.MinRotation, door.MaxRotation, dT) * door.Direction;
				door.Transform.localRotation = Quaternion.Euler(door.InitialRotation.x, m, door.InitialRotation.z);
            }
        }
    }
}
