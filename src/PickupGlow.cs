/*
 * Keeps a pickup's glow facing the main camera. Each frame it spins the child "Glowy_1" about its
 * z axis by 50 degrees per second and scales it by a curve of the time since the pickup was
 * enabled. The camera transform is stored in a static field the first time it is needed and shared
 * by every glow.
 */
using System;

using UnityEngine;
using Random = UnityEngine.Random;

public class PickupGlow : MonoBehaviour
{ 
	public AnimationCurve m_ScaleCurve;
	private Transform m_Transform;
	private Transform m_TransformGlow1;
	private float m_Spin1;
	private float m_Time;
	public bool m_useSpin = true;	// set to false if you dont want the rotation applied to the glow texture
	private static Transform m_Camera = null;
	private static Vector3 m_Rotation = Vector3.zero;
	private float m_Spin2 = 60f;
	
private void Start()
{
	this.m_Transform = base.transform;
	this.m_TransformGlow1 = base.transform.FindChild("Glowy_1");
	if (m_Camera == null)
	{
		m_Camera = SingletonMonoBehaviour<CameraController>.Instance.mainCameraTransform;
	}
}

private void OnEnable()
{
	// Re-enabling the glow restarts both the scale curve and the spin from zero.
	this.m_Time = 0.0f;
	this.m_Spin1 = 0.0f;
	this.m_Spin2 = 60f;	
}

private void Update()
{
	if (m_Camera != null)
		this.m_Transform.LookAt(m_Camera.position);
	
	if (this.m_TransformGlow1 != null)
	{
		if (m_useSpin)
		{
			// Keeps the child's current x and y rotation and replaces only z with the spin angle.
			m_Rotation = this.m_TransformGlow1.localRotation.eulerAngles;
			this.m_Spin1 += 50.0f * Time.deltaTime;
			m_Rotation.z = this.m_Spin1;
			this.m_TransformGlow1.localRotation = Quaternion.Euler(m_Rotation);
		}
		
		this.m_TransformGlow1.localScale = Vector3.one * this.m_ScaleCurve.Evaluate(this.m_Time);
	}
	
	this.m_Time += Time.deltaTime;
}
}
