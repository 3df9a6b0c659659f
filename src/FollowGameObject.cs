/*
 * Keeps this transform a fixed distance from a point height units above the followed transform, in
 * local space, and turns it to face that point each frame.
 */
using System;
using UnityEngine;

public class FollowGameObject : MonoBehaviour
{
    public Transform    followGameObject;
	public float		height = 1;
	public float	 	distance;
	
	void Start()
	{
	}
	
    void Update()
    {
		Vector3 lOffset = new Vector3(0, height, 0);
		// Both positions are local, so the two objects must share a parent space; if this object
		// sits exactly on the point, Normalize gives zero.
		Vector3 lDiff = transform.localPosition - lOffset - followGameObject.localPosition;
        
		lDiff.Normalize ();
        transform.localPosition = followGameObject.localPosition + lDiff * distance + lOffset;
        transform.localRotation = Quaternion.LookRotation(-lDiff);
    }

    public void SetInitialPositionAndOrientation()
    {
        if (followGameObject != null)
        {
            transform.localRotation = followGameObject.localRotation;
            transform.localPosition = followGameObject.localPosition;
            transform.localPosition += followGameObject.forward * distance + new Vector3(0, height, 0);
        }
    }
}
