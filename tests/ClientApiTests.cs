using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Xunit;

// The client's own handling of the server's answers (HousamoAPI) and of its saved files (LibCrypt).
[Collection("game")]
public class ClientApiTests
{
	public ClientApiTests(ServerFixture fixture)
	{
		Player.Reset();
	}

	[Fact]
	public void EncryptThenDecryptGivesTheTextBack()
	{
		string text = "{\"cardId\":\"100101\",\"name\":\"主人公\",\"note\":\"" + new string('x', 300) + "\"}";

		Assert.NotEqual(text, LibCrypt.Encrypt(text));
		Assert.Equal(text, LibCrypt.Decrypt(LibCrypt.Encrypt(text)));
	}
}
