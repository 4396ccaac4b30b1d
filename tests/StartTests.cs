/*
 * These tests drive the start-up flows through the inherited host, which returns the text of
 * everything shown, with "[show]" and "[scene]" marking panels and scene changes. Run plays a list
 * of steps in order, and a "set" step fills a field before the click that reads it. Boot,
 * NewPlayer and HomePlayer bring the game to the title, to a newly registered player or to a
 * logged-in one.
 */
using System.IO;
using Xunit;

// J1 first download, J2 log in, J4 new player: from the Title scene the host boots.
public class StartTests : GameTest
{
	public StartTests(ServerFixture fixture) : base(fixture)
	{
	}

	[Fact]
	public void FirstDownloadSavesTheMasterFilesAndShowsTheStartButton()
	{
		string shown = host.Boot();

		Assert.Contains("100%完了", shown);
		Assert.Contains("[show] BeforeTitleManager/buttonAfterLoad", shown);
		// The first download leaves MasterDataVersions under the data directory and makes the
		// player card's master record readable by id.
		Assert.True(File.Exists(Path.Combine(dataDir, "Data", "MasterDataVersions")));
		Assert.False(new Master_Card(CSDEF.PLAYER_CARD1_ID.ToString()).isEmpty);
		Assert.Contains("[show] TitleManager", host.Run("BeforeTitleManager.OnClickButton"));
	}

	[Fact]
	public void LogInWithNoAccountOffersANewPlayer()
	{
		Boot();

		Assert.Contains("[show] TitleManager/buttonAfterLoad", host.Run("TitleManager.OnClickStage"));
		Assert.False(Data.hasAccount);
	}

	[Fact]
	public void NewPlayerRegistersAndStartsTheTutorial()
	{
		string shown = NewPlayer("Taro");

		Assert.Contains("PlayerConfirmationManager/playerNameText: Taro", shown);
		Assert.Contains("[scene] Adv", shown);
		Assert.NotEmpty(HousamoAPI.GetAuthKey());
		Assert.Equal("Taro", Data.user_Player.playerName);
	}

	[Fact]
	public void NewPlayerWhoTapsNoSexRegistersAsOther()
	{
		Boot();
		// No sex is chosen on the way, so the confirmation shows 他 and registration stores sex 0.
		string shown = Run("TitleManager.OnClickStage", "TitleManager.OnClickButton", "PlayerSelectManager.OnClickStart",
			"VoiceSelectManager.OnClickStart", "set NameEnterManager.playerNicknameField Taro", "NameEnterManager.OnClickStart");
		Assert.Contains("PlayerConfirmationManager/playerSexText: 他", shown);

		Assert.Contains("[scene] Battle", Run("PlayerConfirmationManager.OnClickStart"));
		Assert.Equal(0, Data.user_Player.sex);
	}

	[Fact]
	public void EmptyNameIsRefused()
	{
		Boot();
		// The name field is never set, so the start click shows the error and the flow stops
		// before confirmation.
		string shown = Run("TitleManager.OnClickStage", "TitleManager.OnClickButton", "PlayerSelectManager.OnClickStart",
			"VoiceSelectManager.OnClickStart", "NameEnterManager.OnClickStart");

		Assert.Contains("[show] NameEnterManager/NameEnterErrorObject", shown);
		Assert.DoesNotContain("[show] PlayerConfirmationManager", shown);
	}

	[Fact]
	public void LogInRoutesByTutorialProgress()
	{
		string shown = HomePlayer();
		Assert.Contains("[scene] Home", shown);
		Assert.True(Data.hasAccount);
		Assert.Equal("Taro", Data.user_Player.playerName);
	}
}
