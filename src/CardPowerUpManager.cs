/*
 * Runs the power-up screen for one card in one of three modes, level up, skill level up or limit
 * break, chosen by the item type passed to Open. Open reads the card's master and user rows
 * through DataManager and loads the selected item ids. For limit break it instead loads the items
 * needed for the next break level. It then starts ShowImage to load sprites and lay out the five
 * item slots, and calls ShowText to fill the before/after stats, the coin cost and the go button
 * state. Selecting or deselecting an item rebuilds the screen by closing and reopening it.
 * Pressing go runs a coroutine that posts the items, refreshes user data, and then either shows an
 * error popup that reopens the screen or hands a PowerUpResult to the cut-in manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;

public class CardPowerUpManager : MonoBehaviour {

	public Image			bgImage;
	public Text				titleText;
	public Text				showBeforeParameterTitleText;
	public Text				showAfterParameterTitleText;
	public Text				showBeforeParameterText;
	public Text				showAfterParameterText;
	public Text				showBeforeCoinInfoText;
	public Text				showAfterCoinInfoText;
	public Text				showGetExpInfoText;
	public Text				showUseCoinInfoText;
	public Text				showNextExpInfoText;
	/// <summary>
	/// ShowImage loops over this array's length and reads itemId at the same index, so the slot
	/// count must not exceed the length of itemId.
	/// </summary>
	public Image[]			selectedItemImage = new Image[5];
	public GameObject		buttons;
	public GameObject		results;
	public GameObject		backButton;
	public Text				resultText;

	public CardSelectManager	cardSelectManager;
	public TeamTopManager		teamTopManager;
	public CardPowerUpItemSelectManager	cardPowerUpItemSelectManager;
	public CardPowerUpCutinManager	cardPowerUpCutinManager;
	public Image				cardImage;
	public HomeHelpManager		homeHelpManager;

	public GameObject			goButton;

	private GameObject[]	clone_selectItem;
	private GameObject[]	clone_selectedItem;
	private string[]		imageName_selectItem;
	private string[]		imageName_selectedItem;
	/// <summary>
	/// Set only at the end of ShowImage, after every sprite has loaded and every slot has been
	/// configured.
	/// </summary>
	private bool			isCompleted = false;
	/// <summary>
	/// Item id per slot, where 0 marks an empty slot. Open replaces this with whatever
	/// getSelectedItem returns, and limit-break mode then overwrites all five entries from the
	/// card-limit table.
	/// </summary>
	private int[] 			itemId = new int[5];
	/// <summary>
	/// Required count per slot for limit break, written only by SetLimitBreakItem. In the other
	/// modes it keeps its initial zeros or the values from the last limit-break open.
	/// </summary>
	private int[] 			itemNeedNum = new int[5];
	private string			powerUpTypeName;

	private int 			cardId;
	private int 			charaId;
	private int 			itemType;
	private int				limitBreakLv;
	private int 			weaponId;
	private int 			elementId;
	private int 			rarity;
	public enum PowerUpType {
		LvUp,
		SkillUp,
		LimitBreak
	};
	/// <summary>
	/// Set in Open from itemType. An item type matching none of the three modes leaves the previous
	/// value in place, even though itemType itself changes.
	/// </summary>
	private PowerUpType powerUpType;
	private int 		totalUseItemN;
	/// <summary>
	/// Summed skill-up chance shown as a percent. ShowText resets it to 0 and recomputes it on
	/// every skill-up open.
	/// </summary>
	private int 		upProbs;
	private int[] 		enableItemIdList;

	//----------------

	public void Open(int powerUpCardId, int inputItemType) {
		// Turning the object off and then on restarts it even when it is already active, so each
		// open begins from a fresh activation.
		gameObject.SetActive(false);
		gameObject.SetActive(true);

		// The loading indicator stays up until ShowImage finishes loading every sprite.
		DataManager.Instance.ShowNowDownloadingObjects(true, string.Empty);

		cardId = powerUpCardId;

		itemType = inputItemType;
		itemId = DataManager.Instance.getSelectedItem();
		// SetLimitBreakItem reads the card-limit row for limitBreakLv + 1. For example, a card
		// with 2 breaks reads the requirements for break 3.
		limitBreakLv = DataManager.Instance.getUser_Card(cardId).limitBreakLv;

		weaponId = DataManager.Instance.getMaster_Card(cardId).weaponId;
		elementId = DataManager.Instance.getMaster_Card(cardId).elementId;
		rarity = DataManager.Instance.getMaster_Card(cardId).rarity;

		// For an item type matching none of these branches, powerUpType, powerUpTypeName and the
		// title all keep their values from the previous open.
		if (itemType == CSDEF.ITEM_CARDLVUP) {
			powerUpType = PowerUpType.LvUp;
			powerUpTypeName = "カードLv";
			titleText.text = "カードLv強化に使用する\nアイテムを選択して下さい";
		} else if (itemType == CSDEF.ITEM_CARDSKILLUP) {
			powerUpType = PowerUpType.SkillUp;
			powerUpTypeName = "カードスキルLv";
			titleText.text = "カードスキルLv強化に使用する\nアイテムを選択して下さい";
		} else if (itemType == CSDEF.ITEM_CARDLIMITBREAK) {
			powerUpType = PowerUpType.LimitBreak;
			powerUpTypeName = "カード限界突破";
			titleText.text = "カード限界突破を\n実行します";
			// Runs after itemId has been loaded, so the limit-break requirements replace the
			// player's selected items in every slot.
			this.SetLimitBreakItem();
		}

		charaId = DataManager.Instance.getMaster_Card(cardId).charaId;

		//チュートリアル中は[戻る]ボタンを無効に
		backButton.GetComponent<Button> ().enabled = true;
		backButton.GetComponent<Image> ().color = Color.white;
		// The back button is first reset to enabled, so it becomes usable again once the tutorial
		// moves on; only tutorial step 3 greys it out.
		if (DataManager.Instance.tutorialProgress == 3) {
			backButton.GetComponent<Button> ().enabled = false;
			backButton.GetComponent<Image> ().color = Color.gray;
		}

		// ShowImage runs until its first yield, then ShowText runs at once. Text and the go button
		// are therefore set before the sprites finish, and ShowImage's later max-level check can
		// disable a go button that ShowText enabled.
		StartCoroutine (ShowImage());
		ShowText ();
	}

	//限界突破に必要なアイテムをセット
	public void SetLimitBreakItem() {
		// Example: with limitBreakLv 0 this reads the row for break level 1, which is what the
		// next break costs.
		Master_Card_Limit masterCardLimit = DataManager.Instance.getMaster_CardLimit(cardId, limitBreakLv + 1);
		itemId[0] = masterCardLimit.itemId1;
		itemId[1] = masterCardLimit.itemId2;
		itemId[2] = masterCardLimit.itemId3;
		itemId[3] = masterCardLimit.itemId4;
		itemId[4] = masterCardLimit.itemId5;
		itemNeedNum[0] = masterCardLimit.itemValue1;
		itemNeedNum[1] = masterCardLimit.itemValue2;
		itemNeedNum[2] = masterCardLimit.itemValue3;
		itemNeedNum[3] = masterCardLimit.itemValue4;
		itemNeedNum[4] = masterCardLimit.itemValue5;
	}

	/// <summary>
	/// An index of 5 or more returns 0, which ShowText treats as "nothing required" and skips.
	/// </summary>
	public int GetLimitBreakRequiredItemN(int itemOrderN) {
		if (itemNeedNum.Length > itemOrderN) {
			return itemNeedNum[itemOrderN];
		}
		return 0;
	}

	//強化後のリオープン（アニメ表現を1からはじめるために１回閉じて開く）
	public void Reopen(int powerUpCardId) {
		// Keeps the current item type, so the mode stays the same while the card id is replaced by
		// the one passed in.
		Open(powerUpCardId, itemType);
	}

	/// <summary>
	/// Loads the background, then the card art, then each item icon, waiting for every sprite
	/// before moving on. It then sets each slot's buttons by mode, checks the level cap, marks the
	/// screen complete, hides the loading indicator and opens the help.
	/// </summary>
	IEnumerator ShowImage() {
		//背景画像セット
		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle("sprite_bg_system", bgImage.GetComponent<Image>()));

		//カードイラストセット
		int imageSize_x = 640;
		int imageSize_y = 902;
		float imageScale_x = 1.0f;
		float imageScale_y = 1.0f;
		string imageName = "fg_" + DataManager.Instance.getMaster_Card(cardId).filename;
		int imageLocalPosition_x = DataManager.Instance.getMaster_Card(cardId).cardCenterX;
		int imageLocalPosition_y = DataManager.Instance.getMaster_Card(cardId).cardCenterY;
		// IndexOf returns -1 when "01" is absent. Because the name starts with "fg_", any match is
		// at index 3 or later, so this branch runs only when the filename has no "01". Example:
		// "fg_" plus "ab01" finds index 5 and takes the upright branch.
		if (imageName.IndexOf ("01") < 1) {
			Debug.Log ("直立ポーズ以外であると判定");
			// Wide layout: 904 by 640 at full scale.
			imageSize_x = 904;
			imageSize_y = 640;
			imageScale_x = 1.0f;
			imageScale_y = 1.0f;
		} else {
			Debug.Log ("直立ポーズであると判定");
			// Upright layout: 640 by 904 shrunk to 0.8.
			imageSize_x = 640;
			imageSize_y = 904;
			imageScale_x = 0.8f;
			imageScale_y = 0.8f;

			//主人公のみ特別対応（体型による表示位置違い対応のため）
			if (cardId == CSDEF.PLAYER_CARD1_ID) {
				// Only the player's card moves its Y position, by an offset chosen from the body
				// type. Any body type other than 1 to 4 uses the fifth offset.
				switch (DataManager.Instance.user_Player.bodyType) {
				case 1:
					imageLocalPosition_y = imageLocalPosition_y + CSDEF.PLAYER_CARD1_BODYTYPE1_SHIFTY;
					break;
				case 2:
					imageLocalPosition_y = imageLocalPosition_y + CSDEF.PLAYER_CARD1_BODYTYPE2_SHIFTY;
					break;
				case 3:
					imageLocalPosition_y = imageLocalPosition_y + CSDEF.PLAYER_CARD1_BODYTYPE3_SHIFTY;
					break;
				case 4:
					imageLocalPosition_y = imageLocalPosition_y + CSDEF.PLAYER_CARD1_BODYTYPE4_SHIFTY;
					break;
				default:
					imageLocalPosition_y = imageLocalPosition_y + CSDEF.PLAYER_CARD1_BODYTYPE5_SHIFTY;
					break;
				}
			}
		}


		// Size, position and scale are applied before the sprite loads, so the art appears already
		// in its final layout.
		cardImage.GetComponent<Image>().rectTransform.sizeDelta = new Vector2(imageSize_x, imageSize_y);
		cardImage.GetComponent<Image> ().rectTransform.localPosition = new Vector2(imageLocalPosition_x, imageLocalPosition_y);
		cardImage.GetComponent<Image>().rectTransform.localScale = new Vector2(imageScale_x, imageScale_y);

		yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName, cardImage.GetComponent<Image>()));

		//アイテム選択ボタン（イメージセット、ボタンコールバック適用）
		for(int i = 0; i < selectedItemImage.Length; i++) {
			// The icon lookup runs for every slot, including slots whose id is 0.
			string imageName_item = "icon_item_" + DataManager.Instance.getMaster_Item(itemId[i]).filename;

			yield return StartCoroutine(DataManager.Instance.GetSpriteOnImageFromBundle(imageName_item, selectedItemImage[i].GetComponent<Image>()));

			selectedItemImage[i].gameObject.transform.FindChild ("ItemButtonText").gameObject.SetActive(false);	//限界突破用テキスト表示をオフ
			selectedItemImage[i].gameObject.transform.FindChild ("ItemDeselectButton").gameObject.SetActive(false);		//選択解除ボタン表示をオフ

			// In level and skill modes, a filled slot stays clickable and shows its deselect
			// button. In limit-break mode, a filled slot shows the required and owned counts and
			// cannot be clicked or deselected. An empty slot is hidden in limit-break mode and
			// otherwise stays clickable without a deselect button.
			if (itemId[i] > 0) {
				selectedItemImage [i].gameObject.SetActive (true);					//アイテム選択を表示

				//通常の[カードLv強化]or[カードスキルLv強化]の場合
				selectedItemImage[i].gameObject.GetComponent<Button> ().enabled = true;
				selectedItemImage [i].gameObject.transform.FindChild ("ItemDeselectButton").gameObject.SetActive(true);				//選択解除ボタンを表示

				//限界突破の場合
				if (itemType == CSDEF.ITEM_CARDLIMITBREAK) {
					selectedItemImage[i].gameObject.GetComponent<Button> ().enabled = false;
					selectedItemImage [i].gameObject.transform.FindChild ("ItemButtonText").gameObject.SetActive(true);
					// Example: a requirement of 3 with 5 owned shows "必要数 3" on the first line and
					// "所持数 5" on the second.
					selectedItemImage [i].gameObject.transform.FindChild ("ItemButtonText").GetComponent<Text> ().text = "必要数 " + GetLimitBreakRequiredItemN (i) + "\n所持数 " + DataManager.Instance.getUser_Item(itemId[i]).haveN;
					selectedItemImage [i].gameObject.transform.FindChild ("ItemDeselectButton").gameObject.SetActive(false);
				} else {
					selectedItemImage[i].gameObject.GetComponent<Button> ().enabled = true;
					selectedItemImage [i].gameObject.transform.FindChild ("ItemButtonText").gameObject.SetActive(false);
					selectedItemImage [i].gameObject.transform.FindChild ("ItemDeselectButton").gameObject.SetActive(true);				//選択解除ボタンを表示
				}
			} else {
				if (itemType == CSDEF.ITEM_CARDLIMITBREAK) {
					selectedItemImage [i].gameObject.SetActive (false);
					selectedItemImage[i].gameObject.transform.FindChild ("ItemButtonText").GetComponent<Text> ().text = string.Empty;
					selectedItemImage [i].gameObject.transform.FindChild ("ItemDeselectButton").gameObject.SetActive(false);				//選択解除ボタンを非表示
				} else {
					//通常の[カードLv強化]or[カードスキルLv強化]の場合
					selectedItemImage [i].gameObject.SetActive (true);					//アイテム選択を表示
					selectedItemImage[i].gameObject.GetComponent<Button> ().enabled = true;
					selectedItemImage [i].gameObject.transform.FindChild ("ItemDeselectButton").gameObject.SetActive(false);				//選択解除ボタンを非表示
				}
			}
		}

		// Level-up mode only: once the card's level reaches the cap for its current break level,
		// the go button is greyed. This runs after ShowText, so it overrides ShowText's choice.
		if (itemType == CSDEF.ITEM_CARDLVUP && DataManager.Instance.getUser_Card(cardId).lv >= DataManager.Instance.getMaster_CardLimit(cardId, DataManager.Instance.getUser_Card(cardId).limitBreakLv).lv) {
			Debug.Log ("もし、すでに最大レベルだったら、実行ボタンを無効化する");
			goButton.GetComponent<Button> ().enabled = false;
			goButton.GetComponent<Image> ().color = Color.gray;
		}
			

		isCompleted = true;

		DataManager.Instance.ShowNowDownloadingObjects(false, string.Empty);

		// The help opens only after loading ends, so it never appears behind the loading
		// indicator.
		homeHelpManager.Open("cardPowerUp");

		yield return null;
	}

	/// <summary>
	/// Clears every label to blank or a dash, fills the before/after panels for the mode, shows
	/// coin balance and cost, then decides the go button. Limit-break checks run last and overrule
	/// the earlier button choice.
	/// </summary>
	void ShowText() {
		showBeforeParameterTitleText.text = string.Empty;
		showBeforeParameterText.text = string.Empty;
		showAfterParameterTitleText.text = string.Empty;
		showAfterParameterText.text = string.Empty;
		showBeforeCoinInfoText.text = "―";
		showAfterCoinInfoText.text = "―";
		showUseCoinInfoText.text = "―";
		showGetExpInfoText.text = "―";
		showNextExpInfoText.text = "―";

		int cardCurLv = DataManager.Instance.getUser_Card (cardId).lv;
		int cardSkillLv = DataManager.Instance.getUser_Card (cardId).skillLv;
		int cardLimitBreakLv = DataManager.Instance.getUser_Card (cardId).limitBreakLv;

		if (itemType == CSDEF.ITEM_CARDLVUP) {
			//「強化前」ステータス表示
			showBeforeParameterTitleText.text = "Lv\n";
			showBeforeParameterTitleText.text += "HP\n";
			showBeforeParameterTitleText.text += "Atk";
			// Shows current level over the cap from the card-limit row for the current break
			// level, for example 30/40.
			showBeforeParameterText.text = cardCurLv + "/" + DataManager.Instance.getMaster_CardLimit(cardId, DataManager.Instance.getUser_Card(cardId).limitBreakLv).lv + "\n";
			showBeforeParameterText.text += DataManager.Instance.getCardHp(cardId, cardCurLv) + "\n";
			showBeforeParameterText.text += DataManager.Instance.getCardAtk(cardId, cardCurLv);


			//「強化後」ステータス表示
			showAfterParameterTitleText.text = "Lv\n";
			showAfterParameterTitleText.text += "HP\n";
			showAfterParameterTitleText.text += "Atk";

		} else if (itemType == CSDEF.ITEM_CARDSKILLUP) {
			//「強化前」ステータス表示（スキルＬｖ）
			showBeforeParameterTitleText.text = "スキルLv";
			showBeforeParameterText.text = cardSkillLv.ToString();

			//「強化後」ステータス表示（スキルＬｖ上昇確率）
			showAfterParameterTitleText.text = "上昇率";

		} else if (itemType == CSDEF.ITEM_CARDLIMITBREAK) {
			//「強化前」ステータス表示（限界突破回数）
			showBeforeParameterTitleText.text = "限界突破";
			showBeforeParameterText.text = cardLimitBreakLv.ToString();

			//「強化後」ステータス表示（限界突破回数）
			showAfterParameterTitleText.text = "限界突破";
		}

		//所持ゴールド表示
		int haveCoin = DataManager.Instance.getUser_Item(CSDEF.ITEM_COIN).haveN;
		int needCoin = DataManager.Instance.GetCoinFromSelectedItem(cardId, itemType);
		showBeforeCoinInfoText.text = haveCoin.ToString();
		showUseCoinInfoText.text = needCoin.ToString();

		// Only slot 0 is tested for an empty selection. When slot 0 is empty, or the balance would
		// go negative, the after-coin label shows ×. Example: 1000 owned and 1200 needed gives
		// -200, so × is shown.
		if (itemId[0] != 0) {
			showUseCoinInfoText.text = needCoin.ToString();

			int finalHaveCoin = haveCoin - needCoin;
			if (finalHaveCoin >= 0) {
				showAfterCoinInfoText.text = finalHaveCoin.ToString();
			} else {
				showAfterCoinInfoText.text = "×";
			}
		} else {
			showAfterCoinInfoText.text = "×";
		}

		if (itemType == CSDEF.ITEM_CARDLVUP) {
			//「次に必要な経験値量」　―　「強化前」カードの獲得経験値
			int curCardNextExp = DataManager.Instance.getMaster_Lv(DataManager.Instance.getUser_Card(cardId).lv).expMax - DataManager.Instance.getUser_Card(cardId).exp;
			showNextExpInfoText.text = curCardNextExp.ToString();
			if (itemId[0] != 0) {
				//「強化後」カードの獲得経験値表示
				int getExp = DataManager.Instance.GetExpFromSelectedItem(cardId);

				// Predicted level is the current level plus the levels gained from the selected
				// items' exp, clamped to the current break cap. For example, level 38 gaining 5
				// with a cap of 40 shows 40.
				int upCardLv = DataManager.Instance.GetCardLvUpNByExp(cardId, getExp) + DataManager.Instance.getUser_Card (cardId).lv;
				if (upCardLv > DataManager.Instance.getMaster_CardLimit(cardId, DataManager.Instance.getUser_Card(cardId).limitBreakLv).lv) {
					upCardLv = DataManager.Instance.getMaster_CardLimit(cardId, DataManager.Instance.getUser_Card(cardId).limitBreakLv).lv;
				}
					
				Debug.Log ("DataManager.Instance.getMaster_CardLimit(cardId, DataManager.Instance.getUser_Card(cardId).limitBreakLv).lv: " + DataManager.Instance.getMaster_CardLimit(cardId, DataManager.Instance.getUser_Card(cardId).limitBreakLv).lv);
				Debug.Log ("DataManager.Instance.getMaster_CardLimit(cardId, 0).lv: " + DataManager.Instance.getMaster_CardLimit(cardId, 0).lv);
				Debug.Log ("DataManager.Instance.getMaster_CardLimit(cardId, 1).lv: " + DataManager.Instance.getMaster_CardLimit(cardId, 1).lv);
				Debug.Log ("DataManager.Instance.getMaster_CardLimit(cardId, 2).lv: " + DataManager.Instance.getMaster_CardLimit(cardId, 2).lv);
				Debug.Log ("DataManager.Instance.getMaster_CardLimit(cardId, 3).lv: " + DataManager.Instance.getMaster_CardLimit(cardId, 3).lv);


				showAfterParameterText.text = upCardLv + "/" + DataManager.Instance.getMaster_CardLimit(cardId, DataManager.Instance.getUser_Card(cardId).limitBreakLv).lv + "\n";
				showAfterParameterText.text += DataManager.Instance.getCardHp(cardId, upCardLv) + "\n";
				showAfterParameterText.text += DataManager.Instance.getCardAtk(cardId, upCardLv);


				showGetExpInfoText.text = getExp.ToString();
			}
		
		} else if (itemType == CSDEF.ITEM_CARDSKILLUP) {
			//「強化前」ステータス表示（次のスキルＬｖｓｕｐに必要な経験値）は不要
			//「強化前」ステータス表示（スキルＬｖ）は、すでに表示済み

			upProbs = 0;

			//「強化後」ステータス表示
			for (int i = 0; i < itemId.Length; i++) {

				// Every slot is scored, including empty ones, using whatever item row the lookup
				// returns for its id.
				Master_Item item = DataManager.Instance.getMaster_Item (itemId [i]);

				// The bonus doubles the chance when the item's weapon matches the card's weapon,
				// or when the item's weaponId is 0.
				int		itemTypebouns = 1;
				if (item.weaponId == DataManager.Instance.getMaster_Card (cardId).weaponId || item.weaponId == 0) {
					itemTypebouns = 2;
				}

				int		baseProb = 0;
				// Base chance by item rarity; any rarity outside 1 to 4 contributes nothing.
				switch (item.rarity) {
				case 1:
					baseProb = 20;
					break;
				case 2:
					baseProb = 100;
					break;
				case 3:
					baseProb = 200;
					break;
				case 4:
					baseProb = 300;
					break;
				default:
					baseProb = 0;
					break;						
				}

				// cardSkillLv / 10 * 0.1 equals cardSkillLv / 100, so each skill level lowers the
				// chance by one percent. For example, skill level 5 gives 0.95.
				float correction = 1f - (cardSkillLv / 10f * 0.1f);
				Debug.Log ("item weaponId: " + DataManager.Instance.getMaster_Item (itemId [i]).weaponId + ", card.weaponId: " + DataManager.Instance.getMaster_Card (cardId).weaponId
				+ ", baseProb: , correction: " + correction + ", bonus: " + itemTypebouns);
				// Example: at skill level 0, a rarity 3 item with a matching weapon adds 200 × 1 ×
				// 2 = 400. The cast drops any fraction, and the sum has no cap here.
				upProbs += (int)((baseProb * correction) * itemTypebouns);
			}

			showAfterParameterText.text = upProbs.ToString() + "%";
			showGetExpInfoText.text = "――";
			
		} else if (itemType == CSDEF.ITEM_CARDLIMITBREAK) {
			//「強化前」ステータス表示（では、不要（cardLimitBreakLvから表示ずみ）
			//「強化後」ステータス表示
			showAfterParameterText.text = (cardLimitBreakLv + 1).ToString();
			showGetExpInfoText.text = "――";
		}

		// The first matching case wins. An empty slot 0 disables the button. Otherwise a coin
		// shortfall disables it unless the develop-test flag is on. Otherwise it is enabled.
		if (itemId [0] == 0) {
			goButton.GetComponent<Button> ().enabled = false;
			goButton.GetComponent<Image> ().color = Color.gray;
		} else if(haveCoin < needCoin && !DataManager.Instance.enableDevelopTest) {
			//所持ゴールドが足りない場合、実行ボタンを無効に
			goButton.GetComponent<Button> ().enabled = false;
			goButton.GetComponent<Image> ().color = Color.gray;
		} else {
			//なにもなければ、実行ボタンを有効に
			goButton.GetComponent<Button> ().enabled = true;
			goButton.GetComponent<Image> ().color = Color.white;
		}

		if (itemType == CSDEF.ITEM_CARDLIMITBREAK) {
			// Materials pass only if each slot with a positive requirement has at least that many
			// owned. The loop stops at the first shortfall, and slots requiring 0 are skipped
			// without an item lookup.
			bool limitBreakLvResult = true;
			bool levelResult = true;
			for (int i = 0; i < itemId.Length; i++) {

				int needNum = this.GetLimitBreakRequiredItemN(i);
				if (needNum <= 0) {
					continue;
				}

				int haveNum = DataManager.Instance.getUser_Item(itemId[i]).haveN;

				if (haveNum < needNum) {
					limitBreakLvResult = false;
					break;
				}

			}

			//Lv確認
			if (DataManager.Instance.getUser_Card(cardId).lv < DataManager.Instance.getMaster_CardLimit(cardId, DataManager.Instance.getUser_Card(cardId).limitBreakLv).lv) {
				levelResult = false;
			}

			// A level shortfall wins over materials and replaces the after panel with current
			// level over cap. Each of these three branches sets the button on its own, so in
			// limit-break mode the coin result above does not decide the final state.
			if (levelResult == false) {
				//Lvが足りない場合、実行ボタンを無効に
				goButton.GetComponent<Button> ().enabled = false;
				goButton.GetComponent<Image> ().color = Color.gray;
				showAfterParameterTitleText.text = string.Empty;
				showAfterParameterText.text = "Lv不足\n" + DataManager.Instance.getUser_Card(cardId).lv + "/" + DataManager.Instance.getMaster_CardLimit(cardId, DataManager.Instance.getUser_Card(cardId).limitBreakLv).lv;
			} else if (limitBreakLvResult == true) {
				//なにもなければ、実行ボタンを有効に
				goButton.GetComponent<Button> ().enabled = true;
				goButton.GetComponent<Image> ().color = Color.white;
				showAfterParameterText.text = "可能";
			} else {
				//素材が足りない場合、実行ボタンを無効に
				goButton.GetComponent<Button> ().enabled = false;
				goButton.GetComponent<Image> ().color = Color.gray;
				showAfterParameterText.text = "不可";
			}
		}
	}

	/// <summary>
	/// The item select screen receives the card and mode, so it can offer items for this power-up.
	/// </summary>
	public void OnClickItemIcon() {
		cardPowerUpItemSelectManager.Open(cardId, itemType);
	}
	/// <summary>
	/// Clears that slot in DataManager, then rebuilds the screen. Close removes the IconButton
	/// objects before Open reloads the sprites and slot states.
	/// </summary>
	public void OnClickDeselectItemIcon(int orderN) {
		DataManager.Instance.setDeselectedItem (orderN);

		Close ();
		Open (cardId, itemType); 
	}


	/// <summary>
	/// Buttons are deleted before deactivation, so the next Open starts without leftover icon
	/// buttons.
	/// </summary>
	public void Close() {
		DeleteItemButtons ();		//ボタンを削除して
		gameObject.SetActive(false);
	}

	//---カードLv強化用---
	public int CalcGetExp() {

		// Each level-up item gives 3^(rarity - 1) × 1000 exp, times 1.2 when the item's element
		// matches the card's. Example: a rarity 3 item of the same element gives 9 × 1000 × 1.2 =
		// 10800. Items of other types add nothing, and other modes return 0.
		if (itemType == CSDEF.ITEM_CARDLVUP) {

			int cardGetExp = 0;

			for (int i = 0; i < itemId.Length; i++) {

				float itemCorrection = 1.0f;
				if (DataManager.Instance.getMaster_Card (cardId).elementId == DataManager.Instance.getMaster_Item (itemId [i]).element) {
					itemCorrection = 1.2f;		//属性が同じ場合は、1.2
				}

				if (DataManager.Instance.getMaster_Item (itemId [i]).type == CSDEF.ITEM_CARDLVUP) {
					cardGetExp += (int)(System.Math.Pow (3d, (DataManager.Instance.getMaster_Item (itemId [i]).rarity - 1)) * 1000.00d * itemCorrection);
				}

			}

			return cardGetExp;

		}

		return 0;
	}

	/// <summary>
	/// Zeroes every slot in the local array, closes the screen, and opens card selection with -1.
	/// </summary>
	public void OnClickBack() {
		for (int i = 0; i < itemId.Length; i++) {
			itemId[i] = 0;
		}

		Close ();
		Jump ();
	}

	/// <summary>
	/// Icon buttons are destroyed before the request starts; the mode then picks which request
	/// coroutine runs.
	/// </summary>
	public void OnClickUseItems() {
		DeleteItemButtons ();		//ボタンを削除して使用コストを軽くする

		if (this.powerUpType == PowerUpType.LimitBreak) {
			StartCoroutine (LimitBreak_Coroutine ());
		} else {
			StartCoroutine (UseItem_Coroutine ());
		}
	}

	// 結果保持
	public class PowerUpResult {
		// 共通
		public bool                result;
		public string              errorMessage  = string.Empty;
		public int                 cardId;
		public List<int>           useItems;
		public PowerUpType         powerUpType;
		/// <summary>
		/// Set only in level and skill modes, from the card's level or skill level read before the
		/// request.
		/// </summary>
		public int                 beforeLv;
		// カードLVアップ、カードスキルLVアップ
		public int                 lvUpNum;
		/// <summary>
		/// These four fields are read from the level-up response; skill-up sets only lvUpNum.
		/// </summary>
		public int                 afterExp;
		public int                 successKind;
		public int                 addExp;
	};

	/// <summary>
	/// Collects the non-zero ids, queues the limit-break request with callbacks that record the
	/// outcome in result, and runs the queue. It then queues card and item list refreshes and runs
	/// the queue again with a one-second wait before checking the outcome.
	/// </summary>
	public IEnumerator LimitBreak_Coroutine() {
		List<int> useItems = new List<int> ();
		for (int i = 0; i < itemId.Length; i++) {
			if (itemId [i] == 0)
				continue;
			
			useItems.Add (itemId [i]);
		}

        PowerUpResult result = new PowerUpResult();
        result.cardId = cardId;
        result.useItems = useItems;
        result.powerUpType = powerUpType;

        DataManager.Instance.AddCallAPI(HousamoAPIFactory.PostCharacterLimitBreak(cardId)
                                        .setFuncError((www, errorCode, errorMsg) =>
                                                      {
                                                          result.result = false;
                                                          result.errorMessage = errorMsg;
                                                          return true;
                                                      })
                                        .setFuncSuccess(json =>
                                                        {
                                                            // A response with no result key counts as a
                                                            // communication error. A false result keeps the
                                                            // server's errorMessage.
                                                            if (json["result"] == null)
                                                            {
                                                                result.result = false;
                                                                result.errorMessage = "通信エラーが発生しました";
                                                            }
                                                            else if (json["result"].AsBool == false)
                                                            {
                                                                result.result = false;
                                                                result.errorMessage = json["errorMessage"].Value;
                                                            }
                                                            else
                                                            {
                                                                result.result = true;
                                                            }
                                                            return true;
                                                        }));
        yield return StartCoroutine(DataManager.Instance.APICall());
		// The refreshes run whether the break succeeded or failed, so a reopen shows the server's
		// current counts.
		DataManager.Instance.AddCallAPI(HousamoAPIFactory.GetUserCardList());
		DataManager.Instance.AddCallAPI(HousamoAPIFactory.GetUserItemList());
		yield return StartCoroutine(DataManager.Instance.APICall(new WaitForSeconds(1.0f)));

        // result.result starts as false, so if neither callback ran, the failure path is taken.
        if (result.result == false)
        {
            Debug.LogError("API call error!! " + result.errorMessage);
			// On failure, user data is reloaded first, so the CLOSE button's reopen shows the
			// current state.
			yield return StartCoroutine (DataManager.Instance.GetUserData());
			PopupWindowManager popup = PopupWindowManager.CreateWindow();
			popup.AddMessage ("限界突破に失敗しました。");
			popup.AddMessage (result.errorMessage);
			popup.AddButton ("CLOSE", val => {
				Close ();
				Reopen(this.cardId);
			});
			popup.Show ();
		} else {
			// On success the screen closes and the cut-in takes over with the filled result.
			Close ();
			cardPowerUpCutinManager.Open (result);
		}
	}

	public IEnumerator UseItem_Coroutine() {

		List<int> useItems = new List<int> ();
		for (int i = 0; i < itemId.Length; i++) {
			if (itemId [i] == 0)
				continue;

			useItems.Add (itemId [i]);
		}

		// The card is read before the request, so beforeLv holds the pre-power-up level.
		User_Card userCard = DataManager.Instance.getUser_Card (cardId);

        PowerUpResult result = new PowerUpResult();
        result.cardId = cardId;
        result.useItems = useItems;
        result.powerUpType = powerUpType;

        // One error callback is shared by both requests and records the failure message into
        // result.
        System.Func<WWW, HousamoAPI.ErrorCode, string, bool> errorFunc = (www, errorCode, errorMsg) =>
        {
            result.result = false;
            result.errorMessage = errorMsg;
            return true;
        };

        // Any other mode leaves beforeLv at its default of 0.
        switch (powerUpType)
        {
            case PowerUpType.LvUp:
                {
                    result.beforeLv = userCard.lv;
                }
                break;
            case PowerUpType.SkillUp:
                {
                    result.beforeLv = userCard.skillLv;
                }
                break;
        }

        if (powerUpType == PowerUpType.LvUp)
            {
				// The success callback copies the level-up numbers into result. It runs before the
				// failure check below, because the coroutine is awaited.
				yield return StartCoroutine (DataManager.Instance.PostCardPowerUp (this.cardId, useItems, json => {
                if (json["result"] == null)
                {
                    result.result = false;
                    result.errorMessage = "通信エラーが発生しました";
                }
                else if (json["result"].AsBool == false)
                {
                    result.result = false;
                    result.errorMessage = json["errorMessage"].Value;
                }
                else
                {
                    result.result = true;
                    result.lvUpNum = json["lvUpNum"].AsInt;
                    result.afterExp = json["afterExp"].AsInt;
                    result.successKind = json["successKind"].AsInt;
                    result.addExp = json["addExp"].AsInt;
                }
                return true;
                }, errorFunc));
        }
        else if (powerUpType == PowerUpType.SkillUp)
        {
				yield return StartCoroutine(DataManager.Instance.PostCardSkillUp (this.cardId, useItems, json => {
                if (json["result"] == null)
                {
                    result.result = false;
                    result.errorMessage = "通信エラーが発生しました";
                }
                else if (json["result"].AsBool == false)
                {
                    result.result = false;
                    result.errorMessage = json["errorMessage"].Value;
                }
                else
                {
                    result.result = true;
                    result.lvUpNum = json["lvUpNum"].AsInt;
                }
                return true;
            }, errorFunc));
        }

        // result.result defaults to false, so if no callback ran, this shows the failure popup.
        if (result.result == false)
        {
            yield return StartCoroutine(DataManager.Instance.GetUserData());
            PopupWindowManager popup = PopupWindowManager.CreateWindow();
            popup.AddMessage("強化に失敗しました。");
            popup.AddMessage(result.errorMessage);
            popup.AddButton("CLOSE", val =>
                    {
                        Close();
                        Reopen(this.cardId);
                    });
            popup.Show();
            yield break;
        }
        else
        {
            // The tutorial moves from step 3 to step 4 only after a successful power-up, which
            // ends the back-button lock applied in Open.
            if (DataManager.Instance.tutorialProgress == 3) {
				yield return StartCoroutine (DataManager.Instance.PostSetTutorialProgress (4));
			}
            Close();
            cardPowerUpCutinManager.Open(result);
		}
	}

	/// <summary>
	/// Resets the selection in DataManager, hides the result panels, zeroes slots 1 onward in the
	/// local array, and reopens. Open then reloads itemId from DataManager.
	/// </summary>
	public void OnClickResultsEnd() {
		DataManager.Instance.initializeSelectedItem();

		buttons.gameObject.SetActive (false);
		results.gameObject.SetActive (false);

		//１枚目を残し、アイテム選択情報（画像、ID情報）を初期化
		for (int i = 1; i < itemId.Length; i++) {
			itemId [i] = 0;
		}

		Close();
		Open (cardId, itemType);
	}


	/// <summary>
	/// Passes -1 when opening card selection.
	/// </summary>
	private void Jump() {
		//行き先選択（カード選択）
		cardSelectManager.Open (-1);
	}
		
	/// <summary>
	/// Destroys every active object tagged IconButton in the scene, not only this screen's
	/// children. Unity carries out Destroy at the end of the frame.
	/// </summary>
	private void DeleteItemButtons() {

		GameObject[] buttonObjects = GameObject.FindGameObjectsWithTag ("IconButton");
		foreach (GameObject button in buttonObjects) {
			Destroy (button);
		}
	}
}
