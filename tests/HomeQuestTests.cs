using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J8 Home, J9 choose a quest, J10 start it, J11 recover AP, J15 story scenes and lover, J16 memory replay.
public class HomeQuestTests : GameTest
{
	public HomeQuestTests(ServerFixture fixture) : base(fixture)
	{
	}

	// Quests played and cleared with party 1; the full recovery item is used when AP runs short.
	void Cleared(params int[] questIds)
	{
		foreach (int id in questIds) {
			if (!(bool)Server("/battle/start", "quest_id", id.ToString(), "party_number", "1")["result"]) {
				Server("/user/useRepairItem", "item_id", CSDEF.ITEM_RECOVERAPALL.ToString());
				Server("/battle/start", "quest_id", id.ToString(), "party_number", "1");
			}
			Server("/battle/clear", "quest_id", id.ToString());
		}
	}

	// A player in Home who has cleared the quests given; Home is opened again to read them.
	string HomeWith(params int[] questIds)
	{
		HomePlayer();
		Cleared(questIds);
		return Run("StageSelectManager.Open");
	}

	// Today as CSDEF.YOUBI_* (Monday 1 .. Sunday 7), in JST as the client counts it.
	static int Today()
	{
		DayOfWeek dow = TimeLib.getNowDateTime().DayOfWeek;
		return dow == DayOfWeek.Sunday ? CSDEF.YOUBI_SUNDAY : (int)dow;
	}

	[Fact]
	public void HomeShowsStatusLoginBonusAndRegionsAndOpensTheMenus()
	{
		string shown = HomePlayer();
		Assert.Contains("PlayerInfoManager/playerApText: 20/20", shown);
		Assert.Contains("PlayerInfoManager/playerApTimeText: 0:00", shown);
		Assert.Contains("HomeHelpManager/homeHelpText: 【ログインボーナス】", shown);

		Cleared(10001, 10002, 12001);
		shown = Run("StageSelectManager.Open");
		Assert.Contains("PlayerInfoManager/playerApText: 17/20", shown);
		Assert.Matches("playerApTimeText: (9:5[0-9]|10:00)", shown);
		// Regions 1 and 24 (daily) open with 10001 and 10002 cleared.
		Assert.Equal(new[] { 1, 24 }, Player.AllObjects.SelectMany(o => o.GetComponents<RegionButtonManager>()).Select(r => r.myRegionId).OrderBy(id => id));
		Assert.Contains("[show] QuestListManager", Run("RegionButtonManager.OnClickThisButton"));

		Assert.Contains("[show] GachaManager", Run("QuestListManager.OnClickClose", "StageSelectManager.OnClickGacha"));
		Assert.Contains("[show] MessageBoxManager", Run("StageSelectManager.Open", "StageSelectManager.OnClickMessageBox"));
		Assert.Contains("[show] OptionManager", Run("StageSelectManager.Open", "StageSelectManager.OnClickOption"));
		// Opened again and again, the map keeps one button a region.
		Assert.Equal(new[] { 1, 24 }, Player.AllObjects.SelectMany(o => o.GetComponents<RegionButtonManager>()).Select(r => r.myRegionId).OrderBy(id => id));
	}

	[Fact]
	public void ApOverdueByPartOfAnIntervalCountsDownWhatIsLeftOfIt()
	{
		HomeWith(10001, 10002, 12001);	// AP 17/20
		// The app was closed for one interval and 50 s more: two points, and 550 s to the next.
		Data.user_Player.nearRestApTime = DateTime.UtcNow.AddSeconds(-CSDEF.SEC_RECOVER_AP - 50);
		string shown = Run("wait 10");

		Assert.Equal(19, Data.user_Player.playerAp);
		Assert.Matches("playerApTimeText: 9:(0[5-9]|10)", shown);
	}

	[Fact]
	public void HomePlaysHomesMusic()
	{
		string shown = HomePlayer();
		Assert.Contains("[sound] bgm_home", shown.Substring(shown.LastIndexOf("[scene] Home")));
	}

	[Fact]
	public void BattleButtonStartsTheQuestBeingPreparedAfterTheCameraMove()
	{
		HomeWith(10001, 10002);
		Run("StageSelectManager.OnClickRegionButton 1", "QuestListManager.OnClickQuest 12001", "click ミナト");
		float clicked = Time.time;

		string shown = Run("StageSelectManager.OnClickBattle");

		Assert.Contains("[scene] Battle", shown);
		Assert.True(Time.time - clicked >= 2.1f);
		Assert.Equal(12001, (int)Server("/battle/reserveCheck")["questId"]);
	}

	[Fact]
	public void ChoosingAQuestListsTheRegionsOpenQuestsThenItsSupports()
	{
		HomeWith(10001, 10002);
		string shown = Run("StageSelectManager.OnClickRegionButton 1");
		Assert.Contains("QuestNameText: 新宿の異変", shown);
		Assert.Contains("QuestTypeText: フリー", shown);
		Assert.DoesNotContain("高層街の探索", shown);	// closed until 12001 is cleared

		shown = Run("QuestListManager.OnClickQuest 12001");
		Assert.Contains("SupporPlayerNameText: ミナト", shown);
		Assert.Contains("SupportFriendPointWakuText: 戦友Pt +25", shown);
		Assert.Contains("SupportFriendPointWakuText: 戦友Pt +10", shown);
		Assert.Contains("QuestSupportManager/totalFriendText: 1/10", shown);

		Assert.Contains("[show] QuestManager", Run("click ミナト"));
		Assert.Equal(100000103, Data.user_QuestSelect.supportId);
	}

	// The support rows of the three players the server stand-in lists for everyone, top to bottom.
	static string[] SupportRows()
	{
		Transform list = HeadlessHost.Find<QuestSupportManager>().scrollRect.transform;
		return Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).FindChild("SupporPlayerNameText").GetComponent<Text>().text)
			.Where(n => n == "ミナト" || n == "アオイ" || n == "ケンジ").ToArray();
	}

	[Fact]
	public void SupportListFollowsSortAndFilterAndAPickWaitsForItsRedraw()
	{
		HomeWith(10001, 10002);
		Run("StageSelectManager.OnClickRegionButton 1", "QuestListManager.OnClickQuest 12001");
		Assert.Equal(new[] { "ミナト", "アオイ", "ケンジ" }, SupportRows());

		Run("QuestSupportManager.OnClickChangeSort");
		Assert.Equal(new[] { "ケンジ", "アオイ", "ミナト" }, SupportRows());
		// Fire (element 1) hidden: ミナト's leader is of fire; the friend still counts.
		string shown = Run("QuestSupportManager.OnClickOpenFilter", "QuestSupportManager.OnClickFilter 1", "QuestSupportManager.OnClickCloseFilter");
		Assert.Equal(new[] { "ケンジ", "アオイ" }, SupportRows());
		Assert.Contains("QuestSupportManager/totalFriendText: 1/10", shown);

		// A support picked while the redrawn list still loads opens the quest once it has loaded.
		QuestSupportManager support = HeadlessHost.Find<QuestSupportManager>();
		support.OnClickChangeSort();
		support.OnClickQuestSupport(12001, 100000102);
		Assert.False(HeadlessHost.Find<QuestManager>().gameObject.activeSelf);
		Assert.Contains("[show] QuestManager", Run("wait"));
		Assert.Equal(100000102, Data.user_QuestSelect.supportId);
	}

	[Fact]
	public void QuestRowsShowClearedOnlyOnClearedQuests()
	{
		HomeWith(10001);
		Server("/battle/start", "quest_id", "10002", "party_number", "1");	// played, not cleared
		string[] rows = Run("StageSelectManager.Open", "StageSelectManager.OnClickRegionButton 1").Split("QuestNameText: ");

		Assert.Contains("[show] QuestListManager/questButtonPrefab(Clone)/QuestClearedImage", rows.Single(r => r.StartsWith("はじまりの召喚")));
		Assert.DoesNotContain("[show]", rows.Single(r => r.StartsWith("サモナーの心得")));
	}

	[Fact]
	public void StartingAQuestSpendsApAndLoadsTheBattle()
	{
		HomeWith(10001, 10002);
		Run("StageSelectManager.OnClickRegionButton 1", "QuestListManager.OnClickQuest 12001", "click ミナト");
		Assert.Contains("TeamManager/teamTotalCostText: 16/40", Run("QuestManager.OnClickTeamNChange 1", "QuestManager.OnClickTeamNChange -1"));
		Run(Enumerable.Repeat("QuestManager.OnClickTeamNChange 1", 5).ToArray());
		Assert.Equal(6, Data.currentPartyId);	// the last of the six teams
		Run(Enumerable.Repeat("QuestManager.OnClickTeamNChange -1", 5).ToArray());

		string shown = Run("QuestManager.OnClickQuestStart");

		Assert.Contains("[scene] Battle", shown);
		Assert.Equal(12001, Data.user_Quest.questId);
		Assert.Equal(17, (int)Server("/user/status")["ap"]);
	}

	[Fact]
	public void TeamOverTheRanksCostIsRefused()
	{
		HomeWith(10001, 10002);
		Run("StageSelectManager.OnClickRegionButton 1", "QuestListManager.OnClickQuest 12001", "click ミナト");
		Data.getCurrentUser_Team().cardId[1] = 100501;
		Data.getCurrentUser_Team().cardId[2] = 117102;	// 8 + 16 + 16 + 3 + 5 = 48 over 40

		Assert.Contains("[show] TeamManager/errorObject", Run("QuestManager.OnClickQuestStart"));
		Assert.DoesNotContain("[scene]", Run("wait 10"));
		Assert.Contains("[show] TeamManager/errorObject", Run("TeamManager.OnClickConfirmError", "QuestManager.OnClickClose"));
		Assert.False((bool)Server("/battle/reserveCheck")["result"]);
	}

	[Fact]
	public void ShortApOpensTheRecoveryAndAnItemRaisesAp()
	{
		HomeWith(10001, 10002, 11001, 13001);	// rank 2: AP 11/21
		string shown = Run("StageSelectManager.OnClickRegionButton 2", "QuestListManager.OnClickQuest 13002");
		Assert.Contains("[show] DataManager/recoverAPObject", shown);
		Assert.DoesNotContain("[show] QuestSupportManager", shown);
		Assert.Equal("APが足りません。アイテムを使用してAPを回復しますか？", HeadlessHost.Find<RecoverAPManager>().explainText.text);

		Assert.Contains("AP小回復薬を1個消費して", Run("RecoverAPManager.OnClickOK_UseRecoverAPMiniItem"));
		Assert.Contains("resultText: AP小回復薬を使用しました。\\nAP (11/21) → (21/21)", Run("RecoverAPManager.OnClickConfirmOK"));
		Assert.Equal(21, Data.user_Player.playerAp);
		Assert.Contains("[show] QuestSupportManager", Run("RecoverAPManager.OnClickResultOK", "QuestListManager.OnClickQuest 13002"));
	}

	[Fact]
	public void RecoveryButtonsShowWhatEachItemGivesAndAnEmptyOneIsRefused()
	{
		HomePlayer();
		Assert.Contains("[show] ShopManager/shopApRecoverButton", Run("StageSelectManager.OnClickShop"));
		Assert.Contains("[show] DataManager/recoverAPObject", Run("ShopManager.OnClickStartApRecover"));
		RecoverAPManager recover = HeadlessHost.Find<RecoverAPManager>();
		Assert.Equal(new[] { "転光石を使用 AP+20 (残り15個)", "AP全回復薬を使用 AP+20 (残り1個)", "AP半回復薬を使用 AP+10 (残り0個)", "AP小回復薬を使用 AP+10 (残り3個)" },
			recover.useItemButtonText.Select(t => t.text));
		Assert.Equal(0, Data.GetRecoveredAPByItem(CSDEF.ITEM_COIN));

		Assert.False(recover.useItemButton[2].GetComponent<Button>().enabled);
		Assert.Equal(Color.gray, recover.useItemButton[2].GetComponent<Image>().color);
		// Pressed anyway, the server refuses and the dialog says so.
		Assert.Contains("resultText: AP半回復薬が不足しています", Run("RecoverAPManager.OnClickOK_UseRecoverAPHalfItem", "RecoverAPManager.OnClickConfirmOK"));
		Assert.Contains("resultText: 転光石を使用しました。", Run("RecoverAPManager.OnClickOK_UseStone", "RecoverAPManager.OnClickConfirmOK"));
		Assert.Equal(14, (int)Server("/user/itemList")["items"].AsArray().First(i => (int)i["id"] == CSDEF.ITEM_FREESTONE)["num"]);
	}

	[Fact]
	public void RecoveryDialogShowsTheLabelsSetBeforeItOpened()
	{
		HomePlayer();
		string shown = Run("StageSelectManager.OnClickShop", "ShopManager.OnClickStartApRecover");

		Assert.Contains("[text] DataManager/recoverAPObject/explainText: アイテムを使用してAPを回復しますか？", shown);
		Assert.Contains("[text] DataManager/recoverAPObject/useItemButtonText[3]: AP小回復薬を使用 AP+10 (残り3個)", shown);
	}

	[Fact]
	public void LoveQuestWarnsWhenTheSecondCardIsItsChara()
	{
		HomeWith(10001, 10002, 11001, 13001, 13002);
		Data.getCurrentUser_Team().cardId[1] = 117101;	// chara 171, the love quest's
		string shown = Run("StageSelectManager.OnClickRegionButton 2", "QuestListManager.OnClickQuest 14001", "click ミナト");

		Assert.Contains("QuestManager/questText: 注意！チームリーダーと対象キャラが同一です。", shown);
	}

	[Fact]
	public void QuestPlayabilityFollowsOpenStartAndEndTimeAndTheDay()
	{
		HomeWith(10001, 10002);
		Master_Quest free = Data.getMaster_Quest(12001);
		Assert.True(Data.GetIsQuestPlayable(12001));
		free.SetField("_dt_startTime", "2999-01-01 00:00:00");
		Assert.False(Data.GetIsQuestPlayable(12001));
		Assert.DoesNotContain("西口の見回り", Run("StageSelectManager.OnClickRegionButton 1"));
		free.SetField("_dt_startTime", "2000-01-01 00:00:00");
		free.SetField("_dt_endTime", "2000-01-02 00:00:00");
		Assert.False(Data.GetIsQuestPlayable(12001));
		free.SetField("_dt_endTime", "2999-01-01 00:00:00");
		Assert.True(Data.GetIsQuestPlayable(12001));

		// Daily quests by CSDEF's days: Monday 1 .. Sunday 7, 8 the weekend, 0 any day.
		Master_Quest daily = Data.getMaster_Quest(15001);
		bool weekend = Today() >= CSDEF.YOUBI_SATURDAY;
		foreach (int day in new[] { CSDEF.YOUBI_ANYTIME, Today(), Today() % 7 + 1, CSDEF.YOUBI_WEEKEND }) {
			daily.SetField("_dt_dayOfWeek", day);
			Assert.Equal(day == CSDEF.YOUBI_ANYTIME || day == Today() || (day == CSDEF.YOUBI_WEEKEND && weekend), Data.GetIsQuestPlayable(15001));
		}
		// The Sunday quest is listed on Sunday only.
		Assert.Equal(Today() == CSDEF.YOUBI_SUNDAY, Run("PlayerInfoManager.OnClickOpenYoubi").Contains("QuestNameText: 日曜の特訓"));
	}

	[Fact]
	public void TutorialStepFourListsItsSecondQuest()
	{
		NewPlayer();
		Run("wait 1");
		Server("/battle/clear", "quest_id", "10001");
		Server("/account/tutorialProgress", "progress", "4");
		Relaunch();
		string shown = Boot() + Run("TitleManager.OnClickStage");
		Assert.Contains("homeHelpText: マップ上「新宿区」のボタンから\\n次のクエストへ", shown);

		shown = Run("RegionButtonManager.OnClickThisButton");
		Assert.Contains("QuestNameText: サモナーの心得", shown);
		Assert.False(Data.GetIsQuestPlayable(12001));	// other types wait for the tutorial's end
	}

	[Fact]
	public void StoryBeforeALoveQuestLeadsToBattleAndAfterItToSetLoverThenHome()
	{
		HomeWith(10001, 10002, 11001, 13001, 13002);
		Run("StageSelectManager.OnClickRegionButton 2", "QuestListManager.OnClickQuest 14001", "click ミナト");
		string shown;
		Environment.SetEnvironmentVariable("GAME_HOLD_STORY", "1");
		try {
			shown = Run("QuestManager.OnClickQuestStart");
			Assert.Contains("[scene] Adv", shown);
			Assert.Contains("[adv] scenario love_quest14001 playing", shown);
			Assert.Contains("[show] AdvStarter/skipButton", shown);
			Assert.DoesNotContain("[scene] Battle", shown);
			// The story's command, sent to the game as the scenario player's SendMessage does: the player's card leads.
			AdvStarter adv = HeadlessHost.Find<AdvStarter>();
			typeof(AdvStarter).GetMethod("OnDoCommand", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(adv, new object[] { new Utage.AdvCommandSendMessage("SetParametersFromUnity") });
			Assert.Equal(Data.user_Player.sex, adv.engine.Param.GetParameter("teamLeaderSex"));
			shown = Run("AdvStarter.OnClickSkipButton");
		} finally {
			Environment.SetEnvironmentVariable("GAME_HOLD_STORY", null);
		}
		Assert.Contains("[scene] Battle", shown);

		// The result screen's end (J14) goes to the story after the battle, then to SetLover.
		shown = Run("BattleResultFirstClearBonusManager.OnClickBattleResultEnd");
		Assert.Contains("[adv] scenario love_quest14001_afterBattle skipped", shown);
		Assert.Contains("[scene] SetLover", shown);
		Assert.Contains("[scene] Home", Run("SetLoverManager.OnClickEnd"));
		Assert.False(Data.afterBattleFlag);
	}

	[Fact]
	public void MemoryReplaysAClearedStoryThenReturnsToOption()
	{
		HomeWith(10001, 10002, 11001, 13001);
		string shown = Run("StageSelectManager.OnClickOption", "OptionManager.OnClickOptionMemory", "OptionMemoryManager.OnClickQuestType 3");
		Assert.Contains("QuestNameText: アカオニの修行", shown);

		shown = Run("OptionMemoryManager.OnClickQuest 13001");

		Assert.Contains("[scene] Adv", shown);
		Assert.Contains("[adv] scenario chara_quest13001 skipped", shown);
		Assert.Contains("[scene] Home", shown);
		Assert.Contains("[show] OptionManager", shown.Substring(shown.IndexOf("[scene] Home")));
		Assert.False(Data.get_scenarioMemoryFlag());
	}
}
