using System;
using UnityEngine;

/// <summary>
/// A sound effect set in the inspector, played on a pooled AudioSource.
/// </summary>
[Serializable]
public class AudioPoolClip
{
	public AudioClip m_Clip;
	public float m_Volume = 1f;
	public bool m_Loop = false;

	//Plays on lSource, or on a free pooled source when null. Returns the source, or null when sound effects are off.
	public AudioSource PlayClip(AudioSource lSource = null)
	{
		if (!SingletonMonoBehaviour<AudioController>.Instance.sfxEnabled)
			return null;

		if (lSource == null)
			lSource = SingletonMonoBehaviour<AudioController>.Instance.GetSource();
		lSource.clip = m_Clip;
		lSource.volume = m_Volume;
		lSource.loop = m_Loop;
		lSource.pitch = 1f;
		lSource.Play();
		return lSource;
	}
}
