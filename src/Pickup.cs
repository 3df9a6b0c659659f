using System;

using EvneDor;

using ResourceMan;

using UnityEngine;

using Random = UnityEngine.Random;

/*
 * This class holds the properties of the pickups.
 */

[Serializable]
public class Pickup {
	[Flags]
	public enum eFlags
	{
		PlaceholderPickup	= 1 << 0,	// scheduled by palceholder system

		SkateboardPowerup	= 1 << 1,	// this powerup is only available after the character bought the skateboard

	};

	[Header("~ Meta ~")]
	public string m_Name;
	public ePickups m_Type;
	[EnumFlags(typeof(eFlags))]
	public eFlags m_Flags;

	[Header("~ Gameplay ~")]
	public int   m_Value;				// value is pickup value for powerups, and true/false collect for scripted powerups
	public bool  m_Collect;
	public float m_Duration;
	public float m_UpgradeDuration;
	public float m_CoolDown;
	public bool m_AddTime;			// used when the powerup cannot be upgraded (letter box can be picked up while box is still on screen)
	public PlaceholderPickupMgr.PickupData m_PlaceholderPickupData;

	[Header("~ Effects ~")]
	public bool				m_PitchChange;
	public AudioPoolRandomClip	m_AudioOnPickedUp;
	public AudioPoolClip	m_AudioLoop;
	public GameObject		m_EffectOnPickedUp;
	public GameObject		m_EffectLooping;

	//------------------------------------------------------
	public bool HasFlags(eFlags lFlags)
	{
		// True only when every requested bit is set; an empty mask always returns true.
		return (m_Flags & lFlags) == lFlags;
	}
	
} //class Pickup
