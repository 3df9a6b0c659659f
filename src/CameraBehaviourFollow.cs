/*
 * Places and aims a follow camera each frame from lane data read off HugoController.Instance. The
 * lane's orientation sets the pull-back direction. The camera's sideways offset from the lane
 * drives mirrored rotation and distance curves. InternalUpdate writes rotation and position on the
 * base behaviour, which CameraController then copies or blends into the main camera. It also
 * switches culling overdraw on CameraCullController when that offset grows large, and BeginUse
 * seeds that controller's pre-cull field of view.
 */
using System;
using UnityEngine;

public class CameraBehaviourFollow : CameraBehaviour 
{
   [Range(-180,180f)]            public float pitch;  
   [Range(-180, 180f)]           public float m_YRoataionOffset; 
   [Range(-10, 10f)]             public float m_FocusOffset;    
   [Header("~ Follow ~")] 
   public float height = 1;
   public float distance = 3;
   public bool  m_StaticHeight;
   public AnimationCurve m_LaneRotationCurve;
   public float m_LaneRotation;
   public AnimationCurve m_LaneDistanceCurve;
   [Tooltip("Only applied when Hugo is in exterior lanes")]
   public float    m_PreCullFOV = 70;

   private Vector3 m_tVector3    = Vector3.zero;
   private Vector3 m_tDelta      = Vector3.zero;
   private Vector3 m_tLaneOrientation = Vector3.zero;

	public override void InternalUpdate ()
    {
        base.InternalUpdate();
        m_tLaneOrientation  = HugoController.Instance.InterpolatedLaneOrientation.eulerAngles;
        m_tDelta            = Quaternion.Euler(m_tLaneOrientation.x, m_tLaneOrientation.y + m_YRoataionOffset, 0) * Vector3.forward;

        var lOffset         = HugoController.Instance.LaneOffset;
        // Sideways gap between the camera height point and the lane offset; its sign picks the
        // side and its size feeds both curves.
        var lCameraOffset    = HugoController.Instance.CameraHeight.x - lOffset;

        // Beyond 3.5 units either side, culling uses the wider m_PreCullFOV: an offset of -4
        // enables it and 2 disables it.
        if (lCameraOffset < -3.5f || lCameraOffset > 3.5f)
        {
            CameraCullController.Instance.EnableOverdraw = true;
            CameraCullController.Instance.PreCullFOV     = m_PreCullFOV;
        }
        else
        {
            CameraCullController.Instance.EnableOverdraw = false;
        }

        // The curves take only positive input, so the sign is reapplied by hand: offset -2 with
        // curve(2) = 0.5 and m_LaneRotation 10 gives a yaw of m_YRoataionOffset - 5.
        if (lCameraOffset < 0)
        {
          m_tVector3.y          = m_YRoataionOffset + -m_LaneRotationCurve.Evaluate(Mathf.Abs(lCameraOffset)) * m_LaneRotation;
        }
        else
        {
          m_tVector3.y          = m_YRoataionOffset + m_LaneRotationCurve.Evaluate(lCameraOffset) * m_LaneRotation;
        }
        
        m_tVector3.x            = -m_tLaneOrientation.x + this.pitch;
        m_tVector3.z            = 0;
        rotation.eulerAngles    = m_tVector3;
        
        m_tVector3              = Vector3.zero;
        m_tVector3.y            = height;

        if(!m_StaticHeight)
        {
          m_tVector3 += HugoController.Instance.CameraHeight;
          // CameraHeight's x is overwritten below by the signed distance curve, and lOffset then
          // recentres that value on the lane.
          if (lCameraOffset < 0)
          {
            m_tVector3.x = -m_LaneDistanceCurve.Evaluate(Mathf.Abs(lCameraOffset));
          }
          else
          {
            m_tVector3.x = m_LaneDistanceCurve.Evaluate(lCameraOffset);
          }
          m_tVector3.x += lOffset;
          // Pulls back along the lane direction by distance scaled by controller.AspectScale, then
          // pushes forward by m_FocusOffset along the lane direction without the yaw offset.
          position    = m_tVector3 - m_tDelta * (this.distance * controller.AspectScale);
          position   += Quaternion.Euler(m_tLaneOrientation.x, m_tLaneOrientation.y, 0) * (Vector3.forward * m_FocusOffset);
        }
        else
        {
          position      = HugoController.Instance.InterpolatedLanePosition + m_tVector3 - m_tDelta * (this.distance * controller.AspectScale);
        }

        DoShake(false);
    }
	
	public override void Reset ()
    {
        base.Reset();
		if (this.controller != null)
        {
			if (this.controller.focusTransform)
            {
				this.rotation  = this.controller.focusTransform.localRotation * Quaternion.Euler(this.pitch, 0, 0);
				this.position  = Vector3.zero;    
			}
		}
	}

    public override void BeginUse()
    {
        base.BeginUse();
        CameraCullController.Instance.PreCullFOV = m_PreCullFOV;
    }
}
