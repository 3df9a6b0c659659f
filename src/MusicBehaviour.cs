using UnityEngine;

/// <summary>
/// Plays the music and the ambient sound, each looping on its own AudioSource. OnOff is the
/// player's music setting; PauseMusic holds both while a popup or ad is up, until it is lifted or a
/// track is chosen.
/// </summary>
public class MusicBehaviour : SingletonMonoBehaviour<MusicBehaviour>
{
	public enum Music
	{
		None,
		Menu,
	}

	public enum eAmbient
	{
		None,
		Menu,
	}

	public AudioClip m_MenuMusic;
	public AudioClip m_MenuAmbient;

	private AudioSource m_MusicSource;
	private AudioSource m_AmbientSource;
	private Music m_Playing = Music.None;
	private eAmbient m_PlayingAmbient = eAmbient.None;
	private bool m_OnOff = true;
	private bool m_Paused = false;

	public Music playing
	{
		set { m_Playing = value; m_Paused = false; Refresh(); }
	}

	public eAmbient PlayingAmbient
	{
		set { m_PlayingAmbient = value; Refresh(); }
	}

	public bool OnOff
	{
		set { m_OnOff = value; Refresh(); }
	}

	public override void Awake()
	{
		base.Awake();
		m_MusicSource = gameObject.AddComponent<AudioSource>();
		m_MusicSource.loop = true;
		m_AmbientSource = gameObject.AddComponent<AudioSource>();
		m_AmbientSource.loop = true;
	}

	void Start()
	{
		OnOff = SingletonMonoBehaviour<AudioController>.Instance.musicEnabled;
	}

	public void PauseMusic(bool lPause)
	{
		m_Paused = lPause;
		Refresh();
	}

	private void Refresh()
	{
		Play(m_MusicSource, m_Playing == Music.Menu ? m_MenuMusic : null);
		Play(m_AmbientSource, m_PlayingAmbient == eAmbient.Menu ? m_MenuAmbient : null);
	}

	private void Play(AudioSource lSource, AudioClip lClip)
	{
		if (lSource.clip != lClip)
		{
			lSource.Stop();
			lSource.clip = lClip;
		}

		if (lClip == null || !m_OnOff)
			lSource.Stop();
		else if (m_Paused)
			lSource.Pause();
		else if (!lSource.isPlaying)
			lSource.Play();
	}
}
