using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A sound effect with variations: each play picks one of the clips at random, on a pooled
/// AudioSource. It can be played after a delay and stopped.
/// </summary>
[Serializable]
public class AudioPoolRandomClip
{
	public AudioClip[] m_Clips;
	public float m_Volume = 1f;

	private AudioSource m_Source = null;	//Where the last play went.
	private IEnumerator m_Timed = null;

	//Pitch of the sound playing now.
	public float Pitch
	{
		set
		{
			if (IsPlayingOurs())
				m_Source.pitch = value;
		}
	}

	//Plays on lSource, or on a free pooled source when null. Returns the source, or null when sound effects are off.
	public AudioSource PlayClip(AudioSource lSource = null)
	{
		if (!SingletonMonoBehaviour<AudioController>.Instance.sfxEnabled || m_Clips == null || m_Clips.Length == 0)
			return null;

		m_Source = lSource != null ? lSource : SingletonMonoBehaviour<AudioController>.Instance.GetSource();
		m_Source.clip = m_Clips[UnityEngine.Random.Range(0, m_Clips.Length)];
		m_Source.volume = m_Volume;
		m_Source.loop = false;
		m_Source.pitch = 1f;
		m_Source.Play();
		return m_Source;
	}

	public void PlayClipTimed(float lDelay)
	{
		Stop();
		m_Timed = PlayAfter(lDelay);
		SingletonMonoBehaviour<AudioController>.Instance.StartCoroutine(m_Timed);
	}

	//Stops the sound and any play still waiting.
	public void Stop()
	{
		if (m_Timed != null)
		{
			SingletonMonoBehaviour<AudioController>.Instance.StopCoroutine(m_Timed);
			m_Timed = null;
		}
		if (IsPlayingOurs())
			m_Source.Stop();
		m_Source = null;
	}

	private IEnumerator PlayAfter(float lDelay)
	{
		yield return new WaitForSeconds(lDelay);
		m_Timed = null;
		PlayClip();
	}

	//The pooled source may have gone on to another sound since.
	private bool IsPlayingOurs()
	{
		return m_Source != null && m_Source.isPlaying && Array.IndexOf(m_Clips, m_Source.clip) >= 0;
	}
}
