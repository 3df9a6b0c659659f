// The start: the server stand-in on 127.0.0.1, at the port of the setting GAME_SERVER_PORT, with the
// content a live server holds: the store catalogue and a word of the day.
using System.IO;
using UnityEngine;

public static class Server
{
	public static GameServer.FuzzNetServer Start()
	{
		GameServer.FuzzNetServer server = new GameServer.FuzzNetServer(int.Parse(BuildConfig.GetData("GAME_SERVER_PORT")));
		server.LoadStoreCatalogue(Path.Combine(EngineHost.ResourcesRoot, "Cache"));
		server.SetDailyWord("Troll");
		server.Start();
		return server;
	}
}
