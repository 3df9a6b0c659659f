using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sound settings (saved in PlayerPrefs) and the pool of AudioSources that sound effects
/// (AudioPoolClip, AudioPoolRandomClip) play on.
/// </summary>
public class AudioController : SingletonMonoBehaviour<AudioController>
{
	private const string kSfxKey = "SfxEnabled";
	private const string kMusicKey = "MusicEnabled";

	private List<AudioSource> m_Sources = new List<AudioSource>();

	public bool sfxEnabled
	{
		get { return PlayerPrefs.GetInt(kSfxKey, 1) != 0; }
		set
		{
			PlayerPrefs.SetInt(kSfxKey, value ? 1 : 0);
			PlayerPrefs.Save();
			if (!value)
			{
				for (int i = 0; i < m_Sources.Count; i++)
					m_Sources[i].Stop();
			}
		}
	}

	public bool musicEnabled
	{
		get { return PlayerPrefs.GetInt(kMusicKey, 1) != 0; }
		set
		{
			PlayerPrefs.SetInt(kMusicKey, value ? 1 : 0);
			PlayerPrefs.Save();
			SingletonMonoBehaviour<MusicBehaviour>.Instance.OnOff = value;
		}
	}

	//A source that is not playing, adding one to the pool when all are busy.
	public AudioSource GetSource()
	{
		for (int i = 0; i < m_Sources.Count; i++)
		{
			if (!m_Sources[i].isPlaying)
				return m_Sources[i];
		}
		AudioSource lSource = gameObject.AddComponent<AudioSource>();
		m_Sources.Add(lSource);
		return lSource;
	}
}
