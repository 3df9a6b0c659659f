// Stand-in for the Unity engine: audio, legacy animation, animation curves and particles. They keep their
// state; "playing" lasts for the clip's length (audio on unscaled time, animation on scaled time).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Keyframe
	{
		private float m_Time, m_Value, m_InTangent, m_OutTangent;

		public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; tangentMode = 0; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; tangentMode = 0; }

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
		public int tangentMode { get; set; }
	}

	[Serializable]
	public class AnimationCurve
	{
		private Keyframe[] m_Keys;
		private WrapMode m_PreWrapMode = WrapMode.ClampForever;
		private WrapMode m_PostWrapMode = WrapMode.ClampForever;

		public AnimationCurve() { m_Keys = new Keyframe[0]; }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_Keys.Clone(); }
			set { m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone(); Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); }
		}
		public Keyframe this[int index] { get { return m_Keys[index]; } }
		public int length { get { return m_Keys.Length; } }

		public float Evaluate(float time)
		{
			int n = m_Keys.Length;
			if (n == 0) return 0f;
			if (n == 1) return m_Keys[0].value;
			float t0 = m_Keys[0].time, t1 = m_Keys[n - 1].time, len = t1 - t0;
			if (time < t0 || time > t1)
			{
				WrapMode w = time < t0 ? m_PreWrapMode : m_PostWrapMode;
				if (len > 0f && w == WrapMode.Loop) time = t0 + Mathf.Repeat(time - t0, len);
				else if (len > 0f && w == WrapMode.PingPong) time = t0 + Mathf.PingPong(time - t0, len);
				else return time < t0 ? m_Keys[0].value : m_Keys[n - 1].value;
			}
			int i = 0;
			while (i < n - 2 && time > m_Keys[i + 1].time) i++;
			Keyframe a = m_Keys[i], b = m_Keys[i + 1];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
		}
	}

	public sealed class AudioClip : Object
	{
		private float m_Length = 1f;
		private int m_Frequency = 44100;
		private int m_Channels = 2;

		public AudioClip() { }

		public float length { get { return m_Length; } }

		/// <summary>Takes the length of a WAV file (other formats keep 1 s).</summary>
		internal void ReadWav(byte[] d)
		{
			if (d.Length < 44 || d[0] != 'R' || d[1] != 'I' || d[2] != 'F' || d[3] != 'F') return;
			m_Channels = BitConverter.ToInt16(d, 22);
			m_Frequency = BitConverter.ToInt32(d, 24);
			int byteRate = BitConverter.ToInt32(d, 28);
			for (int i = 12; i + 8 <= d.Length; i += 8 + BitConverter.ToInt32(d, i + 4))
			{
				if (d[i] == 'd' && d[i + 1] == 'a' && d[i + 2] == 't' && d[i + 3] == 'a')
				{
					if (byteRate > 0) m_Length = (float)BitConverter.ToInt32(d, i + 4) / byteRate;
					return;
				}
			}
		}
	}

	public sealed class AudioListener : Behaviour
	{
		/// <summary>
		/// Only a stored flag that no AudioSource here reads, so isPlaying and time run on while it
		/// is true, unlike Unity, where setting it to true pauses the audio system.
		/// </summary>
		public static bool pause { get; set; }
	}

	public sealed class AudioSource : Behaviour
	{
		private AudioClip m_Clip;
		private float m_Volume = 1f;
		private float m_Pitch = 1f;
		private bool m_Loop;
		private bool m_PlayOnAwake = true;
		[NonSerialized] private bool m_Playing;
		[NonSerialized] private bool m_Paused;
		[NonSerialized] private float m_StartTime;
		[NonSerialized] private float m_PausedAt;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }

		private float Elapsed { get { return m_Paused ? m_PausedAt : Time.unscaledTime - m_StartTime; } }
		public bool isPlaying
		{
			get
			{
				if (!m_Playing || m_Paused || m_Clip == null) return false;
				if (!m_Loop && Elapsed >= m_Clip.length / Mathf.Max(0.01f, Mathf.Abs(m_Pitch))) m_Playing = false;
				return m_Playing;
			}
		}
		public float time
		{
			get { return m_Playing && m_Clip != null ? (m_Loop ? Mathf.Repeat(Elapsed, m_Clip.length) : Mathf.Min(Elapsed, m_Clip.length)) : 0f; }
			set { if (m_Paused) m_PausedAt = value; else m_StartTime = Time.unscaledTime - value; }
		}

		internal override void OnEngineAwake() { if (m_PlayOnAwake && m_Clip != null && enabled) Play(); }

		public void Play()
		{
			if (m_Clip == null) return;
			m_Playing = true;
			m_Paused = false;
			m_StartTime = Time.unscaledTime;
		}
		public void Stop() { m_Playing = false; m_Paused = false; }
		public void Pause()
		{
			if (!m_Playing || m_Paused) return;
			m_PausedAt = Elapsed;
			m_Paused = true;
		}
		/// <summary>
		/// Empty body: nothing is created or played, unlike Unity, which spawns a temporary object
		/// with an AudioSource that plays the clip at the position and then destroys it.
		/// </summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }
	}

	public sealed class AnimationClip : Object
	{
		private float m_Length = 1f;
		private WrapMode m_WrapMode;

		public AnimationClip() { }

		public float length { get { return m_Length; } }
		public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
	}

	public sealed class AnimationState
	{
		private float m_StartTime;
		private float m_TimeOffset;
		private float m_Speed = 1f;
		private bool m_Enabled;
		private WrapMode m_WrapMode;

		internal AnimationState(string name, AnimationClip clip, WrapMode wrapMode)
		{
			this.name = name;
			this.clip = clip;
			m_WrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : wrapMode;
		}

		public string name { get; set; }
		public AnimationClip clip { get; private set; }
		public float length { get { return clip.length; } }
		public int layer { get; set; }
		private bool Loops { get { return m_WrapMode == WrapMode.Loop || m_WrapMode == WrapMode.PingPong || m_WrapMode == WrapMode.ClampForever; } }

		public bool enabled
		{
			get { float t = time; return m_Enabled; }
			set { if (value && !m_Enabled) m_StartTime = Time.time; else if (!value && m_Enabled) m_TimeOffset = time; m_Enabled = value; }
		}
		public float time
		{
			get
			{
				if (!m_Enabled) return m_TimeOffset;
				float t = m_TimeOffset + (Time.time - m_StartTime) * m_Speed;
				if (!Loops && length > 0f && t >= length)
				{
					m_Enabled = false;
					m_TimeOffset = 0f;
					return 0f;
				}
				return t;
			}
			set { m_TimeOffset = value; m_StartTime = Time.time; }
		}
		public float speed { get { return m_Speed; } set { float t = time; m_Speed = value; time = t; } }

		internal void Start() { m_TimeOffset = 0f; m_StartTime = Time.time; m_Enabled = true; }
		internal void Stop() { m_Enabled = false; m_TimeOffset = 0f; }
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		private List<AnimationClip> m_Clips = new List<AnimationClip>();
		private List<string> m_ClipNames = new List<string>();
		[NonSerialized] private Dictionary<string, AnimationState> m_States;
		[NonSerialized] private List<AnimationState> m_Order;

		private Dictionary<string, AnimationState> States
		{
			get
			{
				if (m_States != null) return m_States;
				m_States = new Dictionary<string, AnimationState>();
				m_Order = new List<AnimationState>();
				for (int i = 0; i < m_Clips.Count; i++)
				{
					if (m_Clips[i] != null) AddState(i < m_ClipNames.Count && m_ClipNames[i] != null ? m_ClipNames[i] : m_Clips[i].name, m_Clips[i]);
				}
				return m_States;
			}
		}
		private AnimationState AddState(string name, AnimationClip c)
		{
			AnimationState s = new AnimationState(name, c, WrapMode.Default);
			m_States[name] = s;
			m_Order.RemoveAll(x => x.name == name);
			m_Order.Add(s);
			return s;
		}

		/// <summary>A clip the art lacks is a blank 1 s placeholder, so the game's state look-ups work.</summary>
		public AnimationState this[string name]
		{
			get
			{
				AnimationState s;
				if (States.TryGetValue(name, out s)) return s;
				// Unity's indexer gives null for a name with no state; this stub never does, so
				// code that tests the result for null never sees a missing clip here.
				AnimationClip c = new AnimationClip();
				c.name = name;
				AddClip(c, name);
				return m_States[name];
			}
		}

		/// <summary>
		/// The first clip in list order is played, whereas Unity's parameterless Play uses the
		/// component's default clip.
		/// </summary>
		public bool Play() { return States.Count > 0 && Play(m_Order[0].name); }
		public bool Play(PlayMode mode) { return Play(); }
		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState s = this[animation];
			// The mode argument is ignored and every other state is stopped, whereas Unity's
			// StopSameLayer stops only the states on the same layer.
			foreach (AnimationState o in m_Order) if (o != s) o.Stop();
			s.Start();
			return true;
		}
		/// <summary>
		/// fadeLength is ignored: the clip starts at once and the others stop at once, unlike
		/// Unity, which blends weights over fadeLength seconds.
		/// </summary>
		public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); }
		public void Stop() { foreach (AnimationState s in States.Values) s.Stop(); }
		public bool IsPlaying(string name) { AnimationState s; return States.TryGetValue(name, out s) && s.enabled; }
		public bool isPlaying { get { foreach (AnimationState s in States.Values) if (s.enabled) return true; return false; } }
		public void AddClip(AnimationClip clip, string newName)
		{
			m_Clips.Add(clip);
			m_ClipNames.Add(newName);
			if (m_States != null) AddState(newName, clip);
		}
		public IEnumerator GetEnumerator() { Dictionary<string, AnimationState> s = States; return new List<AnimationState>(m_Order).GetEnumerator(); }
	}

	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			internal float m_Birth;
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float remainingLifetime { get; set; }
			public float startLifetime { get; set; }
			public float startSize { get; set; }
			public float size { get { return startSize; } set { startSize = value; } }
			public Color32 startColor { get; set; }
		}

		private float m_StartSpeed = 5f;
		private float m_StartSize = 1f;
		private float m_StartLifetime = 5f;
		private Color m_StartColor = Color.white;
		private bool m_Loop = true;
		private bool m_PlayOnAwake = true;
		private float m_Duration = 5f;
		private int m_MaxParticles = 1000;
		private ParticleSystemSimulationSpace m_SimulationSpace;
		[NonSerialized] private List<Particle> m_Particles = new List<Particle>();
		[NonSerialized] private bool m_Playing;
		[NonSerialized] private bool m_Paused;
		[NonSerialized] private float m_PlayStart;

		public float startSpeed { get { return m_StartSpeed; } set { m_StartSpeed = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public ParticleSystemSimulationSpace simulationSpace { get { return m_SimulationSpace; } set { m_SimulationSpace = value; } }
		public float time { get { return m_Playing ? Time.time - m_PlayStart : 0f; } set { m_PlayStart = Time.time - value; } }

		public bool isPlaying
		{
			get
			{
				if (m_Playing && !m_Paused && !m_Loop && Time.time - m_PlayStart >= m_Duration + m_StartLifetime) m_Playing = false;
				return m_Playing && !m_Paused;
			}
		}

		/// <summary>
		/// Only lifetimes are updated: position never changes, so velocity and simulation space
		/// have no further effect after emission, unlike Unity, which moves particles as it
		/// simulates.
		/// </summary>
		private void Age()
		{
			for (int i = m_Particles.Count - 1; i >= 0; i--)
			{
				Particle p = m_Particles[i];
				p.remainingLifetime = p.startLifetime - (Time.time - p.m_Birth);
				if (p.remainingLifetime <= 0f) m_Particles.RemoveAt(i);
				else m_Particles[i] = p;
			}
		}

		private IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		internal override void OnEngineAwake() { if (m_PlayOnAwake) Play(false); }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (ParticleSystem s in Systems(withChildren))
			{
				if (s.m_Paused) { s.m_Paused = false; continue; }
				s.m_Playing = true;
				s.m_PlayStart = Time.time;
			}
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { foreach (ParticleSystem s in Systems(withChildren)) { s.m_Playing = false; s.m_Paused = false; } }
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) { foreach (ParticleSystem s in Systems(withChildren)) if (s.m_Playing) s.m_Paused = true; }
		public void Clear() { Clear(true); }
		public void Clear(bool withChildren) { foreach (ParticleSystem s in Systems(withChildren)) s.m_Particles.Clear(); }

		public void Emit(int count)
		{
			Age();
			Vector3 pos = m_SimulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero;
			Vector3 vel = (m_SimulationSpace == ParticleSystemSimulationSpace.World ? transform.forward : Vector3.forward) * m_StartSpeed;
			for (int i = 0; i < count && m_Particles.Count < m_MaxParticles; i++)
			{
				m_Particles.Add(new Particle { m_Birth = Time.time, position = pos, velocity = vel, startLifetime = m_StartLifetime, remainingLifetime = m_StartLifetime, startSize = m_StartSize, startColor = m_StartColor });
			}
		}
		public int GetParticles(Particle[] particles)
		{
			Age();
			int n = Mathf.Min(particles.Length, m_Particles.Count);
			for (int i = 0; i < n; i++) particles[i] = m_Particles[i];
			return n;
		}
		public void SetParticles(Particle[] particles, int size)
		{
			m_Particles.Clear();
			for (int i = 0; i < size && i < particles.Length; i++)
			{
				Particle p = particles[i];
				p.m_Birth = Time.time - (p.startLifetime - p.remainingLifetime);
				m_Particles.Add(p);
			}
		}
	}
}
