using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-game debug console. It sits on the GameController's object; any code can log through
/// it and register debug toggles and functions, which the console lists when it is shown.
/// </summary>
public class MoonBug : MonoBehaviour
{
	public enum eBehaviors
	{
		Visible,
		Invisible,
	}

	private class Toggle
	{
		public string m_Label;
		public bool m_State;
		public Action<bool> m_Callback;
	}

	private class Function
	{
		public string m_Label;
		public Action m_Callback;
	}

	private const int kMaxLines = 100;

	public eBehaviors m_State = eBehaviors.Visible;

	private static Dictionary<int, Toggle> m_Toggles = new Dictionary<int, Toggle>();
	private static Dictionary<int, Function> m_Functions = new Dictionary<int, Function>();
	private static List<string> m_Lines = new List<string>();
	private static int m_NextId = 0;

	#region Logging
	//Every message goes to the Unity log; lInConsole also keeps it in the console's own list.
	public static void Log(string lMessage, bool lInConsole = true)
	{
		Debug.Log(lMessage);
		AddLine(lMessage, lInConsole);
	}

	public static void LogWarning(string lMessage, bool lInConsole = true)
	{
		Debug.LogWarning(lMessage);
		AddLine(lMessage, lInConsole);
	}

	public static void LogError(string lMessage, bool lInConsole = true)
	{
		Debug.LogError(lMessage);
		AddLine(lMessage, lInConsole);
	}

	private static void AddLine(string lMessage, bool lInConsole)
	{
		if (!lInConsole)
			return;
		m_Lines.Add(lMessage);
		if (m_Lines.Count > kMaxLines)
			m_Lines.RemoveAt(0);
	}
	#endregion

	#region Toggles and functions
	//An id of -1 adds a new entry; an existing id replaces that entry. Returns the entry's id.
	public static int AddToggle(int lId, string lLabel, bool lState, Action<bool> lCallback)
	{
		if (lId < 0)
			lId = m_NextId++;
		m_Toggles[lId] = new Toggle { m_Label = lLabel, m_State = lState, m_Callback = lCallback };
		return lId;
	}

	public static void RemoveToggle(int lId)
	{
		m_Toggles.Remove(lId);
	}

	public static int AddFunction(int lId, string lLabel, Action lCallback)
	{
		if (lId < 0)
			lId = m_NextId++;
		m_Functions[lId] = new Function { m_Label = lLabel, m_Callback = lCallback };
		return lId;
	}

	public static void RemoveFunction(int lId)
	{
		m_Functions.Remove(lId);
	}
	#endregion

	//Brings up the console.
	public static void Show()
	{
		MoonBug lMoonBug = FindObjectOfType<MoonBug>();
		if (lMoonBug != null)
		{
			lMoonBug.m_State = eBehaviors.Visible;
			lMoonBug.enabled = true;
		}
	}
}
