/*
 * Tests the title screen's account flows against the test server: resuming or cancelling a
 * reserved battle, moving an account to this device with a code and password, issuing that code
 * from the options, and the tutorial's progress steps. Each test builds its player with GameTest
 * helpers, drives the client by named commands through Run, and checks both the client's Data and
 * the server's answers. TutorialPlayer chains the helpers: it wins the first battle with Win, sets
 * progress and the team on the server, then logs in again through Relogin. One test moves the
 * server's Clock a day ahead and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J3 resume or abandon a battle, J5 transfer an account, J6 issue a transfer code, J17 the tutorial's progress.
public class AccountTests : GameTest
{
	public AccountTests(ServerFixture fixture) : base(fixture)
	{
	}

	// The app started again on this device and the title tapped.
	string Relogin()
	{
		Relaunch();
		// Boot's output comes first, so callers can check what the title showed, such as the
		// continue-battle object, as well as where the tap led.
		return Boot() + host.Run("TitleManager.OnClickStage");
	}

	// Wins a battle: before each move the enemies left are brought down to 1 HP, so the move's attacks end the wave.
	string Win(params string[] moves)
	{
		string shown = "";
		foreach (string move in moves) {
			// setHp takes a change, not a value: an enemy at 300 gets setHp(-299) and is left at
			// 1; null or inactive enemies are skipped.
			foreach (GameObject o in HeadlessHost.Find<BattleManager>().enemyPieceList)
				if (o != null && o.activeSelf)
					o.GetComponent<Piece>().setHp(1 - o.GetComponent<Piece>().getHp());
			// The output of every move is joined so the caller can check anything shown during the
			// whole battle.
			shown += Run(move);
		}
		return shown;
	}

	// A new player who has won the first tutorial battle (its moves on the marked cells), then is taken
	// to the given step on the server and logged in again.
	string TutorialPlayer(int progress)
	{
		NewPlayer();
		Win("drag 0 2 1", "drag 0 1 1", "drag 0 0 1", "drag 0 1 1", "drag 0 0 1");
		// The five moves win the first tutorial battle, which takes the client to progress 2.
		Assert.Equal(2, Data.tutorialProgress);
		// Past step 2, also step 2's team: the first quest's card in the second place.
		if (progress > 2) {
			Server("/account/tutorialProgress", "progress", progress.ToString());
			// Six comma-separated slots, 0 for empty, matching the server's six-slot Party.
			Server("/party/setParty", "party_id", "1", "cards", "100101,117101,0,999999999,0,0");
		}
		return Relogin();
	}

	[Fact]
	public void ContinueResumesTheReservedBattle()
	{
		NewPlayer();
		host.Run("wait 1");
		// Clearing the first quest lets the second be started; the started battle stays reserved
		// on the server, which is what makes the title offer to continue it.
		Server("/battle/clear", "quest_id", "10001");
		Server("/battle/start", "quest_id", "10002", "party_number", "1", "friend_id", "100000103");

		Assert.Contains("[show] TitleManager/continueBattleObject", Relogin());
		string shown = Run("TitleManager.OnClickContinueBattle");

		Assert.Contains("[scene] Battle", shown);
		Assert.Equal(10002, Data.user_QuestSelect.questId);
		Assert.Equal(1, Data.user_QuestSelect.teamId);
		Assert.Equal(100000103, Data.user_QuestSelect.supportId);
		// The reservation is still held after resuming, so continuing does not give the battle up.
		Assert.Equal(10002, Server("/battle/reserveCheck")["questId"].GetValue<int>());
	}

	[Fact]
	public void CancelGivesTheBattleUpAndGoesHome()
	{
		NewPlayer();
		host.Run("wait 1");
		// Progress 8 is past the tutorial while the battle NewPlayer started is still reserved, so
		// the title offers to continue it.
		Server("/account/tutorialProgress", "progress", "8");

		Assert.Contains("[show] TitleManager/continueBattleObject", Relogin());
		string shown = Run("TitleManager.OnClickCancelContinueBattle");

		Assert.Contains("[scene] Home", shown);
		Assert.False(Server("/battle/reserveCheck")["result"].GetValue<bool>());
	}

	// A player on another device with a transfer code issued; answers the code.
	string OtherDevicePlayer(string name, string password)
	{
		// Registering straight through fixture.Server.Call keeps the key off this device; later
		// calls for that player go through ServerAs with it.
		string key = fixture.Server.Call("/account/register", new Dictionary<string, string> {
			{ "player_name", name }, { "body_type", "2" }, { "gender", "1" } })["authKey"].GetValue<string>();
		ServerAs(key, "/account/tutorialProgress", "progress", "8");
		return ServerAs(key, "/account/setPassword", "password", password)["inheritingCode"].GetValue<string>();
	}

	[Fact]
	public void TransferMovesTheAccountOntoThisDevice()
	{
		string code = OtherDevicePlayer("Jiro", "pass1234");
		// Boot without a saved key, as a device that never played.
		Boot();
		string shown = Run("TitleManager.OnClickButtonToTransferAccount",
			"set TransferAccountManager.inputInheritingCode " + code,
			"set TransferAccountManager.inputPassword pass1234",
			"TransferAccountManager.OnClickStart");

		Assert.Contains("[show] TransferAccountManager/messageObject_success", shown);
		shown = Run("TransferAccountManager.OnClickTransferEnd", "TitleManager.OnClickStage");
		Assert.Contains("[scene] Home", shown);
		Assert.Equal("Jiro", Data.user_Player.playerName);
		Assert.True(Server("/user/status")["result"].GetValue<bool>());
	}

	[Fact]
	public void TransferWithAWrongPasswordShowsTheServersMessage()
	{
		string code = OtherDevicePlayer("Jiro", "pass1234");
		Boot();
		string shown = Run("TitleManager.OnClickButtonToTransferAccount",
			"set TransferAccountManager.inputInheritingCode " + code,
			"set TransferAccountManager.inputPassword wrong",
			"TransferAccountManager.OnClickStart");

		Assert.Contains("[show] TransferAccountManager/messageObject_failed", shown);
		// The client shows its generic communication error first, then the server's own message.
		Assert.Contains("prefabMessage(Clone): 通信エラーが発生しました。", shown);
		Assert.Contains("prefabMessage(Clone): 引き継ぎコードまたはパスワードが違います", shown);
		// A refused transfer leaves no auth key saved on this device.
		Assert.Null(HousamoAPI.GetAuthKey());
	}

	[Fact]
	public void TransferCodeIsIssuedForAPassword()
	{
		HomePlayer();
		string shown = Run("StageSelectManager.OnClickOption", "OptionManager.OnClickOptionIdPass",
			"set OptionIdPassManager.playerPasswdField1 pass1234",
			"set OptionIdPassManager.playerPasswdField2 pass1234",
			"OptionIdPassManager.OnClickSubmitPlayerPasswd");

		// The code is read back from the server to build the expected text; the \\n are newlines
		// as the host prints them.
		string code = Server("/account/getInheritingCode")["inheritingCode"].GetValue<string>();
		Assert.Contains("OptionIdPassManager/resultText: 引き継ぎナンバーを発行しました。\\n以下の番号をメモして保管して下さい。\\n\\n『" + code + "』", shown);
	}

	[Fact]
	public void TransferPasswordEmptyOrUnmatchedIsRefused()
	{
		HomePlayer();
		Run("StageSelectManager.OnClickOption", "OptionManager.OnClickOptionIdPass");

		// Empty first field, then empty second field, then a mismatch; each result is closed
		// before the next field is set.
		Assert.Contains("resultText: パスワードが\\n正しく入力されていません。", Run("OptionIdPassManager.OnClickSubmitPlayerPasswd"));
		Run("OptionIdPassManager.OnClickCloseResult", "set OptionIdPassManager.playerPasswdField1 pass1234");
		Assert.Contains("resultText: 再入力パスワードが\\n正しく入力されていません。", Run("OptionIdPassManager.OnClickSubmitPlayerPasswd"));
		Run("OptionIdPassManager.OnClickCloseResult", "set OptionIdPassManager.playerPasswdField2 pass12345");
		Assert.Contains("resultText: パスワードと再入力が\\n一致していません。", Run("OptionIdPassManager.OnClickSubmitPlayerPasswd"));
		// After only refused attempts the server has no code for the player.
		Assert.False(Server("/account/getInheritingCode")["result"].GetValue<bool>());
	}

	[Fact]
	public void LogInBelowProgressTwoStartsTheFirstQuest()
	{
		string key = fixture.Server.Call("/account/register", new Dictionary<string, string> {
			{ "player_name", "Saburo" }, { "body_type", "1" }, { "gender", "1" } })["authKey"].GetValue<string>();
		Boot();
		// The key is saved after Boot, so the title tap logs in as an account still at progress 1.
		HousamoAPI.SaveAuthKey(key);

		Assert.Contains("[scene] Adv", Run("TitleManager.OnClickStage"));
		Assert.Equal(1, Data.tutorialProgress);
		Assert.Equal(1, Server("/account/login")["tutorialProgress"].GetValue<int>());
		Assert.Equal(10001, Server("/battle/reserveCheck")["questId"].GetValue<int>());

		// At progress 1 with no battle left, the first quest is started again.
		Server("/battle/giveup", "quest_id", "10001");
		Assert.Contains("[scene] Adv", Relogin());
		Assert.Equal(10001, Server("/battle/reserveCheck")["questId"].GetValue<int>());
	}

	[Fact]
	public void TutorialStepsTwoToFourPostFromTheTeamAndPowerUpScreens()
	{
		string shown = TutorialPlayer(2);
		Assert.Contains("[scene] Home", shown);
		Assert.Contains("homeHelpText: アカオニのプロフィール\\nカードを手に入れました。", shown);

		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickTeam", "TeamManager.OnClickMember 1",
			"CardSelectManager.OnClickCard 117101", "TeamManager.OnClickBack");
		Assert.Equal(3, Data.tutorialProgress);
		Assert.Equal(3, Server("/account/login")["tutorialProgress"].GetValue<int>());

		shown = Run("TeamTopManager.OnClickCardLvUp", "CardSelectManager.OnClickCard 117101", "CardPowerUpManager.OnClickItemIcon",
			"CardPowerUpItemSelectManager.OnClickSelectItem 11", "CardPowerUpManager.OnClickUseItems");
		Assert.Contains("[show] CardPowerUpCutinManager", shown);
		Assert.Equal(4, Data.tutorialProgress);
		Assert.Equal(4, Server("/account/login")["tutorialProgress"].GetValue<int>());
	}

	[Fact]
	public void TutorialStepsFiveToEightPostFromGachaTeamAndTheLastHelp()
	{
		TutorialPlayer(4);
		Run("StageSelectManager.OnClickRegionButton 1", "click サモナーの心得", "click ケンジ", "QuestManager.OnClickQuestStart");
		// Winning the second quest with ケンジ's support posts step 5.
		Win("drag 0 1 1", "drag 0 2 1", "drag 0 1 1", "drag 0 2 1");
		Assert.Equal(5, Data.tutorialProgress);
		string shown = Relogin();
		Assert.Contains("homeHelpText: 「転光石」を手に入れました。", shown);

		Run("StageSelectManager.OnClickGacha", "GachaManager.OnClickGacha1Select");
		// The confirm button's listener is invoked directly, then Settle runs frames until they
		// settle.
		HeadlessHost.Find<GachaManager>().gachaConfirmButton.GetComponent<Button>().onClick.Invoke();
		host.Settle();
		Assert.Equal(6, Data.tutorialProgress);
		// The drawn card is placed in the team next, which posts step 7.
		int drawn = Data.gachaResultId[0];

		shown = Run("GachaManager.OnClickBack", "StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickTeam",
			"TeamManager.OnClickMember 2", "CardSelectManager.OnClickCard " + drawn, "TeamManager.OnClickBack");
		Assert.Equal(7, Data.tutorialProgress);
		shown = Run("TeamTopManager.OnClickBack");
		Assert.Contains("homeHelpText: 全てのチュートリアルを\\n完了しました！", shown);

		// The login after the last step is seen by its login bonus: it is the next day.
		DateTime tomorrow = DateTime.UtcNow.AddDays(1);
		// The login made on closing the last help must fall on a new day for its bonus to count;
		// the finally block brings real time back for later tests.
		fixture.Server.Clock = () => tomorrow;
		try {
			shown = Run("HomeHelpManager.OnClickHomeHelpEnd");
		} finally {
			fixture.Server.Clock = () => DateTime.UtcNow;
		}
		Assert.Contains("[hide] HomeHelpManager/homeHelpObjects", shown);
		Assert.Equal(8, Data.tutorialProgress);
		Assert.Equal(8, Server("/account/login")["tutorialProgress"].GetValue<int>());
		// The bonus on the next day takes the total login days from 1 to 2.
		Assert.Equal(2, Data.user_LoginBonus.totalDays);
	}
}
