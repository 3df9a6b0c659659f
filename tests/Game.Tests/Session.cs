using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A game started as on a new device: a fresh data folder, the server stand-in on a free port, the
/// engine and the game's static state as a new process has them, and the host's scene. Collects the
/// exceptions logged.
/// </summary>
public sealed class Session : IDisposable
{
	public readonly Commands Commands = new Commands();
	public readonly List<string> Exceptions = new List<string>();
	private readonly string m_DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	private readonly GameServer.FuzzNetServer m_Server;

	/// <summary>The server stand-in: its helpers store what a live server would hold; Stop/Start take it off line and back.</summary>
	public GameServer.FuzzNetServer ServerStandIn { get { return m_Server; } }

	public Session()
	{
		EngineHost.Reset();
		ResetStatics();
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", m_DataDir);
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		Environment.SetEnvironmentVariable("GAME_SERVER_PORT", ((IPEndPoint)free.LocalEndpoint).Port.ToString());
		free.Stop();
		m_Server = Server.Start();
		Application.logMessageReceived += OnLog;
		Scene.Build();
	}

	/// <summary>Quits the game and starts it again, on the same device (data folder) and server.</summary>
	public void Restart()
	{
		Application.logMessageReceived -= OnLog;
		EngineHost.Reset();
		ResetStatics();
		Application.logMessageReceived += OnLog;
		Scene.Build();
	}

	/// <summary>Runs the commands and returns what they printed.</summary>
	public string Run(params string[] commands)
	{
		StringBuilder s = new StringBuilder();
		foreach (string c in commands) s.Append(Commands.Execute(c));
		return s.ToString();
	}

	/// <summary>
	/// Runs frames until the screen shows, for up to 10000 frames (the track is seeded from the clock's
	/// second; over the 60 seeds an untouched run lasted up to 4310), then the frame on which the screen
	/// shows its buttons; returns what it shows.
	/// </summary>
	public string Until(string screen)
	{
		for (int i = 0; i < 1000; i++)
		{
			if (Run("frames 10", "show").StartsWith("screen: " + screen + "\n")) return Run("frames 1", "show");
		}
		return Run("show");
	}

	public void NoExceptions()
	{
		Assert.True(Exceptions.Count == 0, string.Join("\n", Exceptions));
	}

	/// <summary>A whole-number user setting.</summary>
	public static int Setting(string key)
	{
		int value;
		User.Instance.GetSetting(key, out value);
		return value;
	}

	/// <summary>Runs frames until the server has answered every request (frames do not wait for the network).</summary>
	public void Settle()
	{
		for (int idle = 0, i = 0; idle < 10 && i < 3000; i++)
		{
			Commands.Execute("frames 1");
			if (EvneDor.FuzzNetWWWSpool.Count == 0) idle++;
			else { idle = 0; System.Threading.Thread.Sleep(1); }
		}
	}

	private void OnLog(string condition, string stackTrace, LogType type)
	{
		if (type == LogType.Exception) Exceptions.Add(condition + "\n" + stackTrace);
	}

	public void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		EngineHost.Reset();
		// What the teardown saved goes to this folder now, not to the next session's after it is gone.
		PlayerPrefs.Save();
		m_Server.Stop();
		Directory.Delete(m_DataDir, true);
	}

	/// <summary>The game's static fields (its generic classes' too) with the values a new process gives them.</summary>
	private static Dictionary<FieldInfo, object> s_Fresh;

	/// <summary>
	/// Puts the game's static state back as a new process has it: each static field gets its first
	/// value again, and a collection it first held is emptied.
	/// </summary>
	private static void ResetStatics()
	{
		if (s_Fresh == null)
		{
			s_Fresh = new Dictionary<FieldInfo, object>();
			foreach (Type t in typeof(UI).Assembly.GetTypes())
			{
				for (Type b = t; b != null && !b.ContainsGenericParameters && b.Assembly == t.Assembly; b = b.BaseType)
				{
					RuntimeHelpers.RunClassConstructor(b.TypeHandle);
					foreach (FieldInfo f in b.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!f.IsLiteral) s_Fresh[f] = f.GetValue(null);
					}
				}
			}
		}
		foreach (KeyValuePair<FieldInfo, object> p in s_Fresh)
		{
			MethodInfo clear = p.Value is System.Collections.IEnumerable && !(p.Value is Array) ? p.Value.GetType().GetMethod("Clear", Type.EmptyTypes) : null;
			if (clear != null) clear.Invoke(p.Value, null);
			if (!p.Key.IsInitOnly) p.Key.SetValue(null, p.Value);
		}
	}
}
