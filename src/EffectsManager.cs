using System;
using UnityEngine;

/// <summary>
/// The zone effects: each theme (and the boss) names an effect with its zone particles, its music
/// and ambience, and how far the track is drawn. DoEffect makes an effect the current one, blending
/// the draw distance over a time; with lPlay its particles and music start at once, otherwise they
/// wait for PlayCurretZoneParticles and PlayCurrentEffectMusic (as when the run starts).
/// </summary>
public class EffectsManager : SingletonMonoBehaviour<EffectsManager>
{
	[Serializable]
	public class Effect
	{
		public string m_Name;
		public ParticleSystem m_ZoneParticles;
		public MusicBehaviour.Music m_Music = MusicBehaviour.Music.None;
		public MusicBehaviour.eAmbient m_Ambient = MusicBehaviour.eAmbient.None;
		public float m_MaxDrawDistance = 300f;
	}

	public Effect[] m_Effects = new Effect[0];
	public float m_DefaultDrawDistance = 300f;

	private Effect m_Current;
	private float m_FromDrawDistance;
	private float m_BlendTime;
	private float m_BlendElapsed;
	private Action m_OnComplete;

	/// <summary>
	/// The effect becomes current after lDelay seconds; lOnComplete runs once its draw distance is
	/// reached, lBlendTime seconds later.
	/// </summary>
	public void DoEffect(string lName, Action lOnComplete = null, bool lPlay = true, float lBlendTime = 1f, float lDelay = 0f)
	{
		Effect lEffect = Array.Find(m_Effects, e => e.m_Name == lName);
		if (lEffect == null)
		{
			Debug.LogWarning("[EffectsManager] Unknown effect: " + lName);
			return;
		}

		m_FromDrawDistance = GetMaxDrawDistance();
		StopCurretZoneParticles();
		m_Current = lEffect;
		m_BlendTime = lBlendTime;
		m_BlendElapsed = -lDelay;
		m_OnComplete = lOnComplete;

		if (lPlay)
		{
			PlayCurrentEffectMusic();
			PlayCurretZoneParticles();
		}
	}

	public float GetMaxDrawDistance()
	{
		if (m_Current == null)
			return m_DefaultDrawDistance;
		float lFactor = m_BlendTime > 0f ? Mathf.Clamp01(m_BlendElapsed / m_BlendTime) : (m_BlendElapsed >= 0f ? 1f : 0f);
		return Mathf.Lerp(m_FromDrawDistance, m_Current.m_MaxDrawDistance, lFactor);
	}

	public void PlayCurrentEffectMusic()
	{
		if (m_Current == null)
			return;
		SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = m_Current.m_Music;
		SingletonMonoBehaviour<MusicBehaviour>.Instance.PlayingAmbient = m_Current.m_Ambient;
	}

	public void PlayCurretZoneParticles()
	{
		if (m_Current == null || m_Current.m_ZoneParticles == null)
			return;
		m_Current.m_ZoneParticles.gameObject.SetActive(true);
		m_Current.m_ZoneParticles.Play();
	}

	public void StopCurretZoneParticles()
	{
		if (m_Current == null || m_Current.m_ZoneParticles == null)
			return;
		m_Current.m_ZoneParticles.Stop();
	}

	void Update()
	{
		if (m_Current == null || m_BlendElapsed > m_BlendTime)
			return;

		m_BlendElapsed += Time.deltaTime;
		if (m_BlendElapsed >= m_BlendTime && m_OnComplete != null)
		{
			Action lOnComplete = m_OnComplete;
			m_OnComplete = null;
			lOnComplete();
		}
	}
}
