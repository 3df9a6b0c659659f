using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the in-game cutscenes (the menu's "Frontend", the run's "GameIntro", the "Death01" death
/// and the boss sequences). A cutscene is a length and a timed list of events, read from the
/// Cutscenes resource; as its time passes each event sends its message by name to the scene's
/// component of the target type, as the scene's animation events did. The cutscene's objects are
/// the child of m_ObjectsRoot named after it, shown while it plays; some cutscenes show through
/// the cutscene camera.
/// </summary>
public class CutsceneManager : SingletonMonoBehaviour<CutsceneManager>
{
	private class CutsceneEvent
	{
		public float m_Time;
		public string m_Target;		//Type name of the component that receives the message.
		public string m_Message;
		public object m_Value;		//Optional argument.
	}

	private class Cutscene
	{
		public string m_Name;
		public float m_Length;
		public bool m_Loop;
		public List<CutsceneEvent> m_Events = new List<CutsceneEvent>();
	}

	public string m_CutscenesResource = "Cutscenes";
	public Camera m_CutsceneCamera;
	public Transform m_CameraPivot;
	public Transform m_CameraCenter;	//Moved to put the focal point where a window shows it.
	public Transform m_ObjectsRoot;

	private Dictionary<string, Cutscene> m_Cutscenes;
	private Cutscene m_Current;
	private float m_Time;
	private bool m_Paused;

	public Camera CutsceneCamera
	{
		get { return m_CutsceneCamera; }
	}

	public Transform CameraPivot
	{
		get { return m_CameraPivot; }
	}

	public bool CutsceneCameraGameObject
	{
		get { return m_CutsceneCamera.gameObject.activeSelf; }
		set { m_CutsceneCamera.gameObject.SetActive(value); }
	}

	public Vector2 CameraCenterFlocalPosition
	{
		set { m_CameraCenter.localPosition = new Vector3(value.x, value.y, m_CameraCenter.localPosition.z); }
	}

	/// <summary>
	/// The name of the cutscene playing (paused included), or null.
	/// </summary>
	public string CurrentCutscene
	{
		get { return m_Current != null ? m_Current.m_Name : null; }
	}

	public bool IsPlaying
	{
		get { return m_Current != null; }
	}

	private Dictionary<string, Cutscene> Cutscenes
	{
		get
		{
			if (m_Cutscenes == null)
				LoadCutscenes();
			return m_Cutscenes;
		}
	}

	private void LoadCutscenes()
	{
		m_Cutscenes = new Dictionary<string, Cutscene>();
		TextAsset lAsset = Resources.Load<TextAsset>(m_CutscenesResource);
		Dictionary<string, object> lData = MiniJSON.Json.Deserialize(lAsset.text) as Dictionary<string, object>;
		foreach (KeyValuePair<string, object> lEntry in lData)
		{
			Dictionary<string, object> lCutsceneData = (Dictionary<string, object>)lEntry.Value;
			Cutscene lCutscene = new Cutscene();
			lCutscene.m_Name = lEntry.Key;
			lCutscene.m_Length = Convert.ToSingle(lCutsceneData["length"]);
			lCutscene.m_Loop = lCutsceneData.ContainsKey("loop") && (bool)lCutsceneData["loop"];
			foreach (object lEventObject in (List<object>)lCutsceneData["events"])
			{
				Dictionary<string, object> lEventData = (Dictionary<string, object>)lEventObject;
				lCutscene.m_Events.Add(new CutsceneEvent
				{
					m_Time = Convert.ToSingle(lEventData["time"]),
					m_Target = (string)lEventData["target"],
					m_Message = (string)lEventData["message"],
					m_Value = lEventData.ContainsKey("value") ? (object)Convert.ToSingle(lEventData["value"]) : null,
				});
			}
			m_Cutscenes[lCutscene.m_Name] = lCutscene;
		}
	}

	/// <summary>
	/// lUseCutsceneCamera shows the cutscene through the cutscene camera; lAtPlayer places the
	/// cutscene's objects where the character is.
	/// </summary>
	public void PlayCutscene(string lName, bool lUseCutsceneCamera = false, bool lAtPlayer = false)
	{
		Cutscene lCutscene;
		if (!Cutscenes.TryGetValue(lName, out lCutscene))
		{
			Debug.LogError("[CutsceneManager] Unknown cutscene: " + lName);
			return;
		}

		StopCutscene();
		m_Current = lCutscene;
		m_Time = 0f;
		m_Paused = false;
		SetObjectsActive(lName, true);
		if (lAtPlayer)
			SetObjectsPosition(FFEndlessRunnerBase<HugoController>.Instance.InterpolatedLanePosition);
		if (lUseCutsceneCamera)
			CutsceneCameraGameObject = true;

		// Events at the very start go out straight away.
		SendEvents(-1f, 0f);
	}

	/// <summary>
	/// Ends the cutscene playing, hiding its objects and the cutscene camera.
	/// </summary>
	public void StopCutscene()
	{
		if (m_Current != null)
			SetObjectsActive(m_Current.m_Name, false);
		m_Current = null;
		CutsceneCameraGameObject = false;
	}

	public void PauseCutscene()
	{
		m_Paused = true;
	}

	public void ResumeCutscene()
	{
		m_Paused = false;
	}

	/// <summary>
	/// Jumps to the time; the events before it do not go out.
	/// </summary>
	public void SetCutsceneTime(float lTime)
	{
		m_Time = lTime;
	}

	public void SetObjectsPosition(Vector3 lPosition)
	{
		m_ObjectsRoot.position = lPosition;
	}

	private void SetObjectsActive(string lName, bool lActive)
	{
		Transform lObjects = m_ObjectsRoot.Find(lName);
		if (lObjects != null)
			lObjects.gameObject.SetActive(lActive);
	}

	void Update()
	{
		if (m_Current == null || m_Paused)
			return;

		Cutscene lCutscene = m_Current;
		float lFrom = m_Time;
		m_Time += Time.deltaTime;
		SendEvents(lFrom, Mathf.Min(m_Time, lCutscene.m_Length));

		// An event may have stopped or replaced the cutscene.
		if (m_Current != lCutscene || m_Time < lCutscene.m_Length)
			return;

		if (lCutscene.m_Loop)
		{
			m_Time -= lCutscene.m_Length;
			SendEvents(-1f, m_Time);
		}
		else
		{
			SetObjectsActive(lCutscene.m_Name, false);
			m_Current = null;
		}
	}

	/// <summary>
	/// Sends the events of the current cutscene timed after lFrom and up to lTo.
	/// </summary>
	private void SendEvents(float lFrom, float lTo)
	{
		Cutscene lCutscene = m_Current;
		for (int i = 0; i < lCutscene.m_Events.Count && m_Current == lCutscene; ++i)
		{
			CutsceneEvent lEvent = lCutscene.m_Events[i];
			if (lEvent.m_Time <= lFrom || lEvent.m_Time > lTo)
				continue;

			Component lTarget = (Component)FindObjectOfType(Type.GetType(lEvent.m_Target));
			if (lTarget == null)
			{
				Debug.LogError("[CutsceneManager] No " + lEvent.m_Target + " for " + lCutscene.m_Name + " event " + lEvent.m_Message);
				continue;
			}
			lTarget.SendMessage(lEvent.m_Message, lEvent.m_Value);
		}
	}
}
