using System;
using UnityEngine;

/// <summary>
/// The in-game debug console. It sits on the GameController's object; any code can log through
/// it and register debug toggles and functions, each given an id.
/// </summary>
public class MoonBug : MonoBehaviour
{
	public enum eBehaviors
	{
		Visible,
		Invisible,
	}

	public eBehaviors m_State = eBehaviors.Visible;

	private static int m_NextId = 0;

	#region Logging
	//Every message goes to the Unity log.
	public static void Log(string lMessage, bool lInConsole = true)
	{
		Debug.Log(lMessage);
	}

	public static void LogWarning(string lMessage, bool lInConsole = true)
	{
		Debug.LogWarning(lMessage);
	}

	public static void LogError(string lMessage, bool lInConsole = true)
	{
		Debug.LogError(lMessage);
	}
	#endregion

	#region Toggles and functions
	//An id of -1 gives the entry a new id; an existing id is kept. Returns the entry's id.
	public static int AddToggle(int lId, string lLabel, bool lState, Action<bool> lCallback)
	{
		if (lId < 0)
			lId = m_NextId++;
		return lId;
	}

	public static void RemoveToggle(int lId)
	{
	}

	public static int AddFunction(int lId, string lLabel, Action lCallback)
	{
		if (lId < 0)
			lId = m_NextId++;
		return lId;
	}

	public static void RemoveFunction(int lId)
	{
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
