using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using SimpleJSON;
using UnityEngine;
using Xunit;

// The client's own handling of the server's answers (HousamoAPI) and of its saved files (LibCrypt).
[Collection("game")]
public class ClientApiTests
{
	readonly List<string> errors = new List<string>();
	readonly List<JSONNode> answers = new List<JSONNode>();

	public ClientApiTests(ServerFixture fixture)
	{
		Player.Reset();
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "client-api-tests-" + Guid.NewGuid().ToString("N")));
	}

	// Sends the request the way DataManager.APICall does, with handlers that record what they get.
	HousamoAPI Send(HousamoAPI api)
	{
		api.setFuncError((www, code, message) => { errors.Add(code + ": " + message); return true; })
			.setFuncSuccess(json => { answers.Add(json); return true; });
		Player.Spawn<MonoBehaviour>("api").StartCoroutine(api.start());
		Player.RunUntilIdle();
		return api;
	}

	[Fact]
	public void ResultFalseReachesTheCallersHandlerWithItsMessage()
	{
		HousamoAPI api = Send(HousamoAPIFactory.PostAccountReconnection("WRONGCODE", "pass"));

		// The transport succeeded: result:false is the caller's to read, not an error.
		Assert.True(api.isDone);
		Assert.Empty(errors);
		Assert.Single(answers);
		Assert.False(answers[0]["result"].AsBool);
		Assert.Equal("引き継ぎコードまたはパスワードが違います", answers[0]["errorMessage"].Value);
	}

	// Sends the request to a server of the test's own that answers once with what answer writes.
	HousamoAPI SendToOwnServer(Action<HttpListenerResponse> answer)
	{
		return GameTest.AnswerOnce(answer, () => Send(HousamoAPIFactory.PostAccountReconnection("CODE", "pass")));
	}

	[Fact]
	public void BodyThatIsNotJsonGivesJsonParseError()
	{
		HousamoAPI api = SendToOwnServer(response => {
			response.ContentType = "text/html";
			GameTest.Write(response, "<html>Service Unavailable</html>");
		});

		Assert.True(api.isDone);
		Assert.Empty(answers);
		Assert.Equal(new[] { "JSON_PARSE_ERROR: JSON parse error" }, errors);
	}

	[Fact]
	public void ClientNewerInAnEarlierPartIsNotTakenAsOld()
	{
		// This client is 1.0.6: 0.9.9 is older, though its later parts are larger.
		HousamoAPI api = SendToOwnServer(response => {
			response.Headers.Add("ClientVersion", "0.9.9");
			GameTest.Write(response, "{\"result\":true}");
		});

		Assert.True(api.isDone);
		Assert.Single(answers);
	}

	[Fact]
	public void EncryptThenDecryptGivesTheTextBack()
	{
		string text = "{\"cardId\":\"100101\",\"name\":\"主人公\",\"note\":\"" + new string('x', 300) + "\"}";

		Assert.NotEqual(text, LibCrypt.Encrypt(text));
		Assert.Equal(text, LibCrypt.Decrypt(LibCrypt.Encrypt(text)));
	}

	[Fact]
	public void SavedTextReadsBackWhenAStartDecryptsFirst()
	{
		string text = "{\"cardId\":\"100101\",\"name\":\"主人公\"}";
		FieldInfo aes = typeof(LibCrypt).GetField("aes", BindingFlags.NonPublic | BindingFlags.Static);
		// One start saves (its first call is Encrypt); the next start reads it before any Encrypt.
		aes.SetValue(null, null);
		string saved = LibCrypt.Encrypt(text);
		aes.SetValue(null, null);

		Assert.Equal(text, LibCrypt.Decrypt(saved));
	}
}
