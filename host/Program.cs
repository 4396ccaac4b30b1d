// The start: boots the game's first scene and reads one command a line, as a user taps.
using System;

public static class Program
{
	public static int Main(string[] args)
	{
		// With no server set, the game-server stand-in runs in this process and the client is pointed at it.
		if (Environment.GetEnvironmentVariable("GAME_SERVER_URL") == null) {
			var server = new GameServer();
			server.Start(GameServer.FreePort());
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + server.Port);
		}
		var host = new HeadlessHost();
		Console.Write(host.Boot());
		string line;
		while ((line = Console.ReadLine()) != null) {
			if (line.Trim() == "quit")
				break;
			Console.WriteLine("> " + line);
			Console.Write(host.Run(line));
		}
		return 0;
	}
}
