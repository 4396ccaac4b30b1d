/*
 * Plays the friend, message, profile, option, web-page and develop-tool screens from Home and
 * checks the logged screen text and the client's and server's state after each step. Search and
 * RunRefused bundle repeated sequences: Search walks to the search tab and submits an id, and
 * RunRefused answers just the first request of a step from a one-off server so refusals can be
 * tested. Relaunch followed by Boot or host.Boot starts the client again to check what outlives a
 * restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

// J28-J31 friends, messages and profile; J32-J37 the options, web pages and develop tools: from Home.
public class FriendOptionTests : GameTest
{
	/// <summary>
	/// The log writes newlines as backslash and n, so the expected message has "\\n" where the
	/// screen breaks the line.
	/// </summary>
	const string NotFound = "ユーザーが見つかりませんでした。\\nプレイヤーIDを再確認して下さい。";

	public FriendOptionTests(ServerFixture fixture) : base(fixture)
	{
	}

	/// <summary>
	/// Opens the friend screen, switches to search, types the id into the field and submits,
	/// returning everything logged on the way.
	/// </summary>
	string Search(string id)
	{
		return Run("StageSelectManager.OnClickFriend", "FriendManager.OnClickFriendSearch",
			"set FriendManager.friendSearchPlayerIdText " + id, "FriendManager.OnClickFriendSearchExecute");
	}

	[Fact]
	public void FriendSearchFindsAPlayerAndSendsARequest()
	{
		HomePlayer();
		// An id written with commas is still found: the server then treats 100000102 as already
		// requested.
		string shown = Search("100,000,102");

		Assert.Contains("FriendManager/FriendSearchResultsText: ユーザーが見つかりました。", shown);
		Assert.Contains("SupporPlayerNameText: ケンジ", shown);
		Assert.Contains("SupportTypeText: 戦友申込", shown);
		string id = Data.user_Player.playerId.ToString();
		// The own id is shown grouped in threes, so a nine-digit id such as 123456789 reads
		// 123,456,789.
		Assert.Equal(id.Substring(0, 3) + "," + id.Substring(3, 3) + "," + id.Substring(6), HeadlessHost.Find<FriendManager>().FriendSearchMyPlayerId.text);

		Assert.Contains("[hide] FriendManager/FriendSearchResults", Run("click 申請"));
		// The server has the request: a second one is refused.
		var again = Server("/friend/sendRequest", "player_id", "100000102");
		// The server refuses a second request to the same player.
		Assert.Equal("すでに戦友申請しています", again["errorMessage"].ToString());
	}

	[Fact]
	public void FriendSearchTabShowsTheOwnPlayerId()
	{
		HomePlayer();
		// "#,0" with the invariant culture gives the same comma grouping the screen uses.
		string id = Data.user_Player.playerId.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture);

		Assert.Contains("[text] FriendManager/FriendSearchMyPlayerId/Text: " + id, Run("StageSelectManager.OnClickFriend", "FriendManager.OnClickFriendSearch"));
	}

	[Theory]
	[InlineData("123")]
	[InlineData("999999999")]
	[InlineData("200000099")]
	[InlineData("self")]
	public void FriendSearchRefusesABadOrUnknownId(string id)
	{
		HomePlayer();
		string shown = Search(id == "self" ? Data.user_Player.playerId.ToString() : id);

		Assert.Contains("FriendManager/FriendSearchResultsText: " + NotFound, shown);
		Assert.Contains("[show] FriendManager/FriendSearchResults", shown);
		Assert.DoesNotContain("戦友申込", shown);
	}

	[Fact]
	public void FriendRequestApprovedAndFriendRemoved()
	{
		HomePlayer();
		string shown = Run("StageSelectManager.OnClickFriend", "FriendManager.OnClickFriendApproval");
		Assert.Contains("SupporPlayerNameText: アオイ", shown);
		Assert.Contains("SupportTypeText: 戦友志願", shown);

		Assert.Contains("FriendManager/confirmApprovalText: アオイを戦友承認しました。", Run("click 承認"));
		Run("FriendManager.OnClickConfirmApprovalObject", "FriendManager.OnClickFriendList");
		// After approval the requester is a friend on the client.
		Assert.True(Data.user_FriendPlayer.ContainsKey(100000101));

		// ミナト's row is the last 解除 button; removal asks first.
		Assert.Contains("[show] FriendManager/friendDeleteConfirmResults", Run("click 解除"));
		Run("FriendManager.OnClickFriendDeleteConfirmOK");
		Assert.False(Data.user_FriendPlayer.ContainsKey(100000103));
		// Removing one friend leaves the one just approved.
		Assert.True(Data.user_FriendPlayer.ContainsKey(100000101));
	}

	[Fact]
	public void FriendRequestRejected()
	{
		HomePlayer();
		Run("StageSelectManager.OnClickFriend", "FriendManager.OnClickFriendApproval");

		Assert.Contains("FriendManager/confirmApprovalText: アオイの戦友申請を却下しました。", Run("click 却下"));
		// Rejecting empties the pending requests and adds no friend.
		Assert.Empty(Data.user_FriendRequest);
		Assert.False(Data.user_FriendPlayer != null && Data.user_FriendPlayer.ContainsKey(100000101));
	}

	// Runs the line with its first request answered ANSWER by another server; the rest go to the stand-in.
	string RunRefused(string answer, string line)
	{
		// Only the first request of the line goes to the one-off server; later requests go to
		// fixture.Server as usual.
		return AnswerOnce(response => Write(response, answer), () => Run(line));
	}

	[Fact]
	public void RefusedApprovalOrRejectIsNotShownAsDone()
	{
		HomePlayer();
		Run("StageSelectManager.OnClickFriend", "FriendManager.OnClickFriendApproval");

		// The requester's friend list is full: its notice stays.
		string shown = RunRefused("{\"result\":false,\"isFull\":true}", "click 承認");
		// An isFull answer shows its own notice instead of the approval text.
		Assert.Contains("FriendManager/confirmApprovalText: 相手の戦友数が上限に達していた為、申請できませんでした。", shown);
		Assert.DoesNotContain("戦友承認しました", shown);

		Run("FriendManager.OnClickConfirmApprovalObject");
		Assert.DoesNotContain("却下しました", RunRefused("{\"result\":false,\"errorMessage\":\"error\"}", "click 却下"));
		// A refused rejection keeps the request pending.
		Assert.True(Data.user_FriendRequest.ContainsKey(100000101));
	}

	[Fact]
	public void MessageWithAPresentIsReadClaimedAndErased()
	{
		HomePlayer();
		// The free-stone count is read first so the present can be checked as an increase of 50.
		int stones = Data.getUser_Item(CSDEF.ITEM_FREESTONE).haveN;
		Assert.Contains("MessageBoxManager/countText: メッセージ数： 3", Run("StageSelectManager.OnClickMessageBox"));

		string shown = Run("click ようこそ！");
		Assert.Contains("ご登録ありがとうございます。", shown);
		Assert.Contains("転光石（無償） x 50個を入手しました！", shown);
		Assert.Equal(stones + 50, Data.getUser_Item(CSDEF.ITEM_FREESTONE).haveN);
		// Closing the read message lowers the count from 3 to 2.
		Assert.Contains("MessageBoxManager/countText: メッセージ数： 2", Run("MessageManager.OnClickOK"));

		Run("click お知らせ");
		// Erasing the notice leaves one message.
		Assert.Contains("MessageBoxManager/countText: メッセージ数： 1", Run("MessageManager.OnClickErase"));
	}

	[Fact]
	public void AllPresentsAreReceivedAtOnce()
	{
		HomePlayer();
		Run("StageSelectManager.OnClickMessageBox");
		string shown = Run("MessageBoxManager.OnClickAllReceiveButton");

		Assert.Contains("以下のアイテムを受け取りました。", shown);
		Assert.Contains("カード:1枚", shown);
		Assert.Contains("転光石:50個", shown);
		Assert.Contains("MessageBoxManager/countText: メッセージ数： 0", shown);
		// The card present is added to the owned cards.
		Assert.True(Data.user_Card.ContainsKey(100601));
		// The notice has no present: it is not claimed, so no failure is listed.
		Assert.DoesNotContain("受け取りができませんでした", shown);
		Assert.Empty(HeadlessHost.Find<MessageBoxManager>().receiveFailedList);
	}

	[Fact]
	public void ACardPresentsRowShowsTheCardsName()
	{
		HomePlayer();
		// A card present's row names the card and its count.
		Assert.Contains("[text] messageButtonPrefab(Clone)/MessageText_R: 炎の術士×1", Run("StageSelectManager.OnClickMessageBox"));
	}

	[Fact]
	public void ProfileIsEdited()
	{
		HomePlayer();
		string shown = Run("StageSelectManager.OnClickOption", "OptionManager.OnClickOptionName");
		Assert.Contains("OptionNameManager/playerNameField: Taro", shown);

		shown = Run("set OptionNameManager.playerSurnameField 山田", "OptionNameManager.OnClickSexChange 2",
			"OptionNameManager.OnClickBodytypeChange 3", "OptionNameManager.OnClickPlayerVoiceIdChange 2", "OptionNameManager.ClickOnSubmit");

		Assert.Contains("以下の通り、設定を変更しました。\\n名前： Taro\\n苗字： 山田", shown);
		Assert.Equal("山田", Data.user_Player.playerSurname);
		Assert.Equal(2, Data.user_Player.sex);
		Assert.Equal(3, Data.user_Player.bodyType);
		Assert.Equal(2, Data.user_Player.voiceType);
		Assert.Contains("[hide] OptionNameManager/resultObject", Run("OptionNameManager.OnClickOKConfirm"));
	}

	[Theory]
	[InlineData("", "プレイヤー名が正しく\\n入力されていません。")]
	[InlineData("TaroTaroTar", "苗字＆名前は５文字以内で\\n入力して下さい。")]
	public void ProfileRefusesAnEmptyOrLongName(string name, string refusal)
	{
		HomePlayer();
		Run("StageSelectManager.OnClickOption", "OptionManager.OnClickOptionName", "OptionNameManager.OnClickSexChange 2");
		string shown = Run("set OptionNameManager.playerNameField " + name, "OptionNameManager.ClickOnSubmit");

		Assert.Contains("OptionNameManager/resultText: " + refusal, shown);
		Assert.Equal("Taro", Data.user_Player.playerName);
		// A refused submit keeps the earlier name and also drops the sex change made before it.
		Assert.Equal(1, Data.user_Player.sex);
	}

	[Fact]
	public void SoundVolumesAreKeptAfterARestart()
	{
		HomePlayer();
		Run("StageSelectManager.OnClickOption", "OptionManager.OnClickOptionConfig");
		// Each slider value takes effect only through its Change call; Close then saves them.
		string shown = Run("set OptionConfigManager.bgmVolumeSlider 0.45", "OptionConfigManager.ChangeBGMVolume",
			"set OptionConfigManager.seVolumeSlider 0.3", "OptionConfigManager.ChangeSEVolume",
			"set OptionConfigManager.voiceVolumeSlider 0.8", "OptionConfigManager.ChangeVoiceVolume", "OptionConfigManager.Close");
		Assert.Contains("OptionConfigManager/bgmVolumeText: 45", shown);

		Relaunch();
		Boot();
		// The three volumes come back the same after the client is started again.
		Assert.Equal(0.45f, BGMManager.Instance.GetBGMVolume());
		Assert.Equal(0.3f, BGMManager.Instance.GetSEVolume());
		Assert.Equal(0.8f, BGMManager.Instance.GetVoiceVolume());
	}

	[Fact]
	public void OwnedItemsAreListedWithTheirNotes()
	{
		HomePlayer();
		string shown = Run("StageSelectManager.OnClickOption", "OptionManager.OnClickOptionItem");

		Assert.Contains("ItemNameText: 転光石（無償） ", shown);
		Assert.Contains("ItemHaveNText: " + Data.getUser_Item(CSDEF.ITEM_FREESTONE).haveN, shown);
		// Coins are listed before the small exp book.
		Assert.True(shown.IndexOf("ItemNameText: コイン") < shown.IndexOf("ItemNameText: 経験の書・小"));
		// Picking the second row shows the note of the free stone.
		Assert.Contains("OptionItemManager/itemNoteText: " + Data.getMaster_Item(CSDEF.ITEM_FREESTONE).note,
			Run("OptionItemManager.OnClickItemList 2"));
	}

	[Fact]
	public void PlayerInfoShowsRankAndGuildRank()
	{
		HomePlayer();
		string shown = Run("StageSelectManager.OnClickOption", "OptionManager.OnClickOptionShowPlayerInfo");

		Assert.Contains("プレイヤー名: Taro", shown);
		Assert.Contains("プレイヤーランク: " + Data.user_Player.playerRank + "\\nプレイヤーランク経験値: " + Data.user_Player.playerRankExp, shown);
		// The guild rank is derived from guild exp through the rank table.
		Assert.Contains("ギルドランク: " + Master_Guild_Rank.findByExp(Data.user_Player.guildExp).rank, shown);
	}

	[Fact]
	public void CacheIsCleared()
	{
		HomePlayer();
		string shown = Run("StageSelectManager.OnClickOption", "OptionManager.OnClickOptionClearCache", "OptionClearCacheManager.OnClickClearCache");

		Assert.Contains("[show] OptionClearCacheManager/resultObject", shown);
		Assert.Contains("Cacheを消去しました。", shown);
	}

	[Fact]
	public void WebPagesOpenInTheWebView()
	{
		HomePlayer();
		Run("PlayerInfoManager.OnClickOpenUrl http://example.com/news");
		// Links open in the web view, which keeps the last address shown.
		Assert.Equal("http://example.com/news", UniWebView.lastShownUrl);
		Run("StageSelectManager.OnClickOption", "OptionManager.OnClickOpenUrl http://example.com/help");
		Assert.Equal("http://example.com/help", UniWebView.lastShownUrl);
		Run("OptionManager.OnClickBackToStage", "StageSelectManager.OnClickShop", "ShopManager.OnClickStartBuyStone", "BuyStoneManager.OnClickOpenUrl http://example.com/law");
		Assert.Equal("http://example.com/law", UniWebView.lastShownUrl);

		Relaunch();
		Boot();
		// From the title screen after a restart the link is logged as a web view too.
		Assert.Contains("[webview] http://example.com/terms", Run("TitleManager.OnClickOpenUrl http://example.com/terms"));
	}

	[Fact]
	public void DevelopToolsQuickStartAndReset()
	{
		HomePlayer();
		Relaunch();
		host.Boot();
		// enableDevelopTest has to be set before the first button, which is when the title screen
		// decides whether to show the develop buttons.
		Run("set DataManager.enableDevelopTest True", "BeforeTitleManager.OnClickButton");
		Assert.True(HeadlessHost.Find<TitleManager>().quickStartButton.activeSelf);

		// Quick start goes straight to Home.
		Assert.Contains("[scene] Home", Run("TitleManager.OnClickQuickStart"));

		Relaunch();
		host.Boot();
		Run("set DataManager.enableDevelopTest True", "BeforeTitleManager.OnClickButton");
		string shown = Run("TitleManager.OnClickResetAssetBundles");
		Assert.Contains("Cacheを消去しました。", shown);
		Assert.Contains("[scene] Title", shown);
		Assert.Contains("[show] BeforeTitleManager/buttonAfterLoad", shown);
		// Resetting the bundles clears the cache, goes back to Title and deletes the saved AuthKey
		// file.
		Assert.False(File.Exists(Path.Combine(dataDir, "Data", "AuthKey")));
	}

	[Fact]
	public void DevelopButtonsAreHiddenWhenOff()
	{
		// Without the develop flag both develop buttons are hidden.
		string shown = Boot();

		Assert.Contains("[hide] TitleManager/quickStartButton", shown);
		Assert.Contains("[hide] TitleManager/resetBundleButton", shown);
	}
}
