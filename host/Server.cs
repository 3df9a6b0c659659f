// The start: the server stand-in on 127.0.0.1, at the port of the setting GAME_SERVER_PORT, with the
// content a live server holds: the store catalogue and the client version it reports as required (setting
// GAME_REQUIRED_CLIENT_VERSION; none by default). It has no word of the day: the game takes the next of
// its fallback words.
// The start command's server holds also the players, event challenges and sales of
// stubs/GameServer/ServerContent.json; tests store what each needs.
using System;
using System.IO;
using UnityEngine;

public static class Server
{
	/// <summary>The content of a live server that the start command's server holds.</summary>
	public static readonly string ContentPath = Path.Combine(AppContext.BaseDirectory, "ServerContent.json");

	public static GameServer.FuzzNetServer Start(bool withContent = false)
	{
		GameServer.FuzzNetServer server = new GameServer.FuzzNetServer(int.Parse(BuildConfig.GetData("GAME_SERVER_PORT")));
		server.LoadStoreCatalogue(Path.Combine(EngineHost.ResourcesRoot, "Cache"));
		if (withContent)
		{
			server.LoadContent(ContentPath);
		}
		server.RequiredClientVersion = Environment.GetEnvironmentVariable("GAME_REQUIRED_CLIENT_VERSION");
		server.Start();
		return server;
	}
}
