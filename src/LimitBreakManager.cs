/*
 * Shows the cost and outcome of raising a card's limit break level, and performs it. Open works
 * out the item and count needed for slots 1 to 4 from the card's rarity, weapon, element, region
 * and current limit break level. It builds one row per needed slot and hides the Go button when
 * anything is short or the card can't advance. ShowImage then fills the rows' sprites in slot
 * order, OnClickGo spends the stored counts and raises the level, and OnClickConfirmResult reopens
 * for the new level.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using P31RestKit;
using System;

public class LimitBreakManager : MonoBehaviour {
	public Image bgImage;
	public CardManager cardManager;
	public CardSelectManager cardSelectManager;

	public Text noteText;
	public GameObject cardButtonPrefab;
	int cardId;
	public GameObject itemInListPrefab;
	public GameObject limitBreakGoButton;
	public GameObject limitBreakResult;

	/// <summary>
	/// Indexed 1 to 4, and index 0 is never set; shared by Open, ShowImage and OnClickGo.
	/// </summary>
	int[] limitBreakItemId;
	int[] limitBreakItemUseN;
	int limitBreakItemTypeN;

	GameObject[] clone;
	string[] imageName;
	bool isCompleted;

	public void Open(int powerUpCardId){
		this.gameObject.SetActive (true);

		cardId = powerUpCardId;

		noteText.text = "限界突破実施時の予想結果を表示\n";
		// The cap shown is (limitBreakLv + 1) * 20, e.g. 40 at limit break level 1, rising to 60
		// after.
		noteText.text += "Lv " + DataManager.Instance.getUser_Card (powerUpCardId).lv + "/" + (DataManager.Instance.getUser_Card (powerUpCardId).limitBreakLv + 1) * 20;
		noteText.text += " ⇒ "+ DataManager.Instance.getUser_Card (powerUpCardId).lv + "/" + (DataManager.Instance.getUser_Card (powerUpCardId).limitBreakLv + 2) * 20;
		limitBreakGoButton.SetActive (true);

		int charaId = DataManager.Instance.getMaster_Card (powerUpCardId).charaId;

		limitBreakItemUseN = new int[5];
		limitBreakItemId = new int[5];


		// Coins: 100 * rarity * 10^limitBreakLv, e.g. rarity 3 at level 1 needs 3000.
		limitBreakItemUseN[1] = 100 * DataManager.Instance.getMaster_Card(powerUpCardId).rarity * (int)Math.Pow(10, DataManager.Instance.getUser_Card (powerUpCardId).limitBreakLv);
		limitBreakItemId [1] = CSDEF.ITEM_COIN;

		// Second slot count is rarity * (level + 1), e.g. rarity 3 at level 1 needs 6; its item id
		// is weaponId added to a base that depends on the level.
		limitBreakItemUseN[2] = DataManager.Instance.getMaster_Card (powerUpCardId).rarity * (DataManager.Instance.getUser_Card (powerUpCardId).limitBreakLv + 1);
		if (DataManager.Instance.getUser_Card (powerUpCardId).limitBreakLv == 0) {
			limitBreakItemId [2] = 3 + DataManager.Instance.getMaster_Card (cardId).weaponId;
		} else if (DataManager.Instance.getUser_Card (powerUpCardId).limitBreakLv == 1) {
			limitBreakItemId [2] = 9 + DataManager.Instance.getMaster_Card (cardId).weaponId;
		} else if (DataManager.Instance.getUser_Card (powerUpCardId).limitBreakLv == 2) {
			limitBreakItemId [2] = 15 + DataManager.Instance.getMaster_Card (cardId).weaponId;
		}

		limitBreakItemUseN[3] = DataManager.Instance.getMaster_Card (powerUpCardId).rarity * (DataManager.Instance.getUser_Card (powerUpCardId).limitBreakLv + 1);
		if (DataManager.Instance.getUser_Card (powerUpCardId).limitBreakLv == 1) {
			limitBreakItemId [3] = 21 + DataManager.Instance.getMaster_Card (cardId).elementId;
		} else if (DataManager.Instance.getUser_Card (powerUpCardId).limitBreakLv == 2) {
			limitBreakItemId [3] = 26 + DataManager.Instance.getMaster_Card (cardId).elementId;
		} else {
			// At level 0 the third slot is unused, and the fourth slot is used only at level 2.
			limitBreakItemUseN[3] = 0;
			limitBreakItemId [3] = 0;
		}
		if (DataManager.Instance.getUser_Card (powerUpCardId).limitBreakLv == 2) {
			limitBreakItemUseN[4] = DataManager.Instance.getMaster_Card (powerUpCardId).rarity;
			limitBreakItemId [4] = 32 + DataManager.Instance.getMaster_Chara (charaId).regionId;
		} else {
			limitBreakItemUseN[4] = 0;
			limitBreakItemId [4] = 0;
		}
			
		limitBreakItemTypeN = 0;


		clone = new GameObject[6];
		imageName = new string[6];



		for (int item_i = 1; item_i < 5; item_i++) {
			// Slots 1 to level + 2 are shown (two at level 0, three at level 1, four at level 2),
			// so shown slots start at 1 with no gaps, which ShowImage relies on.
			if (item_i <= DataManager.Instance.getUser_Card (powerUpCardId).limitBreakLv + 2) {


				imageName [item_i] = "icon_item_" + DataManager.Instance.getMaster_Item (limitBreakItemId [item_i]).filename;

				int itemNum_x = 2;
				int posItemX = 0;
				int posItemY = 0;
				// Two columns 310 apart and rows 130 apart: slot 1 at (-100, -20), slot 2 at (210,
				// -20), slot 3 at (-100, -150).
				posItemX = -100 + ((item_i - 1) % itemNum_x) * 310;
				posItemY = -20 - ((item_i - 1) / itemNum_x) * 130;
				clone [item_i] = Instantiate (itemInListPrefab, new Vector3 (posItemX, posItemY, 0), Quaternion.identity);
				clone [item_i].transform.SetParent (this.transform, false);

				clone [item_i].transform.FindChild ("ItemNameText").GetComponent<Text> ().text = DataManager.Instance.getMaster_Item (limitBreakItemId [item_i]).name + " ";
				clone [item_i].transform.FindChild ("ItemText").GetComponent<Text> ().text = "必要 " + limitBreakItemUseN [item_i] + " \n" + "所持" + DataManager.Instance.getUser_Item (limitBreakItemId [item_i]).haveN + " ";

				if (limitBreakItemUseN [item_i] > DataManager.Instance.getUser_Item (limitBreakItemId [item_i]).haveN) {
					// Each short slot overwrites the note, so the last short slot is the one
					// named; the checks below run later and take precedence.
					noteText.text = "限界突破アイテム" + item_i + "の所持数が足りません";
					limitBreakGoButton.SetActive (false);
				}
					
				clone [item_i].transform.FindChild ("ItemStarText").GetComponent<Text> ().text = "";
				for (int i_star = 1; i_star <= DataManager.Instance.getMaster_Item (limitBreakItemId [item_i]).rarity; i_star++) {
					clone [item_i].transform.FindChild ("ItemStarText").GetComponent<Text> ().text += "★";
				}
				limitBreakItemTypeN++;
			}
		}


		int limitBreakCmpLv = 3;

		// Level 3 is the highest limit break; below it, the card's level must reach the current
		// cap, e.g. 20 at limit break level 0.
		if (DataManager.Instance.getUser_Card (powerUpCardId).limitBreakLv >= limitBreakCmpLv) {
			noteText.text = "これ以上、限界突破はできません";
			limitBreakGoButton.SetActive (false);
		} else if (DataManager.Instance.getUser_Card (powerUpCardId).lv < (DataManager.Instance.getUser_Card (powerUpCardId).limitBreakLv + 1) * 20) {
			noteText.text = "Lv不足のため、限界突破はできません";
			limitBreakGoButton.SetActive (false);
		}


		StartCoroutine (ShowImage ());
	}


	IEnumerator ShowImage() {
		Debug.Log ("ShowImage Start!");
		yield return StartCoroutine (DataManager.Instance.ShowCardInfo (cardButtonPrefab, cardId));



		// limitBreakItemTypeN counts the rows Open built, so this walks exactly those clones.
		for (int item_i = 1; item_i <= limitBreakItemTypeN; item_i++) {
			Debug.Log ("imageName[i] = " + imageName [item_i]);
			yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle (imageName[item_i], clone[item_i].transform.FindChild ("ItemImage").GetComponent<Image> ()));
		}


		yield return StartCoroutine (DataManager.Instance.GetSpriteOnImageFromBundle ("sprite_bg_system", bgImage));

		isCompleted = true;

		yield return null;

	}


	public void Close(){
		DestroyItem ();
		this.gameObject.SetActive (false);
	}


//--------------　ボタン制御　ここから　-----------------

	/*押されたときの処理 （戻る）*/
	public void OnClickBack(){
		Close ();
		// Goes back to cardManager for this card when the select mode contains TeamMemberSelect,
		// else to cardSelectManager.
		if (DataManager.Instance.currentSelectMode.Contains ("TeamMemberSelect")) {
			cardManager.Open (cardId);
		} else {
			cardSelectManager.Open (1);
		}

	}

	/*押されたときの処理 （限界突破する）*/
	public void OnClickGo(){

		// Slots not in use hold a count of 0 and subtract nothing.
		for (int item_i = 1; item_i < 5; item_i++){
			DataManager.Instance.getUser_Item (limitBreakItemId[item_i]).haveN -= limitBreakItemUseN [item_i];
		}

		DestroyItem ();
		DataManager.Instance.set_cardLimitBreakLv (cardId, 1);
		limitBreakResult.SetActive (true);
	}


	/*押されたときの処理 （結果表示の確認ボタン）*/
	public void OnClickConfirmResult(){
		limitBreakResult.SetActive (false);
		// Reopening rebuilds the rows and costs from the raised level.
		Open (cardId);
	}

//--------------　ボタン制御　ここまで　-----------------

	private void DestroyItem(){
		// Removes every object tagged Item in the scene, not just the rows Open made.
		GameObject[] itemObjects = GameObject.FindGameObjectsWithTag ("Item");
		foreach (GameObject item in itemObjects) {
			GameObject.Destroy (item);
		}
	}

}
