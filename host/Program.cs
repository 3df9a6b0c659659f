// The start: `dotnet run --project host`. Starts the server stand-in, builds the scene, then runs the
// typed commands of standard input, one a line (see Commands.cs).
using System;
using UnityEngine;

public static class Program
{
	public static int Main()
	{
		GameServer.FuzzNetServer server = Server.Start(withContent: true);
		Scene.Build();
		Commands commands = new Commands();
		string line;
		while (!commands.Quit && !EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
		{
			Console.Write(commands.Execute(line));
		}
		server.Stop();
		return 0;
	}
}
