/*
 * Copies a target Transform's pose plus an offset into the camera each frame, and blends to a new
 * target when NewCameraPositon supplies a duration. NewCameraPositon stores the pending target and
 * a countdown. InternalUpdate spends that countdown with unscaled time, so the blend still runs
 * when Time.timeScale is zero. It then swaps the pending target in.
 */
using UnityEngine;

public class CameraBehaviourFollowCutscene : CameraBehaviour
{
    public float m_CameraMovementSpeed = 1f;

    [Header("~ Follow Cutscene ~")]
    public Transform m_CameraTransform;

    public  Vector3 m_Offset = Vector3.zero;
    public  float   m_PreCullFOV = 70;

    public AnimationCurve m_Tween;

    private Vector3     m_NewOffset = Vector3.zero;
    private Transform   m_NewCameraTransform;
    private float       m_NewCameraTime;
    private float       m_NewCameraTimeDelta;

    public override void InternalUpdate()
    {
        if (m_CameraTransform != null)
        {
            if (m_NewCameraTransform != null)
            {
                m_NewCameraTime -= Time.unscaledDeltaTime;

                // When the countdown ends, the pending target becomes current and is applied at
                // once, so the last blend frame lands exactly on it.
                if (m_NewCameraTime <= 0)
                {
                    m_CameraTransform    = m_NewCameraTransform;
                    m_Offset             = m_NewOffset;
                    m_NewCameraTransform = null;
                    this.FollowPoint();
                }
                else
                {
                    // Maps remaining time to progress from 0 to 1: with lTime 2 and 1.5 s left, t
                    // = 1 - 1.5 * 0.5 = 0.25, which is then eased through m_Tween.
                    var t = 1 - m_NewCameraTime * m_NewCameraTimeDelta;
                    rotation = Quaternion.Slerp(m_CameraTransform.rotation, m_NewCameraTransform.rotation, m_Tween.Evaluate(t));
                    position = Vector3.Lerp(m_CameraTransform.position + m_Offset, m_NewCameraTransform.position + m_NewOffset, m_Tween.Evaluate(t));
                }

                this.DoShake(true);
            }
            else
            {
                FollowPoint();
                this.DoShake(false);
            }
        }
    }

    private void FollowPoint()
    {
      // The pose is copied only while the target's parent has an x scale of at least 1; otherwise
      // the previous pose stays. The target must have a parent.
      if (m_CameraTransform.parent.localScale.x >= 1.0f)
      {
        rotation    = m_CameraTransform.rotation;
        position    = m_CameraTransform.position + m_Offset;
      }
    }

    public override void Reset()
    {
        base.Reset();
        m_NewCameraTransform = null;
        m_NewOffset = Vector3.zero;
    }

    public override void BeginUse()
    {
        base.BeginUse();
        CameraCullController.Instance.PreCullFOV = m_PreCullFOV;
    }

    public void NewCameraPositon(Transform lPos, Vector3 lOffset, float lTime)
    {
        if (lPos != null)
        {
            // With no current target, or a duration of 0.01 s or less, it switches immediately
            // instead of blending.
            if (m_CameraTransform == null || lTime <= 0.01f)
            {
                m_CameraTransform = lPos;
                m_Offset = lOffset;
                m_NewCameraTransform = null;
            }
            else
            {
                m_NewCameraTime = lTime;
                m_NewCameraTimeDelta = 1 / lTime;
                m_NewCameraTransform = lPos;
                m_NewOffset = lOffset;
            }
        }
    }
}
