/*
 * Drives the team, card-detail and power-up screens from Home and checks what they show, the cards
 * they send and what the server keeps. The tests open screens with Run, read the log it returns,
 * and inspect live objects through Screen and Data. To set up states that would take long play,
 * Account, Table and SetCard reach by reflection into the private per-player record of
 * fixture.Server. Reload then makes the client fetch that record again. Edits to the record stay
 * unseen by the client until Reload runs, so each setup writes first and reloads after.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J18 team top, J19 edit a team, J20 card details, J21 level up, J22 skill up, J23 limit break,
// J24 skill slot, J25 reset lover: from Home, against the server stand-in; then the rules they rest on.
public class CardTeamTests : GameTest
{
	public CardTeamTests(ServerFixture fixture) : base(fixture)
	{
	}

	// The stand-in has no admin path: what a long play leaves (a level, a card, a lover) is written
	// into its record of this player, and the client reloads it as after a failed power-up.
	object Account()
	{
		// Reads the private accounts field of GameServer by reflection, so renaming that field
		// breaks every test that uses it.
		var accounts = (IDictionary)typeof(GameServer).GetField("accounts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fixture.Server);
		// Accounts are keyed by the auth key the client currently holds, so this is the record of
		// the player HomePlayer made, and writes to it are what the server answers from next.
		return accounts[HousamoAPI.GetAuthKey()];
	}

	static IDictionary Table(object record, string name)
	{
		// Reads a public field of the record by name and treats it as a dictionary; a wrong name
		// makes GetField return null and the call throw.
		return (IDictionary)record.GetType().GetField(name).GetValue(record);
	}

	/// <summary>
	/// Sets one named field of a card in the server's record, creating the card first if the player
	/// does not own it, so a card can be given and levelled in one call.
	/// </summary>
	void SetCard(int cardId, string field, int value)
	{
		IDictionary cards = Table(Account(), "Cards");
		if (!cards.Contains(cardId)) {
			// The dictionary's second generic argument is its value type, so a new, empty card
			// record of the right type is built without naming that type.
			object made = Activator.CreateInstance(cards.GetType().GetGenericArguments()[1]);
			made.GetType().GetField("CardId").SetValue(made, cardId);
			cards[cardId] = made;
		}
		// The field is looked up on the stored value itself, so any public field of the card
		// record ("Lv", "SkillLv", "LimitBreakLv") can be set.
		cards[cardId].GetType().GetField(field).SetValue(cards[cardId], value);
	}

	void Reload()
	{
		// Starts the client's own user-data fetch and then lets the host run so the coroutine
		// finishes before the next step reads Data.
		Data.StartCoroutine(Data.GetUserData());
		host.Run("wait 1");
	}

	static T Screen<T>() where T : Component
	{
		return HeadlessHost.Find<T>();
	}

	// The cards CardSelectManager lists, in order, by their icon art.
	static string[] Listed()
	{
		// Passing true includes inactive buttons, so the list follows hierarchy order and also
		// counts rows that are hidden; a button without a sprite gives "".
		return Screen<CardSelectManager>().scrollRect.GetComponentsInChildren<Button>(true)
			.Select(b => b.transform.FindChild("IconImage").GetComponent<Image>().sprite)
			.Select(s => s == null ? "" : s.name).ToArray();
	}

	string ServerParty(int partyId)
	{
		// Party ids start at 1 while the parties array starts at 0, so party 1 is element 0; the
		// members come back as compact JSON for exact comparison.
		return Server("/party/list")["parties"][partyId - 1]["members"].ToJsonString();
	}

	[Fact]
	public void TeamTopCyclesTheBackgroundThroughTheTeamCards()
	{
		HomePlayer();
		Assert.Contains("[show] TeamTopManager", Run("StageSelectManager.OnClickTeamTop"));
		TeamTopManager top = Screen<TeamTopManager>();
		Assert.Equal("sprite_bg_factory", top.bgImage.sprite.name);
		Assert.Equal("fg_kurogane01", top.fgImage.sprite.name);

		Run("TeamTopManager.OnClickFgChange");
		Assert.Equal("fg_kurogane01b", top.fgImage.sprite.name);

		// Slot 1 (the player's card), then the empty slots are skipped to slot 5.
		BGMManager.Instance.voiceAudio.clip = null;
		Run("TeamTopManager.OnClickBgChange");
		Assert.Equal("sprite_bg_home01", top.bgImage.sprite.name);
		Assert.StartsWith("fg_player01", top.fgImage.sprite.name);
		Assert.StartsWith("voice_", BGMManager.Instance.voiceAudio.clip.name);
		Run("TeamTopManager.OnClickBgChange");
		Assert.Equal("fg_mizuki01", top.fgImage.sprite.name);
	}

	[Fact]
	public void TeamTopShowsTheArtItChangesToAndTheCardsVoice()
	{
		HomePlayer();
		Run("StageSelectManager.OnClickTeamTop");

		// The first fg change moves the art to the "b" variant of the same card before any
		// background change.
		Assert.Contains("[image] TeamTopManager/fgImage: fg_kurogane01b", Run("TeamTopManager.OnClickFgChange"));
		string shown = Run("TeamTopManager.OnClickBgChange");
		Assert.Contains("[image] TeamTopManager/bgImage: sprite_bg_home01", shown);
		Assert.Contains("[image] TeamTopManager/fgImage: fg_player01", shown);
		Assert.Contains("[sound] voice_player1_", shown);
		// The next art of the same card, and one voice line with it.
		Assert.Single(Run("TeamTopManager.OnClickFgChange").Split('\n'), l => l.StartsWith("[sound] voice_"));
	}

	[Fact]
	public void EditTeamTakesOutAndPutsInMembersAndSavesTheParty()
	{
		HomePlayer();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickTeam");
		// Taking out slot 2's (empty) member packs the team to the front; then slot 3's card goes.
		Run("TeamManager.OnClickMember 1", "CardSelectManager.OnClickCard 0", "TeamManager.OnClickMember 2");
		// Card costs as these tests show them: 100101 is 8, 100201 is 3 and 100301 is 5, so 8 + 3
		// = 11 once 100301 is out.
		Assert.Contains("TeamManager/teamTotalCostText: 11/40", Run("CardSelectManager.OnClickCard 0"));

		Run("TeamManager.OnClickMember 2");
		// The picker for a slot lists the remove entry and only the cards not already in the team,
		// so 100301 is the one card offered.
		Assert.Equal(new[] { "icon_remove", "icon_moriya01b" }, Listed());
		// Putting 100301 back in gives 8 + 3 + 5 = 16.
		Assert.Contains("TeamManager/teamTotalCostText: 16/40", Run("CardSelectManager.OnClickCard 100301"));

		string shown = Run("TeamManager.OnClickBack");
		// Back saves the team before returning; the entry 999999999 sits in the fourth place of
		// the sent list, and the server keeps only the three real cards.
		Assert.Contains("SEND CARDS 100101,100201,100301,999999999,0,0", shown);
		Assert.Contains("[show] TeamTopManager", shown);
		Assert.Equal("[{\"positionId\":1,\"cardId\":100101},{\"positionId\":2,\"cardId\":100201},{\"positionId\":3,\"cardId\":100301}]", ServerParty(1));
	}

	[Fact]
	public void TeamBreakClearsTheTeamAndTheArrowSavesAndSwitchesParty()
	{
		HomePlayer();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickTeam");
		// The team is cleared before the confirmation shows.
		Assert.Contains("[show] TeamManager/confirmTeamBreakObject", Run("TeamManager.OnClickTeamBreak"));
		// The first slot keeps its card through a team break; the other five are set to 0.
		Assert.Equal(new[] { 100101, 0, 0, 0, 0, 0 }, Data.getCurrentUser_Team().cardId);
		Assert.Contains("TeamManager/teamTotalCostText: 8/40", Run("TeamManager.OnClickConfirmTeamBreak"));

		// The arrow saves the party it leaves: here party 1 goes out with only 100101 before the
		// switch.
		Assert.Contains("SEND CARDS 100101,0,0,999999999,0,0", Run("TeamManager.OnClickCurrentPartyChange -1"));
		// Going back from party 1 wraps round to the last party, 6.
		Assert.Equal(6, Data.currentPartyId);
		Assert.Equal("[{\"positionId\":1,\"cardId\":100101}]", ServerParty(1));
	}

	[Fact]
	public void SupportInTheLastSlotIsSentAsTheSupport()
	{
		HomePlayer();
		// Element 0 of Parties is party 1; its SupportPosition is moved to the last slot before
		// the client reloads.
		object party = ((Array)Account().GetType().GetField("Parties").GetValue(Account())).GetValue(0);
		party.GetType().GetField("SupportPosition").SetValue(party, 6);
		Reload();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickTeam", "TeamManager.OnClickTeamBreak", "TeamManager.OnClickConfirmTeamBreak");

		// With SupportPosition 6 the entry 999999999 is sent last instead of fourth.
		Assert.Contains("SEND CARDS 100101,0,0,0,0,999999999", Run("TeamManager.OnClickCurrentPartyChange -1"));
		Assert.Equal("[{\"positionId\":1,\"cardId\":100101}]", ServerParty(1));
	}

	[Fact]
	public void PartyLeftBehindDoesNotBecomeThePartyInUse()
	{
		HomePlayer();
		// Party 1 was played; party 2 is edited, then saved as the arrow leaves it.
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickTeam", "TeamManager.OnClickCurrentPartyChange 1",
			"TeamManager.OnClickMember 1", "CardSelectManager.OnClickCard 100201");
		// Party 2 must be sent on the way back to party 1, or the check below would prove nothing.
		Assert.Contains("SEND CARDS", Run("TeamManager.OnClickCurrentPartyChange -1"));

		Reload();
		// After a fresh fetch the party in use is still 1: saving party 2 does not make it
		// current.
		Assert.Equal(1, Data.currentPartyId);
	}

	[Fact]
	public void BackWaitsForTheCardsOfThePartySwitchedTo()
	{
		HomePlayer();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickTeam");
		// The arrow draws party 2 again; Back is pressed in the same frame, before its art is in.
		Screen<TeamManager>().OnClickCurrentPartyChange(1);
		Screen<TeamManager>().OnClickBack();
		string shown = host.Settle();
		// The character art must be logged before TeamTop shows; if TeamTop never shows, IndexOf
		// gives -1, Substring throws and the test fails.
		Assert.Contains("CardCharaImage: fg_player01", shown.Substring(0, shown.IndexOf("[show] TeamTopManager")));
	}

	[Fact]
	public void TakingOutAMemberBeforeAQuestPacksTheOthersAroundTheSupport()
	{
		HomePlayer();
		// Cards 100401 and 100501 are given so the party can hold six entries, with 999999999 in
		// the fourth place.
		SetCard(100401, "Lv", 1);
		SetCard(100501, "Lv", 1);
		Server("/party/setParty", "party_id", "1", "cards", "100101,100201,100301,999999999,100401,100501");
		// Starting and clearing quest 10001 with party 1 opens quest 10002 and makes party 1 the
		// one the quest screens use.
		Server("/battle/start", "quest_id", "10001", "party_number", "1");
		Server("/battle/clear", "quest_id", "10001");
		Reload();
		Run("StageSelectManager.Open", "StageSelectManager.OnClickRegionButton 1", "QuestListManager.OnClickQuest 10002", "click ミナト");
		// After a friend is picked for quest 10002, the fourth team entry holds that friend's
		// card, read here so the expected list can name it.
		int support = Data.getCurrentUser_Team().cardId[3];

		// Slot 5 taken out: slot 6's card moves up to it, past the support in slot 4.
		Run("TeamManager.OnClickMember 4", "CardSelectManager.OnClickCard 0");
		// Packing skips the support's place: 100501 moves from index 5 to 4 while the support
		// stays at index 3.
		Assert.Equal(new[] { 100101, 100201, 100301, support, 100501, 0 }, Data.getCurrentUser_Team().cardId);
	}

	[Fact]
	public void CardDetailsShowStatsSkillsProfileVoiceAndDiagram()
	{
		HomePlayer();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickTeam");
		string shown = Run("TeamManager.OnClickChara 100201");
		Assert.Contains("CardManager/cardNameText: 【水辺の槍使い】", shown);
		// The log writes newlines as backslash and n, hence the doubled backslashes in the
		// expected texts.
		Assert.Contains("CardManager/lvText: 1/20\\n1\\n1", shown);
		Assert.Contains("CardManager/parameterText: 300\\n100", shown);
		Assert.Contains("CardManager/typeText: 水\\n突撃", shown);
		Assert.Contains("CardManager/noteText[0]: 所属: 新宿学園\\n水辺の槍使いのプロフィール", shown);
		// The chara's other card (100202) is not owned: its belonging and note are question marks.
		Assert.Contains("CardManager/noteText[1]: 所属: ？？？\\n？？？", shown);

		Run("CardManager.OnClickBack", "TeamManager.OnClickChara 100101");
		// Rarity 3: page 2 offers the diagram, and the card speaks.
		Assert.Contains("[show] CardManager/pageTub2DiagramObject", Run("CardManager.OnClickPageTubChange 2"));
		BGMManager.Instance.voiceAudio.clip = null;
		Run("CardManager.OnClickPlayVoice");
		Assert.StartsWith("voice_", BGMManager.Instance.voiceAudio.clip.name);
		shown = Run("CardManager.OnClickOpenCharaDiagram");
		Assert.Contains("[show] CharaDiagramManager", shown);
		// The diagram is keyed by the player's icon when opened from card 100101.
		Assert.Contains("iconImageName = icon_player01", shown);
		// Closing the diagram returns to card details with its Back button shown again.
		Assert.Contains("[show] CardManager/backButton", Run("CharaDiagramManager.OnClickBack"));
	}

	[Fact]
	public void CardDetailsRebuildOneIconACardOfTheChara()
	{
		HomePlayer();
		SetCard(100202, "Lv", 1);
		// A lover, so the reset button is offered.
		Table(Account(), "Lovers")[102] = 103;
		Reload();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickCard", "CardSelectManager.OnClickCard 100201");
		Transform icons = Screen<CardManager>().iconObject.transform;
		// One icon per card of the chara: 100201 and 100202.
		Assert.Equal(2, icons.childCount);

		// The other card's icon, then the reset's confirmation closed: each opens the screen anew.
		Run("CardManager.OnClickIcon 100202");
		// Reopening the screen through an icon or the reset dialog must rebuild the icon list, not
		// add to it, so the count stays 2.
		Assert.Equal(2, icons.childCount);
		Run("CardManager.OnClickResetLover", "CardManager.OnClickCloseResetLover");
		Assert.Equal(2, icons.childCount);
	}

	[Fact]
	public void DiagramShowsWhomTheLoverLovesAndNotTheCharaAmongItsLoversAdmirers()
	{
		HomePlayer();
		SetCard(100701, "Lv", 1);
		// ナギ loves イワオ, who loves ホムラ.
		Table(Account(), "Lovers")[107] = 108;
		Table(Account(), "Lovers")[108] = 106;
		Reload();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickCard", "CardSelectManager.OnClickCard 100701");
		string shown = Run("CardManager.OnClickOpenCharaDiagram");
		// ホムラ at the foot, with the arrows to it; ナギ is not among those who love イワオ.
		Assert.Contains("[log] i: 11, charaId: 106", shown);
		Assert.Contains("Arrow_I_And_You: diagram_arrow_iloveyou_2way", shown);
		Assert.DoesNotContain("[hide] CharaDiagramManager/Arrow_You_And_Other", shown);
		// Position 16 stays empty (chara 0).
		Assert.Contains("[log] i: 16, charaId: 0", shown);
	}

	[Fact]
	public void LevelUpPreviewsThenSpendsTheItems()
	{
		HomePlayer();
		// No great success (exp * 1.5) on the first roll.
		fixture.Server.Rng = new System.Random(1);
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickCardLvUp", "CardSelectManager.OnClickCard 100201",
			"CardPowerUpManager.OnClickItemIcon");
		// 4^2 * 5 * 1.2 = 96 exp: Lv 1 to 4 (20 + 30 + 40), for 20 * 1 + 100 coins.
		string shown = Run("CardPowerUpItemSelectManager.OnClickSelectItem 12");
		Assert.Contains("CardPowerUpManager/showGetExpInfoText: 96", shown);
		Assert.Contains("CardPowerUpManager/showAfterParameterText: 4/20\\n336\\n112", shown);
		Assert.Contains("CardPowerUpManager/showUseCoinInfoText: 120", shown);

		Assert.Contains("[show] CardPowerUpCutinManager", Run("CardPowerUpManager.OnClickUseItems"));
		shown = Run("CardPowerUpCutinManager.OnClickPowerUpCutinEnd");
		Assert.Contains("CardPowerUpResultManager/afterParameterText: 4\\n336\\n112\\n6", shown);
		// The server's level and the client's agree after the result screen.
		Assert.Equal(4, Data.getUser_Card(100201).lv);
		// One item 12 is left after one is spent.
		Assert.Equal(1, Data.getUser_Item(12).haveN);
		Assert.Contains("CardPowerUpManager/showBeforeParameterText: 4/20", Run("CardPowerUpResultManager.OnClickPowerUpResultEnd"));
	}

	[Fact]
	public void SkillUpShowsTheChanceThenRaisesTheSkillLevel()
	{
		HomePlayer();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickCardPowerUp", "CardSelectManager.OnClickCard 100101",
			"CardPowerUpManager.OnClickItemIcon");
		// Rarity 2, any weapon: 100 * (1 - 1 / 100) * 2; coins 1^2 * rarity 3 + 100.
		string shown = Run("CardPowerUpItemSelectManager.OnClickSelectItem 23");
		// 100 * 0.99 * 2 = 198.
		Assert.Contains("CardPowerUpManager/showAfterParameterText: 198%", shown);
		// 1 * 1 * 3 + 100 = 103 coins at skill level 1.
		Assert.Contains("CardPowerUpManager/showUseCoinInfoText: 103", shown);

		// The cut-in ends by itself, or at the tap.
		shown = Run("CardPowerUpManager.OnClickUseItems", "CardPowerUpCutinManager.OnClickPowerUpCutinEnd");
		Assert.Contains("CardPowerUpResultManager/beforeParameterText: 1", shown);
		Assert.Contains("CardPowerUpResultManager/afterParameterText: 2", shown);
		Assert.Equal(2, Data.getUser_Card(100101).skillLv);
		// One item 23 is left after one is spent.
		Assert.Equal(1, Data.getUser_Item(23).haveN);
	}

	[Fact]
	public void CutinEndsByItselfOnASlowDevice()
	{
		HomePlayer();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickCardLvUp", "CardSelectManager.OnClickCard 100201",
			"CardPowerUpManager.OnClickItemIcon", "CardPowerUpItemSelectManager.OnClickSelectItem 12");
		// 7.5 frames a second: each frame takes the fades and the shrink past the windows they stop in.
		Time.timeScale = 8f;
		Assert.Contains("[show] CardPowerUpResultManager", Run("CardPowerUpManager.OnClickUseItems"));
	}

	[Fact]
	public void ItemFilterHidesTheItemsOfTheElement()
	{
		HomePlayer();
		// One fire and one water exp item are given so the filter has one of each to keep or hide.
		Table(Account(), "Items")[14] = 1;
		Table(Account(), "Items")[15] = 1;
		Reload();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickCardLvUp", "CardSelectManager.OnClickCard 100201",
			"CardPowerUpManager.OnClickItemIcon", "CardPowerUpItemSelectManager.OnClickOpenFilter", "CardPowerUpItemSelectManager.OnClickFilter 2");
		string shown = Run("CardPowerUpItemSelectManager.OnClickCloseFilter");
		// Filter 2 hides water items; the fire item stays listed.
		Assert.Contains("IconButtonCharaImage: icon_item_expFire", shown);
		Assert.DoesNotContain("icon_item_expWater", shown);
	}

	[Fact]
	public void LimitBreakSpendsTheItemsOfTheCardLimitTable()
	{
		HomePlayer();
		// Level 20 is the cap at limit break 0, so the card qualifies.
		SetCard(100201, "Lv", 20);
		Reload();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickCard", "CardSelectManager.OnClickCard 100201");
		string shown = Run("CardManager.OnClickLimitBreak");
		// The table asks for one item 33; the player owns two.
		Assert.Contains("selectedItemImage[0]/ItemButtonText: 必要数 1\\n所持数 2", shown);
		Assert.Contains("CardPowerUpManager/showAfterParameterText: 可能", shown);
		// 2 * rarity 1 * 10^(0 + 2) coins
		Assert.Contains("CardPowerUpManager/showUseCoinInfoText: 200", shown);

		Run("CardPowerUpManager.OnClickUseItems");
		shown = Run("CardPowerUpCutinManager.OnClickPowerUpCutinEnd");
		Assert.Contains("以下の要素が解放されました！\\n●最大Lv「20 → 40」\\n●スキル2「", shown);
		Assert.Equal(1, Data.getUser_Card(100201).limitBreakLv);
		Assert.Equal(1, Data.getUser_Item(33).haveN);
		// 11000 coins at the start, less the 200 spent.
		Assert.Equal(11000 - 200, Data.getUser_Item(CSDEF.ITEM_COIN).haveN);
	}

	[Fact]
	public void SkillSlotTakesASkillOfTheCharasOtherCard()
	{
		HomePlayer();
		SetCard(100202, "Lv", 1);
		Reload();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickCard", "CardSelectManager.OnClickCard 100202");
		// Skill slot 1 of 100202 offers the skills of the chara's other card, 100201.
		string shown = Run("CardManager.OnClickSkillSlot 1");
		Assert.Contains("SkillSlotButtonText: チャージ", shown);
		// 100201's second skill stays locked behind limit break 1.
		Assert.Contains("SkillSlotButtonText: ×(要限界突破1)", shown);
		// No alert: the opened skill can be taken.
		Assert.DoesNotContain("[show] SkillSlotManager/alertMessage", shown);

		Assert.Contains("[show] CardManager", Run("click チャージ"));
		// The slot keeps both the card the skill came from and which of its skills it is.
		Assert.Equal(100201, Data.getUser_Card(100202).skillSlotCardId[1]);
		Assert.Equal(1, Data.getUser_Card(100202).skillSlotCardSkillOrder[1]);
	}

	[Fact]
	public void ResetLoverSpendsTheResetItem()
	{
		HomePlayer();
		Table(Account(), "Lovers")[102] = 103;
		Reload();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickCard");
		// The reset button shows only while the chara has a lover.
		Assert.Contains("[show] CardManager/resetLoverButton", Run("CardSelectManager.OnClickCard 100201"));
		string shown = Run("CardManager.OnClickResetLover");
		Assert.Contains("貴重なアイテム「恋愛リセット券」を消費して", shown);
		Assert.Contains("[show] CardManager/confirmResetLoverButton", shown);

		Assert.Contains("[hide] CardManager/confirmResetLoverObject", Run("CardManager.OnClickConfirmResetLover"));
		// The client's chara loses its lover, the one reset item is used up, and the server's
		// table drops the entry too.
		Assert.Equal(0, Data.getUser_Chara(102).loverCharaId);
		Assert.Equal(0, Data.getUser_Item(CSDEF.ITEM_RESETLOVER).haveN);
		Assert.False(Table(Account(), "Lovers").Contains(102));
		// Closing the dialog re-reads the state, so the button hides once no lover is left.
		Assert.Contains("[hide] CardManager/resetLoverButton", Run("CardManager.OnClickCloseResetLover"));
	}

	[Fact]
	public void LoverResetScreenTellsNoLoverAndNoItem()
	{
		HomePlayer();
		// Without a lover the reset screen says so instead of offering the reset.
		Assert.Contains("ResetLoverManager/noteText: ミズキからの恋愛感情は設定されていません。", Run("ResetLoverManager.Open 100201"));

		Table(Account(), "Lovers")[102] = 103;
		// A lover but no reset item: the screen explains it and hides the Go button.
		Table(Account(), "Items")[CSDEF.ITEM_RESETLOVER] = 0;
		Reload();
		string shown = Run("ResetLoverManager.Open 100201");
		Assert.Contains("ResetLoverManager/noteText: アイテム不足のため、ミズキからモリヤへの恋愛感情リセットはできません", shown);
		Assert.Contains("[hide] ResetLoverManager/resetLoverGoButton", shown);
	}

	bool GoEnabled()
	{
		// Reads the Button component's enabled flag, not its interactable flag; the screens below
		// turn the component off.
		return Screen<CardPowerUpManager>().goButton.GetComponent<Button>().enabled;
	}

	[Fact]
	public void ExpStopsAtTheLevelCapOfTheLimitBreak()
	{
		HomePlayer();
		// At Lv 19 the card is one level short of the cap at limit break 0.
		SetCard(100201, "Lv", 19);
		Table(Account(), "Items")[13] = 1;
		Reload();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickCardLvUp", "CardSelectManager.OnClickCard 100201",
			"CardPowerUpManager.OnClickItemIcon", "CardPowerUpItemSelectManager.OnClickSelectItem 13", "CardPowerUpManager.OnClickItemIcon");
		// 384 + 96 exp would reach Lv 21 (200 + 210); limit break 0 caps it at 20.
		string shown = Run("CardPowerUpItemSelectManager.OnClickSelectItem 12");
		// The exp shown is the full 480, even though only one level of it can be used.
		Assert.Contains("CardPowerUpManager/showGetExpInfoText: 480", shown);
		Assert.Contains("CardPowerUpManager/showAfterParameterText: 20/20", shown);
		// The level count the client computes for 480 exp is 1 as well, because of the cap.
		Assert.Equal(1, Data.GetCardLvUpNByExp(100201, 480));

		Run("CardPowerUpManager.OnClickUseItems", "CardPowerUpCutinManager.OnClickPowerUpCutinEnd");
		Assert.Equal(20, Data.getUser_Card(100201).lv);
		// At the cap the power-up screen turns Go off.
		Assert.Contains("すでに最大レベルだったら、実行ボタンを無効化する", Run("CardPowerUpResultManager.OnClickPowerUpResultEnd"));
		// Go stays off at the cap until the card is limit broken.
		Assert.False(GoEnabled());
	}

	[Fact]
	public void CoinCostFollowsTheSelectedItemsAndShortCoinsTurnGoOff()
	{
		HomePlayer();
		SetCard(100101, "SkillLv", 3);
		// 200 coins: one item at 120 leaves 200 - 120 = 80.
		Table(Account(), "Items")[3] = 200;
		Reload();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickCardLvUp", "CardSelectManager.OnClickCard 100201",
			"CardPowerUpManager.OnClickItemIcon");
		// (20 * Lv 1 + 100) an item
		string shown = Run("CardPowerUpItemSelectManager.OnClickSelectItem 11");
		Assert.Contains("CardPowerUpManager/showUseCoinInfoText: 120", shown);
		Assert.Contains("CardPowerUpManager/showAfterCoinInfoText: 80", shown);
		Assert.True(GoEnabled());
		// A second item 11 doubles the cost to 240, more than the 200 owned.
		shown = Run("CardPowerUpManager.OnClickItemIcon", "CardPowerUpItemSelectManager.OnClickSelectItem 11");
		Assert.Contains("CardPowerUpManager/showUseCoinInfoText: 240", shown);
		// The coins after use show "×" when the cost goes past what is owned.
		Assert.Contains("CardPowerUpManager/showAfterCoinInfoText: ×", shown);
		Assert.False(GoEnabled());

		// Skill: (skill Lv 3 ^ 2 * rarity 3 + 100) an item
		Run("CardPowerUpManager.OnClickBack", "CardSelectManager.OnClickBack", "TeamTopManager.OnClickCardPowerUp",
			"CardSelectManager.OnClickCard 100101", "CardPowerUpManager.OnClickItemIcon", "CardPowerUpItemSelectManager.OnClickSelectItem 21");
		shown = Run("CardPowerUpManager.OnClickItemIcon", "CardPowerUpItemSelectManager.OnClickSelectItem 23");
		// At skill Lv 3, 3 * 3 * 3 + 100 = 127 coins an item, so two items cost 254.
		Assert.Contains("CardPowerUpManager/showUseCoinInfoText: 254", shown);
	}

	[Fact]
	public void LimitBreakWantsTheLevelCapThenTheItems()
	{
		HomePlayer();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickLimitBreak");
		// At Lv 1 of 20 the limit break is refused for level first, and Go is off.
		Assert.Contains("CardPowerUpManager/showAfterParameterText: Lv不足\\n1/20", Run("CardSelectManager.OnClickCard 100201"));
		Assert.False(GoEnabled());

		SetCard(100201, "Lv", 20);
		// With the level met but no item 33 left, the item shortfall is what refuses.
		Table(Account(), "Items")[33] = 0;
		Reload();
		string shown = Run("CardPowerUpManager.OnClickBack", "CardSelectManager.OnClickCard 100201");
		Assert.Contains("selectedItemImage[0]/ItemButtonText: 必要数 1\\n所持数 0", shown);
		Assert.Contains("CardPowerUpManager/showAfterParameterText: 不可", shown);
		Assert.False(GoEnabled());
	}

	[Fact]
	public void SkillsOpenOneALimitBreakInDetailsAndSkillSlots()
	{
		HomePlayer();
		// Limit break 1 raises the cap to 40 and opens two of the four skills.
		SetCard(100201, "LimitBreakLv", 1);
		SetCard(100202, "Lv", 1);
		Reload();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickCard");
		// Skill n opens at limit break n - 1.
		string shown = Run("CardSelectManager.OnClickCard 100201");
		Assert.Contains("CardManager/lvText: 1/40", shown);
		Assert.Contains("CardManager/skillText: チャージ/[フェイズ開始時]自身にCPを付与/30%\\n弱体解除/[フェイズ終了時]周囲の味方の弱体を1つ解除/20%\\n？？？（未開放）\\n？？？（未開放）", shown);

		Run("CardManager.OnClickBack", "CardSelectManager.OnClickCard 100202");
		shown = Run("CardManager.OnClickSkillSlot 1");
		Assert.Contains("SkillSlotButtonText: 弱体解除", shown);
		// In slots, skill 3 now asks for limit break 2, and the limit-break-1 lock is gone.
		Assert.Contains("SkillSlotButtonText: ×(要限界突破2)", shown);
		Assert.DoesNotContain("SkillSlotButtonText: ×(要限界突破1)", shown);
	}

	[Fact]
	public void TeamOverTheRankCostCannotBeLeftButTheArrowsStillSwitch()
	{
		HomePlayer();
		// Two cards of cost 16 each push the team past what rank 1 allows.
		SetCard(117102, "Lv", 1);
		SetCard(100501, "Lv", 1);
		Reload();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickTeam", "TeamManager.OnClickMember 1",
			"CardSelectManager.OnClickCard 117102", "TeamManager.OnClickMember 2");
		// 8 + 16 + 16 + 5 (the support slot costs nothing) against rank 1's 40
		Assert.Contains("TeamManager/teamTotalCostText: 45/40", Run("CardSelectManager.OnClickCard 100501"));
		// The total turns red once it passes the cap.
		Assert.Equal(Color.red, Screen<TeamManager>().teamTotalCostText.color);

		string shown = Run("TeamManager.OnClickBack");
		// Back is refused with an error and nothing is sent while over the cap.
		Assert.Contains("[show] TeamManager/errorObject", shown);
		Assert.DoesNotContain("SEND CARDS", shown);
		Run("TeamManager.OnClickConfirmError");
		// Opening party 2 by its tab is refused the same way.
		Assert.Contains("[show] TeamManager/errorObject", Run("TeamManager.OnClickTeam 2"));
		Run("TeamManager.OnClickConfirmError");
		// The arrow still saves the over-cost party 1 and moves to party 2.
		Assert.Contains("SEND CARDS 100101,117102,100501,999999999,100301,0", Run("TeamManager.OnClickCurrentPartyChange 1"));
		Assert.Equal(2, Data.currentPartyId);
	}

	[Fact]
	public void CardListSortsAndFiltersAsChosen()
	{
		HomePlayer();
		Run("StageSelectManager.OnClickTeamTop", "TeamTopManager.OnClickCard");
		// The player's icon depends on the player's art, so it is read from the list, not written
		// out.
		string player = Listed()[0];
		// By chara id: the player (1), ミズキ (2), モリヤ (3); then the other way round.
		Assert.Equal(new[] { player, "icon_mizuki01b", "icon_moriya01b" }, Listed());
		Run("CardSelectManager.OnClickChangeSort");
		Assert.Equal(new[] { "icon_moriya01b", "icon_mizuki01b", player }, Listed());

		// By rarity, ascending: 1, 2, 3.
		Run("CardSelectManager.OnClickChangeSort", "CardSelectManager.OnClickChangeSortType", "CardSelectManager.OnClickChangeSortType");
		// Two type changes from the chara-id sort land on rarity.
		Assert.Equal("レア", Screen<CardSelectManager>().sortTypeText.text);
		Assert.Equal(new[] { "icon_mizuki01b", "icon_moriya01b", player }, Listed());

		// Water hidden; the count still counts it.
		Run("CardSelectManager.OnClickOpenFilter", "CardSelectManager.OnClickFilter 2", "CardSelectManager.OnClickCloseFilter");
		Assert.Equal(new[] { "icon_moriya01b", player }, Listed());
		// The total counts every owned card, including those the filter hides.
		Assert.Equal("3枚", Screen<CardSelectManager>().totalCardNumberText.text);
	}
}
