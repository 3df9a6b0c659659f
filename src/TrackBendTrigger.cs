/*
 * When a collider enters, queues the configured plane and bend on the camera's track curve
 * animator; the defaults are the xz plane with zero bend.
 */
using UnityEngine;

public class TrackBendTrigger : TrackTriggerBase 
{
    public TrackCurveAnimator.BendPlane plane = TrackCurveAnimator.BendPlane.xz;
    public float bend = 0f;

    public void OnTriggerEnter( Collider other )
    {
        CameraController.Instance.trackCurveAnimator.EnqueueBend(plane, bend);
    }
}
