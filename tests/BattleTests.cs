using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

// J12 fight, J13 continue or give up, J14 results; and the battle rules they rest on.
public class BattleTests : GameTest
{
	public BattleTests(ServerFixture fixture) : base(fixture)
	{
	}

	static BattleManager Battle { get { return HeadlessHost.Find<BattleManager>(); } }

	static Piece Team(int i)
	{
		return Battle.teamPieceList[i].GetComponent<Piece>();
	}

	static Piece Enemy(int i)
	{
		return Battle.enemyPieceList[i].GetComponent<Piece>();
	}

	// Runs a piece's or the battle's coroutine as the battle would start it, until the frames settle.
	string Play(MonoBehaviour owner, IEnumerator routine)
	{
		owner.StartCoroutine(routine);
		return host.Settle();
	}

	// A Home player in the first quest's battle, started from the quest list.
	string StartFirstQuest()
	{
		return HomePlayer() + Run("StageSelectManager.OnClickRegionButton 1", "click はじまりの召喚", "QuestManager.OnClickQuestStart");
	}

	// A Home player who cleared the first quest, in the second quest's battle with ケンジ's support.
	void StartSecondQuest()
	{
		HomePlayer();
		Server("/battle/start", "quest_id", "10001", "party_number", "1");
		Server("/battle/clear", "quest_id", "10001");
		Relaunch();
		Boot();
		Run("TitleManager.OnClickStage", "StageSelectManager.OnClickRegionButton 1", "click サモナーの心得", "click ケンジ", "QuestManager.OnClickQuestStart");
	}

	// Every team piece falls; the next move's turn ends in a loss. Quest 10001 wants its first move to (2,1).
	string WipeOut()
	{
		foreach (GameObject o in Battle.teamPieceList)
			o.GetComponent<Piece>().setHp(-o.GetComponent<Piece>().getHp());
		return Run("drag 0 2 1");
	}

	// Moves the first piece on the field in front of the weakest enemy, turn after turn, until the battle ends.
	string Win()
	{
		string shown = "";
		for (int turn = 0; turn < 60 && PieceManager.Instance.isEnableMove; turn++) {
			int n = Battle.teamPieceList.FindIndex(o => o.activeSelf);
			Piece target = Battle.enemyPieceList.Where(o => o != null && o.activeSelf).Select(o => o.GetComponent<Piece>()).OrderBy(p => p.getHp()).First();
			int reach = Data.getMaster_Weapon(Team(n).getWeaponId()).distance;
			int y = Mathf.Max(0, Mathf.Min(target.pos.y - reach, Mathf.FloorToInt(PieceManager.Instance.frontLine) - 1));
			shown += Run("drag " + n + " " + target.pos.x + " " + y);
		}
		return shown;
	}

	[Fact]
	public void FightATurnByDraggingThePlayersPiece()
	{
		NewPlayer();

		// The tutorial's first move must end on its marker; any other is undone.
		Assert.Contains("[field] 主人公 (1,1) 500/500", Run("drag 0 0 1"));
		string shown = Run("drag 0 2 1");

		Assert.Contains("[drag] 主人公 to (2,1)", shown);
		Assert.Contains("iconPrefab_enemy(Clone)/damageText: 72", shown);
		Assert.Contains("enemy ゴブリン (2,2) 228/300", shown);
		Assert.Contains("[show] BattleManager/playerTurnStartImage", shown);
		Assert.Contains("BattleStatusManager/basicInfoCardTypeText: 光属性/斬撃\\nAtk 160", Run("click 主人公"));
	}

	[Fact]
	public void SpeedChangeIsSavedWhereThePopupsReadIt()
	{
		NewPlayer();

		Run("BattleManager.OnClickBattleSpeedChange");

		Assert.Equal(3, Battle.battleInfo.gameSpeed);
		Assert.Equal(3, Data.battleSpeed);
		Assert.Equal(3, ConfigModule.getNum("battleSpeed", 0));
		Assert.Equal(3f, Time.timeScale);
	}

	[Fact]
	public void ContinueSpendsAStoneThenGivingUpGoesHome()
	{
		StartFirstQuest();
		int stones = Data.getUser_Item(CSDEF.ITEM_FREESTONE).haveN;

		Assert.Contains("battleGameOverText: 仲間ユニットが全員倒れました。\\n転光石を使って復活しますか？\\n現在の所持数: " + stones + "個", WipeOut());
		Assert.Contains("[hide] BattleManager/battleGameOver", Run("BattleManager.OnClickContinue"));
		Assert.Equal(stones - 1, Data.getUser_Item(CSDEF.ITEM_FREESTONE).haveN);
		Assert.Contains("{\"id\":2,\"num\":" + (stones - 1) + "}", Server("/user/itemList").ToJsonString());
		Assert.Equal(Team(0).getMaxHp(), Team(0).getHp());

		Assert.Contains("[show] BattleMenuManager/confirmGiveUpObject", Run("BattleManager.OnClickBattleMenu", "BattleMenuManager.OnClickGameOverEnd"));
		Assert.Contains("[scene] Home", Run("BattleMenuManager.OnClickConfirmGameOverEnd"));
		Assert.False(Server("/battle/reserveCheck")["result"].GetValue<bool>());
	}

	[Fact]
	public void ContinueWithNoStoneOpensTheStoneShop()
	{
		StartFirstQuest();
		WipeOut();
		Data.getUser_Item(CSDEF.ITEM_FREESTONE).haveN = 0;

		string shown = Run("BattleManager.OnClickContinue");

		Assert.Contains("[show] DataManager/buyStoneObject", shown);
		Assert.True(Battle.battleGameOver.activeSelf);
	}

	[Fact]
	public void ContinueRefusedByTheServerCanBeTappedAgain()
	{
		StartFirstQuest();
		WipeOut();
		// Another session gives the battle up, so the server refuses the continue.
		Server("/battle/giveup", "quest_id", Data.user_Quest.questId.ToString());

		Assert.Contains("コンティニューに失敗しました", Run("BattleManager.OnClickContinue"));
		Assert.Contains("コンティニューに失敗しました", Run("click CLOSE", "BattleManager.OnClickContinue"));
	}

	[Fact]
	public void BattleSavedMidwayLoadsBackItsTeamAndCells()
	{
		StartFirstQuest();

		Assert.True(LibBattleReserve.Save(Battle));
		LibBattleReserve.SaveInfo saved = LibBattleReserve.Load();

		Assert.Equal(1, Data.user_QuestSelect.teamId);
		Assert.Equal(Data.user_QuestSelect.teamId, saved.teamId);
		Assert.Equal(Battle.teamPieceList.Count, saved.team.Length);
		// The leader stands on (1,1); its saved cell converts back to where it stands.
		LibBattleReserve.SaveInfo.Chara.Position cell = saved.team[0].pos;
		Assert.Equal(Team(0).GetComponent<RectTransform>().anchoredPosition, (Vector2)PieceManager.Instance.convertFormation2Position(new Vector3(cell.x, cell.y, 0)));
	}

	[Fact]
	public void ChargeSkillPortraitsLastOnlyTheirOwnCutin()
	{
		NewPlayer();
		Team(0).setCp(100);
		Run("drag 0 2 1");

		// The charge skill fires on this turn and shows the one enemy left standing.
		Assert.Contains("[image] chargeCutinTargetPrefab(Clone): fg_goblin01", Run("drag 0 2 1"));
		Assert.Equal(0, PieceManager.Instance.cutin.GetComponent<BattleCutinManager>().chargeCutinTargetObject.transform.childCount);
	}

	[Fact]
	public void WinShowsTheResultsThenTheFirstClearBonusAndAFriendRequest()
	{
		StartSecondQuest();
		int lv = Data.getUser_Card(CSDEF.PLAYER_CARD1_ID).lv;

		string shown = Win();

		Assert.Contains("BattleResultManager/resultText: クエストクリア！\\nプレイヤー経験値 +40\\nカード経験値 +60\\n召喚士 Lv+1", shown);
		Assert.Equal(70, Data.user_Player.playerRankExp);
		Assert.Equal(lv + 1, Data.getUser_Card(CSDEF.PLAYER_CARD1_ID).lv);
		Assert.Contains("BattleResultFirstClearBonusManager/iconPrefab_item(Clone)/BattleResultIconText: +5", Run("BattleResultManager.OnClickNext"));
		Assert.Contains("BattleResultFriendRequestManager/supportBtnPrefab(Clone)/SupporPlayerNameText: ケンジ", Run("BattleResultFirstClearBonusManager.OnClickBattleResultEnd"));
		Assert.Contains("[scene] Home", Run("BattleResultFriendRequestManager.OnClickFriendRequestOK"));
		Assert.Equal("すでに戦友申請しています", Server("/friend/sendRequest", "player_id", "100000102")["errorMessage"].GetValue<string>());
	}

	[Fact]
	public void SecondTutorialQuestStartsEachTeamPieceOnItsOwnCell()
	{
		StartSecondQuest();

		string[] cells = Battle.teamPieceList.Where(o => o.activeSelf).Select(o => o.GetComponent<Piece>().pos).Select(p => p.x + "," + p.y).ToArray();
		Assert.Equal(4, cells.Length);
		Assert.Equal(4, cells.Distinct().Count());
	}

	[Fact]
	public void DamageFollowsTheWeaponAndTheElements()
	{
		NewPlayer();
		Piece leader = Team(0), mizuki = Team(1), goblin = Enemy(0);
		foreach (Piece p in new[] { leader, mizuki, goblin })
			p.learnSkillList.Clear();

		// 光 on 土 is 100%; 斬撃 deals 0.45 of atk 160.
		Play(leader, leader.Attack(leader.gameObject, goblin.gameObject, leader.getWeaponId()));
		Assert.Equal(300 - 72, goblin.getHp());
		// 水 on 土 is 50%; 突撃 deals 0.55 of atk 100, rounded up.
		Play(mizuki, mizuki.Attack(mizuki.gameObject, goblin.gameObject, mizuki.getWeaponId()));
		Assert.Equal(300 - 72 - 28, goblin.getHp());
	}

	[Fact]
	public void SkillFiresAtItsOwnTiming()
	{
		NewPlayer();
		Data.enableSkill100Test = true;
		Piece leader = Team(0);

		Play(leader, leader.OpenSkill(CSDEF.TIMING_PHASESTART, leader.gameObject));
		Assert.False(leader.getStatusFlag(24));

		// クリティカル fires as the piece attacks: 攻撃強化 raises the hit from 72 to 80.
		string shown = Run("drag 0 2 1");
		Assert.Contains("skillCutinPrefab(Clone)/Text: 攻撃強化を付与", shown);
		Assert.Contains("iconPrefab_enemy(Clone)/damageText: 80", shown);
		Assert.True(leader.getStatusFlag(24));
	}

	[Fact]
	public void StatusLastsItsTurnsAndPoisonNeverKills()
	{
		NewPlayer();
		Piece leader = Team(0);
		leader.setHp(150 - leader.getHp());
		Play(leader, leader.setStatus(8, 0));
		Assert.Equal(4, leader.getStatusTurn(8));

		var hp = new List<int>();
		for (int turn = 0; turn < 4; turn++) {
			Play(Battle, Battle.StatusChangeAtTurnEnd());
			hp.Add(leader.getHp());
		}

		Assert.Equal(new[] { 50, 1, 1, 1 }, hp);
		Assert.False(leader.getStatusFlag(8));
	}

	[Fact]
	public void HittingAFallenEnemyGivesOnlyTheOverkillCp()
	{
		NewPlayer();
		Piece leader = Team(0), goblin = Enemy(0);
		goblin.setHp(-goblin.getHp());
		leader.setCp(-100);

		string shown = Play(leader, leader.Attack(leader.gameObject, goblin.gameObject, leader.getWeaponId()));

		// 斬撃's overkill CP is 9, plus a random bonus of up to 2 from empty.
		Assert.InRange(leader.getCp(), 9, 11);
		Assert.Contains("iconPrefab_enemy(Clone)/damageText: BONUS\\nCP+9", shown);
		Assert.Equal(0, goblin.getHp());
	}

	[Fact]
	public void WaveIsWonWhenEveryEnemyIsDownAndItsDropsAreKept()
	{
		NewPlayer();
		Enemy(0).setHp(-Enemy(0).getHp());
		Assert.Contains("PHASE 2", Run("drag 0 2 1"));

		Battle.enemyPieceList.ForEach(o => o.GetComponent<Piece>().setHp(-1000));
		string shown = Run("drag 0 1 1");

		Assert.Contains("PHASE 3", shown);
		Assert.Equal(3, Battle.battleInfo.nowWave);
		Assert.Contains(Data.user_Quest.dropedList, d => d.itemId == 11 && d.num == 3);
	}

	[Fact]
	public void BattleMenuShowsTheDropsSoFarOnceEach()
	{
		NewPlayer();
		Enemy(0).setHp(-Enemy(0).getHp());
		Run("drag 0 2 1");
		Battle.enemyPieceList.ForEach(o => o.GetComponent<Piece>().setHp(-1000));
		Run("drag 0 1 1");

		string shown = Run("BattleManager.OnClickBattleMenu");
		Assert.Contains("[text] BattleMenuManager/dropObject/iconPrefab_item(Clone)/BattleResultIconText: +3", shown);
		Assert.Contains("[image] BattleMenuManager/dropObject/iconPrefab_item(Clone): icon_item_exp1", shown);
		Run("BattleMenuManager.OnClickBattleMenuEnd", "BattleManager.OnClickBattleMenu");
		Assert.Equal(1, HeadlessHost.Find<BattleMenuManager>().dropObject.transform.childCount);
	}

	[Fact]
	public void TutorialLossRetriesWithoutGivingUp()
	{
		NewPlayer();

		Assert.Contains("battleGameOver/GameOverCloseButton/Text: 再度挑戦", WipeOut());
		string shown = Run("BattleManager.OnClickGameOver");

		Assert.Contains("[hide] BattleManager/battleGameOver", shown);
		Assert.DoesNotContain("[scene]", shown);
		Assert.Equal(Team(0).getMaxHp(), Team(0).getHp());
		Assert.True(Server("/battle/reserveCheck")["result"].GetValue<bool>());
	}

	[Fact]
	public void RankExpCarriesOverSeveralRanks()
	{
		Boot();

		// Rank 1 needs 100, rank 2 needs 150: 350 makes rank 3 with 100 left, and rank 3's AP.
		Assert.Equal(2, Data.AddRankExp(350));

		Assert.Equal(3, Data.user_Player.playerRank);
		Assert.Equal(100, Data.user_Player.playerRankExp);
		Assert.Equal(22, Data.user_Player.playerMaxAp);
		Assert.Equal(22, Data.user_Player.playerAp);
	}

	[Fact]
	public void RankExpStopsAtTheLastRank()
	{
		Boot();
		Data.user_Player.playerRank = 30;
		Data.user_Player.playerRankExp = 0;

		// Rank 30 is the table's last: the exp is kept, as the server keeps it.
		Assert.Equal(0, Data.AddRankExp(2000));

		Assert.Equal(30, Data.user_Player.playerRank);
		Assert.Equal(2000, Data.user_Player.playerRankExp);
	}
}
