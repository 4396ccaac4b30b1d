/*
 * Shows a card's profile screen: the character art and name, icons for the character's other
 * cards, stats, skills, notes and credits, and the character's lover. Open loads the card's master
 * data and then runs Open_co, which fills the panels one coroutine after another. ShowCharaIcon
 * stores the character's card list in relation, and ShowStatus reads it afterwards, so that order
 * must hold. Close destroys the dynamically created buttons and hides the panel, and many handlers
 * rebuild the screen by calling Close and then Open again. The lover reset asks the server first
 * and changes local user data only after the server reports success.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using SimpleJSON;

public class CardManager : MonoBehaviour {

	// --- シーン内オブジェクト参照用 --- 
	public Image bgImage;
	/// <summary>
	/// Background of the enlarged illustration overlay; its sprite is cleared and reloaded on every
	/// open of that overlay.
	/// </summary>
	public Image bgImage_enlargeFgimage;
	public StageSelectManager stage;
	public TeamManager teamManager;
	public CardSelectManager cardSelectManager;
	public TeamTopManager teamTopManager;
	public LimitBreakManager limitBreakManager;
	public ResetLoverManager resetLoverManager;
	public SkillSlotManager skillSlotManager;

	public GameObject iconObject;
	public GameObject pageTubObject1;
	public GameObject pageTubObject2;
	public GameObject backButton;
	public GameObject showFgimageObject;
	public GameObject playVoiceButton;
	public Image enlargeFgimage1;
	public Image enlargeFgimage2;
	public GameObject scrollRect;
	public Image charaImage;

	public GameObject limitBreakButton;
	// -------- 

	// --- プロフィール内オブジェクト参照用 --- 
	public GameObject cardIconButtonPrefab;
	public GameObject skillSlotButtonPrefab;
	public GameObject resetLoverButton;
	public GameObject confirmResetLoverObject;
	public GameObject confirmResetLoverButton;
	public Text confirmResetLoverText;

	public Image loverIconButton;
	/// <summary>
	/// One slot per limit break level; ShowParameter fills all three.
	/// </summary>
	public Image[] limitBreakImage = new Image[3];

	public Image pageTub1ButtonImage;
	public Image pageTub2ButtonImage;
	public GameObject pageTub2DiagramObject;

	public Text cardNameText;
	public Text charaNameText;
	public Text lvText;
	public Text limitBreakText;
	public Text skillText;
	public Text addskillText;
	public Text parameterText;
	public Text typeText;
	public Text ChargeSkillNameText;
	public Text ChargeSkillNameRubyText;
	public Text ChargeSkillInfoText;
	public Image elementImage;
	public Image weaponImage;
	public Image normalAttackRangeImage;
	public Image chargeAttackRangeImage;
	/// <summary>
	/// Note slots are indexed in the same order as relation.cardIds, one slot per card of the
	/// character.
	/// </summary>
	public Image[] noteTitleImage = new Image[3];
	public Text[] noteText = new Text[3];
	public Text authorText;
	// ------------------

	public int charaId;
	public int cardId;

	public CharaDiagramManager charaDiagramManager;
	public CardPowerUpManager cardPowerUpManager;

	/// <summary>
	/// Cached master rows for the card shown, loaded in Open and read by the Show coroutines.
	/// </summary>
	Master_Card masterCard_show;
	Master_Chara masterChara_show;
	/// <summary>
	/// Card list of the current character, set in ShowCharaIcon and read by ShowStatus.
	/// </summary>
	Master_CharaCardRelation relation;

	int currentPageTub = 1;

	//--------------------------------------------

	public void Open(int inputCardId)
	{
		// The loading indicator stays up until ShowParameter hides it.
		DataManager.Instance.ShowNowDownloadingObjects(true, string.Empty);

		gameObject.SetActive(true);

		showFgimageObject.SetActive(false);
		backButton.SetActive(true);

		cardId = inputCardId;
		charaId = DataManager.Instance.getMaster_Card (cardId).charaId;
		masterCard_show = DataManager.Instance.getMaster_Card(cardId);
		masterChara_show = DataManager.Instance.getMaster_Chara (charaId);
		// The display work runs as a coroutine because the sprites load asynchronously.
		StartCoroutine(Open_co());
	}

	/// <summary>
	/// Each step waits for the previous one. ShowStatus depends on relation, which ShowCharaIcon
	/// sets.
	/// </summary>
	IEnumerator Open_co()
	{
		//立ち絵表示
		yield return StartCoroutine(ShowFgimage(cardId));

		//アイコン表示
		yield return StartCoroutine(ShowCharaIcon(cardId));

		//ステータス表示
		yield return StartCoroutine(ShowParameter(cardId));

		//ノート類表示
		yield return StartCoroutine(ShowStatus(cardId));
	}

	IEnumerator ShowFgimage(int cardId)
	{
		// Character ids below 100 use the player's own name instead of the master character name.
		string showCharaNameText = masterCard_show.name;
		cardNameText.text = "【" + masterCard_show.name + "】";

		//キャラクター名表示
		if (charaId < 100) {
			showCharaNameText = DataManager.Instance.user_Player.playerName;
		} else {
			showCharaNameText = DataManager.Instance.getMaster_Chara (charaId).name;
		}

		//カード名表示
		cardNameText.text = "【" + masterCard_show.name + "】";
		charaNameText.text = showCharaNameText;

		// Waits until the large card image has been loaded into charaImage.
		yield return StartCoroutine (DataManager.Instance.ShowLargeCard (cardId, charaImage , 1f , false));
		yield return null;
	}

	IEnumerator ShowCharaIcon(int cardId){
		int i = 0;

		relation = DataManager.Instance.getMaster_CharaCardRelation (charaId);

		string iconImageName = "icon_donothave";

		// Builds one icon button per card of the character. Unowned cards get the "icon_donothave"
		// sprite and no click handler.
		for (i = 0; i < relation.cardIds.Length; i++) {

			iconImageName = "icon_donothave";

			int cloneX = 0;
			// Icons are spaced 120 apart: i = 2 gives x = 255 + 240 = 495. With SetParent(...,
			// false) below, this becomes the local position under iconObject.
			cloneX = 255 + i * 120;
			int cloneY = 0;
			cloneY = 255;

			Master_Card masterCardData = DataManager.Instance.getMaster_Card (relation.cardIds [i]);
			User_Card userCardData = DataManager.Instance.getUser_Card (relation.cardIds [i]);

			GameObject clone = Instantiate (cardIconButtonPrefab, new Vector3 (cloneX, cloneY, 0), Quaternion.identity);

			// Only owned cards get the real icon sprite and, if they are not the card already
			// shown, a click handler.
			if (userCardData.have > 0) {
				iconImageName = "icon_" + masterCardData.filename;
				Debug.Log ("iconImageName: " + iconImageName);

				//入手済みの場合はButtonにメソッドを登録
				if (relation.cardIds [i] != cardId) {
					// The card id is passed in as n, so each listener keeps its own value. A
					// lambda that read relation.cardIds[i] directly would capture i and see its
					// final value when clicked.
					System.Action<Button, int> addButtonEvent = (button, n) =>
					{
						button.onClick.AddListener(()=>{OnClickIcon(n);});
					};
					Button btn = clone.GetComponent<Button> ();
					addButtonEvent(btn, relation.cardIds[i]);
				}
			}
			//IconObjectをButtonの画像に指定 
			clone.GetComponent<Image> ().sprite = null;

			yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle (iconImageName, clone.GetComponent<Image> ()));
			// The background sprite is reloaded once per icon; the last load is the one that
			// remains.
			yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle ("sprite_bg_system", bgImage));

			//ParentのScrollviewに追加
			clone.transform.SetParent (iconObject.transform, false);
		}
		yield return null;
	}

	IEnumerator ShowParameter(int cardId){
		int  i;
		// Matches the three entries of limitBreakImage.
		int maxLimitBreakLv = 3;

		int weaponId = masterCard_show.weaponId;
		int weaponId_cSkill = DataManager.Instance.getMaster_Card(cardId).chargeSkillweaponId;
		int elementId = masterCard_show.elementId;

		int cardLv = DataManager.Instance.getUser_Card (cardId).lv;
		int charaId = DataManager.Instance.getMaster_Card (cardId).charaId;
		//他３要素の取得

		lvText.text = cardLv.ToString () + "/" + DataManager.Instance.getMaster_CardLimit(cardId,DataManager.Instance.getUser_Card (cardId).limitBreakLv).lv + "\n";
		lvText.text += DataManager.Instance.getUser_Card (cardId).skillLv + "\n";
		lvText.text += DataManager.Instance.getUser_Card (cardId).weaponLv;

		parameterText.text = DataManager.Instance.getCardHp (cardId, cardLv).ToString() + "\n";
		parameterText.text += DataManager.Instance.getCardAtk (cardId, cardLv).ToString();

		typeText.text = DataManager.Instance.getMaster_Element (elementId).name + "\n";
		typeText.text += DataManager.Instance.master_Weapon [weaponId].name;

		skillText.text = DataManager.Instance.getSkillText(1,cardId,false) + "\n";
		skillText.text += DataManager.Instance.getSkillText(2,cardId,false) + "\n";
		skillText.text += DataManager.Instance.getSkillText(3,cardId,false) + "\n";
		skillText.text += DataManager.Instance.getSkillText(4,cardId,false);

		ChargeSkillNameText.text = DataManager.Instance.getMaster_Card (cardId).chargeSkillName;
		// A ruby value containing "none" means the charge skill name has no reading, so the ruby
		// text is cleared.
		if (!DataManager.Instance.getMaster_Card (cardId).chargeSkillNameRuby.Contains ("none")) {
			ChargeSkillNameRubyText.text = DataManager.Instance.getMaster_Card (cardId).chargeSkillNameRuby;
		} else {
			ChargeSkillNameRubyText.text = string.Empty;
		}

		ChargeSkillInfoText.text = "敵に自属性・" + DataManager.Instance.getMaster_Weapon (weaponId_cSkill).name + "ダメージ\n＋";

		string chargeSkill_addSkillNote = DataManager.Instance.getMaster_Skill (masterCard_show.chargeSkillAddSkillId).note;

		// Only the part of the skill note after the first "]" is appended. For a note "[X]foo" the
		// text gets "foo". With no "]", IndexOf gives -1 and Substring(0) appends the whole note.
		int skillNoteStartPosition = DataManager.Instance.getMaster_Skill (masterCard_show.chargeSkillAddSkillId).note.IndexOf ("]");

		ChargeSkillInfoText.text += chargeSkill_addSkillNote.Substring (skillNoteStartPosition + 1);

		//属性、武器
		string elementIconImageName = DataManager.Instance.getMaster_Element (elementId).filename;
		// Element and weapon icons come from Resources, not the asset bundle, by file name prefix.
		elementImage.GetComponent<Image> ().sprite = Resources.Load ("Icons/Element/icon_element_" + elementIconImageName, typeof(Sprite)) as Sprite;

		string weaponIconImageName = DataManager.Instance.getMaster_Weapon (weaponId).filename;
		weaponImage.GetComponent<Image> ().sprite = Resources.Load ("Icons/Weapon/icon_weapon_" + weaponIconImageName, typeof(Sprite)) as Sprite;
		// The normal attack range uses the card's weapon. The charge attack range below uses the
		// charge skill's weapon, which can differ.
		normalAttackRangeImage.GetComponent<Image> ().sprite = Resources.Load ("Icons/Weapon/range_weapon_" + weaponIconImageName, typeof(Sprite)) as Sprite;

		string chargeSkillWeaponIconImageName = DataManager.Instance.getMaster_Weapon (weaponId_cSkill).filename;
		chargeAttackRangeImage.GetComponent<Image> ().sprite = Resources.Load ("Icons/Weapon/range_weapon_" + chargeSkillWeaponIconImageName, typeof(Sprite)) as Sprite;

		//Lv表示
		for (i = 0; i < maxLimitBreakLv; i++) {
			// With limitBreakLv 2, slots 0 and 1 show "done" and slot 2 shows "none".
			if (DataManager.Instance.getUser_Card (cardId).limitBreakLv > i) {
				//Lvが使用可能化している場合
				limitBreakImage [i].GetComponent<Image>().sprite = Resources.Load("LimitBreak/sprite_image_limitbreak_done", typeof(Sprite)) as Sprite;
			} else {
				limitBreakImage [i].GetComponent<Image>().sprite = Resources.Load("LimitBreak/sprite_image_limitbreak_none", typeof(Sprite)) as Sprite;
			}
		}

		// Hides the loading indicator once the parameters are filled, before the notes and lover
		// icon finish.
		DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);

		yield return null;
	}

	IEnumerator ShowStatus(int cardId){

		{
			int i = 0;
			// Hides every note slot first, so slots beyond the character's card count stay hidden.
			while (i < noteTitleImage.Length) {
				noteTitleImage [i].gameObject.SetActive (false);
				noteText [i].gameObject.SetActive (false);
				i++;
			}
		}

		{
			int i = 0;
			// Owned cards show their affiliation and note text. Unowned cards show a placeholder
			// made of question marks.
			while (i < relation.cardIds.Length) {
				noteTitleImage [i].gameObject.SetActive (true);
				noteText [i].gameObject.SetActive (true);
				if (DataManager.Instance.getUser_Card (relation.cardIds [i]).have > 0) {
					noteText [i].text = "所属: " +  DataManager.Instance.getMaster_Card (relation.cardIds [i]).belongName + "\n";
					noteText [i].text += DataManager.Instance.getMaster_Card (relation.cardIds [i]).note;
				} else {
					noteText [i].text = "所属: ？？？\n";
					noteText [i].text += "？？？？？？？？？？？？？？？？？？？？\n？？？？？？？？？？？？？？？？？？？？\n？？？？？？？？？？？？？？？？？？？？\n？？？？？？？？？？？？？？？？？？？？\n？？？？？？？？？？？？？？？？？？？？\n？？？？？？？？？？？？？？？？？？？？\n？？？？？？？？？？？？？？？？？？？？";
				}
				i++;
			}
		}

		string voiceActorText = masterCard_show.voiceActor;

		// For this card the voice credit depends on the player's chosen voice type 1–5. Any other
		// value shows a dash.
		if (cardId == CSDEF.PLAYER_CARD1_ID) {
			switch (DataManager.Instance.user_Player.voiceType) {
			case 1:
				voiceActorText = "田中一郎";
				break;
			case 2:
				voiceActorText = "佐藤花子";
				break;
			case 3:
				voiceActorText = "鈴木次郎";
				break;
			case 4:
				voiceActorText = "高橋ミオ";
				break;
			case 5:
				voiceActorText = "伊藤遥";
				break;
			default:
				voiceActorText = "――";
				break;
			}
		}

		// Three lines: illustrator, scenario writer, voice actor.
		authorText.text = masterCard_show.illustrator + "\n" + masterCard_show.scenarioWriter + "\n" + voiceActorText ;

		//LoverButton関連
		string loverIconImage = "icon_none";

		//develop時のみの仕様ここから
		if (DataManager.Instance.enableDevelopTest) {
			// When enableDevelopTest is set, fixed lover pairings are written into user data
			// before the lover icon is chosen.
			DataManager.Instance.getUser_Chara (1).loverCharaId = 150;
			DataManager.Instance.getUser_Chara (111).loverCharaId = 1;
			DataManager.Instance.getUser_Chara (115).loverCharaId = 1;
			DataManager.Instance.getUser_Chara (106).loverCharaId = 126;
			DataManager.Instance.getUser_Chara (106).loverCharaId = 126;
			DataManager.Instance.getUser_Chara (129).loverCharaId = 107;
			DataManager.Instance.getUser_Chara (156).loverCharaId = 129;
			DataManager.Instance.getUser_Chara (140).loverCharaId = 129;
			DataManager.Instance.getUser_Chara (116).loverCharaId = 129;
			DataManager.Instance.getUser_Chara (118).loverCharaId = 106;

		}
		//develop時のみの仕様ここまで

		int loverCharaId = DataManager.Instance.getUser_Chara (charaId).loverCharaId;

		// A lover id of 0 means no lover. A master filename containing "none" also falls back to
		// "icon_none". Otherwise the icon name is "icon_" + filename + "01".
		if(loverCharaId != 0 && DataManager.Instance.getMaster_Chara(loverCharaId).filename.Contains("none") == false){
			loverIconImage = "icon_" + DataManager.Instance.getMaster_Chara(loverCharaId).filename  +  "01";
		}


		Debug.Log ("loverIconImage = " + loverIconImage);
		yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle (loverIconImage, loverIconButton.GetComponent<Image> ()));

		// The reset button is shown only when the character has a lover id, whether or not an icon
		// was found.
		if (DataManager.Instance.getUser_Chara (charaId).loverCharaId == 0) {
			resetLoverButton.gameObject.SetActive (false);
		} else {
			resetLoverButton.gameObject.SetActive (true);
		}

		DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);

		yield return null;


	}

	/// <summary>
	/// Truncates toward zero at iDigits decimal places. For 3.456 with 2 digits: 345.6 floors to
	/// 345, giving 3.45. For -3.456: ceiling of -345.6 is -345, giving -3.45.
	/// </summary>
	public static double ToRoundDown(double dValue,int iDigits)
	{
		double dCoef = System.Math.Pow(10, iDigits);

		return dValue > 0 ? System.Math.Floor(dValue * dCoef) / dCoef :
			System.Math.Ceiling(dValue * dCoef)/ dCoef;       
	}

	/// <summary>
	/// Destroys objects by tag across the whole scene, not only under this panel.
	/// FindGameObjectsWithTag finds only active objects, and Destroy takes effect at the end of the
	/// frame.
	/// </summary>
	public void Close(){
		backButton.SetActive(false);
		GameObject[] removeIconButtonObjects = GameObject.FindGameObjectsWithTag("IconButton");

		// Destroyするオブジェクトを走査する
		foreach( GameObject destroyObject in removeIconButtonObjects )
		{
			// ゲームオブジェクト破棄
			Destroy( destroyObject );
		}

		//スキルスロットのボタン削除
		GameObject[] removeSkillSlotButtonObjects = GameObject.FindGameObjectsWithTag("SkillSlotButton");

		// Destroyするオブジェクトを走査する
		foreach( GameObject destroyObject in removeSkillSlotButtonObjects )
		{
			// ゲームオブジェクト破棄
			Destroy( destroyObject );
		}


		//byCharaIcon（クリアと共に消えてました）
		GameObject[] objs = GameObject.FindGameObjectsWithTag("Item");

		// Destroyするオブジェクトを走査する
		foreach( GameObject destroyObject in objs )
		{
			// ゲームオブジェクト破棄
			Destroy( destroyObject );
		}



		// Hiding the panel comes last, after the tagged buttons have been found while still
		// active.
		gameObject.SetActive(false);
	}

	public void OnClickBack()
	{
		// The caller screen is chosen by currentSelectMode: team selection goes back to the team
		// screen, and anything else goes to card selection.
		Close ();
		if (DataManager.Instance.currentSelectMode.Contains ("TeamMemberSelect")) {
			teamManager.Open ();
		} else {
			cardSelectManager.Open (1);
		}
	}

	//アイコンボタン押下
	public void OnClickIcon(int iconCardId){
		// Started by method name, so SetCard runs as a coroutine with iconCardId as its argument.
		StartCoroutine ("SetCard", iconCardId);
	}

	//アイコン押下
	IEnumerator SetCard(int newCardId)
	{
		// Switches the profile to another card only if master data exists for it. Otherwise
		// nothing changes.
		Master_Card masterCard = DataManager.Instance.getMaster_Card (newCardId);

		if (masterCard != null) {
			//デッキタブのカード情報。
			Close ();
			Open (newCardId);
		}

		yield return null;
	}

	//スキルスロット押下
	public void OnClickSkillSlot(int skillSlotOrder){
		// Each of these handlers closes the profile before opening the next screen for the current
		// cardId.
		Close ();
		skillSlotManager.Open (cardId,skillSlotOrder);
	}

	//カードLvUpボタン押下
	public void OnClickCardLvUp(){
		Close ();
		cardPowerUpManager.Open (cardId, CSDEF.ITEM_CARDLVUP);
	}
		
	//スキルLvUpボタン押下
	public void OnClickCardSkillLvUp(){
		Close ();
		cardPowerUpManager.Open (cardId, CSDEF.ITEM_CARDSKILLUP);
	}

	//英雄文様押下
	public void OnClickOpenCharaDiagram(){
		// The profile stays open here. Only the back button is hidden while the diagram is shown.
		backButton.SetActive (false);
		charaDiagramManager.Open (charaId);
	}

	//Lvupボタン押下
	public void OnClickLevelUpForDebug(){
		// The level cap is (limitBreakLv + 1) * 20. With limitBreakLv 0 the cap is 20: lv 15
		// becomes 25 and is clamped to 20. At lv 20 the check fails and only a log is written.
		if (((DataManager.Instance.getUser_Card (cardId).limitBreakLv + 1) * 20) > DataManager.Instance.getUser_Card (cardId).lv) {
			DataManager.Instance.getUser_Card (cardId).lv = DataManager.Instance.getUser_Card (cardId).lv + 10;
			Debug.Log ("Lv+10");

			if (((DataManager.Instance.getUser_Card (cardId).limitBreakLv + 1) * 20) < DataManager.Instance.getUser_Card (cardId).lv) {
				DataManager.Instance.getUser_Card (cardId).lv = ((DataManager.Instance.getUser_Card (cardId).limitBreakLv + 1) * 20);
			}

			// Reopens the profile so every text reflects the new level.
			Close ();
			Open (cardId);
		} else {
			Debug.Log ("限界突破不足です");
		}
	}

	//Lvdownボタン押下
	public void OnClickLevelDownForDebug(){
		// Subtracts 10 and clamps at 1: lv 5 becomes -5 and then 1. At lv 1 nothing happens.
		if (DataManager.Instance.getUser_Card (cardId).lv >= 2) {
			DataManager.Instance.getUser_Card (cardId).lv = DataManager.Instance.getUser_Card (cardId).lv - 10;
			Debug.Log ("Lv-10");

			if (1 > DataManager.Instance.getUser_Card (cardId).lv) {
				DataManager.Instance.getUser_Card (cardId).lv = 1;
			}
			Close ();
			Open (cardId);
		}
	}

	//表示セクション切り替えボタン押下
	public void OnClickPageTubChange(int newPageTubN){
		// Passing 1 shows the first page. Any other value shows the second page.
		if (newPageTubN == 1) {
			newPageTubN = 2;
			pageTub1ButtonImage.gameObject.SetActive(true);
			pageTub2ButtonImage.gameObject.SetActive(false);
			pageTub2DiagramObject.gameObject.SetActive(false);
			pageTubObject1.gameObject.SetActive (true);
			pageTubObject2.gameObject.SetActive (false);
		} else {
			newPageTubN = 1;
			pageTub1ButtonImage.gameObject.SetActive(false);
			pageTub2ButtonImage.gameObject.SetActive(true);

			// On the second page the diagram part is shown only for rarity 3 and above.
			if (DataManager.Instance.getMaster_Card (cardId).rarity >= 3) {
				pageTub2DiagramObject.gameObject.SetActive (true);
			} else {
				pageTub2DiagramObject.gameObject.SetActive (false);
			}
			pageTubObject1.gameObject.SetActive (false);
			pageTubObject2.gameObject.SetActive (true);

		}
	}

	//LimitBreakButton押下
	public void OnClickLimitBreak()
	{
		Close ();
		cardPowerUpManager.Open (cardId, CSDEF.ITEM_CARDLIMITBREAK);
	}

	//ResetLoverButton押下
	public void OnClickResetLover(){
		int resetLoverItemN = CSDEF.ITEM_RESETLOVER;
		int haveResetLoverItemN = DataManager.Instance.getUser_Item (resetLoverItemN).haveN;
		string resetLoverItemName = DataManager.Instance.getMaster_Item (resetLoverItemN).name;

		// The confirm button appears only when the player holds at least one reset item. The
		// dialog opens either way, showing the count.
		if (haveResetLoverItemN > 0) {
			confirmResetLoverText.text = "貴重なアイテム「" + resetLoverItemName + "」を消費して\n";
			confirmResetLoverText.text += "恋愛関係を消去する事が出来ます。\n";
			confirmResetLoverText.text += "（現在の所持数：" + haveResetLoverItemN + "）\n";
			confirmResetLoverText.text += "本当に実行しますか？\n";
			confirmResetLoverButton.SetActive (true);
		}
		else{//ボタンを表示しない。
			confirmResetLoverText.text = "恋愛関係を消去するには\n";
			confirmResetLoverText.text += "アイテム「" + resetLoverItemName + "」が必要となります。\n";
			confirmResetLoverText.text += "（現在の所持数：" + haveResetLoverItemN + "）\n";
			confirmResetLoverButton.SetActive (false);
		}
		confirmResetLoverObject.SetActive (true);
	}

	public void OnClickConfirmResetLover(){
		// Uses charaId, which belongs to the card currently shown.
		StartCoroutine (Connect_ResetLover (charaId));
	}

	private IEnumerator Connect_ResetLover(int characterId) {
		// Queues the request with its error and success handlers. The request runs when APICall
		// below is awaited.
		DataManager.Instance.AddCallAPI(HousamoAPIFactory.PostCharacterResetLover(characterId)
			.setFuncError((WWW www, HousamoAPI.ErrorCode errorCode, string errorMsg) => {
				var popup = PopupWindowManager.CreateWindow();
				popup.AddMessage("エラーが発生しました。");
				popup.AddMessage(string.Format("{0}: {1}", errorCode.ToString(), errorMsg));
				// RETRY starts a fresh request for the same character. CLOSE just hides the
				// confirm dialog.
				popup.AddButton("RETRY", (string val) => {
					StartCoroutine(Connect_ResetLover(characterId));
				});
				popup.AddButton("CLOSE", (string val) => {
					confirmResetLoverObject.SetActive(false);
				});

				return true;
			})
			.setFuncSuccess((JSONNode json) => {
				// A response without "result" is shown as a generic error.
				if (json["result"] == null) {
					// 失敗したときはresultにfalseも入ってるからここは入らない

					var popup = PopupWindowManager.CreateWindow();
					popup.AddMessage("エラーが発生しました。");
					popup.AddButton("CLOSE", (string val) => {
						confirmResetLoverObject.SetActive(false);
					});
					return true;
				}

				// A false result shows the server's errorMessage.
				if (json["result"].AsBool == false) {
					var popup = PopupWindowManager.CreateWindow();
					popup.AddMessage("エラーが発生しました。");
					popup.AddMessage(json["errorMessage"].Value);
					popup.AddButton("CLOSE", (string val) => {
						confirmResetLoverObject.SetActive(false);
					});
					return true;
				}

				Debug.Log(string.Format("{0}の恋愛関係をリセットしました！", DataManager.Instance.getMaster_Chara(characterId).name));

				confirmResetLoverObject.SetActive(false);
				// Local data changes only here, after a successful result: the lover is cleared
				// and one reset item is used. The profile is redrawn when the dialog is closed
				// through OnClickCloseResetLover.
				DataManager.Instance.getUser_Chara(characterId).loverCharaId = 0;
				DataManager.Instance.getUser_Item(CSDEF.ITEM_RESETLOVER).haveN -= 1;

				return true;
			})
		);

		yield return StartCoroutine(DataManager.Instance.APICall());
	}

	public void OnClickCloseResetLover(){

		confirmResetLoverObject.SetActive (false);
		// Rebuilds the profile so the lover icon and reset button reflect any reset that just
		// succeeded.
		Close ();
		Open (cardId);
	}


	//立ち絵拡大ボタン押下
	public void OnClickOpenEnlargeIllust(){
		StartCoroutine (Co_OnClickOpenEnlargeIllust ());
	}

	IEnumerator Co_OnClickOpenEnlargeIllust()
	{
		DataManager.Instance.ShowNowDownloadingObjects(true, string.Empty);

		showFgimageObject.SetActive (true);
		enlargeFgimage1.gameObject.SetActive (false);
		enlargeFgimage2.gameObject.SetActive (false);

		// Clears the sprite before loading so the previous image is not shown while the new one
		// loads.
		bgImage_enlargeFgimage.GetComponent<Image> ().sprite = null;
		yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle ("sprite_bg_system_nobutton", bgImage_enlargeFgimage));
		string imageName = "fg_" + DataManager.Instance.getMaster_Card (cardId).filename;

		// Filenames containing "01" use the first image slot, and all others use the second. For a
		// filename "abc01" the name "fg_abc01" has "01" at index 6, so it goes to the first slot.
		if (imageName.IndexOf ("01") > 0) {
			Debug.Log ("直立ポーズであると判定");
			enlargeFgimage1.gameObject.SetActive (true);
			enlargeFgimage1.GetComponent<Image> ().sprite = null;
			yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle (imageName, enlargeFgimage1));
		} else {
			Debug.Log ("直立ポーズ以外であると判定");
			enlargeFgimage2.gameObject.SetActive (true);
			enlargeFgimage2.GetComponent<Image> ().sprite = null;
			yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle (imageName, enlargeFgimage2));
		}

		// The voice button is offered only for rarity 3 and above.
		if (DataManager.Instance.getMaster_Card (cardId).rarity < 3) {
			playVoiceButton.SetActive (false);
		} else {
			playVoiceButton.SetActive (true);
		}
		DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);

		yield return null;
	}

	//立ち絵拡大モードを閉じる
	public void OnClickCloseEnlargeIllust(){
		showFgimageObject.SetActive (false);
	}

	//ボイス再生ボタン押下
	public void OnClickPlayVoice() {
		// Plays a voice line of the current card, picked at random.
		DataManager.Instance.PlayCardVoiceInRandom (cardId);
	}
}
