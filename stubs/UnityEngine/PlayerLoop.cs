// Stand-in for the Unity engine: the player loop (one frame per EngineHost.Step), Time, coroutines and
// their yield instructions, Invoke, SendMessage, Destroy, and the small host-facing EngineHost class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Time
	{
		internal static float s_Time, s_UnscaledTime, s_DeltaTime, s_UnscaledDeltaTime, s_FixedTime, s_LevelLoadTime;
		internal static int s_FrameCount;
		private static float s_TimeScale = 1f;

		public static float time { get { return s_Time; } }
		public static float unscaledTime { get { return s_UnscaledTime; } }
		public static float deltaTime { get { return s_DeltaTime; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = Mathf.Max(0f, value); } }
		public static int frameCount { get { return s_FrameCount; } }
		/// <summary>Deterministic: the unscaled total, not the wall clock.</summary>
		public static float realtimeSinceStartup { get { return s_UnscaledTime; } }
		public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	/// <summary>
	/// Nothing in this stub waits on it: yielding one falls to SetWait's default case and resumes
	/// next frame, where Unity resumes once the operation is done.
	/// </summary>
	public class AsyncOperation : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { None, NextFrame, Seconds, EndOfFrame, FixedUpdate, Child, Until }

		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal Wait m_Wait;
		internal int m_ResumeFrame;
		internal float m_ResumeTime;
		internal Func<bool> m_Ready;
		internal Coroutine m_Child;
		internal Coroutine m_Parent;
		internal bool m_Done;
		internal bool m_Running;
		internal bool m_Nested;

		internal Coroutine() { }
	}

	/// <summary>The engine's internals: scene registries, the player loop and message dispatch.</summary>
	internal static class Engine
	{
		internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
		private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		private static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
		private static readonly List<KeyValuePair<Object, float>> s_Destroys = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<Type, Dictionary<string, MethodInfo[]>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();
		private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
		private static readonly object[] s_NoArgs = new object[0];

		[ThreadStatic] internal static GameObject s_ConstructingFor;
		internal static bool s_BuildingPrefab;
		internal static bool s_InFrame;

		private class InvokeEntry
		{
			public MonoBehaviour owner;
			public string name;
			public float due;
			public float rate;
			public bool cancelled;
		}

		// ---------------------------------------------------------------- types and messages

		/// <summary>A type by full or simple name, in any loaded assembly, that derives from baseType.</summary>
		internal static Type FindType(string name, Type baseType)
		{
			string key = baseType.FullName + ":" + name;
			Type t;
			lock (s_Types)
			{
				if (s_Types.TryGetValue(key, out t)) return t;
			}
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types; }
				foreach (Type c in types)
				{
					if (c != null && (c.FullName == name || c.Name == name) && baseType.IsAssignableFrom(c) && (t == null || c.FullName == name)) t = c;
				}
			}
			lock (s_Types) s_Types[key] = t;
			return t;
		}

		/// <summary>The methods called name declared on the most derived class that has one (any access).</summary>
		internal static MethodInfo[] FindMethods(Type type, string name)
		{
			Dictionary<string, MethodInfo[]> byName;
			if (!s_Methods.TryGetValue(type, out byName)) s_Methods[type] = byName = new Dictionary<string, MethodInfo[]>();
			MethodInfo[] found;
			if (byName.TryGetValue(name, out found)) return found;
			found = new MethodInfo[0];
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
			{
				List<MethodInfo> l = new List<MethodInfo>();
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1) l.Add(m);
				}
				if (l.Count > 0) { found = l.ToArray(); break; }
			}
			byName[name] = found;
			return found;
		}

		/// <summary>The overload that takes value (or no argument).</summary>
		internal static MethodInfo FindMessage(Type type, string name, object value)
		{
			MethodInfo none = null, one = null;
			foreach (MethodInfo m in FindMethods(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) none = m;
				else if (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)) one = m;
				else if (one == null && value == null) one = m;
			}
			if (value != null) return one ?? none;
			return none ?? one;
		}

		internal static object InvokeMethod(MethodInfo m, object target, object value, bool catchErrors)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args = s_NoArgs;
			if (ps.Length == 1)
			{
				object v = value;
				if (v == null && ps[0].ParameterType.IsValueType) v = Activator.CreateInstance(ps[0].ParameterType);
				args = new object[] { v };
			}
			try { return m.Invoke(target, args); }
			catch (TargetInvocationException e)
			{
				if (!catchErrors) throw e.InnerException;
				Debug.LogException(e.InnerException);
			}
			catch (Exception e)
			{
				if (!catchErrors) throw;
				Debug.LogException(e);
			}
			return null;
		}

		/// <summary>Calls a message on one object; exceptions are logged and the loop goes on.</summary>
		internal static object Call(Object target, string message, object value = null)
		{
			MethodInfo m = FindMessage(target.GetType(), message, value);
			return m == null ? null : InvokeMethod(m, target, value, true);
		}

		internal static bool SendMessageTo(GameObject go, string methodName, object value)
		{
			if (go == null || !go.activeInHierarchy) return false;
			bool taken = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.m_Destroyed) continue;
				MethodInfo m = FindMessage(mb.GetType(), methodName, value);
				if (m == null) continue;
				taken = true;
				InvokeMethod(m, mb, value, true);
			}
			return taken;
		}

		// ---------------------------------------------------------------- lifecycle

		internal static void ComponentAdded(Component c)
		{
			GameObject go = c.m_GameObject;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !go.m_IsPrefab) s_Behaviours.Add(mb);
			if (go.activeInHierarchy) Activate(c);
		}

		private static void Activate(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null)
			{
				if (!c.m_Destroyed && c.m_GameObject.activeInHierarchy) c.OnEngineAwake();
				return;
			}
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Call(mb, "Awake");
			}
			RefreshEnabled(mb);
		}

		/// <summary>Calls OnEnable/OnDisable when a behaviour's enabled-and-active state changed.</summary>
		internal static void RefreshEnabled(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if (mb == null || !mb.m_Awoken) return;
			bool live = mb.m_Enabled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy;
			if (live == mb.m_Live) return;
			mb.m_Live = live;
			Call(mb, live ? "OnEnable" : "OnDisable");
		}

		/// <summary>A GameObject's activeInHierarchy flipped: walk the part of its subtree that flips with it.</summary>
		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			if (go.m_IsPrefab) return;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (go.activeInHierarchy != nowActive) return;
				if (c.m_Destroyed) continue;
				if (nowActive) Activate(c);
				else
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null) continue;
					RefreshEnabled(mb);
					StopCoroutines(mb, x => true);
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				if (child.gameObject.m_ActiveSelf && !child.m_Destroyed) ActiveChanged(child.gameObject, nowActive);
			}
		}

		internal static void ScriptableObjectCreated(ScriptableObject so)
		{
			s_ScriptableObjects.Add(so);
			Call(so, "Awake");
			Call(so, "OnEnable");
		}

		internal static IEnumerable<Object> FindObjects(Type type)
		{
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (go.m_Destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) yield return go;
				foreach (Component c in go.m_Components.ToArray())
				{
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
				}
			}
			foreach (ScriptableObject so in s_ScriptableObjects.ToArray())
			{
				if (!so.m_Destroyed && type.IsInstanceOfType(so)) yield return so;
			}
		}

		// ---------------------------------------------------------------- destroy

		internal static void QueueDestroy(Object obj, float delay)
		{
			s_Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed) return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				if (go.activeInHierarchy) ActiveChanged(go, false);
				CallOnDestroy(go);
				if (go.m_Transform.m_Parent != null) go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform);
				MarkDestroyed(go);
			}
			else if (comp != null)
			{
				if (comp is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null)
				{
					if (mb.m_Live) { mb.m_Live = false; Call(mb, "OnDisable"); }
					if (mb.m_Awoken) Call(mb, "OnDestroy");
				}
				comp.m_Destroyed = true;
				comp.m_GameObject.m_Components.Remove(comp);
			}
			else
			{
				ScriptableObject so = obj as ScriptableObject;
				if (so != null) { Call(so, "OnDisable"); Call(so, "OnDestroy"); s_ScriptableObjects.Remove(so); }
				obj.m_Destroyed = true;
			}
		}

		private static void CallOnDestroy(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.m_Awoken && !mb.m_Destroyed)
				{
					if (mb.m_Live) { mb.m_Live = false; Call(mb, "OnDisable"); }
					Call(mb, "OnDestroy");
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray()) CallOnDestroy(child.gameObject);
		}

		private static void MarkDestroyed(GameObject go)
		{
			go.m_Destroyed = true;
			foreach (Component c in go.m_Components) c.m_Destroyed = true;
			foreach (Transform child in go.m_Transform.m_Children) MarkDestroyed(child.gameObject);
		}

		// ---------------------------------------------------------------- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null) return null;
			if (owner.m_Destroyed || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			s_Coroutines.Add(co);
			Resume(co);
			return co;
		}

		private static bool OwnerGone(Coroutine co)
		{
			return co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.activeInHierarchy;
		}

		private static void Resume(Coroutine co)
		{
			co.m_Running = true;
			try
			{
				while (true)
				{
					if (co.m_Done) return;
					if (OwnerGone(co)) { Finish(co); return; }
					co.m_Wait = Coroutine.Wait.None;
					bool more;
					try { more = co.m_Routine.MoveNext(); }
					catch (Exception e) { Debug.LogException(e); more = false; }
					if (co.m_Done) return;
					if (!more) { Finish(co); return; }
					if (!SetWait(co, co.m_Routine.Current)) return;
				}
			}
			finally { co.m_Running = false; }
		}

		/// <summary>Sets what the coroutine waits for; false when it must wait, true when it goes on at once.</summary>
		private static bool SetWait(Coroutine co, object y)
		{
			co.m_ResumeFrame = Time.frameCount + 1;
			if (y is WaitForSeconds)
			{
				co.m_Wait = Coroutine.Wait.Seconds;
				co.m_ResumeTime = Time.time + ((WaitForSeconds)y).m_Seconds;
			}
			else if (y is WaitForEndOfFrame) co.m_Wait = Coroutine.Wait.EndOfFrame;
			else if (y is WaitForFixedUpdate) co.m_Wait = Coroutine.Wait.FixedUpdate;
			else if (y is WWW) { WWW w = (WWW)y; co.m_Wait = Coroutine.Wait.Until; co.m_Ready = () => w.isDone; }
			else if (y is Coroutine)
			{
				Coroutine other = (Coroutine)y;
				if (other.m_Done) { co.m_Wait = Coroutine.Wait.NextFrame; return false; }
				if (other.m_Parent == null && other != co)
				{
					other.m_Parent = co;
					co.m_Child = other;
					co.m_Wait = Coroutine.Wait.Child;
					return false;
				}
				co.m_Wait = Coroutine.Wait.Until;
				co.m_Ready = () => other.m_Done;
			}
			else if (y is IEnumerator)
			{
				Coroutine child = new Coroutine { m_Owner = co.m_Owner, m_Routine = (IEnumerator)y, m_Parent = co, m_Nested = true };
				co.m_Wait = Coroutine.Wait.Child;
				co.m_Child = child;
				s_Coroutines.Add(child);
				Resume(child);
				if (child.m_Done && !co.m_Done) { co.m_Child = null; return true; }
			}
			else co.m_Wait = Coroutine.Wait.NextFrame;
			return false;
		}

		private static void Finish(Coroutine co)
		{
			co.m_Done = true;
			if (co.m_Child != null && !co.m_Child.m_Done) Finish(co.m_Child);
			Coroutine p = co.m_Parent;
			if (p != null && !p.m_Done && p.m_Child == co)
			{
				p.m_Child = null;
				if (!p.m_Running) Resume(p);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Owner != owner || co.m_Done || co.m_Nested || !match(co)) continue;
				co.m_Done = true;
				for (Coroutine c = co.m_Child; c != null; c = c.m_Child) c.m_Done = true;
			}
		}

		private static void RunCoroutines(Coroutine.Wait kind)
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done || co.m_Running) continue;
				if (OwnerGone(co)) { co.m_Done = true; continue; }
				bool ready;
				switch (co.m_Wait)
				{
					case Coroutine.Wait.NextFrame: ready = kind == Coroutine.Wait.NextFrame && Time.frameCount >= co.m_ResumeFrame; break;
					case Coroutine.Wait.Seconds: ready = kind == Coroutine.Wait.NextFrame && Time.frameCount >= co.m_ResumeFrame && Time.time >= co.m_ResumeTime; break;
					case Coroutine.Wait.Until: ready = kind == Coroutine.Wait.NextFrame && Time.frameCount >= co.m_ResumeFrame && co.m_Ready(); break;
					case Coroutine.Wait.EndOfFrame: ready = kind == Coroutine.Wait.EndOfFrame; break;
					case Coroutine.Wait.FixedUpdate: ready = kind == Coroutine.Wait.FixedUpdate; break;
					default: ready = false; break;
				}
				if (ready) Resume(co);
			}
		}

		// ---------------------------------------------------------------- invoke

		internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
		{
			s_Invokes.Add(new InvokeEntry { owner = owner, name = name, due = Time.time + time, rate = rate });
		}

		internal static void CancelInvoke(MonoBehaviour owner, string name)
		{
			foreach (InvokeEntry e in s_Invokes) if (e.owner == owner && (name == null || e.name == name)) e.cancelled = true;
			s_Invokes.RemoveAll(e => e.cancelled);
		}

		private static void RunInvokes()
		{
			foreach (InvokeEntry e in s_Invokes.ToArray())
			{
				if (e.cancelled) continue;
				if (e.owner.m_Destroyed) { e.cancelled = true; continue; }
				if (Time.time < e.due) continue;
				if (e.rate > 0f) e.due += e.rate;
				else e.cancelled = true;
				MethodInfo m = FindMessage(e.owner.GetType(), e.name, null);
				if (m == null) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.name + " couldn't be called.");
				else InvokeMethod(m, e.owner, null, true);
			}
			s_Invokes.RemoveAll(e => e.cancelled);
		}

		// ---------------------------------------------------------------- the frame

		private static void ForEachLive(string message, bool needStarted)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Destroyed || !mb.m_Live || (needStarted && !mb.m_Started)) continue;
				Call(mb, message);
			}
		}

		internal static void Step()
		{
			s_InFrame = true;
			try
			{
				float dt = EngineHost.FrameTime;
				Time.s_FrameCount++;
				Time.s_UnscaledDeltaTime = dt;
				Time.s_DeltaTime = dt * Time.timeScale;
				Time.s_UnscaledTime += dt;
				Time.s_Time += Time.s_DeltaTime;
				Input.NextFrame();

				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (mb.m_Destroyed || !mb.m_Live || mb.m_Started) continue;
					mb.m_Started = true;
					IEnumerator e = Call(mb, "Start") as IEnumerator;
					if (e != null && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy) StartCoroutine(mb, e, "Start");
				}

				float fdt = Mathf.Max(0.0001f, Time.fixedDeltaTime);
				float keepDelta = Time.s_DeltaTime;
				// Catch-up has no cap: a long frame runs every fixed step that fits, whereas Unity
				// limits them through Time.maximumDeltaTime.
				while (Time.s_FixedTime + fdt <= Time.s_Time + 1E-05f)
				{
					Time.s_FixedTime += fdt;
					// Only deltaTime is swapped here. Time.time keeps the frame's value inside
					// FixedUpdate, while Unity returns the fixed-step time there.
					Time.s_DeltaTime = fdt;
					ForEachLive("FixedUpdate", true);
					RunCoroutines(Coroutine.Wait.FixedUpdate);
				}
				Time.s_DeltaTime = keepDelta;

				ForEachLive("Update", true);
				RunInvokes();
				RunCoroutines(Coroutine.Wait.NextFrame);
				ForEachLive("LateUpdate", true);
				RunCoroutines(Coroutine.Wait.EndOfFrame);

				foreach (KeyValuePair<Object, float> d in s_Destroys.ToArray())
				{
					if (d.Value <= Time.time)
					{
						s_Destroys.Remove(d);
						DestroyNow(d.Key);
					}
				}
				Cleanup();
				PlayerPrefs.Flush();
			}
			finally { s_InFrame = false; }
		}

		private static void Cleanup()
		{
			s_Coroutines.RemoveAll(c => c.m_Done);
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
			s_GameObjects.RemoveAll(g => g.m_Destroyed);
		}

		internal static void Broadcast(string message, object value)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.m_Live) Call(mb, message, value);
			}
		}

		internal static void Reset()
		{
			foreach (GameObject go in s_GameObjects.ToArray())
			{
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null) DestroyNow(go);
			}
			foreach (GameObject go in s_GameObjects.ToArray()) if (!go.m_Destroyed) DestroyNow(go);
			s_Destroys.Clear();
			s_Invokes.Clear();
			s_Coroutines.Clear();
			s_ScriptableObjects.Clear();
			Cleanup();
			Time.s_Time = Time.s_UnscaledTime = Time.s_DeltaTime = Time.s_UnscaledDeltaTime = Time.s_FixedTime = Time.s_LevelLoadTime = 0f;
			Time.s_FrameCount = 0;
			Time.timeScale = 1f;
			Input.Reset();
			Application.s_QuitRequested = false;
			Application.s_LastURL = null;
		}
	}

	/// <summary>The host's handle on the engine stand-in (not Unity API): runs frames and feeds input.</summary>
	public static class EngineHost
	{
		/// <summary>Seconds of unscaled time that one frame lasts (default 1/30).</summary>
		public static float FrameTime { get; set; } = 1f / 30f;

		/// <summary>Runs the given number of frames.</summary>
		public static void Step(int frames) { for (int i = 0; i < frames; i++) Engine.Step(); }

		/// <summary>Destroys every scene object at once and resets Time, Input, invokes and coroutines (keeps the Resources cache).</summary>
		public static void Reset() { Engine.Reset(); }

		/// <summary>Sends OnApplicationPause(paused) to every enabled behaviour on an active object.</summary>
		public static void SendApplicationPause(bool paused) { Engine.Broadcast("OnApplicationPause", paused); }

		/// <summary>Sends OnApplicationFocus(focused) to every enabled behaviour on an active object.</summary>
		public static void SendApplicationFocus(bool focused) { Engine.Broadcast("OnApplicationFocus", focused); }

		/// <summary>True once the game has called Application.Quit.</summary>
		public static bool QuitRequested { get { return Application.s_QuitRequested; } }

		/// <summary>Queues a touch gesture: one array of touches per frame, applied by the next frames in order.</summary>
		public static void QueueTouches(IEnumerable<Touch[]> framesOfTouches) { Input.QueueTouches(framesOfTouches); }

		/// <summary>Queues a key press: the key goes down on the next frame and up on the one after.</summary>
		public static void QueueKeyPress(KeyCode key) { Input.QueueKeyPress(key); }

		/// <summary>The last URL the game passed to Application.OpenURL (null if none).</summary>
		public static string LastOpenedURL { get { return Application.s_LastURL; } }

		/// <summary>The folder that Resources.Load reads (default: env GAME_RESOURCES_DIR, else the nearest src/Resources).</summary>
		public static string ResourcesRoot { get { return Resources.Root; } set { Resources.Root = value; } }
	}
}
