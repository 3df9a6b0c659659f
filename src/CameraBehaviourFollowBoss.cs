/*
 * Puts a camera ahead of the lane point and turns it to look back along the lane, with editable
 * offsets, pitch, roll and yaw offset. Each InternalUpdate rebuilds the rotation from the lane
 * orientation read from HugoController.Instance. It then builds the position from CameraHeight and
 * rotates it about that point. m_SwitchLanes chooses which rotation drives that orbit.
 */
using System;
using UnityEngine;

public class CameraBehaviourFollowBoss : CameraBehaviour 
{
    [Header("~ Follow Boss ~")]
    public float xOffset;
    public float yOffset;
    public float zOffset;
    public float distance;
    [Range(-180, 180f)]
    public float pitch;
    [Range(-180, 180f)]
    public float roll;
    [Range(-180, 180f)]
    public float m_YRoataionOffset;
    public bool m_SwitchLanes;

  private Vector3 m_tVector3    = Vector3.zero;
  private Vector3 m_tDelta      = Vector3.zero;
  private Vector3 m_tLaneOrientation = Vector3.zero;
  private Vector3 m_tScrtchVector = Vector3.zero;

	public override void InternalUpdate ()
    {
        this.m_tLaneOrientation     = HugoController.Instance.InterpolatedLaneOrientation.eulerAngles;
        // Backward lane direction, so subtracting it times distance moves the camera ahead of the
        // pivot.
        this.m_tDelta               = Quaternion.Euler(this.m_tLaneOrientation.x, this.m_tLaneOrientation.y, 0) * -Vector3.forward;

        // Adding 180 degrees to the lane yaw makes the camera face back down the lane.
        this.m_tVector3.y           = this.m_tLaneOrientation.y + 180 + m_YRoataionOffset;
        this.m_tVector3.x           = -this.m_tLaneOrientation.x + this.pitch;
        this.m_tVector3.z           = this.roll;
        this.rotation.eulerAngles   = this.m_tVector3;

        this.m_tVector3             = Vector3.zero;
        this.m_tVector3.x           = this.xOffset;
        this.m_tVector3.y           = this.yOffset;
        this.m_tVector3.z           = this.zOffset;

        if(this.m_SwitchLanes)
        {
            // In this branch the offset vector is also passed to Quaternion.Euler as angles in
            // degrees, orbiting the point around CameraHeight.
            this.position   = HugoController.Instance.CameraHeight + this.m_tVector3 - this.m_tDelta * this.distance;
            this.position  -= HugoController.Instance.CameraHeight;
            this.position   = Quaternion.Euler(this.m_tVector3)*this.position;
            this.position  += HugoController.Instance.CameraHeight;
        }
        else
        {
            // m_tScrtchVector keeps the pivot, because m_tVector3 is reused for the yaw-only orbit
            // below.
            this.position   = this.m_tScrtchVector = HugoController.Instance.CameraHeight;
            this.position  += this.m_tVector3 - this.m_tDelta * this.distance;

            this.m_tVector3             = Vector3.zero;
            this.m_tVector3.y           = this.m_YRoataionOffset;

            this.position  -= this.m_tScrtchVector;
            this.position   = Quaternion.Euler(this.m_tVector3)*this.position;
            this.position  += this.m_tScrtchVector;
        }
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
    }
}
