/*
 * Base behaviour for collectable pickups. On enable it resets attraction flags and speed, copies
 * m_Static into the internal flag, and registers with PickupManager; on disable it unregisters.
 * Magnetize sets the starting speed, and Attract then moves the object toward a point a little
 * faster each frame.
 */
using UnityEngine;


using System;



public class PickupBase : MonoBehaviour, ValidationUtility.IValidatable
{
	[System.Flags]
	public enum eBehaviour
	{
	    IgnoredByMagnet			= 1 << 0,
	    IgnoredByPickup			= 1 << 1,
	    DontDisableOnCollect	= 1 << 2,
	    NoCoinRotation			= 1 << 3,
		OnlyConsiderZ			= 1 << 4,
		NoAudio					= 1 << 5,
	};

	[NonSerialized]public bool m_Static = true;
	/// <summary>
	/// Copied from m_Static each time the pickup is enabled, and exposed read-only through
	/// InternalStatic.
	/// </summary>
	bool m_InternalStatic = true;	//used to make sure the coin doesnt get deleted in patch mode becuae magnet and unmagnet
	public bool InternalStatic {get{return m_InternalStatic;}}

	[EnumFlags(typeof(eBehaviour))]
	public eBehaviour m_BehaviourFlags = new eBehaviour();

	//local commonly used components
	[HideInInspector]public Transform m_Transform = null;
	[HideInInspector]public CoinPickup m_CoinPickup = null;

	//gameplay
	[HideInInspector]public bool m_AttractMagnet = false;
	[HideInInspector]public bool m_AttractDoubleJump = false;


		
	//------------------------------------------------------
	public virtual void Awake()
	{
		m_Transform = GetComponent<Transform>();
	}

	public virtual void OnDestroy()
	{
	}

	public virtual void OnEnable() 
	{
		m_AttractMagnet = false;
		m_AttractDoubleJump = false;

		m_InternalStatic = m_Static;
		m_Velocity = 0;

		SingletonMonoBehaviour<PickupManager>.Instance.CollectionRegisterPickup(this);
	}

	public virtual void OnDisable()
	{
		SingletonMonoBehaviour <PickupManager>.Instance.CollectionReleasePickup(this);
	}

	public virtual void OnPickup()
	{
	}

	float m_Velocity = 0;		//used only for magnet
	public virtual void Magnetize( float pInitialVelocity=0 )
	{
		m_Velocity = pInitialVelocity;
		m_AttractMagnet = true;
	}

	public void Attract(Vector3 lPos, float lStrength)
	{
		m_Velocity += lStrength * Time.deltaTime;
		
		// If this frame's step would reach or pass the target, the pickup snaps onto it. For
		// example, a speed of 10 with a deltaTime of 0.1 gives a step of 1, which snaps when the
		// distance is 0.5.
		if(m_Velocity * Time.deltaTime > Vector3.Distance(lPos,m_Transform.position))
		{
			m_Transform.position = lPos;
		}
		else
		{
			m_tDirection = lPos - m_Transform.position;
			m_tDirection.Normalize();
			m_Transform.position += m_tDirection * m_Velocity * Time.deltaTime;
		}
	}
	
	/// <summary>
	/// Static scratch vector shared by every pickup. It only holds a value within a single Attract
	/// call.
	/// </summary>
	static Vector3 m_tDirection;


	public virtual void RunValidation() 
	{
		ValidationUtility.CheckMissingMeshes( gameObject );
	}
}
