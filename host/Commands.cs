// The start: the typed commands, one a line, that play the device's and the renderer's part
// (frames, taps on buttons, touch gestures, the back key, pause and resume, what the screen shows).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public class Commands
{
	/// <summary>Touch moves of a swipe, in pixels (the interpreter needs more than 64).</summary>
	private const float kSwipeLength = 200f;

	private const string kUsage = "commands: frames N, click NAME, swipe left|right|up|down, tap [X Y], back, pause, resume, show, quit\n";

	public bool Quit { get; private set; }

	/// <summary>Runs one command line and returns what it printed.</summary>
	public string Execute(string line)
	{
		string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return "";
		string rest = line.Trim().Substring(words[0].Length).Trim();
		try
		{
			switch (words[0])
			{
				case "frames": EngineHost.Step(int.Parse(words[1])); return "";
				case "click": return Click(rest);
				case "swipe": return Swipe(words[1]);
				case "tap": return Tap(words.Length > 2 ? new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)) : Centre);
				case "back": EngineHost.QueueKeyPress(KeyCode.Escape); EngineHost.Step(2); return "";
				case "pause": EngineHost.SendApplicationFocus(false); EngineHost.SendApplicationPause(true); return "";
				case "resume": EngineHost.SendApplicationPause(false); EngineHost.SendApplicationFocus(true); return "";
				case "show": return Show();
				case "quit": Quit = true; return "";
			}
		}
		catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) { }
		return kUsage;
	}

	private static Vector2 Centre { get { return new Vector2(Screen.width / 2f, Screen.height / 2f); } }

	/// <summary>
	/// What NGUI's camera does on a tap: sends "OnClick" to the button's GameObject. The button is
	/// named NAME, or else is the first active button of the list row (not a panel) that shows the text NAME;
	/// the top screen's are tried first.
	/// </summary>
	private static string Click(string name)
	{
		foreach (UIButton button in TopScreenFirst(UnityEngine.Object.FindObjectsOfType<UIButton>()))
		{
			if (button.name != name || !button.isEnabled) continue;
			button.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			return "";
		}
		foreach (UILabel label in TopScreenFirst(UnityEngine.Object.FindObjectsOfType<UILabel>()))
		{
			Transform row = label.transform.parent;
			if (label.text != name || row == null || row.GetComponent<UIPanel>() != null) continue;
			foreach (UIButton button in row.GetComponentsInChildren<UIButton>())
			{
				if (!button.isEnabled) continue;
				button.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
				return "";
			}
		}
		return "no active button " + name + "\n";
	}

	private static string Swipe(string direction)
	{
		Vector2 delta;
		switch (direction)
		{
			case "left": delta = new Vector2(-kSwipeLength, 0f); break;
			case "right": delta = new Vector2(kSwipeLength, 0f); break;
			case "up": delta = new Vector2(0f, kSwipeLength); break;
			case "down": delta = new Vector2(0f, -kSwipeLength); break;
			default: return kUsage;
		}
		Vector2 p = Centre;
		Touches(Touch(TouchPhase.Began, p, Vector2.zero), Touch(TouchPhase.Moved, p + delta, delta), Touch(TouchPhase.Ended, p + delta, Vector2.zero));
		return "";
	}

	private static string Tap(Vector2 p)
	{
		Touches(Touch(TouchPhase.Began, p, Vector2.zero), Touch(TouchPhase.Ended, p, Vector2.zero));
		return "";
	}

	private static Touch Touch(TouchPhase phase, Vector2 position, Vector2 delta)
	{
		return new Touch { fingerId = 0, phase = phase, position = position, deltaPosition = delta, deltaTime = EngineHost.FrameTime, tapCount = 1 };
	}

	/// <summary>One touch a frame, then the frames they take.</summary>
	private static void Touches(params Touch[] frames)
	{
		List<Touch[]> l = new List<Touch[]>();
		foreach (Touch t in frames) l.Add(new[] { t });
		l.Add(new Touch[0]);
		EngineHost.QueueTouches(l);
		EngineHost.Step(l.Count);
	}

	/// <summary>The widgets of the top screen (a popup over another screen, say) first, then the others, each in scene order.</summary>
	private static List<T> TopScreenFirst<T>(T[] widgets) where T : Component
	{
		List<T> top = new List<T>(), rest = new List<T>();
		foreach (T widget in widgets) (UIScreen.TopScreen != null && widget.transform.IsChildOf(UIScreen.TopScreen.transform) ? top : rest).Add(widget);
		top.AddRange(rest);
		return top;
	}

	/// <summary>The top screen, the text of the active labels and the names of the active buttons, the top screen's first.</summary>
	private static string Show()
	{
		StringBuilder s = new StringBuilder();
		s.Append("screen: ").Append(UIScreen.TopScreen != null ? Scene.ScreenName(UIScreen.TopScreen) : "(none)").Append('\n');
		foreach (UILabel label in TopScreenFirst(UnityEngine.Object.FindObjectsOfType<UILabel>()))
		{
			if (!string.IsNullOrEmpty(label.text)) s.Append("label ").Append(label.name).Append(": ").Append(label.text).Append('\n');
		}
		List<string> buttons = new List<string>();
		foreach (UIButton button in TopScreenFirst(UnityEngine.Object.FindObjectsOfType<UIButton>()))
		{
			if (button.isEnabled) buttons.Add(button.name);
		}
		s.Append("buttons: ").Append(string.Join(", ", buttons)).Append('\n');
		return s.ToString();
	}
}
