using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The engine stand-in and the game keep static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The server stand-in, started once in this process on a free loopback port; the client is pointed at it.
public class ServerFixture : IDisposable
{
	public GameServer Server = new GameServer();

	public ServerFixture()
	{
		Server.Start(GameServer.FreePort());
		Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + Server.Port);
	}

	public void Dispose()
	{
		Server.Stop();
	}
}

[CollectionDefinition("game")]
public class GameCollection : ICollectionFixture<ServerFixture>
{
}

// A job test: a fresh install (empty user data folder, statics as at launch) booted the way the host boots it.
[Collection("game")]
public abstract class GameTest
{
	protected readonly ServerFixture fixture;
	protected readonly HeadlessHost host = new HeadlessHost();
	protected readonly string dataDir;

	protected GameTest(ServerFixture fixture)
	{
		this.fixture = fixture;
		// Draws and rolls come out the same whatever ran before.
		fixture.Server.Rng = new System.Random(1);
		dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
		Relaunch();
	}

	// What a new process starts with: the caches the game keeps in statics are emptied.
	protected static void Relaunch()
	{
		SetStatic(typeof(HousamoAPI), "_cache_authKey", null);
		SetStatic(typeof(HousamoAPI), "_cache_isSetAuthKey", false);
		SetStatic(typeof(HousamoAPI), "_cache_masterdata_version", null);
		SetStatic(typeof(HousamoAPI), "_dbVerCache", null);
		SetStatic(typeof(ConfigModule), "loadMod", new AutoLoadModule("/Data/Config"));
		SetStatic(typeof(PaidAmountModule), "loadMod", new AutoLoadModule("/Data/PaidAmount"));
		SetStatic(typeof(PaidAmountModule), "_age", 0);
		SetStatic(typeof(Master_AssetVersion_Manager), "instance", null);
		SetStatic(typeof(Piece), "_noDraggable", null);
		SetStatic(typeof(Piece), "_noAttackable", null);
		Prime31.GoogleIAB.resetForTest();
	}

	static void SetStatic(Type t, string name, object value)
	{
		t.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
	}

	protected static DataManager Data { get { return DataManager.Instance; } }

	// J1: the first download, then the title.
	protected string Boot()
	{
		string shown = host.Boot();
		return shown + host.Run("BeforeTitleManager.OnClickButton");
	}

	// J4: a new player through the character making screens; ends in the tutorial.
	protected string NewPlayer(string name = "Taro")
	{
		string shown = Boot() + host.Run("TitleManager.OnClickStage");
		foreach (string line in new[] {
			"TitleManager.OnClickButton",
			"PlayerSelectManager.OnClickPlayerBodytypeChange 1",
			"PlayerSelectManager.OnClickStart",
			"VoiceSelectManager.OnClickPlayerVoiceIdChange 1",
			"VoiceSelectManager.OnClickStart",
			"set NameEnterManager.playerNicknameField " + name,
			"NameEnterManager.sexChange 1",
			"NameEnterManager.OnClickStart",
			"PlayerConfirmationManager.OnClickStart" })
			shown += host.Run(line);
		return shown;
	}

	// A registered player whose tutorial is done, logged in again from the title: ends in Home.
	protected string HomePlayer(string name = "Taro")
	{
		NewPlayer(name);
		host.Run("wait 1");
		Server("/account/tutorialProgress", "progress", "8");
		Relaunch();
		string shown = Boot() + host.Run("TitleManager.OnClickStage");
		// The tutorial's battle is still reserved: it is given up (J3).
		return shown.Contains("[show] TitleManager/continueBattleObject") ? shown + host.Run("TitleManager.OnClickCancelContinueBattle") : shown;
	}

	// The player's own request to the server stand-in, as another session of the account would make it;
	// args are name, value pairs.
	protected JsonNode Server(string path, params string[] args)
	{
		return ServerAs(HousamoAPI.GetAuthKey(), path, args);
	}

	protected JsonNode ServerAs(string authKey, string path, params string[] args)
	{
		var form = new Dictionary<string, string> { { "auth_key", authKey } };
		for (int i = 0; i + 1 < args.Length; i += 2)
			form[args[i]] = args[i + 1];
		return fixture.Server.Call(path, form);
	}

	// Runs during with the client pointed at a server of the test's own that answers the first request with what
	// answer writes, as a real server refusing it would; the requests after it go to the stand-in.
	public static T AnswerOnce<T>(Action<HttpListenerResponse> answer, Func<T> during)
	{
		string server = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		HttpListener listener = new HttpListener();
		string url = "http://127.0.0.1:" + GameServer.FreePort() + "/";
		listener.Prefixes.Add(url);
		listener.Start();
		Task.Run(() => {
			HttpListenerContext ctx = listener.GetContext();
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", server);
			answer(ctx.Response);
			ctx.Response.Close();
		});
		try
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", url.TrimEnd('/'));
			return during();
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", server);
			listener.Close();
		}
	}

	public static void Write(HttpListenerResponse response, string text)
	{
		byte[] body = System.Text.Encoding.UTF8.GetBytes(text);
		response.OutputStream.Write(body, 0, body.Length);
	}

	protected string Run(params string[] lines)
	{
		string shown = "";
		foreach (string line in lines)
			shown += host.Run(line);
		return shown;
	}
}
